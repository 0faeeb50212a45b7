using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
	/// <summary>
	/// Notification for one diplomacy offer. Confirm appears only while the offer is pending, and
	/// reject is always shown.
	/// </summary>
	public class DiplomacyOfferBehaviour : NotificationBehaviour
	{
		[SerializeField, Header("Buttons")]
		Button _confirmButton;
		[SerializeField]
		Button _rejectButton;

		public event Action<IDiplomacyOffer> ConfirmClicked
		{
			add { _confirmClicked += value; }
			remove { _confirmClicked -= value; }
		}

		public event Action<IDiplomacyOffer> RejectClicked
		{
			add { _rejectClicked += value; }
			remove { _rejectClicked -= value; }
		}

		public void Initialize( IGameResources gameResources, IUserInfo userInfo, IDiplomacyOffer diplomacyOffer )
		{
			// The four-argument overload runs first. The private overload then sets the buttons,
			// tooltip and message from the offer.
			Initialize( diplomacyOffer, gameResources, userInfo, false );
			Initialize( diplomacyOffer );
		}

		void Start()
		{
			// Listeners are attached in Start, so clicks before then are not reported.
			_confirmButton.onClick.AddListener( OnConfirmClicked );
			_rejectButton.onClick.AddListener( OnRejectClicked );
		}

		void OnDestroy()
		{
			_confirmButton.onClick.RemoveAllListeners();
			_rejectButton.onClick.RemoveAllListeners();
			_confirmClicked = null;
			_rejectClicked = null;
		}

		/// <summary>
		/// diplomacyOffer must not be null. Its status, relation and previous relation choose the
		/// tooltip and text.
		/// </summary>
		private void Initialize( IDiplomacyOffer diplomacyOffer )
		{
			// Check if notification is new offer.
			bool isNewOffer = diplomacyOffer.OfferStatus == OfferStatusId.Pending;
			string text = string.Empty;
			// The reject button must carry a TooltipController. Every branch below writes to it.
			TooltipController tooltipController = _rejectButton.gameObject.GetComponent<TooltipController>();

			_confirmButton.gameObject.SetActive( isNewOffer );
			// Reject button will be always visible.
			_rejectButton.gameObject.SetActive( true );
			// If notification is new offer then it is not dialog result.
			if( isNewOffer )
			{
				// Reject offer.
				tooltipController.LocalizeTextId = "tooltips.notifications_dialog.reject_offer";
				// Get message of the offer.
				text = diplomacyOffer.OfferRelation == UserRelationTypeId.Peace
					? "stronghold_diplomacy.peace_offer".Localized() : "stronghold_diplomacy.ally_offer".Localized();
			}
			else
			{
				// Notification is offer reply from other player.

				// If message is reply to peace offer.
				if( diplomacyOffer.OfferRelation == UserRelationTypeId.Peace )
				{
					// Set confirm/reject button message.
					if( diplomacyOffer.OfferStatus == OfferStatusId.Confirmed )
					{
						// Peace offer is confirmed.
						tooltipController.LocalizeTextId = "tooltips.notifications_dialog.delete_offer";
						// A confirmed peace offer from an alliance means the alliance was
						// dissolved, so the text says so instead of confirming peace.
						if( diplomacyOffer.PreviousRelation == UserRelationTypeId.Allies )
						{
							// This offer was to replace alliance with peace diplomacy relation and it is confirmed that
							//  relations are changed.
							text = "stronghold_diplomacy.dissolve_alliance".Localized();
						}
						else
						{
							// Notify user that peace offer is confirmed.
							text = "stronghold_diplomacy.peace_offer_confirmed".Localized();
						}
					}
					else
					{
						// Offer is rejected.
						tooltipController.LocalizeTextId = "tooltips.notifications_dialog.reject_offer";
						// Notify user that his offer is rejected.
						text = "stronghold_diplomacy.peace_offer_rejected".Localized();
					}
				}
				else if( diplomacyOffer.OfferRelation == UserRelationTypeId.Allies )
				{
					// Offer status is not New. Possible statuses are Rejected and Confirmed.
					if( diplomacyOffer.OfferStatus == OfferStatusId.Confirmed )
					{
						// Alliance offer is confirmed.
						tooltipController.LocalizeTextId = "tooltips.notifications_dialog.delete_offer";
						// Notify user that his offer is confirmed.
						text = "stronghold_diplomacy.ally_offer_confirmed".Localized();
					}
					else
					{
						// Offer is rejected.
						tooltipController.LocalizeTextId = "tooltips.notifications_dialog.reject_offer";
						// Notify user that his alliance offer is rejected.
						text = "stronghold_diplomacy.ally_offer_rejected".Localized();
					}
				}
				else
				{
					// Any relation other than peace or allies gets the war text and delete
					// tooltip, whatever the status.
					tooltipController.LocalizeTextId = "tooltips.notifications_dialog.delete_offer";
					text = "stronghold_diplomacy.war_offer".Localized();
				}
			}
			// Stored so both click events pass the same offer this view was built from.
			_diplomacyOffer = diplomacyOffer;
			SetMessageText( text, DefaultMessageColor );
		}

		private void OnConfirmClicked()
		{
			// With no subscriber, the click does nothing.
			if( _confirmClicked != null )
			{
				_confirmClicked( _diplomacyOffer );
			}
		}

		private void OnRejectClicked()
		{
			if( _rejectClicked != null )
			{
				_rejectClicked( _diplomacyOffer );
			}
		}

		IDiplomacyOffer _diplomacyOffer;
		Action<IDiplomacyOffer> _confirmClicked;
		Action<IDiplomacyOffer> _rejectClicked;
	}
}
