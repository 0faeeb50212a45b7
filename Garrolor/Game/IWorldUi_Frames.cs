using UnityEngine;

namespace Garrolor.Game
{
    /// <summary>
    /// Interface contains methods for creating frames on the world map.
    /// </summary>
    public interface IWorldUi_Frames
    {
        /// <summary>
        /// Both factories take only an anchor; content is set afterwards on the returned frame.
        /// </summary>
        IUiCapitalFrame CreateCapitalFrame(Transform anchor);

        IUiUnitFrame CreateUnitFrame(Transform anchor);
    }
}
