/*
 * Builds a map-positioned notification reporting a battle's outcome against a named enemy, keeping
 * the outcome in HasPlayerWon.
 */
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    /// <summary>
    /// Class contains information about battle result.
    /// </summary>
    public sealed class BattleResultNotificationArgs : PositionableNotificationArgs
    {
        public readonly bool HasPlayerWon;

        public BattleResultNotificationArgs(string enemyUserName, bool hasPlayerWon, TileId position)
            : base(string.Empty, position)
        {
            HasPlayerWon = hasPlayerWon;

            // The format's {0} slot receives enemyUserName, and it replaces the empty text given
            // to the base.
            string format = hasPlayerWon
                ? "notifications_state.victory_message_format".Localized()
                : "notifications_state.failure_message_format".Localized();

            Text = string.Format(format, enemyUserName);
        }
    }
}
