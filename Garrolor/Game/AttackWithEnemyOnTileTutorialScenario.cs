/*
 * Walks the player through a fight in which an enemy group attacks one of the player's tiles,
 * choosing a path from the enemy group's state when Play runs. A group on a movement task is
 * followed by the camera and then given a battle. A group with another task only has its target
 * watched. An idle group one tile away gets a battle at once. In any other case the scenario goes
 * straight to the closing step. Play locks map movement and listens for battles being removed;
 * after a removal it waits for the map state and shows the level-up dialog, and closing that
 * dialog finishes the scenario.
 */
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game {
	/// <summary>
	/// Tutorial about combat.
	/// </summary>
	class AttackWithEnemyOnTileTutorialScenario : TutorialScenarioBase, ITileSelectionTutorialScenario {
		GameInfo _gameInfo;
		UnitGroup _enemyGroup;
		/// <summary>
		/// Player tile the enemy fights over; both the camera target and the position passed when a
		/// battle is created.
		/// </summary>
		TileInfo _attackTarget;
		TileId _entrancePivot;
		
		/// <summary>
		/// Create object.
		/// </summary>
		public AttackWithEnemyOnTileTutorialScenario() {
		}

		/// <summary>
		/// Must run before Play, because Play, the coroutines and Dispose all dereference these
		/// fields.
		/// </summary>
		internal void Initialize(ITutorialHelpTools helpTools, UnitGroup enemyGroup, TileInfo attackTarget, GameInfo gameInfo) {
			base.Initialize(helpTools);

			_enemyGroup = enemyGroup;
			_attackTarget = attackTarget;
			_gameInfo = gameInfo;
		}
		
		#region ITileSelectionTutorialScenario Members
		
		/// <summary>
		/// Returns TileId.Invalid, so this scenario reports no tile for the player to select.
		/// </summary>
		public TileId TargetTilePosition {
			get {return TileId.Invalid;}
		}

		#endregion
        
        /// <summary>
        /// Starts scenario.
        /// </summary>
        public override void Play() {
			// Stays locked for the scenario's whole life; Dispose is where it is unlocked.
			_helpTools.LockMapMovement();
			
			// A group that already has a task is in motion or in a fight, so no new battle is
			// created for it here.
			if(_enemyGroup.IsTaskAssigned) {
				if(_enemyGroup.Task.Type == UnitTaskTypeId.Movement) {
					StartCoroutine(FollowGroup());
				}
				else {
					StartCoroutine(WatchBattle());
				}
                // Clears the flag that DefeatEnemyKingdomTutorialScenario reads, so its first king
                // message is shown again the next time that scenario plays.
                AppTools.UserSettings.RemoveValue(DefeatEnemyKingdomTutorialScenario.DestoryHimMessageShown);
			}
			else if(TileHelpers.GetTileDistance(_enemyGroup.Position, _attackTarget.Position) == 1) {
				StartBattle();
			}
			else {
				// With no task and no adjacent target there is nothing to watch, so the scenario
				// moves on to the level-up step.
				StartCoroutine(WaitForMapStateActiveAndFinish());
			}
			
			// Subscribed after every branch; the handler does not check which battle was removed,
			// so any removal from the collection ends this step.
			_gameInfo.TaskManager.Battles.ObjectRemoved += this.BattleFinished;
		}

		/// <summary>
		/// Fires once the dialog shown by WaitForMapStateActiveAndFinish is closed, which is the
		/// only place this scenario calls Finish.
		/// </summary>
		protected override void OnLevelUpDialogClosed() {
			Finish();
		}

		protected override void Dispose(bool disposing) {
			if(disposing) {
				// Unsubscribes again in case no battle was removed before disposal; removing a
				// handler that is no longer attached has no effect.
				_gameInfo.TaskManager.Battles.ObjectRemoved -= this.BattleFinished;
				_helpTools.UnlockMapMovement();
			}

			base.Dispose(disposing);
		}
		
		IEnumerator FollowGroup() {
			// Waits for the base class coroutine that follows the group, then starts the battle.
			yield return FollowGroup(_enemyGroup);
			StartBattle();
		}
		
		IEnumerator WatchBattle() {
			yield return _helpTools.MapNavigationTools.MoveCameraOnTile(_attackTarget.Position, 0.5f);
		}
		
		void StartBattle() {
			// Creates a battle only for an idle group, so a group that picked up a task meanwhile
			// is not given a second one; the camera moves either way.
			if(!_enemyGroup.IsTaskAssigned) {
				_gameCommands.Tutorial.CreateBattle(_enemyGroup.Id, _attackTarget.Position);
			}
			StartCoroutine(WatchBattle());
		}

		void BattleFinished(object sender, RemoteObjectEventArgs<UnitBattle> e) {
			// Detaches first so a later battle removal cannot start a second finishing coroutine.
			_gameInfo.TaskManager.Battles.ObjectRemoved -= BattleFinished;
			StartCoroutine(WaitForMapStateActiveAndFinish());
            // Uses the injected analytics object when present, otherwise resolves one from the
            // dependency container.
            var gameEvents = _analyticsGameEvents ?? this.ResolveDependency<IGameEvents>();
            gameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_2_battle");
		}

		IEnumerator WaitForMapStateActiveAndFinish() {
			// Polls once per frame until the active state is a GameMapState, so the level-up
			// dialog opens only on the map.
			while(!(AppTools.StateManager.ActiveState is GameMapState)) {
				yield return null;
			}
			ShowLevelUpDialog(_gameInfo.Player.Level.Level);
		}
	}
}
