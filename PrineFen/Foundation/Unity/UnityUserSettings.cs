using System;
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    // Class provides service of storing and reading user settings.  
    internal sealed class UnityUserSettings : UnityServiceManager, IUserSettings
    {
        // Sets the user settings value.
        public void SetValue(string valueName, string value)
        {
            PlayerPrefs.SetString(valueName, value);
        }

        // Sets the user settings value.
        public void SetValue(string valueName, float value)
        {
            PlayerPrefs.SetFloat(valueName, value);
        }

        // Sets the user settings value.
        public void SetValue(string valueName, int value)
        {
            PlayerPrefs.SetInt(valueName, value);
        }

        // Sets the user settings value.
        public void SetValue(string valueName, bool value)
        {
            // Bools are stored as 1 or 0. Reading one back through the int getter yields that
            // number, and the bool getter treats any nonzero value as true.
            PlayerPrefs.SetInt(valueName, (value ? 1 : 0));
        }

        // Gets the user settings value. Returns true if value exists.
        public bool GetValue(string valueName, out string value)
        {
            // HasKey checks the name only, not the stored type. This can return true for a value
            // stored under a different type.
            if (PlayerPrefs.HasKey(valueName))
            {
                value = PlayerPrefs.GetString(valueName);
                return true;
            }

            // A missing key gives an empty string, 0 or false, together with a false result.
            value = String.Empty;
            return false;
        }

        // Gets the user settings value. Returns true if value exists.
        public bool GetValue(string valueName, out float value)
        {
            if (PlayerPrefs.HasKey(valueName))
            {
                value = PlayerPrefs.GetFloat(valueName);
                return true;
            }

            value = 0f;
            return false;
        }

        // Gets the user settings value. Returns true if value exists.
        public bool GetValue(string valueName, out int value)
        {
            if (PlayerPrefs.HasKey(valueName))
            {
                value = PlayerPrefs.GetInt(valueName);
                return true;
            }

            value = 0;
            return false;
        }

        // Gets the user settings value. Returns true if value exists.
        public bool GetValue(string valueName, out bool value)
        {
            if (PlayerPrefs.HasKey(valueName))
            {
                var val = PlayerPrefs.GetInt(valueName);
                value = (val != 0);
                return true;
            }

            value = false;
            return false;
        }

        // Checks if value is in user settings. Returns true if exists.
        public bool HasValue(string valueName)
        {
            return PlayerPrefs.HasKey(valueName);
        }

        // Removes value with specified name from user settings.
        public void RemoveValue(string valueName)
        {
            PlayerPrefs.DeleteKey(valueName);
        }

        // Clearst settings.
        public void Clear()
        {
            // Removes every PlayerPrefs key of the application, not only the ones set through this
            // class.
            PlayerPrefs.DeleteAll();
        }

        // Gets the name of service manager.
        public override string Name
        {
            get { return "UserSettings"; }
        }
    }
}
