/*
 * Turns a diplomacy event into notification text by choosing one localized format from the offer's
 * relation and status, then inserting the other user's name. Pending offers produce a request;
 * settled offers report acceptance, rejection, a dissolved alliance or war.
 */
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    /// <summary>
    /// Class contains information about new diplomacy status.
    /// </summary>
    public class DiplomacyOfferNotificationArgs : NotificationArgs
    {
        public DiplomacyOfferNotificationArgs(string userName, UserRelationTypeId offerRelation, OfferStatusId offerStatus, UserRelationTypeId previousRelation = UserRelationTypeId.None)
            : base(string.Empty)
        {
            // Pending counts as a new request whatever previousRelation is, and any relation other
            // than Peace gets the ally request text.
            bool isNewOffer = offerStatus == OfferStatusId.Pending;
            string format = string.Empty;

            if (isNewOffer)
            {
                format = offerRelation == UserRelationTypeId.Peace
                    ? "notifications.peace_request".Localized()
                    : "notifications.ally_request".Localized();
            }
            else if (offerRelation == UserRelationTypeId.Peace)
            {
                if (offerStatus == OfferStatusId.Accepted)
                {
                    // For example, Accepted with previousRelation Ally yields dissolve_alliance,
                    // while the default None yields confirmed_peace.
                    format = previousRelation == UserRelationTypeId.Ally
                        ? "notifications.dissolve_alliance".Localized()
                        : "notifications.confirmed_peace".Localized();
                }
                else
                {
                    // Any settled status other than Accepted counts as a rejection here.
                    format = "notifications.rejected_peace".Localized();
                }
            }
            else if (offerRelation == UserRelationTypeId.Ally)
            {
                format = offerStatus == OfferStatusId.Accepted
                    ? "notifications.confirmed_ally".Localized()
                    : "notifications.rejected_ally".Localized();
            }
            else
            {
                // Reached for every settled offer whose relation is neither Peace nor Ally,
                // whatever its status.
                format = "notifications.declared_war".Localized();
            }

            Text = string.Format(format, userName);
        }
    }
}
