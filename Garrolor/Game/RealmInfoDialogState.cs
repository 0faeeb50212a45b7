/*
 * Hosts the realm upgrade popup. OnPush collects the tile, the command interface and the upgrade
 * id; OnLevelLoaded hands them to RealmInfoDialogBehaviour and starts watching for building
 * removal; OnPop stops watching. An upgrade click issues the command for the next level and closes
 * the popup, unless a task is already running on the tile or its building.
 */
using System;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
	public class RealmInfoDialogState : GarrolorState
	{
		IGameCommands _gameCommands;

		GameInfo _gameInfo;
		TileInfo _tile;
		RealmUpgradeId _realmId;

		public void OnUpgradeClicked()
		{
			// Checked again at click time because a task may have started after the dialog was
			// filled.
			if (!_tile.IsTaskAssigned && !_tile.Building.IsTaskAssigned)
			{
				int nextLevel = GameInfo.Instance.Player.Realm.GetRealmUpgradeLevel(_realmId, _tile.Building) + 1;
				_gameCommands.Realm.Upgrade(_tile, _realmId, nextLevel);
			}
			else 
			{
				AppTools.MessageBox("exit.text".Localized(), "exit.title", PopupMessageTypeId.Ok);
				return;
			}

			Exit();
		}

		public sealed override StatePresentationModeId PresentationMode
		{
			get
			{
				return StatePresentationModeId.Popup;
			}
		}

		protected sealed override string GetLevelName()
		{
			return "RealmInfoDialog";
		}

		protected override void OnPush(object[] args)
		{
			base.OnPush(args);

			foreach (object o in args)
			{
				if (o is TileInfo)
				{
					_tile = o as TileInfo;
				}
				if (o is IGameCommands)
				{
					_gameCommands = o as IGameCommands;
				}
				// Boxed enum value; unlike the tile and commands it is not checked, so it keeps
				// its default if none is passed.
				if (o is RealmUpgradeId)
				{
					_realmId = (RealmUpgradeId)o;
				}
			}

			if (_gameCommands == null)
				throw new Exception("IGameCommands is expected as state argument");

			if (_tile == null)
				throw new Exception("TileInfo is expected as state argument");

			_gameInfo = GameInfo.Instance;
		}

		protected override void OnPop()
		{
			base.OnPop();

			_gameInfo.Map.Buildings.ObjectRemoved -= OnBuildingRemoved;

			_gameInfo = null;
			_gameCommands = null;
			_tile = null;
		}

		protected override void OnLevelLoaded()
		{
			base.OnLevelLoaded();

			var behaviour = ContentManager.GetComponent<RealmInfoDialogBehaviour>();
			behaviour.Initialize(_realmId, _tile, _gameInfo);

			_gameInfo.Map.Buildings.ObjectRemoved += OnBuildingRemoved;
		}

		void OnBuildingRemoved(object sender, RemoteObjectEventArgs<ITileBuilding> e)
		{
			// Closes the popup when the building on this dialog's tile is removed.
			if (_tile != null && _tile.Position == e.Object.Position)
			{
				Exit();
			}
		}
	}
}
