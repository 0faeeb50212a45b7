/*
 * Builds one row of the blacksmith list for a single unit type. The row shows the name, the next
 * level and the armor preview, then either the upgrade cost and time or the reason the upgrade is
 * blocked. Initialize stores the unit type and redraws at once, and Unity's Update redraws every
 * frame after that. All game data comes through the parent dialog: GameInfo, Resources,
 * CurrentTask and MaxUpgradeLevel. OnClicked hands the unit type back to that dialog, which passes
 * it to its state to open the unit info dialog.
 */
using PrineFen.Foundation.Unity;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class BlacksmithContentElementBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Serialized reference to the owning dialog, set on the prefab; every read and click goes
        /// through it, so it must be assigned before Initialize runs.
        /// </summary>
        [SerializeField]
        private BlacksmithDialogBehaviour _parent;
        [Header("Unit info")]
        [SerializeField]
        private Button _mainButton;
        [SerializeField]
        private Text _nameText;
        [SerializeField]
        private Text _levelText;
        [SerializeField]
        private Image _preview;
        [Header("Upgrade data")]
        [SerializeField]
        private GameObject _resourceRoot;
        /// <summary>
        /// Fixed pool of price slots, filled in order from the upgrade's base price.
        /// </summary>
        [SerializeField]
        private ResourceValueBehaviour[] _resourceBehaviours;
        [SerializeField]
        private GameObject _upgradeTimeGo;
        [SerializeField]
        private Text _upgradeTimeText;
        [Header("Hider")]
        [SerializeField]
        private GameObject _hiderRoot;
        [SerializeField]
        private Text _hiderInfoText;

        private UnitTypeId _unitType;

        public void Initialize(UnitTypeId unitTypeId)
        {
            _unitType = unitTypeId;
            // Draws immediately so a freshly instantiated row never shows prefab defaults for one
            // frame.
            Update();
        }

        public void OnClicked()
        {
            _parent.OnUpgradeClicked(_unitType);
        }

        private void OnDestroy()
        { }

        private void Update()
        {
            GameInfo gameInfo = _parent.GameInfo;
            int currentLevel = gameInfo.Player.Realm.GetUnitTypeLevel(_unitType);
            // The next level is capped at the rule maximum: current 3 with max 5 gives 4, while
            // current 5 with max 5 gives 5, which makes alreadyUpgradedToMax true below.
            int nextLevel = Mathf.Min(currentLevel + 1, gameInfo.Rules.GetUnitMaxLevel(_unitType));
            int requiredBlacksmithLevel = gameInfo.Rules.GetUnitMinBlacksmithLevel(_unitType, nextLevel);
            IGameResources gameResources = _parent.Resources;

            _nameText.text = MessageHelpers.GetUnitLocalizedDescription(_unitType).Name;
            _levelText.text = nextLevel.ToString();
            // Name, level and preview are refreshed even when the row is blocked, so a maxed unit
            // shows its top level and armor.
            _preview.sprite = gameResources.GetUnitArmorImage(_unitType, nextLevel);

            UnitUpgrade currentTask = _parent.CurrentTask;
            bool alreadyUpgradedToMax = currentLevel >= nextLevel;
            // MaxUpgradeLevel is the blacksmith building's own level (0 without a building), so
            // the unit's requirement for its next level is checked against it.
            bool blacksmithLevelTooLow = requiredBlacksmithLevel > _parent.MaxUpgradeLevel;
            // Only an unfinished UnitUpgrade for this same unit type blocks the row; a task for
            // another unit does not.
            bool upgradeInProgress = currentTask != null && currentTask.UnitType == _unitType && !currentTask.IsFinished;
            bool buttonEnabled = !alreadyUpgradedToMax && !blacksmithLevelTooLow && !upgradeInProgress;
            // The hider and the cost/time blocks are mutually exclusive and both follow
            // buttonEnabled.
            _hiderRoot.SetActive(!buttonEnabled);
            _upgradeTimeGo.SetActive(buttonEnabled);
            _resourceRoot.SetActive(buttonEnabled);
            _mainButton.interactable = buttonEnabled;
            if (buttonEnabled)
            {
                FillResourcesValues(gameInfo, nextLevel, gameResources);
            }
            else if (alreadyUpgradedToMax)
            {
                _hiderInfoText.text = "unit_upgrade.unit_max_level".Localized();
            }
            else if (blacksmithLevelTooLow)
            {
                _hiderInfoText.text = string.Format("unit_upgrade.upgrade_blacksmith".Localized(), requiredBlacksmithLevel);
            }
            else if (upgradeInProgress)
            {
                _hiderInfoText.text = "unit_upgrade.updatde_in_progras".Localized();
            }
        }

        /// <summary>
        /// Compares each base-price entry against the realm's current stock. Each slot is marked as
        /// enough or not enough and gets the resource icon.
        /// </summary>
        private void FillResourcesValues(GameInfo gameInfo, int nextLevel, IGameResources gameResources)
        {
            ResourceArray resources = gameInfo.RealmStats.Resources;
            UpgradeCosts upgradeCosts = gameInfo.Rules.GetUnitUpgradeCosts(_unitType, nextLevel);
            ResourceArray basePriceResources = upgradeCosts.Price.BasePrice;
            for (int i = 0; i < _resourceBehaviours.Length; i++)
            {
                // Slots past the number of price entries are hidden. If the price has more entries
                // than there are slots, the extra entries are not shown.
                if (i >= basePriceResources.Count)
                {
                    _resourceBehaviours[i].Root.SetActive(false);
                    continue;
                }
                ResourceValue req = basePriceResources[i];
                bool isEnough = resources[req.Type] >= req.Value;
                _resourceBehaviours[i].SetValue(req.Value, isEnough);
                _resourceBehaviours[i].Icon.sprite = gameResources.GetResourceIcon(req.Type);
                _resourceBehaviours[i].Root.SetActive(true);
            }
            // UpgradeTime is in seconds and is turned into a localized duration.
            _upgradeTimeText.text = MessageHelpers.GetLocalizedTimeSpan(TimeSpan.FromSeconds(upgradeCosts.UpgradeTime));
        }
    }
}
