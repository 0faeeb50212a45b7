using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    public enum UiLayerId
    {
        Default = 0,
        Frames,
        Hud,
        Menu,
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
