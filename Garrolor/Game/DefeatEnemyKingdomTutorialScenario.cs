/*
 * Runs the closing tutorial of the world: the king tells the player to destroy the enemy capital,
 * the scenario waits until that capital tile loses its building, then the king says goodbye and
 * the world is finished. If the capital is already gone when Play runs, the goodbye comes at once.
 * A user setting keyed by DestoryHimMessageShown records that the first message was tapped, so
 * later plays skip it until the flag is cleared here on finish or by
 * AttackWithEnemyOnTileTutorialScenario. Play also turns on the whole HUD, map objects and
 * notifications for the player.
 */
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game {
	/// <summary>
	/// Tutorial about destroying enemy kingdom.
	/// </summary>
	class DefeatEnemyKingdomTutorialScenario : TutorialScenarioBase, IAllowAllHudTutorialScenario {
		/// <summary>
		/// Key in the persistent user settings; public so AttackWithEnemyOnTileTutorialScenario can
		/// remove it as well.
		/// </summary>
		public const string DestoryHimMessageShown = "Tutorial.DestroyHimMessageShown";
		
		GameInfo _gameInfo;
		TileInfo _enemyCapitalTile;
		
		/// <summary>
		/// Create object.
		/// </summary>
		public DefeatEnemyKingdomTutorialScenario() {
		}

		internal void Initialize(ITutorialHelpTools helpTools, TileInfo enemyCapitalTile, GameInfo gameInfo) {
			base.Initialize(helpTools);
			
			_enemyCapitalTile = enemyCapitalTile;
			_gameInfo = gameInfo;
		}
		
        /// <summary>
        /// Starts scenario.
        /// </summary>
        public override void Play() {
			// A missing tile or a tile without a building counts as the enemy kingdom already
			// destroyed.
			if(_enemyCapitalTile == null || _enemyCapitalTile.Building == null) {
				SayLastWords();
			}
			else if(!AppTools.UserSettings.HasValue(DestoryHimMessageShown)) {
				_hints.CharacterHint.Show(HintCharacterId.King, "tutorial.scenario.third.king_say_kill_enemy".Localized());
				_hints.TapWaiter.Show();
				_hints.TapWaiter.Tap += OnFirstMessageShown;
			}
			
			// Subscribed on every path, so a capital destroyed while the first message is up is
			// still detected.
			_gameInfo.Map.ObjectChanged += OnTileChanged;
			
			// Opens the full HUD, map objects and notifications instead of the restricted tutorial
			// interface.
			_helpTools.GameUi.SetDisplayMode(UiDisplayMode.All);
			_helpTools.MapObjectsManager.Enabled = true;
			_helpTools.GameUi.Notifications.Enabled = true;
		}

		protected override void Dispose(bool disposing) {
			if(disposing) {
				_hints.TapWaiter.Tap -= OnFirstMessageShown;
				_gameInfo.Map.ObjectChanged -= OnTileChanged;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Stores the flag before hiding the hint, so replaying the scenario does not repeat this
		/// message.
		/// </summary>
		void OnFirstMessageShown(object sender, System.EventArgs e) {
			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_2_free_1");
			AppTools.UserSettings.SetValue(DestoryHimMessageShown, true);
			_hints.TapWaiter.Tap -= OnFirstMessageShown;
			_hints.TapWaiter.Hide();
			_hints.CharacterHint.HideAsync();
		}

		void OnTileChanged(object sender, RemoteObjectEventArgs<TileInfo> e) {
			// Matches the changed tile by Id and treats a null building as the capital having been
			// destroyed; detaching right away keeps the goodbye from being queued twice.
			if(_enemyCapitalTile != null && e.Object.Id == _enemyCapitalTile.Id && e.Object.Building == null) {
				_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_2_free_2");
				_gameInfo.Map.ObjectChanged -= OnTileChanged;
				StartCoroutine(WaitForMapStateActiveAndFinish());
			}
		}
		
		IEnumerator WaitForMapStateActiveAndFinish() {
			// Waits frame by frame for the map state, so the goodbye hint appears on the map.
			while(!(AppTools.StateManager.ActiveState is GameMapState)) {
				yield return null;
			}
			SayLastWords();
		}
		
		void SayLastWords() {
			_hints.CharacterHint.Show(HintCharacterId.King, "tutorial.scenario.third.king_say_goodbye".Localized());
			_hints.TapWaiter.Show();
			_hints.TapWaiter.Tap += OnLastMessageShown;
		}

		/// <summary>
		/// Clears the flag so a new run of this tutorial starts again with the kill-the-enemy
		/// message, then ends the world for the King hero type.
		/// </summary>
		void OnLastMessageShown(object sender, System.EventArgs e) {
			_analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_2_finish");
			_hints.TapWaiter.Tap -= OnLastMessageShown;
			_hints.TapWaiter.Hide();
			_hints.CharacterHint.HideAsync();
			AppTools.UserSettings.RemoveValue(DestoryHimMessageShown);
			
			FinishWorld(HeroTypeId.King, "Tutorial_world_2_win");
		}
	}
}
