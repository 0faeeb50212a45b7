/*
 * Base for UI frames that track a Transform in the world. Initialize parents the frame under a
 * layer, registers it with the controller, and captures the camera and enclosing Canvas.
 * OnUpdateFrame, implemented by subclasses, runs whenever the anchor changes or UpdateFrame is
 * called. CalcAnchorPosition turns a world point into canvas units for the frame's RectTransform.
 */
using System;
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    public abstract class UnityUiFrame : UnityUiControl, IUnityUiFrame
    {
        [SerializeField, ReadOnlyField] private Transform _anchor;
        [SerializeField, ReadOnlyField] private Camera _camera;
        [SerializeField, ReadOnlyField] private Canvas _canvas;

        // Public

        public Transform Anchor
        {
            get { return _anchor; }
            set
            {
                // Assigning the same anchor again does nothing; a different one repositions the
                // frame at once.
                if (_anchor != value)
                {
                    _anchor = value;
                    UpdateFrame();
                }
            }
        }

        public void UpdateFrame()
        {
            // With no anchor the frame keeps its last placement.
            if (_anchor != null)
                OnUpdateFrame(_anchor);
        }

        // Internal

        protected abstract void OnUpdateFrame(Transform anchorTransform);

        // Utility

        protected void Initialize(UnityUiController uiManager, Transform parent, Transform anchor)
        {
            Initialize(uiManager);

            if (parent != null)
            {
                // false keeps the frame's local layout values instead of preserving its world
                // position under the new parent.
                transform.SetParent(parent, false);
                uiManager.AddFrame(this);

                // The camera is read once here, so a later change of MainCamera is not picked up;
                // the anchor is set directly, without an UpdateFrame call.
                _camera = uiManager.MainCamera;
                _anchor = anchor;
                // The search starts at this object and goes up, so it finds the Canvas above the
                // parent just set.
                _canvas = transform.GetComponentInParent<Canvas>();
            }
            else
                throw new ArgumentNullException("parent");
        }

        protected void SetAnchorPosition(Vector3 worldPosition)
        {
            SetAnchorPosition(transform, worldPosition);
        }

        protected void SetAnchorPosition(Transform t, Vector3 worldPosition)
        {
            // The target must carry a RectTransform.
            var rt = t.GetComponent<RectTransform>();
            rt.anchoredPosition = CalcAnchorPosition(worldPosition);
        }

        protected Vector2 CalcAnchorPosition(Vector3 worldPosition)
        {
            // Viewport coordinates run from 0 to 1 from the lower-left corner, so scaling by the
            // canvas size gives canvas units, e.g. viewport (0.5, 0.25) on a 1920 x 1080 canvas
            // gives (960, 270).
            Vector2 canvasSize = _canvas.GetComponent<RectTransform>().sizeDelta;
            Vector3 viewportPosition = _camera.WorldToViewportPoint(worldPosition);

            return new Vector2((viewportPosition.x * canvasSize.x)
                               , (viewportPosition.y * canvasSize.y));
        }
    }
}
