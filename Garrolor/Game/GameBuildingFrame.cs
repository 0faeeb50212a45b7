/*
 * Shows a progress status above a tile for the task running on it: a slider, the remaining time,
 * and an icon for the task kind. Initialize stores a vertical offset, and OnUpdateFrame keeps the
 * status frame that far above the anchor. UpdateFrame is called with the current task, or with
 * null, to refresh what is shown. A null task hides the frame, and so does a stronghold
 * construction.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation.Unity;
using Animation = PrineFen.Foundation.Unity.Animation;


namespace Garrolor.Game
{
    class GameBuildingFrame : UnityUiFrame, IUiBuildingFrame
    {
        [SerializeField]
        private GameObject _statusFrame;

        [SerializeField]
        private Slider _progressSlider;

        [SerializeField]
        private Text _progressTimeText;

        [SerializeField]
        private GameObject _buildingProgresIcon;

        [SerializeField]
        private GameObject _roadProgresIcon;

        [SerializeField]
        private GameObject _spawnProgressIcon;

        [SerializeField]
        private GameObject _realmUpgradeProgressIcon;

        [SerializeField]
        private GameObject _embassyUpgradeProgressIcon;

        [SerializeField]
        private GameObject _blacksmithUpgradeProgressIcon;

        private float _offsetY;

        public void Initialize(GameUiController uiManager, Transform parent, Transform anchor, float offsetY)
        {
            Initialize(uiManager, parent, anchor);
            _offsetY = offsetY;
        }
        
        protected override void OnUpdateFrame(Transform anchorTransform)
        {
            // For example, an anchor at y=1 with an offset of 2.5 puts the status frame at y=3.5.
            Vector3 pos = anchorTransform.position + Vector3.up * _offsetY;

            if (_statusFrame != null)
            {
                SetAnchorPosition(_statusFrame.transform, pos);
            }
        }

        public void UpdateFrame(Task task)
        {
            bool isVisible = task != null;
            // The `as` cast yields null for any other task type, so isStronghold is false for
            // them.
            bool isStronghold = (task as TileBuildingConstruction) != null && (task as TileBuildingConstruction).BuildingType == TileBuildingId.Stronghold;

            _statusFrame.SetActive(isVisible && !isStronghold);
            if (isVisible)
            {
                // Remaining seconds are the estimate minus the elapsed time; for example, 120 and
                // 45 give 75 seconds, which is then formatted as a localized time span.
                var estimatedTime = task.EstimatedTime - task.ElapsedTime;
                var timeString = MessageHelpers.GetLocalizedTimeSpan(TimeSpan.FromSeconds(estimatedTime));
                _progressSlider.value = task.Progress;
                _progressTimeText.text = timeString;

                // Each icon is set on its own from the task's type, so the icons never need to be
                // reset in order; unit and hero spawns share one icon.
                _roadProgresIcon.SetActive(task is TileRoadsConstruction);
                _buildingProgresIcon.SetActive(task is TileBuildingConstruction);
                _spawnProgressIcon.SetActive(task is UnitSpawn || task is HeroSpawn);
                _blacksmithUpgradeProgressIcon.SetActive(task is UnitUpgrade);
                // For a realm upgrade, the building type chooses between the embassy icon and the
                // general realm icon. Any other task turns both off, so an icon from an earlier
                // task does not linger.
                if (task is RealmUpgrade)
                {
                    var realmUpgrade = task as RealmUpgrade;
                    if (realmUpgrade.Building.Type == TileBuildingId.Embassy)
                    {
                        _embassyUpgradeProgressIcon.SetActive(true);
                        _realmUpgradeProgressIcon.SetActive(false);
                    }
                    else
                    {
                        _embassyUpgradeProgressIcon.SetActive(false);
                        _realmUpgradeProgressIcon.SetActive(true);
                    }
                }
                else
                {
                    _embassyUpgradeProgressIcon.SetActive(false);
                    _realmUpgradeProgressIcon.SetActive(false);
                }
            }
        }
    }
}
