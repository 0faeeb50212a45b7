// Plain stand-in for the game server (not the real server): the other players' side of the diplomacy: the
// recipients of the player's pending offers answer them as from their mailbox (a test switch on GameServerHost).
using System.Linq;
using Garrolor.Game;
using SimpleJSON;

namespace Garrolor.GameServer
{
    internal sealed partial class Handlers
    {
        // ---- The other players' answers ----

        // Each pending offer of the player is answered by its recipient, through the same request the client sends.
        public void AnswerOffers(bool accepted)
        {
            var confirm = _table["/game/war-peace/confirm-diplomacy-status"];
            foreach (var offer in _w.DiplomacyOffers.Where(o => o.SenderUserId == _w.PlayerId && o.Status == OfferStatusId.Pending).ToArray())
            {
                confirm(JSON.Parse("{\"id\":" + offer.Id + ",\"status\":" + (accepted ? "true" : "false") + "}"));
            }
        }
    }
}
