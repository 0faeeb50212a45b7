/*
 * Builds and refreshes the daily quest dialog. UpdateView walks the quest collection: the first
 * time a quest id is seen it creates one DailyQuestView for it, later calls refresh that view, and
 * then the gold reward and completed/total counts go to the total progress view. Each new view
 * gets an icon and an icon scale chosen by quest type and is parented under the quests root.
 * Per-quest take clicks pass from each view through OnQuestTakeClicked to
 * TakeRewardForQuestClicked, while the take-all event subscribes straight onto the total progress
 * view.
 */
using System;
using System.Collections.Generic;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;


namespace Garrolor.Game
{
    public class DailyQuestDialogBehaviour : GarrolorBehaviour<DailyQuestDialog>
    {
        [SerializeField, Header("Quests")]
        private Transform _questsRoot;
        [SerializeField]
        private DailyQuestView _dailyQuestViewPrefab;
        [Header("Total Progress"), SerializeField]
        private DailyQuestTotalProgressView _totalProgressView;

        [Header("Localization"), SerializeField]
        private Text _captionText;

        [SerializeField, Header("Quest Icons ans icons size")]
        private Sprite _defeatBandits;
        [SerializeField]
        private float _defeatBanditsScale;
        [SerializeField]
        private Sprite _collectBonuses;
        [SerializeField]
        private float _collectBonusesScale;
        [SerializeField]
        private Sprite _buildUnits;
        [SerializeField]
        private float _buildUnitsScale;
        [SerializeField]
        private Sprite _moveArmy;
        [SerializeField]
        private float _moveArmyScale;
        [SerializeField]
        private Sprite _attackEnemy;
        [SerializeField]
        private float _attackEnemyScale;
        [SerializeField]
        private Sprite _diplomacy;
        [SerializeField]
        private float _diplomacyScale;

        /// <summary>
        /// Backing delegate for TakeRewardForQuestClicked; OnDestroy clears it so subscribers are
        /// released along with the dialog.
        /// </summary>
        private EventHandler<DataEventArgs<IDailyQuestInstance>> _takeRewardForQuestClicked;

        /// <summary>
        /// Views keyed by quest Id, so repeated UpdateView calls reuse a view instead of
        /// instantiating a duplicate; the capacity of 4 only sizes the table.
        /// </summary>
        private Dictionary<int, DailyQuestView> _views = new Dictionary<int, DailyQuestView>(4);

        public event EventHandler<DataEventArgs<IDailyQuestInstance>> TakeRewardForQuestClicked
        {
            add { _takeRewardForQuestClicked += value; }
            remove { _takeRewardForQuestClicked -= value; }
        }

        /// <summary>
        /// There is no backing field here: handlers are added and removed directly on the total
        /// progress view, so the sender they receive is that view, not this dialog.
        /// </summary>
        public event EventHandler TakeRewardForAllQuestsClicked
        {
            add { _totalProgressView.TakeClicked += value; }
            remove { _totalProgressView.TakeClicked -= value; }
        }

        public void UpdateView(IDailyQuestCollection dailyQuests, IGameResources gameResources)
        {
            // The overall reward shown is the gold entry of dailyQuests.Rewards, drawn with the
            // gold icon.
            const ResourceTypeId rewardResource = ResourceTypeId.Gold;

            foreach (var quest in dailyQuests)
            {
                AddOrUpdateView(quest, gameResources);
            }

            _totalProgressView.UpdateView(
                gameResources.GetResourceIcon(rewardResource),
                dailyQuests.Rewards[rewardResource],
                dailyQuests.CompletedQuests,
                dailyQuests.Count);
        }

        public void PlayLootAnimation(IHudCounters hudCounters)
        {
        }

        private void Awake()
        {
            _captionText.text = "daily_quests.caption".Localized().ToUpper();
        }

        private void OnDestroy()
        {
            // Handlers are detached so no view keeps a reference to this dialog through its
            // TakeClicked event.
            foreach (var view in _views.Values)
            {
                view.TakeClicked -= OnQuestTakeClicked;
            }

            _views.Clear();
            _views = null;

            _takeRewardForQuestClicked = null;
        }

