/*
 * Static queries over the GameInfo singleton that work out whose walls, battles and diplomacy
 * offers concern the local player. They also turn world and realm-buff timestamps into remaining
 * time or a progress fraction. The battle check is built from the attacker and defender id
 * accessors. The offer lookups scan NotificationManager.DiplomacyOffers and rely on
 * IsOfferToPlayer for the direction of an offer. The time methods read DateTimeHelpers.UnixNow, so
 * start times, durations and timeouts must use the same unit as that clock.
 */
using System;

namespace Garrolor.Game
{
	public static class GameHelpers
	{
		public static int GetUserWallLevel(int userId, ITileBuilding realmCapital)
		{
			var gameInfo = GameInfo.Instance;

			// An id of -1 means no user and gives level 0; any other id goes on to a lookup.
			if (userId == -1)
			{
				// Not valid user.
				return 0;
			}

			// The local player is matched first, so it is found even if it is absent from Users;
			// any other id goes to the shared user table, which may return null.
			var user = gameInfo.Player.Id == userId ? gameInfo.Player : gameInfo.Users.GetValue(userId);

			if (user != null)
			{
				return user.Realm.GetWallsLevel(realmCapital);
			}
			else
			{
				// User is not known, but he is known not capital, return 1.
				return 1;
			}
		}

		public static int GetAttackerUserId(UnitBattle unitBattle)
		{
			return unitBattle.UserId;
		}

		public static int GetDefenderUserId(UnitBattle unitBattle)
		{
			return unitBattle.TargetUserId;
		}

		public static bool IsUserInBattle(int userId, UnitBattle unitBattle)
		{
			var attackerUserId = GetAttackerUserId(unitBattle);
			var defenderUserId = GetDefenderUserId(unitBattle);
			// True when the id matches either side; for example, attacker 5, defender 9 and userId
			// 9 give true.
			return userId == attackerUserId || userId == defenderUserId;
		}

		public static bool IsPlayerInBattle(UnitBattle unitBattle)
		{
			return IsUserInBattle(GameInfo.Instance.Player.Id, unitBattle);
		}

		public static bool IsOfferToPlayer(IDiplomacyOffer offer)
		{
			var player = GameInfo.Instance.Player;

			// An offer the player sent counts only once it is no longer pending, meaning a
			// response came back. An offer the player received counts while it is pending or
			// whenever its relation is Area.
			return offer.SenderUserId == player.Id && offer.OfferStatus != OfferStatusId.Pending
				|| offer.RecipientUserId == player.Id
					&& (offer.OfferStatus == OfferStatusId.Pending
						|| offer.OfferRelation == UserRelationTypeId.Area
						|| offer.OfferStatus == OfferStatusId.Pending
							&& ( offer.OfferRelation == UserRelationTypeId.Enemy
							&& offer.PreviousRelation == UserRelationTypeId.Neutral));
		}

		/// <returns>Seconds</returns>
		public static long GetTimeToEndOfWorld(WorldInfo worldInfo)
		{
			var now = DateTimeHelpers.UnixNow;
			var endTime = worldInfo.StartTime + worldInfo.DurationTime;
			// Clamped at 0 so that an ended world reports 0 rather than a negative count; for
			// example, start 1000, duration 600 and now 1700 give max(0, -100) = 0.
			return Math.Max(0, endTime - now);
		}

		public static float GetProgressOfWorld(WorldInfo worldInfo)
		{
			var result = 0f;
			var now = DateTimeHelpers.UnixNow;
			var runningTime = now - worldInfo.StartTime;
			// Before the start time the fraction stays 0. After the end Math.Min caps it at 1; for
			// example, 900 running out of a duration of 600 gives 1.5, which is returned as 1.
			if (runningTime > 0)
			{
				result = (float)runningTime / worldInfo.DurationTime;
			}
			return Math.Min(result, 1);
		}

		/// <returns>Seconds</returns>
		public static long GetTimeToEndOfRealmBuff(RealmBuffInfo buffInfo)
		{
			var now = DateTimeHelpers.UnixNow;
			var endTime = buffInfo.CreateTime + buffInfo.Timeout;
			// Same clamp as the world timer, so an expired buff yields 0.
			return Math.Max(0, endTime - now);
		}

		public static IDiplomacyOffer FindOfferFromUserToPlayer(int userId, UserRelationTypeId offerRelation, OfferStatusId offerStatus = OfferStatusId.Pending)
		{
			var gameInfo = GameInfo.Instance;
			if (gameInfo != null)
			{
				var offers = gameInfo.NotificationManager.DiplomacyOffers;

				foreach (var offer in offers)
				{
					// The first match in list order wins. The sender check and IsOfferToPlayer
					// keep only offers from that user that face the player, with the requested
					// status and relation.
					if (offer.SenderUserId == userId && IsOfferToPlayer(offer) && offer.OfferStatus == offerStatus
						&& offer.OfferRelation == offerRelation)
					{
						return offer;
					}
				}
			}

			return null;
		}

		public static IDiplomacyOffer FindOfferToUser(int userId)
		{
			var gameInfo = GameInfo.Instance;
			if (gameInfo != null)
			{
				var offers = gameInfo.NotificationManager.DiplomacyOffers;

				foreach (var offer in offers)
				{
					// Only pending offers addressed to the user whose relation is not Area
					// qualify; the first one in list order is returned, or null when there is
					// none.
					if (offer.RecipientUserId == userId && offer.OfferStatus == OfferStatusId.Pending && offer.OfferRelation != UserRelationTypeId.Area)
					{
						return offer;
					}
				}
			}

			return null;
		}

		public static IUserInfo GetDisplayedUserForOffer(IDiplomacyOffer offer)
		{
			var userId = 0;
			// Picks the other party: the sender when the player received the offer, otherwise the
			// recipient.
			if (GameInfo.Instance.Player.Id == offer.RecipientUserId)
			{
				userId = offer.SenderUserId;
			}
			else
			{
				userId = offer.RecipientUserId;
			}

			return GameInfo.Instance?.Users.GetValue(userId);
		}
	} // of class GameHelpers
} // of namespace Garrolor.Game
