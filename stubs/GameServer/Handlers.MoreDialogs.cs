// Plain stand-in for the game server (not the real server): changes of the player that the world's own course
// would make (a level reached, an attack by bandits), pushed as the server pushes a changed user.
using System;
using Garrolor.Game;
using Garrolor.Game.Serialization;

namespace Garrolor.GameServer
{
    internal sealed partial class Handlers
    {
        // ---- The player changed by the world ----

        public void ChangePlayer(Action<UserInfoData> change)
        {
            var player = _w.Player;
            change(player);
            _w.Stamp(player);
            _push("UsersAddedOrUpdated", WithoutEmptyNotifications(UsersJson("users", new[] { player })));
        }
    }
}
