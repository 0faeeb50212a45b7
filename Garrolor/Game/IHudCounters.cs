using UnityEngine;

namespace Garrolor.Game
{
    /// <summary>
    /// Interface for accessing the main UI counters.
    /// </summary>
    public interface IHudCounters
    {
        /// <summary>
        /// RectTransforms let other UI locate each counter on screen.
        /// </summary>
        RectTransform HexacoinsCounter { get; }

        RectTransform HexaniteCounter { get; }

        RectTransform StorageCounter { get; }

        RectTransform XpCounter { get; }

        RectTransform RatingCounter { get; }
    }
}