        private void AddOrUpdateView(IDailyQuestInstance questInfo, IGameResources gameResources)
        {
            DailyQuestView view;

            // A known id only refreshes its view; a new id first creates, registers and wires a
            // view, and either way UpdateView redraws it from the quest model.
            if (_views.ContainsKey(questInfo.Id))
            {
                view = _views[questInfo.Id];
            }
            else
            {
                view = CreateView(questInfo, gameResources);
            }

            view.UpdateView();
        }

        private DailyQuestView CreateView(IDailyQuestInstance questInfo, IGameResources gameResources)
        {
            // Icon and scale go into Initialize before the view is parented with
            // worldPositionStays false, so it keeps its prefab local transform under the quests
            // root rather than its world placement.
            DailyQuestView view = Instantiate(_dailyQuestViewPrefab);

            Sprite questIcon = GetQuestIcon(questInfo, gameResources);
            float questIconScale = GetQuestIconScale(questInfo);

            view.Initialize(questInfo, gameResources, questIcon, questIconScale);
            view.transform.SetParent(_questsRoot, false);
            view.gameObject.SetActive(true);
            view.TakeClicked += OnQuestTakeClicked;

            _views.Add(questInfo.Id, view);
            return view;
        }

        private void OnQuestTakeClicked(object sender, DataEventArgs<IDailyQuestInstance> e)
        {
            // The sender passed on is the stored view for the quest id, not the original sender;
            // the lookup throws if that quest has no entry in _views.
            if (_takeRewardForQuestClicked != null)
                _takeRewardForQuestClicked(_views[e.Value.Id], e);
        }

        private Sprite GetQuestIcon(IDailyQuestInstance questInfo, IGameResources gameResources)
        {
            switch (questInfo.Type)
            {
                case DailyQuestTypeId.DefeatBandits:
                    return _defeatBandits;
                case DailyQuestTypeId.CollectResources:
                    // Resource quests carry the resource name in QuestArgument and show that
                    // resource's icon instead of a serialized sprite.
                    return GetResourceIcon(questInfo.QuestArgument, gameResources);
                case DailyQuestTypeId.CollectBonuses:
                    return _collectBonuses;
                case DailyQuestTypeId.BuildUnits:
                    return _buildUnits;
                case DailyQuestTypeId.MoveArmy:
                    return _moveArmy;
                case DailyQuestTypeId.AttackEnemy:
                    return _attackEnemy;
                case DailyQuestTypeId.Diplomacy:
                    return _diplomacy;
            }

            // Quest types not listed get no icon.
            return null;
        }

        private float GetQuestIconScale(IDailyQuestInstance questInfo)
        {
            switch (questInfo.Type)
            {
                case DailyQuestTypeId.DefeatBandits:
                    return _defeatBanditsScale;
                case DailyQuestTypeId.CollectBonuses:
                    return _collectBonusesScale;
                case DailyQuestTypeId.BuildUnits:
                    return _buildUnitsScale;
                case DailyQuestTypeId.MoveArmy:
                    return _moveArmyScale;
                case DailyQuestTypeId.AttackEnemy:
                    return _attackEnemyScale;
                case DailyQuestTypeId.Diplomacy:
                    return _diplomacyScale;
            }

            // Types without a scale field, CollectResources among them, keep the prefab icon size:
            // a CollectResources quest returns 1f, so Initialize multiplies sizeDelta by 1.
            return 1f;
        }

        private Sprite GetResourceIcon(string questArgument, IGameResources gameResources)
        {
            try
            {
                var resourceType = EnumHelper.Parse<ResourceTypeId>(questArgument);
                return gameResources.GetResourceIcon(resourceType);
            }
            catch
            {
                // Any exception from parsing or the icon lookup is caught and logged as a warning
                // with the raw argument, and the gold icon is returned so the view still gets a
                // sprite.
                Debug.LogWarningFormat("Unknown quest argument:{0}", questArgument);
                return gameResources.GetResourceIcon(ResourceTypeId.Gold);
            }
        }
    }
}
