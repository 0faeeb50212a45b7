/*
 * Shows the blacksmith dialog's running unit upgrade, and hides itself when the parent has none.
 * Each UpdateView call reads the task, building and resources from the parent. The name, level and
 * armor preview are written only when the task object changes, while the progress, time left and
 * cancel button are refreshed on every call.
 */
using System;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>The unit upgrade the blacksmith works on: unit, target level and progress; hidden when there is none.</summary>
    public class BlackSmithProgressBehaviour : MonoBehaviour
    {
        [SerializeField]
        private BlacksmithDialogBehaviour _parent;
        [SerializeField]
        private Text _nameText;
        [SerializeField]
        private Text _levelText;
        [SerializeField]
        private Image _preview;
        [SerializeField]
        private Slider _progresSlider;
        [SerializeField]
        private Text _progresText;
        [SerializeField]
        private Button _cancelButton;

        /// <summary>
        /// The task whose name and level are on screen, compared by reference so those texts are
        /// not rewritten on every call.
        /// </summary>
        private UnitUpgrade _shownTask;

        public void UpdateView()
        {
            UnitUpgrade currentTask = _parent.CurrentTask;
            bool isActive = currentTask != null && !currentTask.IsFinished && !currentTask.IsDisposed;

            if (gameObject.activeSelf != isActive)
            {
                gameObject.SetActive(isActive);
            }
            if (!isActive)
            {
                // Forgetting the task makes the next one shown fill in its texts again, even if it
                // is the same object.
                _shownTask = null;
                return;
            }

            if (_shownTask != currentTask)
            {
                _shownTask = currentTask;
                _nameText.text = MessageHelpers.GetUnitLocalizedDescription(currentTask.UnitType).Name;
                _levelText.text = currentTask.Level.ToString();
                if (_parent.Resources != null)
                {
                    _preview.sprite = _parent.Resources.GetUnitArmorImage(currentTask.UnitType, currentTask.Level);
                }
            }

            var building = _parent.Building;
            _progresSlider.value = currentTask.Progress;
            // TimeLeft is read as seconds; for example, 90 becomes a span of one and a half
            // minutes.
            _progresText.text = MessageHelpers.GetLocalizedTimeSpan(TimeSpan.FromSeconds(currentTask.TimeLeft));
            // Cancelling is allowed only while the building exists and neither the building nor
            // its tile is suspended.
            _cancelButton.interactable = building != null && !building.IsSuspended && !building.Tile.IsSuspended;
        }
    }
}
