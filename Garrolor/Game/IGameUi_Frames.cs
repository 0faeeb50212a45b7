/*
 * Factory for UI elements placed over the map. Each creator takes a Transform anchor to attach to.
 * Most return a frame handle for the caller to drive. The loot methods and ShowDissapearTextFrame
 * return nothing.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>
    /// Contains methods that are used to create the new UI elements on the map.
    /// </summary>
    public interface IGameUi_Frames
    {
        bool Enabled { get; set; }

        Button FirstBattleFrameButton { get; }

        IUnityUiFrameCapital CreateCapitalTileMenuFrame(IUserInfo user, IReadOnlyList<Sprite> emblems, Transform anchor, float buildingRoofOffsetY);

        IUiSimpleTextFrame CreateSimpleTextFrame(Transform anchor, Vector3 offset);

        IUiUnitGroupFrame CreateUnitGroupFrame(Transform anchor);

        void CreateLootToHud(Transform anchor, IGameResources gameResources, RewardInfo rewards);

        void CreateLootOnMap(Transform anchor, IGameResources gameResources, RewardInfo rewards);

        /// <summary>
        /// Returns the frame so the caller can keep controlling it, while ShowDissapearTextFrame
        /// takes the same inputs and keeps no handle.
        /// </summary>
        IUiSimpleTextFrame CreateDissapearTextFrame(Transform anchor, string text, Color color);

        void ShowDissapearTextFrame(Transform anchor, string text, Color color);

        IUiBuildingFrame CreateBuildingTaskProgressFrame(Transform anchor, float offsetY);

        /// <summary>
        /// Takes the battle itself plus a second anchor besides the first.
        /// </summary>
        IUnityUiFrame CreateAutoBattleUiFrame(UnitBattle unitBattle, Transform anchor, Transform secondAnchor);

        IUiRealmBuffFrame CreateRealmBuffFrame(RealmBuffInfo buffInfo, Transform anchor);
    }
}
