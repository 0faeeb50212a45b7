/*
 * Covers a switch between two app states with a full-screen colour plane. Execute builds an
 * overlay canvas under this object and raises the plane's alpha from 0 to 1 over FadeTime. While
 * the screen is covered it swaps which state's content is enabled, then lowers the alpha back to 0
 * and destroys the plane. Execute only moves _fadeFactor; Update copies it into the image colour
 * each frame while the plane exists. IsActive is true from InitFadePlane until ReleaseFadePlane,
 * so it tells whether a transition is running.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace PrineFen.Foundation.Unity
{
    internal class UnityAppFadeTransition : MonoBehaviour, IUnityAppFadeTransition
    {
        #region Data

        [SerializeField]
        private float _fadeTime = 1.0f;
        [SerializeField]
        private Color _fadeColor = Color.black;

        private float _fadeFactor = 0.0f;

        private GameObject _fadePlaneRootGo;
        private Image _fadeImage;

        #endregion

        #region Unity Messages

        private void Update()
        {
            if (_fadeImage != null)
            {
                // Only the alpha follows the fade; the colour itself comes from FadeColor, so
                // changing FadeColor mid-fade shows on the next frame.
                _fadeImage.color = new Color(_fadeColor.r, _fadeColor.g, _fadeColor.b, _fadeFactor);
            }
        }

        #endregion

        #region IUnityAppFadeTransition Members

        /// <summary>
        /// The setter keeps the time between 0.1 and 10 seconds. The serialized field is not
        /// clamped, so an inspector value of 0 skips both loops and the alpha jumps straight to 1
        /// and then to 0.
        /// </summary>
        public float FadeTime { get { return _fadeTime; } set { _fadeTime = Mathf.Clamp(value, 0.1f, 10f); } }
        public Color FadeColor { get { return _fadeColor; } set { _fadeColor = value; } }

        public bool IsActive
        {
            get { return _fadePlaneRootGo != null; }
        }

        public IEnumerator Execute(UnityAppState stateFrom, UnityAppState stateTo)
        {
            InitFadePlane();

            // disable content controller of a new state
            stateTo.ContentManagerInternal.Enabled = false;

            // fade in
            for (float time = 0.0f; time < _fadeTime; time += Time.deltaTime)
            {
                // With FadeTime 1 and 0.25 s frames the alpha goes 0, 0.25, 0.5, 0.75. The loop
                // stops before time reaches FadeTime, so the assignment after it sets exactly 1.
                _fadeFactor = time / _fadeTime;
                yield return null;
            }
            _fadeFactor = 1.0f;
            yield return null;

            // disable content of a previous state
            stateFrom.ContentManagerInternal.Enabled = false;
            // enable content of a new state
            stateTo.ContentManagerInternal.Enabled = true;
            // The new state's object is activated only once the screen is fully covered, so its
            // appearance is hidden behind the plane.
            stateTo.gameObject.SetActive(true);

            // fade out
            for (float time = 0; time < _fadeTime; time += Time.deltaTime)
            {
                _fadeFactor = 1.0f - (time / _fadeTime);
                yield return null;
            }
            _fadeFactor = 0.0f;
            yield return null;

            ReleaseFadePlane();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the canvas as a child of this object; ScreenSpaceOverlay draws it on top of
        /// everything the cameras render.
        /// </summary>
        private void InitFadePlane()
        {
            GameObject goRoot = new GameObject("_FadePlane", typeof(Canvas));
            GameObject goPanel = new GameObject("Panel", typeof(CanvasRenderer), typeof(Image));

            var canvas = goRoot.GetComponent<Canvas>();
            var image = goPanel.GetComponent<Image>();

            goRoot.transform.SetParent(gameObject.transform, false);
            goPanel.transform.SetParent(goRoot.transform, false);

            canvas.renderMode = RenderMode.ScreenSpaceOverlay;

            // Anchors at the canvas corners with zero offsets stretch the panel over the whole
            // screen.
            image.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            image.rectTransform.anchorMin = new Vector2(0f, 0f);
            image.rectTransform.anchorMax = new Vector2(1f, 1f);
            image.rectTransform.offsetMin = Vector2.zero;
            image.rectTransform.offsetMax = Vector2.zero;

            _fadeImage = goPanel.GetComponent<Image>();

            _fadePlaneRootGo = goRoot;
        }

        /// <summary>
        /// The root is cleared after Destroy, so a second call does nothing and IsActive turns
        /// false.
        /// </summary>
        private void ReleaseFadePlane()
        {
            if (_fadePlaneRootGo)
            {
                Destroy(_fadePlaneRootGo);
                _fadePlaneRootGo = null;
            }
        }

        #endregion
    }
}
