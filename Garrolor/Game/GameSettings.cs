/*
 * Holds the player's game options (language, graphics quality, music and sound volume, shadow
 * quality, map camera rotation and two launch flags) as a Unity service, backed by the user
 * settings store. OnInitialize resolves the console, user settings, audio and localization
 * services, then InitSettings loads each stored value or picks a default. Each loaded value goes
 * through the same private setter the public properties use. Every private setter applies the
 * value to its target, saves it under its key and logs it. Shadow quality only reaches a camera
 * once SetGameCamera supplies one.
 */
#region Using Directives

using System.Collections.Generic;
using System.Globalization;

using UnityEngine;

using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

#endregion

namespace Garrolor.Game
{
    //////////////////////////////////////////////////////////////////////////
    internal class GameSettings : UnityServiceManager, IGameSettings
    {
        #region Constants

        /// <summary>
        /// Keys under which each option is saved in the user settings store; renaming one leaves
        /// values saved under the old key unread.
        /// </summary>
        private const string _qualityValueName = "UnityApp.GraphicsQualityLevel";
        private const string _soundVolumeValueName = "UnityApp.SoundVolumeLevel";
        private const string _worldLoadedAfterResetValueName = "UnityApp.IsWorldLoadAfterReset";
        private const string _notTheFirstAppLaunchValueName = "UnityApp.IsNotTheFirstAppLaunch";
        private const string _musicVolumeValueName = "UnityApp.MusicVolumeLevel";
        private const string _cameraRotationValueName = "UnityApp.MapCameraRotationEnabled";
        private const string _shadowsQualityValueName = "UnityApp.ShadowsQuality";
        private const string _languageValueName = "UnityApp.CurrLanguage";

        /// <summary>
        /// The two cultures the game offers; en-US also serves as the default culture.
        /// </summary>
        private const string _cultureEnName = "en-US";
        private const string _cultureRuName = "ru-RU";

        /// <summary>
        /// Bounds of the zero-based index passed to QualitySettings and saved under the quality
        /// key; the public property shows it as 1 to 3.
        /// </summary>
        private const int _minQualityLevel = 0;
        private const int _maxQualityLevel = 2;

        #endregion

        #region Private Fields

        /// <summary>
        /// Cultures SetCulture accepts; Contains relies on CultureInfo value equality, so a
        /// separately built en-US instance matches.
        /// </summary>
        private readonly HashSet<CultureInfo> _knownLocalizations;

        private IConsole _console;
        private IUserSettings _userSettings;
        private IUnityAudioManager _audioManager;
        private IGameCamera _gameCamera;
        private ILocalizationManager _localizationManager;

        /// <summary>
        /// _currCulture always holds a culture that passed GetVerifiedCulture; _defaultCulture is
        /// created in OnInitialize before InitSettings reads it.
        /// </summary>
        private CultureInfo _currCulture;
        private CultureInfo _defaultCulture;

        /// <summary>
        /// Serialized copies of the saved flags and shadow quality, filled by InitSettings and the
        /// private setters.
        /// </summary>
        [SerializeField, ReadOnlyField]
        private bool _cameraRotationEnabled;

        [SerializeField, ReadOnlyField]
        private bool _isWorldLoadedAfterReset;

        [SerializeField, ReadOnlyField]
        private bool _isNotTheFirstAppLaunch;

        [SerializeField, ReadOnlyField]
        private ShadowsQualityId _shadowsQuality;

        #endregion

        #region Construction

