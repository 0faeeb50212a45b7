/*
 * Altar substate that shows one hero's details and battle stats; on back it returns to
 * HeroStoreSubstate, passing the same resources, tile, completed set and the store index it
 * received as an int argument.
 */
using PrineFen.Foundation;
using Garrolor.Game.StarterKit;
using Garrolor.Game.StarterKit.V2;

namespace Garrolor.Game
{
    public class HeroInfoSubstate : AltarSubstateBase<HeroInfoSubstateBehaviour>
    {
        #region Private fields
        /// <summary>
        /// Stays -1 unless an int argument was pushed; it is handed back to the store substate
        /// unchanged.
        /// </summary>
        private int _currentStoreIndex = -1;
        #endregion
        #region Substate implementation
        protected override void OnPush(object[] args)
        {
            base.OnPush(args);
            foreach(object arg in args)
            {
                if(arg is int)
                {
                    _currentStoreIndex = (int)arg;
                }
            }
            // Runs after base.OnPush has parsed the shared arguments, since UpdateView needs the
            // hero item and tile.
            UpdateView();
        }

        protected override void OnPop()
        {
            base.OnPop();
            // Rows added by UpdateHeroInfo are cleared here so the next push does not add
            // duplicates.
            SubstateBehaviour.ClearCharacteristics();
            SubstateBehaviour.ShowHireButton(false);
        }
        #endregion

        /// <summary>
        /// Adds four stat rows (damage, damage reduction, health, speed) on top of the base hero
        /// info; each call appends new rows.
        /// </summary>
        protected override void UpdateHeroInfo()
        {
            base.UpdateHeroInfo();
            BattleStats stats = HeroItem.Stats;
            AddCharacteristic(BattleStatId.DamagePerTurn, stats.AttackStrength);
            AddCharacteristic(BattleStatId.DamageReductionPerTurn, stats.DefenseStrength);
            AddCharacteristic(BattleStatId.HealthPoints, stats.Health);
            AddCharacteristic(BattleStatId.Speed, stats.Speed);
        }
        
        protected override void OnBackButtonClicked()
        {
            StateManager.SetState<HeroStoreSubstate>(GameResources, Tile, CompletedElements, _currentStoreIndex);
        }
        
        #region Private methods

        private void AddCharacteristic(BattleStatId type, int value)
        {
            SubstateBehaviour.AddCharacterstic(GameResources.GetUnitStatIcon(type), MessageHelpers.GetLocalizedUnitStat(type), value);
        }
        #endregion
    }
}
