/*
 * Fills the army dialog's text with one line per unit type in the state's group, then connects the
 * close button.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	// View of the army dialog: the group's units (type and count) and its close button.
	public class ArmyManagementDialogBehaviour : GarrolorBehaviour<ArmyManagementDialogState>
	{
		[SerializeField] private Text _unitsText;
		[SerializeField] private Button _closeButton;

		public override void OnStart() {
			base.OnStart();
			// Each type adds a line of the form "Name: 12", made of its localized name and its
			// count, so the finished text ends with a newline.
			var units = new StringBuilder();
			UnitGroup group = ParentState.UnitGroup;
			foreach (UnitTypeId type in group.UnitTypes) {
				units.AppendLine(MessageHelpers.GetUnitLocalizedDescription(type).Name + ": " + group.GetUnitCount(type));
			}
			_unitsText.text = units.ToString();
			_closeButton.onClick.AddListener(OnButtonClick);
			_closeButton.onClick.AddListener(OnClose);
		}

		private void OnDestroy() {
			// Removes both listeners that OnStart added.
			_closeButton.onClick.RemoveAllListeners();
		}
	}
}
