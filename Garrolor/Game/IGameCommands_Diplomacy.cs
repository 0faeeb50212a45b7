/*
 * Diplomacy commands: ones that act on another user, ones that answer or remove an offer, and a
 * sync.
 */
#region Using Directives

using UnityEngine;

using PrineFen.Foundation;


#endregion

namespace Garrolor.Game
{
    //////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Command allowing diplomacy interaction
    /// </summary>
    public interface IGameCommands_Diplomacy
    {
        /// <summary>
        /// Each of these four takes the other user as its target.
        /// </summary>
        void DeclareWar         (IUserInfo userInfo);
        void OfferPeace         (IUserInfo userInfo);
        void OfferAlliance      (IUserInfo userInfo);
        void DissolveAlliance   (IUserInfo userInfo);
        void ConfirmDiplomacyOffer(IDiplomacyOffer offer);
        void RejectDiplomacyOffer(IDiplomacyOffer offer);
        void CancelDiplomacyOffer(IDiplomacyOffer offer);
        void DeleteOffer        (IDiplomacyOffer offer);
        /// <summary>
        /// Removes several offers at once by id, alongside the single-offer DeleteOffer.
        /// </summary>
        void DeleteOffers       (int[] offerIds);
        void Sync();
    }
}
