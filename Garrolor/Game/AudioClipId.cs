/*
 * Identifies the sound effects and background tracks the game plays, covering battles, UI clicks,
 * notifications, building types and group actions.
 */
namespace Garrolor.Game
{
    public enum AudioClipId
    {
        Battle,
        LevelUp,
        BackgroundGame,
        BackgroundMenu,
        ButtonClick,
        ButtonCollect,
        ButtonTrade,
        Notification,
        NotificationBattleWin,
        NotificationBattleLose,
        GroupBattleStart,
        BuildingAltar,
        BuildingBarrack,
        BuildingBlacksmith,
        BuildingEmbassy,
        BuildingFarm,
        BuildingGarrison,
        BuildingMarket,
        BuildingMine,
        BuildingPalace,
        BuildingSawmill,
        BuildingStorage,
        BuildingTower,
        UpgradeFinish,
        BuildStart,
        BuildDestroy,
        OpenWindow,
        CloseWindow,
        GroupCapture,
        GroupMarch,
        GroupMerge,
        GroupSelect,
        SelectTile,
        ResourceBoxOpened,

        // Other versions' names.
        SelectAlliedGroup = GroupSelect,
        /// <summary>
        /// SelectAlliedGroup and SelectEnemyGroup share GroupSelect's value, so the three cannot be
        /// told apart at runtime, and ToString may return any of the three names.
        /// </summary>
        SelectEnemyGroup = GroupSelect,
    }
}
