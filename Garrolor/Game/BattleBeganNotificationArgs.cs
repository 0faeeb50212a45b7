using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    /// <summary>
    /// Class contains information about battle that has just began.
    /// </summary>
    public sealed class BattleBeganNotificationArgs : PositionableNotificationArgs
    {
        public BattleBeganNotificationArgs(TileId position, bool isPlayerAttacker)
            : base("notifications.player_attacked".Localized(), position)
        {
            // The base text assumes the player was attacked; an attacking player gets the
            // battle-began text instead.
            if (isPlayerAttacker)
            {
                Text = "notifications.battle_began".Localized();
            }
        }
    }
}
