/*
 * Runs a reward reveal: the dialog collects rewards through AddReward, and an open click plays the
 * chest animation and, after a set delay, starts showing the rewards one at a time. Each click
 * hides the current reward and spawns the next from a prefab under the reward root, updating the
 * remaining count. After the last reward the dialog waits one hide duration and asks the parent
 * state to reset the world. Each spawned reward enables its button only after its open animation
 * and destroys itself after its hide animation.
 */
using PrineFen.Foundation.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	public class WorldFinishContentBehaviour : MonoBehaviour
	{
		[SerializeField]
		private Image _iconImage = null;
		[SerializeField]
		private GameObject _frame = null;
		[SerializeField]
		private Text _countText = null;
		[SerializeField]
		private UiAnimation _openAnimation = null;
		[SerializeField]
		private UiAnimation _hideAnimation = null;
		[SerializeField]
		private Button _rewardButtton = null;

		public float CloseDuration
		{
			get
			{
				return _hideAnimation.Duration;
			}
		}

		public void Initialize(Sprite icon, string text, bool isFramed = false)
		{
			_iconImage.sprite = icon;
			_countText.text = text;
			_countText.gameObject.SetActive(!string.IsNullOrEmpty(text));
			_frame.SetActive(isFramed);
		}

		public void Hide()
		{
			// The open animation is stopped and disabled so it does not keep running over the hide
			// animation.
			_openAnimation.Stop();
			_openAnimation.enabled = false;

			_rewardButtton.interactable = false;
			_hideAnimation.Play();
			StartCoroutine(DestroyDelay());
		}

		private System.Collections.IEnumerator Start()
		{
			yield return new WaitForSeconds(_openAnimation.Duration);
			_rewardButtton.interactable = true;
		}

		private System.Collections.IEnumerator DestroyDelay()
		{
			yield return new WaitForSeconds(_hideAnimation.Duration);
			Destroy(gameObject);
		}
	}

	public class WorldFinishDialogBehaviour : GarrolorBehaviour<WorldFinishDialogState>
	{
		[SerializeField][Header("Data")]
		private GameObject _rewardsPanelRoot = null;
		[SerializeField]
		private Image _chestImage = null;
		[SerializeField]
		private Animator _chestAnimator = null;
		[SerializeField]
		private Text _rewardCountText = null;
		[SerializeField]
		private UiAnimation _openchestAnimation = null;
		[SerializeField]
		private float _openchestAnimationDuraation = 0.0f;
		[SerializeField]
		private Transform _rewardRoot = null;
		[SerializeField]
		private WorldFinishContentBehaviour _rewardPrefab = null;
		[SerializeField][Header("Sprite data")]
		private Sprite[] _chestSprites = null;
		[SerializeField][Header("Localize")]
		private Text _openButtonText = null;
		[SerializeField]
		private Text _mainHeaderText = null;
		[SerializeField]
		private Text _downRewardText = null;
		[SerializeField]
		private Text _youReceiveNewHeroText = null;

		private WorldFinishContentBehaviour _currentReward;
		/// <summary>
		/// -1 means no reward is shown yet; the first OnRewardClicked moves it to 0.
		/// </summary>
		private int _index = -1;
		private List<RewardData> _rewards = new List<RewardData>(16);


		public void Initialize(string caption)
		{
			// Always uses the first chest sprite and chest index 0, so _chestSprites needs at
			// least one entry.
			int index = 0;
			_mainHeaderText.text = caption;
			_chestImage.sprite = _chestSprites[index];
			_chestAnimator.SetInteger("ChestIndex", index);
		}

		public void AddReward(Sprite image, string amountText, bool isFramed = false)
		{
			_rewards.Add(new RewardData() { AmountText = amountText, Image = image, IsFramed = isFramed });
		}

		public void OnOpenClicked()
		{
			_openchestAnimation.Play();
			// Example with three rewards: the count reads 2 here and stays 2 when the first reward
			// is shown at index 0, then drops to 1, then 0, and a further click reaches index 3
			// and closes. With no rewards it reads 0, and the first call closes at once.
			_rewardCountText.text = Mathf.Max(0, _rewards.Count - 1).ToString();
			StartCoroutine(OpenChestDelay());
		}

		private System.Collections.IEnumerator OpenChestDelay()
		{
			yield return new WaitForSeconds(_openchestAnimationDuraation);
			OnRewardClicked();
		}

		public void OnRewardClicked()
		{
			_index++;
			if (_currentReward != null)
			{
				_currentReward.Hide();
				_currentReward = null;
			}

			// Running past the end hides the last reward and, after the prefab's hide duration,
			// resets the world.
			if (_index >= _rewards.Count)
			{
				StartCoroutine(CloseDialogDelay());
			}
			else
			{
				RewardData rewardData = _rewards[_index];
				_currentReward = Instantiate<WorldFinishContentBehaviour>(_rewardPrefab);
				_currentReward.transform.SetParent(_rewardRoot, false);
				_currentReward.Initialize(rewardData.Image, rewardData.AmountText, rewardData.IsFramed);
				_currentReward.gameObject.SetActive(true);
				_rewardCountText.text = Mathf.Max(0, _rewards.Count - _index - 1).ToString();
			}
		}

		private System.Collections.IEnumerator CloseDialogDelay()
		{
			yield return new WaitForSeconds(_rewardPrefab.CloseDuration);
			ParentState.ResetWorld();
		}

		private void Start()
		{
			_openButtonText.text = "buttons.open".Localized().ToUpper();
			_downRewardText.text = "world_finish.down_help_text".Localized();
		}

		public void OnContinueClicked()
		{
			// Resets the world right away, whatever reveal remains.
			ParentState.ResetWorld();
		}

		private struct RewardData
		{
			public Sprite Image;
			public string AmountText;
			public bool IsFramed;
		}
	}
}
