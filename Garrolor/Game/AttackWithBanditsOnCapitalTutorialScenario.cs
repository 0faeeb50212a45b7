/*
 * Runs the tutorial step in which a bandit group attacks the palace. The camera centres on the
 * palace, a battle is created or reused, and the auto-battle view opens once the battle's
 * preparation ends. Closing that view opens the level-up dialog, and closing the dialog finishes
 * the step. Control moves through events rather than one coroutine: the Battles ObjectAdded event,
 * then a polling coroutine, then StateManager.StatePopped, then the base class's level-up
 * callback. Each handler unsubscribes itself once it fires, and Dispose removes all of them again
 * and unlocks the map.
 */
using System;
using System.Collections;

using UnityEngine;

using PrineFen.Foundation;
using PrineFen.Foundation.Unity;


namespace Garrolor.Game
{
    internal class AttackWithBanditsOnCapitalTutorialScenario : TutorialScenarioBase
    {
        private GameInfo _gameInfo;
        private UnitGroup _bandits;
        private ITileBuilding _palace;

        #region Public Interface
        
        public AttackWithBanditsOnCapitalTutorialScenario() { }
        
        /// <summary>
        /// Must be called before Play, which reads these three fields and the help tools set by the
        /// base Initialize.
        /// </summary>
        internal void Initialize(ITutorialHelpTools helpTools, UnitGroup bandits, ITileBuilding palace, GameInfo gameInfo)
        {
            base.Initialize(helpTools);
            _bandits = bandits;
            _palace = palace;
            _gameInfo = gameInfo;
        }

        public override void Play()
        {
            _helpTools.MapNavigationTools.MoveCameraOnTile(_palace.Position, 0.5f);
            _helpTools.LockMapMovement();
            _hints.TapWaiter.Show();
            // If the bandits already have a task, it is cast to a battle and waited on directly.
            // Otherwise a battle command is sent, and the step waits for the new battle to appear
            // in the task manager.
            if(_bandits.IsTaskAssigned == false)
            {
                _gameCommands.Tutorial.CreateBattle(_bandits.Id, _palace.Position);
                _gameInfo.TaskManager.Battles.ObjectAdded += OnBattleAdded;
            }
            else
            {
                StartCoroutine(WaitUntillBattleStarts(_bandits.Task as UnitBattle));
            }
        }
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                
                _gameInfo.TaskManager.Battles.ObjectAdded -= OnBattleAdded;
                _helpTools.UnlockMapMovement();
                AppTools.StateManager.StatePopped -= OnBattleDialogPoped;
            }
            base.Dispose(disposing);
        }
        #endregion //Public Interface

        /// <summary>
        /// Treats the first battle added after the command as the bandits' battle without checking
        /// its group, and unsubscribes so that later battles are ignored.
        /// </summary>
        void OnBattleAdded(object sender, RemoteObjectEventArgs<UnitBattle> e)
        {
            
            _gameInfo.TaskManager.Battles.ObjectAdded -= OnBattleAdded;
            StartCoroutine(WaitUntillBattleStarts(e.Object));
        }

        IEnumerator WaitUntillBattleStarts(UnitBattle unitBattle)
        {
            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_3_garrison_battle_1");
            // Polls once per frame. The extra one-second wait after preparation ends comes before
            // the view opens.
            while (unitBattle.PreparationEnded == false)
            {
                
                yield return null;
            }
            yield return new WaitForSeconds(1);
            _helpTools.OpenAutoBattleView(unitBattle);
            _hints.TapWaiter.Hide();
            AppTools.StateManager.StatePopped += OnBattleDialogPoped;
        }

        #region Private
        
        private void OnBattleDialogPoped(object sender, StateManagerEventArgs e)
        {
            // Reacts only when the tutorial auto-battle state leaves the stack; a push of that
            // state is ignored.
            if(e.State is GameAutoBattleStateWithTutorial && e.OpType != PdaStackOperationId.Push)
            {
                AppTools.StateManager.StatePopped -= OnBattleDialogPoped;
                ShowLevelUpDialog(_gameInfo.Player.Level.Level);
            }
        }
        protected override void OnLevelUpDialogClosed()
        {
            Finish();
        }
        #endregion //Private
    }
}
