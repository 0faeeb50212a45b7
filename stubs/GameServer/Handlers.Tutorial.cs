// Plain stand-in for the game server (not the real server): the tutorial worlds. Each listed world has a URL of
// its own (the main URL + "/worlds/{id}"); a world login by that URL enters that world, whose info (type, id) the
// world requests then answer. The tutorial commands themselves are answered with the unit tasks (Handlers.Units.cs).
using System;
using System.Linq;
using Garrolor.Game;

namespace Garrolor.GameServer
{
    internal sealed partial class Handlers
    {
        private const string ListedWorldPath = "/worlds/";

        private int _enteredWorldId;

        // The URL path of the request being answered (set by the host).
        public string RequestUrl { get; set; }

        private string ListedWorldUrl(int worldId)
        {
            return _host.MainUrl + ListedWorldPath + worldId;
        }

        // The world login came by a listed world's URL: the player is in that world from now on.
        private void EnterListedWorld()
        {
            var url = RequestUrl ?? string.Empty;
            int i = url.IndexOf(ListedWorldPath, StringComparison.Ordinal);
            int id;
            _enteredWorldId = i >= 0 && int.TryParse(url.Substring(i + ListedWorldPath.Length).Split('/')[0], out id) ? id : 0;
        }

        private WorldInfo EnteredWorld()
        {
            return _enteredWorldId != 0 ? ListedWorlds().FirstOrDefault(w => w.Id == _enteredWorldId) : null;
        }
    }
}
