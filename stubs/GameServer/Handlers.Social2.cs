// Plain stand-in for the game server (not the real server): the social answers the first handlers lack:
// the realm and global ratings (pages of the world's users) and the e-mail sign-in, which it refuses.
using System;
using System.Linq;
using System.Text;
using Garrolor.Game;
using Garrolor.Game.Serialization;
using SimpleJSON;

namespace Garrolor.GameServer
{
    internal sealed partial class Handlers
    {
        // ---- Ratings, e-mail sign-in ----

        private void AddSocial2Handlers()
        {
            On("/game/realm/get-rating-info", a => RatingJson(a, u => u.RealmInfo != null ? u.RealmInfo.Rating : 0));
            On("/main/main/get-global-rating-info", a => RatingJson(a, u => u.Rating));
            On("/game/auth/auth-by-email", RefuseEmail);
            On("/main/auth/auth-by-email", RefuseEmail);
        }

        // The page [startIndex, startIndex + count) of the world's users by rating, highest first, as a bare array.
        private string RatingJson(JSONNode args, Func<UserInfoData, int> rating)
        {
            int start = JsonHelpers.DeserializeInt(args["startIndex"]);
            int count = JsonHelpers.DeserializeInt(args["count"]);
            var ranked = _w.Users.OrderByDescending(rating).ThenBy(u => u.Id).ToArray();
            var sb = new StringBuilder();
            sb.Append('[');
            for (int i = start; i < ranked.Length && i < start + count; ++i)
            {
                var user = ranked[i];
                if (i > start)
                {
                    sb.Append(',');
                }
                JsonHelpers.Serialize(sb, new UserRankInfo
                {
                    UserId = user.Id, Name = user.Name ?? string.Empty, Level = user.Level.Level,
                    AvatarId = user.AvatarId, Rating = rating(user), PvpRating = user.PvpRating, Rank = i + 1,
                });
            }
            sb.Append(']');
            return sb.ToString();
        }

        // No sign-in service stands behind this server: an e-mail is never bound, with the sign-in service's error
        // for what the request lacks.
        private static string RefuseEmail(JSONNode args)
        {
            var email = JsonHelpers.DeserializeString(args["email"], string.Empty);
            var password = JsonHelpers.DeserializeString(args["password"], string.Empty);
            if (email.Length == 0 || password.Length == 0)
            {
                throw new ServerError("login_email.empty_email_or_password");
            }
            if (!email.Contains('@'))
            {
                throw new ServerError("login_email.invalid_email_format");
            }
            throw new ServerError("login_email.bound_by_email_failed");
        }
    }
}
