/*
 * Fills the read-only world information dialog. Static labels are localized once in Start, while
 * Initialize and UpdateInfo copy a WorldInfo into the name, level range, duration, player count,
 * description, goal and image fields. Reward rows are forwarded to a RatingRewardsBehaviour panel.
 * The remaining time is set separately through UpdateTimeToEnd, which WorldInfoDialogState calls
 * every frame.
 */
using System;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class WorldInfoDialogBehaviour : GarrolorBehaviour<WorldInfoDialogState>
    {
        #region private fields

        [SerializeField]
        [Header("Root")]
        private GameObject _rootGo;

        [SerializeField]
        [Header("Static text")]
        private Text _rewardsText;
        [SerializeField]
        private Text _goalText;

        [SerializeField]
        [Header("Content")]
        private Text _worldName;
        [SerializeField]
        private Text _playersLevel;
        [SerializeField]
        private Text _worldTime;
        [SerializeField]
        private Text _timeToEnd;
        [SerializeField]
        private Text _playersNumber;
        [SerializeField]
        private Text _description;
        [SerializeField]
        private Text _goalContentText;
        [SerializeField]
        private Image _worldImage;
        [SerializeField]
        private RatingRewardsBehaviour _rewardsPanel;
        #endregion

        #region public methods

        public void Initialize(WorldInfo worldInfo, Sprite icon)
        {
            UpdateInfo(worldInfo, icon);

            // The root is activated only after every text and the image have been filled.
            _rootGo.SetActive(true);
        }

        public void AddReward(Sprite icon, string amountText)
        {
            _rewardsPanel.AddReward(icon, amountText);
        }

        public void UpdateTimeToEnd(String timeToEnd)
        {
            _timeToEnd.text = String.Format("main_menu.world_info.time_to_end".Localized().ToUpper(),
                timeToEnd);
        }

        public void UpdateInfo(WorldInfo worldInfo, Sprite icon)
        {
            // DurationTime is taken as seconds; for example, 90000 becomes one day and one hour
            // before localization.
            TimeSpan worldTime = TimeSpan.FromSeconds(worldInfo.DurationTime);
            String worldTimeLocalized = MessageHelpers.GetLocalizedTimeSpan(worldTime);

            _worldImage.sprite = icon;
            _worldName.text = worldInfo.Name;
            _playersLevel.text = string.Format("main_menu.world_info.player_levels".Localized(),
                worldInfo.MinPlayerLevel, worldInfo.MaxPlayerLevel);
            _worldTime.text = string.Format("main_menu.world_info.world_time".Localized(), worldTimeLocalized);
            _description.text = worldInfo.Description;
            _goalContentText.text = worldInfo.WinConditionsDescription;
            // The count is first formatted as Value/MaxValue, for example "12/50", and then
            // inserted into the localized template.
            _playersNumber.text = string.Format("main_menu.world_info.plyers_number".Localized(),
                string.Format("{0}/{1}", worldInfo.PlayersCount.Value, worldInfo.PlayersCount.MaxValue)
            );
        }

        #endregion
        #region Behaviour messages

        private void Start()
        {
            _rewardsText.text = "main_menu.world_info.rewards".Localized();
            _goalText.text = "main_menu.world_info.goal".Localized();
        }
        #endregion
    }
}
