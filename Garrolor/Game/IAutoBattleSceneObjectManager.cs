/*
 * Contract for the scene side of an auto battle: the transforms that views parent into, creation
 * of per-group UI frames, and setters for each side's player info, score, buildings, tile building
 * health, the wall and the final result.
 */
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    public interface IAutoBattleSceneObjectManager
    {
        Transform MapPlane { get; }
        Transform UnitsRoot { get; }
        Transform EffectsRoot { get; }

        /// <summary>
        /// Group views call this once, with their own transform as the anchor and the group's side
        /// flag.
        /// </summary>
        IUiAutoBattleUnitFrame CreateUnitFrame(Transform anchor, bool leftSide);

        void SetLeftPlayerInfo(Sprite avatar, string name, int level, bool isAttacker);
        void SetRightPlayerInfo(Sprite avatar, string name, int level, bool isAttacker);

        void SetLeftPlayerScore(float score);
        void SetRightPlayerScore(float score);

        void UpdateLeftPlayerBuildings(int[] buildingsData);
        void UpdateRightPlayerBuildings(int[] buildingsData);

        void UpdateLeftPlayerTileBuilding(int health);
        void UpdateRightPlayerTileBuilding(int health);

        void UpdateWall(bool isWallPresent, bool isWallBelongsToLeftPlayer, int wallHealth);

        void ShowBattleResult(UnitBattle battle);
    }
}
