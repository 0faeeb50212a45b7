/*
 * Packs major, minor and build numbers into one integer; the string overload and the version-info
 * overload both end in the three-integer formula.
 */
using System;

using WebSocketSharp;

using UnityEngine;

using Foundation;

using GameCommon;

namespace Garrolor.Game.Src.Public.Helpers
{
    public static class ServerApiHelper
    {
        public static int GetBuildNumber(string applicationVersion)
        {
            var parts = applicationVersion.Split('.');
            int buildNumber;
            // Parts that fail to parse become 0 through TryParse; any other part count reads only
            // the first part as the whole number.
            if (parts.Length == 3)
            {
                int major;
                int.TryParse(parts[0], out major);

                int minor;
                int.TryParse(parts[1], out minor);

                int build;
                int.TryParse(parts[2], out build);

                buildNumber = GetBuildNumber(major, minor, build);
            }
            else
            {
                int.TryParse(parts[0], out buildNumber);
            }
            return buildNumber;
        }

        public static int GetBuildNumber(int major, int minor, int build)
        {
            // Example: 1.2.345 gives (100+2)*1000+345 = 102345; the order holds only while minor
            // stays below 100 and build below 1000.
            return (major*100 + minor)*1000 + build;
        }

        public static int GetBuildNumber(VersionInfo version)
        {
            return GetBuildNumber(version.Major, version.Minor, version.BuildNumber);
        }
    }
}
