/*
 * Holds the main and UI cameras, one root Transform per UI layer, and a list of frames. Layer
 * calls switch the matching root's GameObject on or off. UnityUiFrame.Initialize adds frames,
 * UnityUiControl.Dispose removes them through ReleaseControl, and UpdateFrames asks each one to
 * recompute its placement.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    public abstract class UnityUiController : UnityMonoBehaviour, IUnityUiController
    {
        [HeaderAttribute("Data")]
        [SerializeField] private Camera _mainCamera;
        [SerializeField] private Camera _uiCamera;

        [HeaderAttribute("Layers")]
        [SerializeField] private Transform _framesLayerRoot;
        [SerializeField] private Transform _hudLayerRoot;
        [SerializeField] private Transform _menuLayerRoot;

        /// <summary>
        /// Frames currently registered; a frame stays here until it is disposed.
        /// </summary>
        private List<IUnityUiFrame> _frames = new List<IUnityUiFrame>();

        // Public

        public Camera MainCamera
        {
            get { return _mainCamera; }
            set { _mainCamera = value; }
        }

        public Camera UiCamera
        {
            get { return _uiCamera; }
        }

        public bool IsLayerEnabled(UiLayerId layer)
        {
            var t = GetLayerRoot(layer);
            // Uses activeSelf, so a layer whose root is on reads as enabled even if a parent is
            // off; Default or an unassigned root gives false.
            return t != null && t.gameObject.activeSelf;
        }

        public void EnableLayer(UiLayerId layer, bool enabled)
        {
            // Default and unassigned roots are ignored.
            var t = GetLayerRoot(layer);
            if (t != null)
                t.gameObject.SetActive(enabled);
        }

        public void UpdateFrames()
        {
            foreach (var f in _frames)
                f.UpdateFrame();
        }

        public void CloseAllPopups()
        {
        }

        // Internal

        internal void AddFrame(UnityUiFrame frame)
        {
            _frames.Add(frame);
        }

        internal void ReleaseControl(UnityUiControl control)
        {
            // A control that is not a frame casts to null, so its removal finds nothing.
            _frames.Remove(control as IUnityUiFrame);
        }

        // Protected

        protected Transform GetLayerRoot(UiLayerId layer)
        {
            // MapUi, Upper and Top equal Frames, Hud and Menu and so reach the same roots; Default
            // and any other value fall through to null.
            switch (layer)
            {
                case UiLayerId.Frames:
                    return _framesLayerRoot;

                case UiLayerId.Hud:
                    return _hudLayerRoot;

                case UiLayerId.Menu:
                    return _menuLayerRoot;
            }

            return null;
        }
    }
}
