/*
 * Builds the choose-resource dialog from the game state for one tile: for each deposit on the
 * tile's type that the building can collect, it fills the next row with that resource's stock,
 * income and lock status. Clicks from rows are forwarded unchanged to the owning
 * ChooseResourceState, which rebuilds the dialog through Initialize.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class ChooseResourceDialogBehaviour : GarrolorBehaviour<ChooseResourceState>
    {
        #region Variables Declaration

        [SerializeField]
        private Text _captionText;

        [SerializeField]
        private MoveUIAnimation _moveAnimation;

        [SerializeField]
        private ChooseResourceContentBehaviour[] _resourcesToChoose;

        #endregion Variables Declaration

        #region public methods

        public void Initialize(GameInfo gameInfo, TileInfo tile)
        {
            var rules = gameInfo.Rules;
            var userRealm = gameInfo.Player.Realm;
            var realmStats = gameInfo.RealmStats;

            var building = tile.Building;
            var tileDeposits = rules.GetTileDeposits(tile.Type);
            var storage = realmStats.GetStorage(tile.Position);

            var canCollectResources = realmStats.CanCollectResources(storage);
            // Rows are filled consecutively, so deposits the building cannot collect leave no gap;
            // _resourcesToChoose needs at least as many entries as collectable deposits, and rows
            // past the last filled one are not touched here.
            int activeIndex = 0;

            for (var i = 0; i < tileDeposits.Length; ++i)
            {
                var isLocked = false;
                var isEnabled = false;
                var resource = new ResourceValue();
                var resourceType = tileDeposits[i];

                int unlockLevel, incomeSchemaToUnlock;

                if (rules.TryGetBuildingLevelToCollectResource(building.Type, resourceType,
                    out unlockLevel, out incomeSchemaToUnlock))
                {
                    // Locked rows show the income at their unlock level: building level 2 with
                    // unlock level 4 reads the schema at level 4, while a level 5 building uses 5.
                    int level = Mathf.Max(building.Level, unlockLevel);

                    var incomes = rules.GetBuildingLevelIncomeSchema(userRealm, building.Type,
                        level, incomeSchemaToUnlock);

                    isLocked = unlockLevel > building.Level;
                    // A row is enabled when its income schema is the one the building currently
                    // uses.
                    isEnabled = incomeSchemaToUnlock == building.IncomeSchemaIndex;
                    resource.Type = resourceType;
                    resource.Value = storage[resourceType];
                    _resourcesToChoose[activeIndex].Initialize(this, ParentState.GameResources, resource,
                        incomeSchemaToUnlock, incomes[resourceType],
                        isEnabled, isLocked, canCollectResources, unlockLevel);

                    activeIndex++;
                }
            }
        }

        public void OnCollectButtonClicked(ResourceTypeId resourceType)
        {
            ParentState.CollectResources(resourceType);
        }

        public void OnChooseButtonClicked(int incomeSchema)
        {
            ParentState.ChooseColletableResource(incomeSchema);
        }

        [Tutorial]
        public Button GetClickArea()
        {
            // Always the second row's choose button, whatever resource was assigned to it.
            return _resourcesToChoose[1].ChooseButton;
        }

        #endregion public methods

        #region MonoBehaviour methods

        private void Awake()
        {
            _captionText.text = "choose_resource_state.caption".Localized().ToUpper();
        }

        #endregion MonoBehaviour methods
    }
}
