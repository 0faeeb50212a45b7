/*
 * Runs the slider frame that picks how many units of one type to move. Initialize sets the type,
 * the direction and the range. Confirming sends the chosen amount back to the garrison dialog and
 * hides the frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	public class SlideFrameControlBehaviour : MonoBehaviour
	{

		/* start Unity editor region */
		
		private CombatUnitId _typeId;
		private bool _toGarrison;
		[SerializeField]
		private GarrisonDialogBehaviour _dialogBehavior;
		[SerializeField]
		private GameObject _root;
		[SerializeField]
		private Text _valueText;
		[SerializeField]
		private Image _previewImage;
		[SerializeField]
		private Slider _slider;

		/* end Unity editor region */

        #region Unity events handlers

		public void OnSliderChange()
		{
			_valueText.text = _slider.value.ToString();
		}
		public void OnConfirmClicked()
		{
			// The slider value is truncated to an int before it is sent.
			_dialogBehavior.OnConfirmTransmition(_typeId, (int)_slider.value, _toGarrison);
			_root.SetActive(false);
		}
		
		public void OnClose()
		{
			_root.SetActive(false);
		}

        #endregion
		
		public void Initialize(CombatUnitId typeId, int count, bool toGarrison) {
			_typeId = typeId;
			_toGarrison = toGarrison;
			
			_slider.minValue = 1;
			_slider.maxValue = count;
			// The range runs from 1 to count with the full count preselected, and the label is
			// refreshed right after.
			_slider.value = _slider.maxValue;
			_previewImage.sprite = _dialogBehavior.GetIcon(typeId);

			OnSliderChange();
		}
		
	}
}
