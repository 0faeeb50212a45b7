namespace Garrolor.Game
{
    /// <summary>
    /// 物品类型编号
    /// </summary>
    public enum PropTypeId {
        /// <summary>
        /// Zero value, so default(PropTypeId) and unset fields read as Tile.
        /// </summary>
        Tile = 0,
        Building = 1,
    }
}
