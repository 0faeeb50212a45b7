/*
 * Fills one rating table row with avatar, name, level, place, kills and points, skipping any field
 * left unassigned, and tints its highlight image.
 */
namespace Garrolor.Game
{
	using PrineFen.Foundation.Unity;
	using UnityEngine.UI;
	using UnityEngine;

	public class UserRatingInfoBehaviour : MonoBehaviour
	{
		[SerializeField, Header("Info")]
		Image _avatar;
		[SerializeField]
		Text _userName;
		[SerializeField]
		Text _userLevel;
		[SerializeField]
		Text _place;
		[SerializeField]
		Text _kills;
		[SerializeField]
		Text _ratingPoints;
		[SerializeField]
		GameObject _highlight;
		[SerializeField, Header("Colors")]
		Color _gold;
		[SerializeField]
		Color _silver;
		[SerializeField]
		Color _bronze;
		[SerializeField]
		Color _playerColor;
		[SerializeField]
		Color _defaultColor;

		public void Initialize(
			string userName, 
			int userLevel, 
			int userPlace, 
			int kills,
			int ratingPosints,
			Sprite avatar, 
			int rewardIndex,
			bool isPlayer)
		{
			if (_avatar != null)
			{
				_avatar.sprite = avatar;
			}

			if (_userName != null)
			{
				_userName.text = userName;
			}

			if (_userLevel != null)
			{
				_userLevel.text = userLevel.ToString();
			}

			if (_place != null)
			{
				// Place 0 shows a localized placeholder instead of a number.
				if (userPlace == 0)
				{
					_place.text = "users.no_level".Localized();
				}
				else
				{
					_place.text = userPlace.ToString();
				}
			}

			if (_kills != null)
			{
				_kills.text = kills.ToString();
			}

			if (_ratingPoints != null)
			{
				_ratingPoints.text = ratingPosints.ToString();
			}

			if (_highlight != null)
			{
				// The tint is chosen from rewardIndex, not userPlace.
				_highlight.GetComponent<Image>().color = GetHighlightColor(rewardIndex, isPlayer);
			}
		}

		/// <summary>
		/// The player's own row always gets the player color; otherwise 1, 2 and 3 map to gold,
		/// silver and bronze, and any other value maps to the default color.
		/// </summary>
		Color GetHighlightColor(int userPlace, bool isPlayer)
		{
			if (isPlayer)
			{
				return _playerColor;
			}

			if (userPlace == 1)
			{
				return _gold;
			}

			if (userPlace == 2)
			{
				return _silver;
			}

			if (userPlace == 3)
			{
				return _bronze;
			}

			return _defaultColor;
		}
	}
}
