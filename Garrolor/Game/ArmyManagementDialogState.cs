/*
 * Dialog state that holds the unit group shown by the army dialog, and closes itself when that
 * group is removed from the game's unit manager. OnPush takes its three inputs from the arguments
 * and OnPop releases them; the removal handler stays attached between those two calls.
 */
using System;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
	public class ArmyManagementDialogState : GarrolorState
	{
		private UnitGroup _unitGroup;
		private GameInfo _gameInfo;
		private IGameAppTools _gameAppTools;

		public UnitGroup UnitGroup { get { return _unitGroup; } }

		public IGameAppTools GameAppTools { get { return _gameAppTools; } }

		public override StatePresentationModeId PresentationMode {get {return StatePresentationModeId.Dialog;}}

		protected override void OnPush(params object[] args) {
			base.OnPush(args);
			// Arguments are matched by type in any order, and a later argument of the same type
			// replaces an earlier one.
			foreach (var arg in args) {
				if (arg is UnitGroup) _unitGroup = (UnitGroup)arg;
				else if (arg is GameInfo) _gameInfo = (GameInfo)arg;
				else if (arg is IGameAppTools) _gameAppTools = (IGameAppTools)arg;
			}
			if (_unitGroup == null || _gameInfo == null || _gameAppTools == null) {
				throw new Exception("UnitGroup, GameInfo and IGameAppTools are expected as state arguments");
			}
			_gameInfo.UnitManager.Groups.ObjectRemoved += OnGroupRemoved;
		}

		protected override void OnPop() {
			base.OnPop();
			// Unsubscribing reads _gameInfo, so it has to happen before the fields are cleared.
			_gameInfo.UnitManager.Groups.ObjectRemoved -= OnGroupRemoved;
			_unitGroup = null;
			_gameInfo = null;
			_gameAppTools = null;
		}

		private void OnGroupRemoved(object sender, RemoteObjectEventArgs<UnitGroup> e) {
			// Close the dialog if the army is gone.
			if (_unitGroup != null && e.Object.Id == _unitGroup.Id) {
				Exit();
			}
		}
	}
}
