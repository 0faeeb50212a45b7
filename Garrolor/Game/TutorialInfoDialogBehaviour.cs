/*
 * Pages through tutorial hints in a dialog, one hint at a time. Initialize takes the enabled hints
 * from TutorialInfoDialogState, wires the left and right buttons and the text swipe, and shows the
 * current hint. Button clicks and swipes move the index by one within the array's bounds. Each
 * page shows a preview sprite chosen by a flag test on the hint, a localized description from
 * TutorialService and a position counter.
 */
using Garrolor.Common;
using PrineFen.Foundation;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	public class TutorialInfoDialogBehaviour : GarrolorBehaviour<TutorialInfoDialogState>
	{
		[Header("Content")]
		[SerializeField] private Image _previewImage;
		[SerializeField] private Text _hintText;

		[SerializeField, Header("Main data")] private Text _hintCounterText;
		[SerializeField] private Button _leftButton;
		[SerializeField] private Button _rightButton;
		[SerializeField] private UiSwipe _textSwipe;

		/// <summary>
		/// Preview sprites paired with hint flags in GetImageForHint.
		/// </summary>
		[SerializeField, Header("Preview image data")] private Sprite _peviewHint01;
		[SerializeField] private Sprite _peviewHint02;
		[SerializeField] private Sprite _peviewHint03;
		[SerializeField] private Sprite _peviewHint04;
		[SerializeField] private Sprite _peviewHint05;
		[SerializeField] private Sprite _peviewHint06;
		[SerializeField] private Sprite _peviewHint07;
		[SerializeField] private Sprite _peviewHint08;
		[SerializeField] private Sprite _peviewHint09;
		[SerializeField] private Sprite _peviewHint11;
		[SerializeField] private Sprite _peviewHint12;
		[SerializeField] private Sprite _peviewHint13;
		[SerializeField] private Sprite _peviewHint14;
		[SerializeField] private Sprite _peviewHint15;

		/// <summary>
		/// Index into _hintsData; it survives repeated Initialize calls and is clamped into the new
		/// array's range.
		/// </summary>
		private int _currentHintIndex;
		private TutorialHintId[] _hintsData;
		/// <summary>
		/// Lets one swipe move at most one page; OnDrag clears it and OnEndDrag sets it again.
		/// </summary>
		private bool _isDragEnabled = true;

		#region Public API

		public void Initialize(TutorialHintId[] hints)
		{
			// Button listeners are removed first so that calling Initialize again does not add
			// them twice.
			_leftButton.onClick.RemoveListener(OnLeftButtonClicked);
			_rightButton.onClick.RemoveListener(OnRightButtonClicked);
			_textSwipe.DragEvent += OnDrag;
			_textSwipe.EndDragEvent += OnEndDrag;

			_hintsData = hints;
			// Buttons are enabled only when there are at least two hints; UpdateCurrentHint then
			// adjusts them by position.
			var hasSomeAssets = _hintsData.Length > 1;
			_leftButton.interactable = hasSomeAssets;
			_rightButton.interactable = hasSomeAssets;
			if (hasSomeAssets)
			{
				_leftButton.onClick.AddListener(OnLeftButtonClicked);
				_rightButton.onClick.AddListener(OnRightButtonClicked);
			}

			if (_hintsData.Length > 0)
			{
				// With 5 hints and a stored index of 7, the index becomes 4; with no hints it is
				// left as is.
				_currentHintIndex = Mathf.Clamp(_currentHintIndex, 0, _hintsData.Length - 1);
			}
			UpdateCurrentHint();
		}

		private void OnDestroy()
		{
			_leftButton.onClick.RemoveAllListeners();
			_rightButton.onClick.RemoveAllListeners();
			_textSwipe.DragEvent -= OnDrag;
			_textSwipe.EndDragEvent -= OnEndDrag;
		}

		#endregion

		#region Monobehaviour

		public void OnLeftButtonClicked()
		{
			if (_currentHintIndex > 0)
			{
				_currentHintIndex--;
				OnButtonClick();
				UpdateCurrentHint();
			}
		}

		public void OnRightButtonClicked()
		{
			if (_currentHintIndex < _hintsData.Length - 1)
			{
				_currentHintIndex++;
				OnButtonClick();
				UpdateCurrentHint();
			}
		}

		private void OnDrag(UiSwipe.Direction direction)
		{
			if (_isDragEnabled)
			{
				_isDragEnabled = false;
				switch (direction)
				{
					// Swiping right shows the previous hint and swiping left shows the next, like
					// dragging a page.
					case UiSwipe.Direction.Right:
						OnLeftButtonClicked();
						break;
					case UiSwipe.Direction.Left:
						OnRightButtonClicked();
						break;
					default:
						throw new System.Exception("unknown swipe direction " + direction);
				}
			}
		}
		private void OnEndDrag()
		{
			_isDragEnabled = true;
		}
		#endregion

		#region Private methods

		private void UpdateCurrentHint()
		{
			// An empty hint array shows TutorialHintId.None; the counter reads index + 1 over the
			// count, e.g. index 1 of 3 shows "2/3".
			var hint = _hintsData.Length > 0 ? _hintsData[_currentHintIndex] : TutorialHintId.None;
			var service = this.ResolveDependency<TutorialService>();
			_previewImage.sprite = GetImageForHint(hint);
			_hintText.text = service.GetLocalizedTutorialHintDescription(hint);
			_hintCounterText.text = string.Format("{0}/{1}", _currentHintIndex + 1, _hintsData.Length);
			// Disables left on the first hint and right on the last; a single hint disables both.
			_leftButton.interactable = !(_currentHintIndex == 0);
			_rightButton.interactable = !(_currentHintIndex == _hintsData.Length - 1);
		}

		private bool TryGetSprite(TutorialHintId hint, TutorialHintId hintComparer, Sprite comparerSprite, out Sprite result)
		{
			// Flag test: matches when hint holds every bit of hintComparer; on a miss the result
			// is null.
			var isValid = (hint & hintComparer) == hintComparer;
			result = isValid ? comparerSprite : null;
			return isValid;
		}

		private Sprite GetImageForHint(TutorialHintId hint)
		{
			Sprite s;
			// Checks run in this order and the first match wins, so a hint holding several flags
			// gets the earliest one's sprite; with no match the method returns null.
			if (TryGetSprite(hint, TutorialHintId.WelcomeWorld, _peviewHint01, out s)) { }
			else if (TryGetSprite(hint, TutorialHintId.BuildCapital, _peviewHint02, out s)) { }
			else if (TryGetSprite(hint, TutorialHintId.HeroSelection, _peviewHint03, out s)) { }
			else if (TryGetSprite(hint, TutorialHintId.CaptureTile, _peviewHint04, out s)) { }
			else if (TryGetSprite(hint, TutorialHintId.BuildStorage, _peviewHint05, out s)) { }
			else if (TryGetSprite(hint, TutorialHintId.CaptureTileNearEnemy, _peviewHint06, out s)) { }
			else if (TryGetSprite(hint, TutorialHintId.NoAction, _peviewHint07, out s)) { }
			else if (TryGetSprite(hint, TutorialHintId.StepOutRealm, _peviewHint08, out s)) { }
			else if (TryGetSprite(hint, TutorialHintId.OpenWorldMap, _peviewHint09, out s)) { }
			else if (TryGetSprite(hint, TutorialHintId.BuildGarrison, _peviewHint11, out s)) { }
			else if (TryGetSprite(hint, TutorialHintId.BuildAcademy, _peviewHint12, out s)) { }
			else if (TryGetSprite(hint, TutorialHintId.NeutralCamp, _peviewHint13, out s)) { }
			else if (TryGetSprite(hint, TutorialHintId.NoAction2, _peviewHint14, out s)) { }
			else if (TryGetSprite(hint, TutorialHintId.CaptureTilePart2, _peviewHint15, out s)) { }
			return s;
		}

		#endregion
	}
}
