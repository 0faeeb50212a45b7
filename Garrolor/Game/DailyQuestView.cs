/*
 * Displays one daily quest: its icon, localized description, progress, rewards and take button,
 * all redrawn from the quest model by UpdateView. Initialize must run first, since it stores the
 * model and resource source that UpdateView reads; it also sets the icon sprite and scales the
 * icon. Pressing take raises TakeClicked with the model as event data.
 */
using System;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;


namespace Garrolor.Game
{
    public class DailyQuestView : MonoBehaviour, ILootFrameCreator, IMvcView<IDailyQuestInstance>
    {
        [SerializeField, Header("Content")]
        private GameObject _rewardsRoot;
        [SerializeField]
        private RatingRewardsBehaviour _rewardsPanel;
        [SerializeField]
        private Text _progressText;
        [SerializeField]
        private Text _completeText;
        [SerializeField]
        private Text _description;
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Button _takeButon;
        [SerializeField]
        private GameLootFrame _lootFrame;
        [SerializeField]
        private Canvas _canvas;

        [Header("Localization"), SerializeField]
        private Text _takeButtonText;
        [SerializeField]
        private Text _rewardText;


        private EventHandler<DataEventArgs<IDailyQuestInstance>> _takeClicked;

        private IDailyQuestInstance _model;
        private IGameResources _gameResources;

        public event EventHandler<DataEventArgs<IDailyQuestInstance>> TakeClicked
        {
            add { _takeClicked += value; }
            remove { _takeClicked -= value; }
        }

        internal void Initialize(IDailyQuestInstance questInfo, IGameResources gameResources, Sprite icon,
            float iconScale)
        {
            _model = questInfo;
            _gameResources = gameResources;
            _icon.sprite = icon;
            // sizeDelta is multiplied, not set, so the result depends on the prefab size and
            // repeated calls compound: 100×80 with scale 1.2 becomes 120×96.
            _icon.rectTransform.sizeDelta = 
                new Vector2(_icon.rectTransform.sizeDelta.x * iconScale, _icon.rectTransform.sizeDelta.y * iconScale);
        }

        #region IMvcView

        /// <summary>
        /// Maps the view interface's Enabled onto the component's own enabled flag.
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        #endregion

        #region Implementation of IMvcView<IDailyQuestInstance>

        public IDailyQuestInstance Model
        {
            get { return _model; }
        }

        #endregion

        public void UpdateView()
        {
            // Progress counts as reached only with a positive target: 5 of 5 is complete, while a
            // target of 0 never is, whatever the current value.
            bool isComplete = _model.CurrentProgress >= _model.TargetProgress && _model.TargetProgress > 0;

            string progresFormat =
                isComplete ? "daily_quests.quest_progress_complete".Localized() : "daily_quests.quest_progress".Localized();

            // Reward entries are cleared on every update and re-added below only while IsCompleted
            // is false, so repeated updates don't duplicate them.
            _rewardsPanel.Clear();

            // Take is enabled once progress is reached while IsCompleted is still false; once
            // IsCompleted is set, the button, progress text and rewards are hidden and the
            // complete text is shown.
            _takeButon.interactable = isComplete && !_model.IsCompleted;
            _takeButon.gameObject.SetActive(!_model.IsCompleted);
            _progressText.gameObject.SetActive(!_model.IsCompleted);
            _completeText.gameObject.SetActive(_model.IsCompleted);

            if (!_model.IsCompleted) {
                ResourceArray resourceArray = _model.Rewards;

                for (int i = 0; i < resourceArray.Count; i++) {
                    ResourceValue rewardResource = resourceArray[i];
                    _rewardsPanel.AddReward(_gameResources.GetResourceIcon(rewardResource.Type),
                        rewardResource.Value.ToString());
                }
            }

            _rewardsRoot.SetActive(!_model.IsCompleted);
            // The localized format receives current progress as {0} and target as {1}.
            _progressText.text = string.Format(progresFormat, _model.CurrentProgress, _model.TargetProgress);

            // The variable holds the localized format text, not a key; an unlisted type leaves it
            // empty, so the description ends up blank.
            string descriptionKey = string.Empty;

            switch (_model.Type)
            {
                case DailyQuestTypeId.AttackEnemy:
                    descriptionKey = "dailyquesttype.attackenemy".Localized();
                    break;
                case DailyQuestTypeId.BuildUnits:
                    descriptionKey = "dailyquesttype.buildunits".Localized();
                    break;
                case DailyQuestTypeId.CollectBonuses:
                    descriptionKey = "dailyquesttype.collectbonuses".Localized();
                    break;
                case DailyQuestTypeId.CollectResources:
                    descriptionKey = "dailyquesttype.collectresources".Localized();
                    break;
                case DailyQuestTypeId.DefeatBandits:
                    descriptionKey = "dailyquesttype.defeatbandits".Localized();
                    break;
                case DailyQuestTypeId.Diplomacy:
                    descriptionKey = "dailyquesttype.diplomacy".Localized();
                    break;
                case DailyQuestTypeId.MoveArmy:
                    descriptionKey = "dailyquesttype.movearmy".Localized();
                    break;
                default:
                    descriptionKey = string.Empty;
                    break;
            }

            // Target progress fills {0} of the description format.
            _description.text = string.Format(descriptionKey, _model.TargetProgress);
        }

        public GameLootFrame Create()
        {
            var lootFrame = Instantiate(_lootFrame);

            lootFrame.transform.SetParent(_takeButon.transform, false);
            // The frame is positioned at the take button, then moved under the canvas while
            // keeping its world position.
            lootFrame.transform.SetParent(_canvas.transform, true);
            lootFrame.gameObject.SetActive(true);

            return lootFrame;
        }

        private void Awake()
        {
            _takeButon.onClick.AddListener(OnTakeClicked);
            _canvas = GetComponentInParent<Canvas>();

            _takeButtonText.text = "buttons.take".Localized().ToUpper();
            _rewardText.text = "daily_quests.rewards_text".Localized();
            _completeText.text = "daily_quests.complete".Localized();
        }

        private void OnDestroy()
        {
            _takeButon.onClick.RemoveAllListeners();

            _takeClicked = null;
        }

        private void OnTakeClicked()
        {
            // The event data carries the model set in Initialize, and the sender is this view.
            if (_takeClicked != null)
                _takeClicked(this, new DataEventArgs<IDailyQuestInstance>(_model));
        }
    }
}
