/*
 * Drives the login screen's view: a main progress bar eased toward a target value each frame, a
 * separate download bar, a part counter that replaces the hint while assets download, and a logo
 * fade played on hide. The login substate calls SetProgress every frame and the download methods
 * while assets load, and Update turns the stored target into the shown bar value.
 */
using PrineFen.Foundation.Unity;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class GarrolorLoginBehaviour : GarrolorSubstateBehaviour
    {

        [Header("Content")]
        [SerializeField]
        private CanvasGroup _logoGroup;

        [SerializeField]
        private Slider _progress;

        [SerializeField]
        private Slider _downloadProgresSlider;

        [SerializeField]
        private GameObject _hudPanel;

        [SerializeField]
        private GameObject _hintBehaviour;

        [SerializeField]
        private GameObject _loadProgresStepsGO;
        [SerializeField]
        private Text _loadProgresStepsText;

        [SerializeField]
        private Text _loadingText;
        /// <summary>
        /// Value the main bar eases toward; SetProgress writes it and Update reads it.
        /// </summary>
        private float _targetProgress;

        /// <summary>
        /// Puts the view back to its first look (logo fully visible, empty bar, HUD hidden), so a
        /// restarted login starts clean.
        /// </summary>
        public void ResetState()
        {
            _logoGroup.GetComponent<FadeUiAnimation>().Stop();
            _progress.value = 0f;
            _targetProgress = 0f;
            _logoGroup.alpha = 1f;
            _hudPanel.SetActive(false);
        }

        public void SetProgress(float progress, bool immediately = false)
        {
            _targetProgress = progress;

            // With immediately set, the bar jumps to the target instead of being eased there by
            // Update.
            if (immediately && _progress != null)
            {
                _progress.value = _targetProgress;
            }
        }

        public void SetDownloadProgres(float value)
        {
            _downloadProgresSlider.value = value;
        }

        public void DownloadProgresEnable(bool value)
        {
            if (_downloadProgresSlider != null)
            {
                _downloadProgresSlider.gameObject.SetActive(value);
            }
        }
        public void ResetHint()
        {
            if (_loadProgresStepsGO)
            {
                _loadProgresStepsGO.SetActive(false);
            }
            if (_hintBehaviour != null)
            {
                _hintBehaviour.SetActive(true);
            }
        }

        /// <summary>
        /// Swaps the hint for a localized "part of total" counter while assets download; ResetHint
        /// swaps them back.
        /// </summary>
        public void SetDowloadingPart(int part, int totalParts)
        {
            if (_hintBehaviour != null)
            {
                _hintBehaviour.SetActive(false);
            }
            if (_loadProgresStepsGO)
            {
                _loadProgresStepsGO.SetActive(true);
                _loadProgresStepsText.text = MessageHelpers.GetLocalizedLoadingParts(part, totalParts);
            }

        }

        public override IEnumerator Hide()
        {
            // The fade starts as soon as Hide is called, before the base hide sequence runs.
            _logoGroup.GetComponent<FadeUiAnimation>().Play();
            return base.Hide();
        }

        private void Start()
        {
            if (_progress != null)
            {
                _loadingText.text = UnityExtensions.Localized("game.loading").ToUpper();
                _progress.value = 0.0f;
            }
        }

        private void Update()
        {
            if (_progress != null)
            {
                // Below 0.1 the bar is pinned to 0.1 and then still eased toward the target in the
                // same frame, so it sits just under 0.1: target 0 with deltaTime 0.02 gives 0.098.
                if (_targetProgress < 0.1f)
                    _progress.value = 0.1f;

                if (_targetProgress > 0.99f)
                {
                    _progress.value = 1;
                }
                else
                {
                    // Each frame closes a share of the gap equal to the frame time: value 0.1,
                    // target 0.5 and deltaTime 0.02 give 0.1 + 0.4 × 0.02 = 0.108.
                    _progress.value = Mathf.Lerp(_progress.value, _targetProgress, Time.deltaTime);
                }
            }
        }
    }
}
