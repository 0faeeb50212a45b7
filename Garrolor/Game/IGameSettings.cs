/*
 * Lists what callers can read or change: volumes, graphics and shadow quality, debug and launch
 * flags, the current and known localizations, and the camera to apply shadows to.
 */
#region Using Directives

using System.Collections.Generic;
using System.Globalization;
using System.Collections;

using PrineFen.Foundation;

#endregion

namespace Garrolor.Game
{
    //////////////////////////////////////////////////////////////////////////
    public interface IGameSettings : IServiceManager, INamedContext
    {
        float MusicVolume { get; set; }
        float SoundVolume { get; set; }
        /// <summary>
        /// Read and written as 1 to 3 by the implementation.
        /// </summary>
        int GraphicsQualityLevel { get; set; }
        bool MapViewRotationEnabled { get; set; }

        bool IsDebugMode { get; } 

        bool IsNotTheFirstAppLaunch { get; set; }
        bool IsWorldLoadedAfterReset { get; set; }
        bool ShowDebugInfo { get; set; }
        bool ShowDebugTileId{ get; set; }
        ShadowsQualityId ShadowsQuality { set; get; }

        CultureInfo CurrentLocalization { get; set; }
        ICollection<CultureInfo> KnownLocalizations { get; }

        /// <summary>
        /// Shadow quality reaches the camera only after it is attached here.
        /// </summary>
        void SetGameCamera(IGameCamera gameCamera);
    }

    /// <summary>
    /// Saved as its int value, so the numbers matter for stored settings.
    /// </summary>
    public enum ShadowsQualityId
    {
        None    = 0,
        Low     = 1,
        Medium  = 2,
        High    = 3
    }
}
