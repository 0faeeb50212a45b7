/*
 * Fills a reward panel with icon-and-amount entries cloned from a template, and can also set a
 * chest icon or remove all entries.
 */
using UnityEngine;

namespace Garrolor.Game
{
	using UnityEngine.UI;

	public class RatingRewardsBehaviour : MonoBehaviour
	{
		[SerializeField]
		Transform _contentRoot;
		[SerializeField]
		ResourceValueBehaviour _rewardPrefab;
		[SerializeField]
		Image _chestIcon;

		public void SetChestIcon(Sprite icon)
		{
			if (_chestIcon != null)
			{
				_chestIcon.sprite = icon;
			}
		}

		public void AddReward(Sprite icon, string amountText)
		{
			ResourceValueBehaviour reward = Instantiate<ResourceValueBehaviour>(_rewardPrefab);

			reward.Icon.sprite = icon;
			reward.SetValue(amountText, true);

			reward.transform.SetParent(_contentRoot, false);
			reward.gameObject.SetActive(true);
		}

		public void Clear()
		{
			for (int i = _contentRoot.childCount, j = 0; j < i; j++)
			{
				// Unity defers Destroy to the end of the frame, so child indices stay stable while
				// this loop runs.
				Destroy(_contentRoot.GetChild(j).gameObject);
			}
		}
	}
}
