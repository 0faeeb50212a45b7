/*
 * Declares the app-level actions the map can request: dialogs for tiles, users and buildings, unit
 * and battle views, chat, mail, store and attack confirmation, plus access to camera navigation
 * helpers.
 */
using System;
using PrineFen.Foundation;

namespace Garrolor.Game
{
	public interface IGameAppTools
	{
		IMapNavigationTools MapNavigationTools { get; }

		void OpenUserInfoDialog(IUserInfo userInfo);

		void OpenStrongholdDiplomacyDialog(IUserInfo userInfo);
		
		void OpenAutoBattleView(UnitBattle unitBattle);

		void OpenDestroyBuildingDialog(TileInfo tile);

		void OpenCancelRoadDialog(TileInfo tile);

		void OpenBuildingInfoDialog(TileInfo tile, TileBuildingId buildingId, bool isInfoOnly);

		void OpenCreateNewBuildingDialog(TileInfo tile);

		void OpenChooseResourceDialog(TileInfo tile);

		void OpenTrainUnitDialog(TileInfo tile);

		void OpenHeroRespawnDialog(TileInfo tile);

		void OpenUpgradeRoadsDialog(TileInfo tile);

		void OpenRealmUpgradeDialog(TileInfo tile);

		void OpenMarketDialog(TileInfo tile);

		void OpenTileInfoDialog(TileInfo tile);

		void OpenGarrisonDialog(TileInfo tile);
		
		void OpenStorageDialog(TileInfo tile);
		
		void OpenBlacksmithDialog(TileInfo tile);

		void OpenPrivateChat(int userId);
		
		void OpenMapSignsDialog(TileInfo tile);

		void OpenDiplomacyDialog(TileInfo tile);

		void ShowArmyManagementDialog(UnitGroup unitGroup);

		void OpenMailbox(int tabToOpen = 0);
		void OpenStore();

		/// <summary>
		/// Takes the attacking group, the target tile and a callback to run once the attack is
		/// confirmed.
		/// </summary>
		void AskForAttack(UnitGroup group, TileId targetPosition, Action onConfirmed);
	}
}
