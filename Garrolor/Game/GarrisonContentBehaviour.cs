/*
 * Draws one cell of the garrison dialog: a unit or hero icon with a count, a shield mark for
 * garrison cells and a lock overlay. The dialog calls Initialize with the cell's unit id and lock
 * data, then sets Count. Both paths end in UpdateView, which reads every field set so far. A click
 * on a cell that holds a unit is passed back to the dialog with this cell as the argument.
 */
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
	public class GarrisonContentBehaviour : MonoBehaviour
	{
		/* start Unity editor region */

		[SerializeField][Header("Dependency")]
		private GarrisonDialogBehaviour _dialogBehaviour;
		[SerializeField][Header("Component")]
		private Button _button;
		[SerializeField]
		private Image _imagePreview;
		[SerializeField]
		private GameObject _countGo;
		[SerializeField]
		private Text _countText;
		[SerializeField]
		private GameObject _shildGo;
		[SerializeField]
		private GameObject _lockGo;
		[SerializeField]
		private Text _lockText;
		[SerializeField][Tutorial]
		private RectTransform _clickArea;

		/* end Unity editor region */


		private CombatUnitId _combatUnitId;
		private int _count;
		private bool _isGarrison;

		private bool _isLocked;
		private int _opendAtLevel;


		[Tutorial]
        public RectTransform ClickArea {
			get { return _clickArea; }
		}

		public int Count {
			get { return _count; }

			set {
				// Redraws only when the value changes; Initialize redraws unconditionally, so a
				// reused cell with the same count still picks up new lock and garrison flags.
				if (_count != value) {
					_count = value;
					UpdateView();
				}
			}
		}

		public CombatUnitId CombatUnitId {
			get { return _combatUnitId; }
		}

		public bool IsGarrison {
			get { return _isGarrison; }
		}

		public void Initialize(CombatUnitId combatUnit, bool isGarrison, bool locked = false, int opendAtLevel = 0)
		{
			_combatUnitId = combatUnit;
			_isGarrison = isGarrison;
			_isLocked = locked;
			_opendAtLevel = opendAtLevel;

			UpdateView();
		}

        private void UpdateView() {
			// A cell with a unit shows its count only above 1 and is clickable unless locked. An
			// empty cell is never clickable; when locked, it shows the level at which it opens,
			// formatted into the localized text.
			if (!_combatUnitId.IsUndefined) {
				_countText.text = _count.ToString();
				_countGo.SetActive(_count > 1);
				_shildGo.SetActive(_isGarrison);
				_button.interactable = !_isLocked;
				_lockGo.SetActive(_isLocked);
				_lockText.text = string.Empty;
			}
			else {
				_countGo.SetActive(false);
				_shildGo.SetActive(false);
				_button.interactable = false;
				_lockGo.SetActive(_isLocked);
				_lockText.text = _isLocked ? string.Format("garrison_dialog.locked_level".Localized(), _opendAtLevel): string.Empty;
			}

            _imagePreview.sprite = _dialogBehaviour.GetIcon(_combatUnitId);
            _imagePreview.gameObject.SetActive(_imagePreview.sprite != null);
        }

        #region Unity events handlers

		public void OnClicked()
		{
			if (!_combatUnitId.IsUndefined) {
				_dialogBehaviour.OnItemClicked(this);
			}
		}

		#endregion
	}
}
