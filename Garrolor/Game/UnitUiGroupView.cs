/*
 * Shows one unit group as a list row: localized army name, a hero or unit icon, the unit count and
 * a garrison marker, all refreshed in OnUpdate. LateUpdate runs every frame and shows either the
 * time left on the group's task with an icon for the task kind, or an idle icon. A click asks the
 * owning manager to focus the camera on the group and raises a static event.
 */
using System;
using JetBrains.Annotations;
using PrineFen.Foundation;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game {
    public class UnitUiGroupView : UnitView {
        /// <summary>
        /// Row height that UnitUiGroupViewManager uses when it sizes the list container.
        /// </summary>
        public const float Heigth = 215f;
        
        [Header("General Info")]
        [SerializeField] private Image _groupImage;
        [SerializeField] private Text _armyName;
        [SerializeField] private Text _armyCount;

        [SerializeField]
        [Header("Task")]
        private GameObject _taskInfoRoot;
        [SerializeField] private Text _taskTimeCounter;
        [SerializeField] private GameObject _attackIcon;
        [SerializeField] private GameObject _mergeIcon;
        [SerializeField] private GameObject _moveIcon;
        [SerializeField] private GameObject _captureIcon;
        [SerializeField] private GameObject _idleIcon;
        [SerializeField] private GameObject _garrisonIcon;

        private GameInfo _gameInfo;
        private IGameResources _gameResources;

        /// <summary>
        /// Static, so one subscription receives clicks from every row.
        /// </summary>
        public static event Action<ButtonClickId> ButtonClickEvent;

        public void Initialize(GameInfo gameInfo, IGameResources gameResources) {
            _gameResources = gameResources;
            _gameInfo = gameInfo;
        }

        public void OnClick() {
            // Casts ViewManager, so the view has to be managed by a UnitUiGroupViewManager.
            var viewManager = (UnitUiGroupViewManager) ViewManager;
            viewManager.MoveCameraToGroup(Model);
            
            if (ButtonClickEvent != null) {
                ButtonClickEvent(ButtonClickId.Default);
            }
        }

        protected override void OnUpdate() {
            var group = Model;

            _armyName.text = MessageHelpers.GetLocalizedArmyName(group);
            
            Sprite sprite = null;

            // A hero-led group shows its hero icon. Otherwise the game rules pick a unit from the
            // group for the player's realm, and that unit's icon is shown at the realm's level for
            // its type.
            if (group.Hero != null) {
                var heroTypeId = group.Hero.Type;
                sprite = _gameResources.GetHeroIcon(heroTypeId);
            }
            else {
                var theCoolestUnitInGroup = _gameInfo.Rules.GetTheCoolestUnitInGroup(_gameInfo.Player.Realm, group);
                var unitTypeLevel = _gameInfo.Player.Realm.GetUnitTypeLevel(theCoolestUnitInGroup);
                sprite = _gameResources.GetUnitIcon(theCoolestUnitInGroup, unitTypeLevel);
            }
            
            // A null sprite keeps whatever image was shown before.
            if (sprite != null) {
                _groupImage.sprite = sprite;
            }
            
            _garrisonIcon.SetActive(group.Status == UnitStatusId.Garrisoned);
            _armyCount.text = group.Count.ToString();
        }
        
        private void LateUpdate() {
            var gameGroup = Model;
            if (gameGroup != null && gameGroup.IsTaskAssigned) {
                var task = gameGroup.Task;
                // Remaining seconds are the estimated time minus the elapsed time.
                var ts = TimeSpan.FromSeconds(task.EstimatedTime - task.ElapsedTime);
                _taskInfoRoot.SetActive(true);
                _idleIcon.SetActive(false);
                // Each task icon turns on only for its matching task type, so a task of another
                // type shows none of them while the idle icon stays hidden.
                _moveIcon.SetActive(task is UnitRoute);
                _mergeIcon.SetActive(task is UnitMerge);
                _attackIcon.SetActive(task is UnitBattle);
                _captureIcon.SetActive(task is UnitCapture);
                _taskTimeCounter.text = MessageHelpers.GetFormattedTimeSpan(ts);
            }
            else {
                _taskInfoRoot.SetActive(false);
                _idleIcon.SetActive(true);
            }
        }
    }
}
