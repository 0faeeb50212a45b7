/*
 * One slot in the unit creation queue display. It groups one or more spawn tasks of the same unit
 * type under a single preview and a summed count. ResetElement clears the list and count, so it
 * comes before a group's first AddUnitSpawn. The first spawn added becomes the active task that
 * sets the preview tint and cancel button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	public class CreateUnitQueueElement : MonoBehaviour
	{
		[SerializeField]
		private CreateUnitBehaviour _createUnitBehaviour;
		[SerializeField]
		private Image _previewImage;
		[SerializeField]
		private Button _cancelButton;
		[SerializeField]
		private Text _countText;

		private int _count;
		private static readonly Color _halfTransparent = new Color(1f, 1f, 1f, 0.5f);
		private readonly List<UnitSpawn> _unitSpawns = new List<UnitSpawn>(16);

		protected UnitSpawn ActiveTask
		{
			get
			{
				if (_unitSpawns.Count > 0)
				{
					return _unitSpawns[0];
				}
				return null;
			}
		}

		public void ResetElement(Sprite previewImage)
		{
			_previewImage.sprite = previewImage;
			_unitSpawns.Clear();
			_count = 0;
		}

		public void AddUnitSpawn(UnitSpawn unitSpawn, bool interactable, bool isActive = false)
		{
			_unitSpawns.Add(unitSpawn);

			_count += unitSpawn.Count;
			_countText.text = _count.ToString();
			// The active slot hides its counter when it holds a single unit, while a queued slot
			// shows it for any count above zero. An active count of 1 hides it; a queued count of
			// 1 shows it.
			_countText.transform.parent.gameObject.SetActive((isActive && _count > 1) || (!isActive && _count > 0));

			if (isActive)
			{
				_cancelButton.interactable = interactable && unitSpawn.Status == TaskStatusId.Active;
			}
			else
			{
				_cancelButton.interactable = interactable;
			}

			UnitSpawn activeTask = ActiveTask;
			if (activeTask != null)
			{
				bool isTaskInitialized = activeTask.IsInitialized;
				Color color = isTaskInitialized ? Color.white : _halfTransparent;
				_previewImage.color = color;
				// An uninitialized first task dims the preview and disables cancel, whatever the
				// earlier setting was.
				_cancelButton.interactable &= isTaskInitialized;
			}
		}

		public void OnCancelClicked()
		{
			if (_unitSpawns.Count > 0)
			{
				// Cancel acts only on the group's first spawn, which is then dropped from the
				// local list.
				_createUnitBehaviour.OnCancelTaskButtonClicked(_unitSpawns[0]);
				_unitSpawns.RemoveAt(0);
			}
		}
	}
}
