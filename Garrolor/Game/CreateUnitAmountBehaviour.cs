/*
 * Exposes a slider popup's confirm and close events and its setters to the owning substate,
 * forwarding every subscription and call to the serialized popup.
 */
using System;
using UnityEngine;

namespace Garrolor.Game
{
	public class CreateUnitAmountBehaviour : GarrolorSubstateBehaviour
	{
		public event Action<int> ConfirmedClicked
		{
			add { _sliderControl.ConfirmedClicked += value; }
			remove { _sliderControl.ConfirmedClicked -= value; }
		}

		public event Action CloseClicked
		{
			add { _sliderControl.CloseClicked += value; }
			remove { _sliderControl.CloseClicked -= value; }
		}

		[SerializeField]
		private SliderPopupBehaviour _sliderControl;

		public void SetUnitMaxAmount(int maxAmount)
		{
			// The lower bound is fixed at one unit, so callers supply only the upper bound.
			_sliderControl.SetMinMaxAmount(1, maxAmount);
		}

		public void SetUnitPreview(Sprite unitPreviewImage)
		{
			_sliderControl.SetIcon(unitPreviewImage);
		}

		public void SetCaption(string caption)
		{
			_sliderControl.SetCaption(caption);
		}
	}
}
