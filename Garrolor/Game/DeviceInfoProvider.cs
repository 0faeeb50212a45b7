/*
 * Static shortcuts to Unity's SystemInfo and Application, read anew at each call.
 */
using UnityEngine;

namespace Garrolor.Game
{
    // The device's identity and data folder.
    public static class DeviceInfoProvider
    {
        public static string DeviceUniqueId
        {
            get { return SystemInfo.deviceUniqueIdentifier; }
        }

        public static string ApplicationDataPath
        {
            get { return Application.persistentDataPath; }
        }
    }
}
