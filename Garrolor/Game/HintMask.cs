/*
 * Covers the screen with an image whose material receives the bounds and smoothing radius of a
 * target area, and places a clickable rectangle over that same area. Show converts the target's
 * viewport rectangle into canvas units before writing _Bounds and _Radius. A tap on the rectangle
 * replays the target button's onClick, if a button was given and is interactable, and then raises
 * HoleAreaClicked. Start must have captured the canvas size before any Show, since every
 * conversion multiplies by it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class HintMask : MonoBehaviour, IHintMask
    {
        #region Serialized Fields

        [UnityEngine.HeaderAttribute("Content")]
        [SerializeField]
        private Image _root;
        [SerializeField]
        private RectTransform _clickableObject;
        [ReadOnlyField]
        [SerializeField]
        private Vector2 _resolution;

        #endregion //Serialized Fields


        #region IHintMask Members

        public event EventHandler HoleAreaClicked;

        public void Hide()
        {
            _root.gameObject.SetActive(false);
            _clickableObject.gameObject.SetActive(false);
            // Clearing the target means a later tap raises HoleAreaClicked without forwarding to
            // any button.
            _targetButton = null;
        }

        public void Show(Button target, float smoothingRadius = 1)
        {
            _targetButton = target;
            // The button is stored before the RectTransform overload runs; that overload never
            // changes _targetButton.
            Show(target.GetComponent<RectTransform>(), smoothingRadius);
        }

        public void Show(RectTransform target, float smoothingRadius = 1, bool showWithClickableObject = true)
        {
            Vector2 center, viewportSize;
            UnityUiHelper.GetVieportCoordinates(target, out center, out viewportSize);
            // The radius is kept between 1 and a quarter of the target's width plus height. A 200
            // by 100 target allows up to 75, so 65 passes unchanged and 100 becomes 75.
            smoothingRadius = Mathf.Clamp(smoothingRadius, 1f, 0.25f * (target.sizeDelta.x + target.sizeDelta.y));
            ShowMask(smoothingRadius, showWithClickableObject, center, viewportSize);
        }

        /// <summary>
        /// Enables exactly one of the two raycasters found under this object: the GraphicRaycaster
        /// when the flag is false, the TutorialRaycaster when it is true.
        /// </summary>
        public void SwitchRaycaster(bool isCustomTutorialRaycasterEnabled)
        {
            GraphicRaycaster uiRaycaster = gameObject.GetComponentInChildren<GraphicRaycaster>();
            uiRaycaster.enabled = !isCustomTutorialRaycasterEnabled;
            TutorialRaycaster tutRaycaster = gameObject.GetComponentInChildren<TutorialRaycaster>();
            tutRaycaster.enabled = isCustomTutorialRaycasterEnabled;
        }

        public void ShowEmpty()
		{
			_root.material.SetVector("_Bounds", Vector4.zero);
			_clickableObject.gameObject.SetActive(false);
			_root.gameObject.SetActive(true);
        }
        public void ShowOnGroupInCreenCenter()
        {
            // Uses fixed bounds and radius instead of measuring a target, and does not reset
            // _targetButton.
            SetShaderParams(250f, new Vector4(-316, -117.7f, 316f, 390.0f));
            _clickableObject.gameObject.SetActive(false);
            _root.gameObject.SetActive(true);
        }

        #endregion //IHintMask

        #region Unity events

        void Awake()
        {
            var clickableObjectButton = _clickableObject.GetComponent<Button>();
            clickableObjectButton.onClick.AddListener(OnClickableObjectClicked);
        }

        void Start()
        {
            var canvas = _root.GetComponentInParent<Canvas>();
            _resolution = canvas.GetComponent<RectTransform>().sizeDelta;
        }

        #endregion

        #region Private

        private Button _targetButton;

        void OnClickableObjectClicked()
        {
            // With a target, the tap is forwarded only if the button is interactable, and the
            // event then follows; a non-interactable target swallows the tap. Without a target,
            // only the event is raised.
            if (_targetButton != null && _targetButton.interactable)
            {
                _targetButton.onClick.Invoke();
                if (HoleAreaClicked != null)
                {
                    HoleAreaClicked(_clickableObject, EventArgs.Empty);
                }
            }
            else if (_targetButton == null && HoleAreaClicked != null)
            {
                HoleAreaClicked(_clickableObject, EventArgs.Empty);
            }
        }

        void ShowMask(float smoothingRadius, bool showWithClickableObject, Vector2 center, Vector2 size)
        {


            // Viewport values are scaled by the canvas size, then the bounds are shifted by half
            // the canvas so they are relative to its centre. For a 1000 by 500 canvas, centre
            // (0.5, 0.5) and size (0.2, 0.1) give delta (200, 50) and bounds (-100, -25, 100, 25).
            var delta = new Vector2(size.x * _resolution.x, size.y * _resolution.y);
            var min = new Vector2(center.x * _resolution.x, center.y * _resolution.y) - (delta * 0.5f) - _resolution * 0.5f;
            var max = new Vector2(center.x * _resolution.x, center.y * _resolution.y) + (delta * 0.5f) - _resolution * 0.5f;
            var bounds = new Vector4(min.x, min.y, max.x, max.y);

            // The clickable rectangle is placed at centre minus half size, scaled but without the
            // half-canvas shift. The same example gives (400, 225).
            _clickableObject.anchoredPosition = new Vector2((center.x - size.x * 0.5f) * _resolution.x, (center.y - size.y * 0.5f) * _resolution.y);
            _clickableObject.sizeDelta = delta;
            SetShaderParams(smoothingRadius, bounds);
            _clickableObject.gameObject.SetActive(showWithClickableObject);
            _root.gameObject.SetActive(true);
        }
        private void SetShaderParams(float smoothingRadius, Vector4 bounds)
        {
            _root.material.SetVector("_Bounds", bounds);
            _root.material.SetFloat("_Radius", smoothingRadius);
        }
        #endregion //Private
    }
}
