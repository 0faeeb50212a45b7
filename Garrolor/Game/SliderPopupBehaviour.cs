/*
 * A popup that lets the player pick a whole-number amount on a slider and reports it through
 * ConfirmedClicked, or reports CloseClicked. SetMinMaxAmount sets the range and the starting
 * value. The label follows the slider through a listener added in Awake.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	/// <summary>A popup to choose an amount with a slider, then confirm or close.</summary>
	public class SliderPopupBehaviour : MonoBehaviour
	{
		public event Action<int> ConfirmedClicked
		{
			add { _confirmedClicked += value; }
			remove { _confirmedClicked -= value; }
		}

		public event Action CloseClicked
		{
			add { _closeClicked += value; }
			remove { _closeClicked -= value; }
		}

		[SerializeField]
		private Text _caption;

		[SerializeField]
		private Image _icon;

		[SerializeField]
		private Slider _slider;

		[SerializeField]
		private Text _amountText;

		private Action<int> _confirmedClicked;
		private Action _closeClicked;

		private int Amount
		{
			// Rounds the float slider value, so 3.6 gives 4; once SetMinMaxAmount has set
			// wholeNumbers, the value is already whole.
			get { return Mathf.RoundToInt(_slider.value); }
		}

		public void SetMinMaxAmount(int minAmount, int maxAmount)
		{
			_slider.wholeNumbers = true;
			_slider.minValue = minAmount;
			_slider.maxValue = maxAmount;
			// Starts at the minimum. When the slider already held that value, no change event
			// fires, so the label is refreshed directly on the next line.
			_slider.value = minAmount;
			UpdateAmountText();
		}

		public void SetIcon(Sprite icon)
		{
			_icon.sprite = icon;
		}

		public void SetCaption(string caption)
		{
			_caption.text = caption;
		}

		/// <summary>Confirm button handler.</summary>
		public void OnConfirmClicked()
		{
			if (_confirmedClicked != null)
			{
				_confirmedClicked(Amount);
			}
		}

		/// <summary>Close button handler.</summary>
		public void OnCloseClicked()
		{
			if (_closeClicked != null)
			{
				_closeClicked();
			}
		}

		private void Awake()
		{
			_slider.onValueChanged.AddListener(value => UpdateAmountText());
		}

		private void UpdateAmountText()
		{
			_amountText.text = Amount.ToString();
		}

		private void OnDestroy()
		{
			// Clears the handlers so the destroyed popup holds no references to its subscribers.
			_confirmedClicked = null;
			_closeClicked = null;
		}
	}
}