        /// <summary>
        /// Built at construction, so the set exists before OnInitialize and SetCulture use it.
        /// </summary>
        public GameSettings()
        {
            _knownLocalizations = new HashSet<CultureInfo>
            {
                new CultureInfo(_cultureEnName),
                new CultureInfo(_cultureRuName)
            };
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads back from the audio manager; writes are clamped to 0..1, so 1.5 is stored as 1.
        /// </summary>
        public float MusicVolume
        {
            get { return _audioManager.MusicVolume; }
            set { SetMusicVolume(Mathf.Clamp01(value)); }
        }

        public float SoundVolume
        {
            get { return _audioManager.SoundVolume; }
            set { SetSoundVolume(Mathf.Clamp01(value)); }
        }

        /// <summary>
        /// Unity's zero-based level plus one. Setting 5 gives 4, clamped to 2, which reads back as
        /// 3; setting 0 gives -1, clamped to 0, which reads back as 1.
        /// </summary>
        public int GraphicsQualityLevel
        {
            get { return QualitySettings.GetQualityLevel() + 1; }
            set { SetQualityLevel(Mathf.Clamp(value - 1, _minQualityLevel, _maxQualityLevel)); }
        }

        public bool MapViewRotationEnabled
        {
            get { return _cameraRotationEnabled; }
            set
            {
                // Only a real change reaches the helper, so assigning the current value neither
                // saves nor logs; the other guarded setters behave the same way.
                if (_cameraRotationEnabled != value)
                    EnableMapCameraRotation(value);
            }
        }

        /// <summary>
        /// Fixed at false; ShowDebugInfo and ShowDebugTileId likewise always read false and discard
        /// assignments.
        /// </summary>
        public bool IsDebugMode
        {
            get { return false; }
        }

        public bool IsNotTheFirstAppLaunch
        {
            get { return _isNotTheFirstAppLaunch; }
            set
            {
                if (_isNotTheFirstAppLaunch != value)
                    NotTheFirstAppLaunchChange(value);
            }
        }

        public bool IsWorldLoadedAfterReset
        {
            get { return _isWorldLoadedAfterReset; }
            set
            {
                if (_isWorldLoadedAfterReset != value)
                    WorldLoadedAfterResetChange(value);
            }
        }

        public bool ShowDebugInfo
        {
            get
            {
                return false;
            }

            set
            {
            }
        }

        public bool ShowDebugTileId
        {
            get
            {
                return false;
            }

            set
            {
            }
        }

        public ShadowsQualityId ShadowsQuality
        {
            get { return _shadowsQuality; }
            set
            {
                if (_shadowsQuality != value)
                    SetShadowsQuality(value);
            }
        }

        /// <summary>
        /// Attaching a camera reapplies the stored shadow quality, which may have been loaded
        /// before any camera existed; passing null detaches it and leaves the stored value
        /// unchanged.
        /// </summary>
        public void SetGameCamera(IGameCamera gameCamera)
        {
            _gameCamera = gameCamera;
            if (_gameCamera != null)
                SetShadowsQuality(_shadowsQuality);
        }

        #endregion

        #region UnityServiceManager

        public override string Name
        {
            get { return "SettingsManager"; }
        }

        #endregion

        #region Public Methods

        public CultureInfo CurrentLocalization
        {
            get { return _currCulture; }
            // Assignments pass through GetVerifiedCulture, so an unknown culture such as fr-FR
            // becomes en-US.
            set { SetCulture(value); }
        }

        /// <summary>
        /// Returns the backing set itself rather than a copy.
        /// </summary>
        public System.Collections.Generic.ICollection<CultureInfo> KnownLocalizations
        {
            get { return _knownLocalizations; }
        }

        #endregion

        #region BaseSingleton

        /// <summary>
        /// Dependencies must be resolved and _defaultCulture created before InitSettings runs,
        /// because every private setter uses the user settings, the console and the audio or
        /// localization services.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();

            _console = ResolveDependency<IConsole>();
            _userSettings = ResolveDependency<IUserSettings>();
            _audioManager = ResolveDependency<IUnityAudioManager>();
            _localizationManager = ResolveDependency<ILocalizationManager>();

            _defaultCulture = new CultureInfo(_cultureEnName);

            InitSettings();
        }

        #endregion

        /// <summary>
        /// Russian maps to ru-RU; any other device language gets the default en-US.
        /// </summary>
        private CultureInfo GetSystemCulture()
        {
            var systemLanguage = Application.systemLanguage;

            switch (systemLanguage)
            {
                case SystemLanguage.Russian:
                    return new CultureInfo(_cultureRuName);

                default:
                    return _defaultCulture;
            }
        }

        /// <summary>
        /// Defaults also go through the setters, so after startup the culture, quality, volume and
        /// shadow values are all saved, including ones that were missing.
        /// </summary>
        private void InitSettings()
        {
            // languages
            string culture;
            // A saved name that is not a valid culture makes the CultureInfo constructor throw; a
            // valid but unknown one falls back to en-US. With nothing saved, the device language
            // decides.
            if (_userSettings.GetValue(_languageValueName, out culture))
            {
                SetCulture(new CultureInfo(culture));
                _localizationManager.Culture = _currCulture;
            }
            else
            {
                SetCulture(GetSystemCulture());
                _localizationManager.Culture = _currCulture;
            }
            
            // quality level
            int defaultValue;
            // The saved value is already the zero-based index, so it is clamped to 0..2 without
            // the minus one the public property applies; with nothing saved, level 0 is used.
            if (_userSettings.GetValue(_qualityValueName, out defaultValue))
                SetQualityLevel(Mathf.Clamp(defaultValue, _minQualityLevel, _maxQualityLevel));
            else
                SetQualityLevel(_minQualityLevel);

            // Music volume
            float fldefaultValue;
            // Saved volumes are passed on unclamped; with nothing saved, music starts at 0.1 and
            // sound at 0.2.
            if (_userSettings.GetValue(_musicVolumeValueName, out fldefaultValue))
            {
                SetMusicVolume(fldefaultValue);
            }
            else
            {
                SetMusicVolume(.1f);
            }
            
            // Sound volume
            if (_userSettings.GetValue(_soundVolumeValueName, out fldefaultValue))
            {
                SetSoundVolume(fldefaultValue);
            }
            else
            {
                SetSoundVolume(.2f);
            }

            // Shadows quality
            int ivalue;
            // The saved int is cast straight to ShadowsQualityId. With nothing saved the platform
            // decides: iPhone gets Low, Android None, anything else Medium.
            if (_userSettings.GetValue(_shadowsQualityValueName, out ivalue))
            {
                SetShadowsQuality((ShadowsQualityId)ivalue);
            }
            else
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.IPhonePlayer:
                        SetShadowsQuality(ShadowsQualityId.Low);
                        break;

                    case RuntimePlatform.Android:
                        SetShadowsQuality(ShadowsQualityId.None);
                        break;

                    default:
                        SetShadowsQuality(ShadowsQualityId.Medium);
                        break;
                }
            }

