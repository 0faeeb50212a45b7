using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    /// <summary>
    /// The frame for a capital with given information to players.
    /// </summary>
    public interface IUnityUiFrameCapital : IUnityUiFrame
    {
        /// <summary>
        /// Read-only; adjust placement through AdditionalOffsetY instead.
        /// </summary>
        float RoofTopY { get; }

        float AdditionalOffsetY { get; set; }
    }
}
