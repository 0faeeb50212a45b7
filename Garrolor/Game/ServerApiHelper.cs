/*
 * Static helpers for build and version codes, for the platform and device strings, and for
 * versioned resource paths. InitializeBuildCodeValue reads the build code from a text resource,
 * and VersionCode and IsVersionCorrect derive from that value.
 */
namespace Garrolor.Game
{
    using UnityEngine;
    public static class ServerApiHelper
    {
        #region BuildCode properties
        public const string BuildCodeResourceName = "buildCode";
        public const int VersionToBuildCodeMultiplayer = 10000;
        public const int MinorMultiplayer = 1000;
        public const int MajorMultiplayer = 100000;

        private static int _buildCodeValue;

        internal static void InitializeBuildCodeValue()
        {
            var textAsset = UnityEngine.Resources.Load<TextAsset>(BuildCodeResourceName);
            // A failed TryParse writes 0 into the field, while a missing asset leaves the previous
            // value, which is 0 before any successful load.
            if (textAsset == null || !int.TryParse(textAsset.text, out _buildCodeValue))
            {
                Debug.LogWarning($"Can't load buildCode file :'{BuildCodeResourceName}' from resources");
            }
        }

        public static int BuildCode
        {
            get { return _buildCodeValue; }
        }

        public static int VersionCode
        {
            // Integer division drops the last four digits; for example, 1020050000 gives 102005.
            get { return BuildCode / VersionToBuildCodeMultiplayer; }
        }

        #endregion BuildCode properties

        #region Request names properties
        public const string GetBundleResquestName = "GetBundle";
        public const string GetAssetsManifestRequestName = "GetAssetsManifest";

        #endregion Request names properties

        #region Utility methods
        public static int GetVersionCode(VersionInfo version)
        {
            // Version 1.2.5 gives 5 + 2 * 1000 + 1 * 100000 = 102005, so Minor and BuildNumber
            // stay distinct only below 100 and 1000 respectively.
            return version.BuildNumber + version.Minor * MinorMultiplayer + version.Major * MajorMultiplayer;
        }

        public static string GetDeviceType()
        {
            var value = GetPlatformId();
            var type = string.Empty;
            if (SystemInfo.deviceType == DeviceType.Desktop)
            {
                type = "Desktop";
            }
            else if (SystemInfo.deviceType == DeviceType.Handheld)
            {
                type = "Mobile";
            }

            // Gives values such as androidMobile or windowsDesktop, and other device types get the
            // bare platform id.
            return value + type;
        }

        public static string GetPlatformId()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    return "ios";
                case RuntimePlatform.OSXPlayer:
                    return "mac";
                case RuntimePlatform.Android:
                    return "android";
                // Every other platform, including the editors and Linux, reports windows.
                default:
                    return "windows";
            }
        }

        public static string GetResourcePath(string resourceName)
        {
            var platformId = GetPlatformId();
            var apiVersion = 2;
            // For example, settings on Android gives /v2/android/settings.
            return string.Format("/v{0}/{1}/{2}", apiVersion, platformId, resourceName);
        }

        public static string GetAssetBundlePath(string url, string resourceName)
        {
            // For example, the base URL followed by /v2/ios/assetbundles/ui.
            return url + GetResourcePath("assetbundles/" + resourceName);
        }

        public static bool IsVersionCorrect(VersionInfo serverVersion)
        {
            var serverBuildCode = GetVersionCode(serverVersion);
            var clientBuildCode = VersionCode;
            // Passes when the server version code is not above the client's VersionCode; for
            // example, server 1.2.5 (102005) against build code 1020050000 (102005) passes.
            return serverBuildCode <= clientBuildCode;
        }

        #endregion Utility methods
    }
}