            // extra options
            _userSettings.GetValue(_notTheFirstAppLaunchValueName, out _isNotTheFirstAppLaunch);
            // This flag and the one above are read straight into their fields, bypassing the
            // setters, so they are neither saved again nor logged at startup.
            _userSettings.GetValue(_cameraRotationValueName, out _cameraRotationEnabled);
        }

        #region Helpers

        /// <summary>
        /// Returns the culture if known, otherwise the default; a fresh en-US is built only if the
        /// default is not in the set.
        /// </summary>
        private CultureInfo GetVerifiedCulture(CultureInfo culture)
        {
            if (_knownLocalizations.Contains(culture))
                return culture;

            if (_knownLocalizations.Contains(_defaultCulture))
                return _defaultCulture;

            return new CultureInfo(_cultureEnName);
        }

        /// <summary>
        /// Every culture change updates the localization manager, saves the culture name and logs
        /// it.
        /// </summary>
        private void SetCulture(CultureInfo culture)
        {
            _currCulture = GetVerifiedCulture(culture);
            _localizationManager.Culture = _currCulture;

            // save settings
            _userSettings.SetValue(_languageValueName, _currCulture.Name);

            _console.Log(this, "Culture set to {0}", _currCulture.Name);
        }

        /// <summary>
        /// Expects the zero-based index, already clamped by every caller; that index is what gets
        /// saved.
        /// </summary>
        private void SetQualityLevel(int levelIndex)
        {
            QualitySettings.SetQualityLevel(levelIndex);

            // save settings
            _userSettings.SetValue(_qualityValueName, levelIndex);

            _console.Log(this, "Quality level set to {0}", levelIndex);
        }

        private void SetMusicVolume(float volumeLevel)
        {
            _audioManager.MusicVolume = volumeLevel;

            // save settings
            _userSettings.SetValue(_musicVolumeValueName, volumeLevel);

            _console.Log(this, "Music volume level set to {0}", volumeLevel);
        }

        private void SetSoundVolume(float volumeLevel)
        {
            _audioManager.SoundVolume = volumeLevel;

            // save settings
            _userSettings.SetValue(_soundVolumeValueName, volumeLevel);

            _console.Log(this, "Sound volume level set to {0}", volumeLevel);
        }

        /// <summary>
        /// Changes only the flag and its saved copy; no camera is touched here.
        /// </summary>
        private void EnableMapCameraRotation(bool enable)
        {
            _cameraRotationEnabled = enable;

            // save settings
            _userSettings.SetValue(_cameraRotationValueName, enable);

            _console.Log(this, "Map camera rotation set to: {0}", enable);
        }

        private void WorldLoadedAfterResetChange(bool value)
        {
            _isWorldLoadedAfterReset = value;

            // save settings
            _userSettings.SetValue(_worldLoadedAfterResetValueName, value);

            _console.Log(this, "World load after reset property set to: {0}", value);
        }

        private void NotTheFirstAppLaunchChange(bool value)
        {
            _isNotTheFirstAppLaunch = value;

            // save settings
            _userSettings.SetValue(_notTheFirstAppLaunchValueName, value);

            _console.Log(this, "Not the first app launch property set to: {0}", value);
        }

        /// <summary>
        /// Stores and saves the value even without a camera; applying and logging wait until a
        /// camera is present, which SetGameCamera later supplies.
        /// </summary>
        private void SetShadowsQuality(ShadowsQualityId shadowsQuality)
        {
            _shadowsQuality = shadowsQuality;

            // save settings
            _userSettings.SetValue(_shadowsQualityValueName, (int)shadowsQuality);

            // apply changes
            if (_gameCamera != null)
            {
                _gameCamera.ShadowsQuality = _shadowsQuality;
                _console.Log(this, "Shadows quality set to: {0}", shadowsQuality);
            }
        }

        #endregion
    }
}
