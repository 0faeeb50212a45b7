/*
 * Defines the UI layers and a controller that holds the cameras, switches layers on and off,
 * refreshes frames and closes popups.
 */
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    public enum UiLayerId
    {
        Default = 0,
        Frames,
        Hud,
        Menu,

        // Other versions' names, lowest to topmost.
        MapUi = Frames,
        /// <summary>
        /// Upper and Top share their values with Hud and Menu, as MapUi does with Frames, so any
        /// switch on the layer treats each alias exactly like its counterpart.
        /// </summary>
        Upper = Hud,
        Top = Menu,
    }

    public interface IUnityUiController
    {
        Camera MainCamera { get; set; }
        Camera UiCamera { get; }

        bool IsLayerEnabled(UiLayerId layer);
        void EnableLayer(UiLayerId layer, bool enabled);

        void UpdateFrames();

        void CloseAllPopups();
    }
}
