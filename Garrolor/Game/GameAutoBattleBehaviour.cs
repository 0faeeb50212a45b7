/*
 * The auto battle view that GameAutoBattleState hands to GameBattleRoot.InitializeAutoBattle as
 * its scene object manager. The battle reads its roots from here and creates unit frames through
 * the frame manager. It also pushes scores, buildings, the wall and tile building health into the
 * two player panels. Initialize must run first, because it stores the game info that
 * ShowBattleResult needs and hides the result. The result is shown once per Initialize. After that
 * the view closes by itself when the close button is hidden.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    // View of the auto battle: the battle field roots, the players' panels and the unit frames.
    public class GameAutoBattleBehaviour : GarrolorBehaviour<GameAutoBattleState>, IAutoBattleSceneObjectManager
    {
        /// <summary>
        /// The widgets of one side of the screen; the left and right panels are the same type and
        /// are filled by the same helpers.
        /// </summary>
        [Serializable]
        private class PlayerPanel
        {
            public Image Avatar;
            public Text Name;
            public Text Level;
            public GameObject AttackerMark;
            public Slider Score;
            public Text[] Buildings;
            public Slider TileBuildingHealth;
        }

        [SerializeField]
        [Header("Battle field")]
        private Transform _mapPlane;

        [SerializeField]
        private Transform _unitsRoot;

        [SerializeField]
        private Transform _effectsRoot;

        [SerializeField]
        [Header("Ui")]
        private AutoBattleUiFrameManager _frameManager;

        [SerializeField]
        private PlayerPanel _leftPlayer;

        [SerializeField]
        private PlayerPanel _rightPlayer;

        [SerializeField]
        [Header("Wall")]
        private GameObject _leftWall;

        [SerializeField]
        private GameObject _rightWall;

        [SerializeField]
        private Slider _wallHealth;

        [SerializeField]
        [Header("Result")]
        private GameAutoBattleResultBehaviour _battleResult;

        [SerializeField]
        [Header("Buttons")]
        private Button _closeButton;

        private GameInfo _gameInfo;
        private IGameResources _gameResources;
        private bool _isResultShown;

        /// <summary>
        /// Resets the once-only result flag so a fresh battle can show its result again.
        /// </summary>
        public void Initialize(GameInfo gameInfo, IGameResources gameResources)
        {
            _gameInfo = gameInfo;
            _gameResources = gameResources;
            _isResultShown = false;
            _battleResult.gameObject.SetActive(false);
        }

        public void EnableCloseButton(bool isEnabled)
        {
            _closeButton.gameObject.SetActive(isEnabled);
        }

        #region IAutoBattleSceneObjectManager

        public Transform MapPlane
        {
            get { return _mapPlane; }
        }

        public Transform UnitsRoot
        {
            get { return _unitsRoot; }
        }

        public Transform EffectsRoot
        {
            get { return _effectsRoot; }
        }

        public IUiAutoBattleUnitFrame CreateUnitFrame(Transform anchor, bool leftSide)
        {
            return _frameManager.CreateUnitFrame(anchor, leftSide);
        }

        public void SetLeftPlayerInfo(Sprite avatar, string name, int level, bool isAttacker)
        {
            SetPlayerInfo(_leftPlayer, avatar, name, level, isAttacker);
        }

        public void SetRightPlayerInfo(Sprite avatar, string name, int level, bool isAttacker)
        {
            SetPlayerInfo(_rightPlayer, avatar, name, level, isAttacker);
        }

        public void SetLeftPlayerScore(float score)
        {
            _leftPlayer.Score.value = score;
        }

        public void SetRightPlayerScore(float score)
        {
            _rightPlayer.Score.value = score;
        }

        public void UpdateLeftPlayerBuildings(int[] buildingsData)
        {
            UpdateBuildings(_leftPlayer, buildingsData);
        }

        public void UpdateRightPlayerBuildings(int[] buildingsData)
        {
            UpdateBuildings(_rightPlayer, buildingsData);
        }

        public void UpdateLeftPlayerTileBuilding(int health)
        {
            UpdateTileBuilding(_leftPlayer, health);
        }

        public void UpdateRightPlayerTileBuilding(int health)
        {
            UpdateTileBuilding(_rightPlayer, health);
        }

        /// <summary>
        /// Only the owner's side of the wall is shown, and the slider takes health as a percent, so
        /// 75 gives 0.75. With no wall all three objects are hidden, though the slider value is
        /// still set.
        /// </summary>
        public void UpdateWall(bool isWallPresent, bool isWallBelongsToLeftPlayer, int wallHealth)
        {
            _leftWall.SetActive(isWallPresent && isWallBelongsToLeftPlayer);
            _rightWall.SetActive(isWallPresent && !isWallBelongsToLeftPlayer);
            _wallHealth.gameObject.SetActive(isWallPresent);
            _wallHealth.value = wallHealth / (float)100;
        }

        public void ShowBattleResult(UnitBattle battle)
        {
            // Later calls are ignored until Initialize runs again.
            if (_isResultShown)
            {
                return;
            }

            _isResultShown = true;

            // The player attacked if their id matches the battle's attacker, and they won if their
            // side's win status came. Any other status shows defeat.
            bool isPlayerAttacker = _gameInfo.Player.Id == GameHelpers.GetAttackerUserId(battle);
            BattleResultStatusId status = battle.ResultStatus;
            bool hasPlayerWon = (status == BattleResultStatusId.AttackerWon && isPlayerAttacker)
                                || (status == BattleResultStatusId.DefenderWon && !isPlayerAttacker);

            _battleResult.gameObject.SetActive(true);
            // Rewards are never filled here, because the last argument turns them off.
            _battleResult.Initialize(_gameInfo, _gameResources, battle.Result, hasPlayerWon, isPlayerAttacker, false);
            StartCoroutine(PlayResultAndClose(hasPlayerWon));
        }

        // A view without its close button (the tutorial's) closes once its result has been shown.
        private IEnumerator PlayResultAndClose(bool hasPlayerWon)
        {
            yield return _battleResult.PlayResultAnimation(hasPlayerWon, false);
            if (!_closeButton.gameObject.activeSelf)
            {
                OnClose();
            }
        }

        #endregion IAutoBattleSceneObjectManager

        private void Start()
        {
            // The close button runs both OnButtonClick and OnClose, in that order.
            _closeButton.onClick.AddListener(OnButtonClick);
            _closeButton.onClick.AddListener(OnClose);
        }

        private void OnDestroy()
        {
            // Drops the listeners added in Start.
            _closeButton.onClick.RemoveAllListeners();
        }

        private static void SetPlayerInfo(PlayerPanel panel, Sprite avatar, string name, int level, bool isAttacker)
        {
            panel.Avatar.sprite = avatar;
            panel.Name.text = name;
            panel.Level.text = level.ToString();
            panel.AttackerMark.SetActive(isAttacker);
        }

        /// <summary>
        /// Shows one text per building value, in order, and hides the rest. Values beyond the
        /// panel's texts are dropped, and null hides them all. With four texts and data [3, 1], the
        /// first two read 3 and 1 and the others are hidden.
        /// </summary>
        private static void UpdateBuildings(PlayerPanel panel, int[] buildingsData)
        {
            int count = buildingsData != null ? buildingsData.Length : 0;
            for (int i = 0; i < panel.Buildings.Length; i++)
            {
                Text buildingText = panel.Buildings[i];
                buildingText.gameObject.SetActive(i < count);
                if (i < count)
                {
                    buildingText.text = buildingsData[i].ToString();
                }
            }
        }

        private static void UpdateTileBuilding(PlayerPanel panel, int health)
        {
            // Hidden at zero or less; health is a percent, so 40 fills the slider to 0.4.
            panel.TileBuildingHealth.gameObject.SetActive(health > 0);
            panel.TileBuildingHealth.value = health / (float)100;
        }
    }
}
