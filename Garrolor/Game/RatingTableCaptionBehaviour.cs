/*
 * Sets the rating table's column headers for place, nickname, kills and rating to localized text
 * once, when the component awakes.
 */
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	public class RatingTableCaptionBehaviour : MonoBehaviour 
	{
		[SerializeField]
		Text _place;
		[SerializeField]
		Text _nickname;
		[SerializeField]
		Text _kills;
		[SerializeField]
		Text _rating;

		void Awake()
		{
			_place.text = "rating_dialog.place".Localized();
			_nickname.text = "rating_dialog.nickname".Localized();
			_kills.text = "rating_dialog.kills".Localized();
			_rating.text = "rating_dialog.rating".Localized();
		}
	}
}
