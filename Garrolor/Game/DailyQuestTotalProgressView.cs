/*
 * Shows overall daily quest progress and the shared reward, and raises TakeClicked when its take
 * button is pressed. UpdateView sets the button, texts and reward from the counts passed in; the
 * first call snaps the slider and later calls animate it from its current value. Create spawns a
 * loot frame placed over the take button but parented to the enclosing canvas.
 */
using System;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;


namespace Garrolor.Game
{
    public class DailyQuestTotalProgressView : MonoBehaviour, ILootFrameCreator
    {
        [SerializeField, Header("Content")]
        private ResourceValueBehaviour _reward;
        [SerializeField]
        private Text _progressText;
        [SerializeField]
        private Button _takeButon;
        [SerializeField]
        private Slider _progressSlider;
        [SerializeField]
        private SliderUiAnimation _sliderAnimation;
        [SerializeField]
        private Text _completeText;
        [SerializeField]
        private GameLootFrame _lootFrame;
        [SerializeField]
        private Canvas _canvas;

        [Header("Localization"), SerializeField]
        private Text _takeButtonText;
        [SerializeField]
        private Text _rewardText;

        private EventHandler _takeClicked;

        private bool _isInitialized;

        public event EventHandler TakeClicked
        {
            add { _takeClicked += value; }
            remove { _takeClicked -= value; }
        }

        internal void UpdateView(Sprite rewardicon, int rewadValue, int completedQuests, int totalQuests)
        {
            // The button is clickable only when every quest is done and a reward remains. With 3
            // of 4 done and reward 100 it is visible but disabled; with reward 0 it is hidden and
            // the complete text shows instead.
            _takeButon.interactable = completedQuests == totalQuests && rewadValue > 0;
            _progressText.text = string.Format("{0}/{1}", completedQuests, totalQuests);
            _reward.SetValue(rewadValue, true);
            _reward.Icon.sprite = rewardicon;
            _takeButon.gameObject.SetActive(rewadValue > 0);
            _completeText.gameObject.SetActive(rewadValue == 0);
            _reward.Root.SetActive(rewadValue > 0);

            float currentProgress = (float) completedQuests/totalQuests;

            // The first call sets the slider directly; later calls animate from its present value
            // to the new ratio, e.g. from 0.5 to 0.75 when completed goes from 2 to 3 of 4.
            if (!_isInitialized) {
                _isInitialized = true;
                _progressSlider.value = currentProgress;
            }
            else {
                _sliderAnimation.Initialize(_progressSlider.value, currentProgress);
                _sliderAnimation.Play();
            }
        }

        public GameLootFrame Create()
        {
            var lootFrame = Instantiate(_lootFrame);

            // Parenting to the button with worldPositionStays false places the frame relative to
            // the button; reparenting to the canvas with true keeps that position while moving it
            // out of the button's hierarchy.
            lootFrame.transform.SetParent(_takeButon.transform, false);
            lootFrame.transform.SetParent(_canvas.transform, true);
            lootFrame.gameObject.SetActive(true);

            return lootFrame;
        }

        private void Awake()
        {
            _takeButon.onClick.AddListener(OnTakeClicked);

            // The canvas found among the parents replaces whatever was assigned in the inspector.
            _canvas = GetComponentInParent<Canvas>();

            _takeButtonText.text = "buttons.take".Localized().ToUpper();
            _rewardText.text = "daily_quests.global_reward_description".Localized();
            _completeText.text = "daily_quests.complete".Localized();
        }

        private void OnDestroy()
        {
            _takeButon.onClick.RemoveAllListeners();

            _takeClicked = null;
        }

        private void OnTakeClicked()
        {
            if (_takeClicked != null)
                _takeClicked(this, EventArgs.Empty);
        }
    }
}
