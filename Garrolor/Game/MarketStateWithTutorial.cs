/*
 * Takes the player through one market trade in four steps: select the target resource, drag the
 * trade slider to its maximum, press trade, then press back once the resource has arrived. Each
 * step removes its own handler, logs an analytics screen and moves the hint mask and arrow to the
 * next control. The target resource and analytics screen names come from push arguments.
 */
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System;

namespace Garrolor.Game
{
    public class MarketStateWithTutorial : MarketState
    {
        private IGameHintService _gameHints;
        private MarketDialogExchangeBehaviour _subBehavior;
        private ResourceTypeId _targetResource;
        /// <summary>
        /// These default names are used when no MarketAnalyticsMonitorParameter is pushed.
        /// </summary>
        private MarketAnalyticsMonitorParameter _analyticsMonitor = new MarketAnalyticsMonitorParameter();

        public MarketStateWithTutorial()
            : base()
        {
        }

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);
            // Push arguments are matched by type, in any order; if several of one type are pushed,
            // the last one wins.
            foreach (var arg in args)
            {
                if (arg is ResourceTypeId)
                {
                    _targetResource = (ResourceTypeId)arg;
                }
                else if (arg is MarketAnalyticsMonitorParameter)
                {
                    _analyticsMonitor = (MarketAnalyticsMonitorParameter)arg;
                }
            }

            // Checked after the scan, so a Hexacoins target makes the push fail with an
            // ArgumentException.
            if (_targetResource == ResourceTypeId.Hexacoins)
            {
                throw new ArgumentException("Invalid resource type Hexacoins in Market");
            }
        }

        protected override void OnPop()
        {
            // The back-click screen is logged on every pop, whichever step the tutorial had
            // reached.
            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics(_analyticsMonitor.ScreenNameClickBackButton);
            base.OnPop();

            // All three handlers are removed whatever the step; removing one that was never added
            // leaves the event unchanged.
            _gameHints.Mask.HoleAreaClicked -= OnResourceMaskHoleAreaClicked;
            _subBehavior.SliderValueUpdated -= OnTradeSliderValueUpdated;
            _gameHints.Mask.HoleAreaClicked -= OnTradeMaskHoleAreaClicked;

            // If the pop comes during the slider step, its raycaster switch and animation are
            // turned off before the hints are hidden.
            if (_gameHints.Arrow.IsSliderAnimationActive)
            {
                _gameHints.Mask.SwitchRaycaster(false);
                _gameHints.Arrow.HideSliderAnimation();
            }
            _gameHints.Mask.Hide();
            _gameHints.Arrow.Hide();
            _gameHints = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();
            // Fetched before the tutorial starts, because later steps subscribe to its slider and
            // read its slider and trade button.
            _subBehavior = _stateBehaviour.GetMarketDialogExchangeBehaviour();
            StartCoroutine(ShowTutorial());
        }

        protected override void OnActivate(bool firstActivate)
        {
            base.OnActivate(firstActivate);
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
            _gameHints = this.ResolveDependency<IGameHintService>();
        }

        private System.Collections.IEnumerator ShowTutorial()
        {
            // The boost panel hides at once, but the first hint waits until the dialog's appear
            // animation has finished.
            _stateBehaviour.HideBoostPanelInTutorial();
            var endOfFrame = new WaitForEndOfFrame();
            while (!_stateBehaviour.IsAppearAnimationFinished)
            {
                yield return endOfFrame;
            }

            var clickArea = _stateBehaviour.GetClickAreaForResource(_targetResource);
            // With no click area for the target resource, no hint is shown and the later steps
            // never start.
            if (clickArea != null)
            {
                _gameHints.Mask.Show(clickArea, 55f);
                _gameHints.Arrow.Show(clickArea.gameObject.GetComponent<RectTransform>(), HintArrowAnchorId.Top);
                _gameHints.Mask.HoleAreaClicked += OnResourceMaskHoleAreaClicked;
            }
        }

        private void OnResourceMaskHoleAreaClicked(object sender, EventArgs e)
        {
            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics(_analyticsMonitor.ScreenNameSelectResource);
            _gameHints.Mask.HoleAreaClicked -= OnResourceMaskHoleAreaClicked;
            _subBehavior.SliderValueUpdated += OnTradeSliderValueUpdated;

            Slider tradeValueSlider = _subBehavior.GetTradeValueSlider();
            var rect = tradeValueSlider.GetComponent<RectTransform>();
            // The raycaster is on for the slider step and goes off again when the slider reaches
            // its maximum or the state pops.
            _gameHints.Mask.SwitchRaycaster(true);
            _gameHints.Mask.Show(rect, 55f, false);
            _gameHints.Arrow.ShowSliderAnimation(rect);
        }

        private void OnTradeSliderValueUpdated(float sliderValue, float sliderMaxValue)
        {
            // The step moves on only when the slider is exactly at its maximum, such as 10 of 10;
            // any lower value keeps the slider hint.
            if (sliderValue == sliderMaxValue)
            {
                _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics(_analyticsMonitor.ScreenNameSelectResourceValue);
                _gameHints.Mask.SwitchRaycaster(false);
                _gameHints.Arrow.HideSliderAnimation();
                _subBehavior.SliderValueUpdated -= OnTradeSliderValueUpdated;

                var tradeButton = _subBehavior.GetTradeButton();
                var buttonRect = tradeButton.transform.GetComponent<RectTransform>();
                _gameHints.Mask.Show(tradeButton, 100f);
                _gameHints.Mask.HoleAreaClicked += OnTradeMaskHoleAreaClicked;
                _gameHints.Arrow.Show(buttonRect, HintArrowAnchorId.Top);
            }
        }

        private void OnTradeMaskHoleAreaClicked(object sender, EventArgs e)
        {
            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics(_analyticsMonitor.ScreenNameClickTradeButton);
            _gameHints.Mask.HoleAreaClicked -= OnTradeMaskHoleAreaClicked;
            // The mask is shown with no hole and the arrow is hidden until the coroutine below
            // points at the back button.
            _gameHints.Mask.ShowEmpty();
            _gameHints.Arrow.Hide();
            StartCoroutine(ShowArrowAboveBackButton());
        }

        private System.Collections.IEnumerator ShowArrowAboveBackButton()
        {
            // Checks every frame until the target resource count is nonzero and no wait popup is
            // open.
            while (GameInfo.Instance.RealmStats.Resources[_targetResource] == 0 || _waitPopup != null)
            {
                yield return null;
            }

            var backButton = _stateBehaviour.BackButton;
            _gameHints.Mask.Show(backButton, 100f);
            _gameHints.Arrow.Show(backButton.transform.GetComponent<RectTransform>(), HintArrowAnchorId.Top);
        }
    }
}
