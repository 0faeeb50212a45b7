/*
 * Renders a building's unit spawn queue. The running task goes in a fixed active element with a
 * progress bar, and the queued tasks go into pooled elements under a scroll view, with runs of
 * tasks of the same unit type merged into one element. UpdateQueue also sums remaining seconds and
 * unit counts into the total time and queue length texts. UpdateQueue reads the resources and game
 * info that Initialize stores. Spare elements move between the units root and a pool transform
 * rather than being destroyed.
 */
using PrineFen.Foundation.Unity;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	public class CreateUnitQueueHolder : MonoBehaviour
	{
		[SerializeField]
		[Header("Panels")]
		private Transform _unitsPool;

		[SerializeField]
		private Transform _unitsRoot;

		[SerializeField]
		private ScrollRect _scrollRect;

		[SerializeField]
		private CreateUnitQueueElement _activeElement;

		[SerializeField]
		private CreateUnitQueueElement _queueElementPrefab;

		[SerializeField]
		[Header("Task")]
		private GameObject _taskProgressGo;

		[SerializeField]
		private Slider _taskProgress;

		[SerializeField]
		private Text _progressText;

		[SerializeField]
		private Text _queueLength;

		[SerializeField]
		private Text _totalTimeText;

		[SerializeField]
		private Text _totalTimeValueText;

		[SerializeField]
		[Header("Elements")]
		private int _elementsOnScreen = 4;

		private IGameResources _gameResources;
		private GameInfo _gameInfo;

		public void Initialize(IGameResources gameResources, GameInfo gameInfo)
		{
			_gameResources = gameResources;
			_gameInfo = gameInfo;
		}

		public void UpdateQueue(TileBuildingTask activeTask, TileBuildingTask[] queuedTasks, bool interactable)
		{
			int totalTime = 0;
			int activeElementCount = 0;

			// isEmpty holds true when there is an active task. It controls whether the progress
			// bar and total time are shown.
			bool isEmpty = activeTask != null;
			int currentQueueLength = 0;
			if (isEmpty)
			{
				UnitSpawn task = (UnitSpawn)activeTask;
				// Remaining seconds: an estimate of 60 with 45 elapsed gives 15.
				int duration = task.EstimatedTime - task.ElapsedTime;

				int unitLevel = _gameInfo.Player.Realm.GetUnitTypeLevel(task.UnitType);
				_activeElement.ResetElement(_gameResources.GetUnitIcon(task.UnitType, unitLevel));
				_activeElement.AddUnitSpawn(task, interactable, true);

				_taskProgress.value = task.Progress;

				_progressText.text = MessageHelpers.GetLocalizedTimeSpan(TimeSpan.FromSeconds(duration));

				totalTime += duration;
				currentQueueLength += task.Count;
			}
			_taskProgressGo.SetActive(isEmpty);
			_totalTimeText.gameObject.SetActive(isEmpty);
			_totalTimeValueText.gameObject.SetActive(isEmpty);

			for (int i = 0; queuedTasks != null && i < queuedTasks.Length; i++)
			{
				activeElementCount++;
				// Elements are created only when more groups exist than children. Each new element
				// is placed first among its siblings.
				if (_unitsRoot.childCount < activeElementCount)
				{
					Transform obj = GetOrCreateQueueElement();

					obj.SetParent(_unitsRoot, false);
					obj.SetAsFirstSibling();
				}
				// Group n, counted from 1, uses child childCount - n. With 3 children, the first
				// group takes index 2 and the second takes index 1.
				var newElement = _unitsRoot.GetChild(_unitsRoot.childCount - 1 - (activeElementCount - 1));
				var createUnitQueueElement = newElement.GetComponent<CreateUnitQueueElement>();

				UnitSpawn spawn = (UnitSpawn)queuedTasks[i];
				// The last task has no following task to merge with.
				bool needAdd = i < queuedTasks.Length - 1;

				int unitLevel = _gameInfo.Player.Realm.GetUnitTypeLevel(spawn.UnitType);

				totalTime += spawn.EstimatedTime - spawn.ElapsedTime;
				currentQueueLength += spawn.Count;
				createUnitQueueElement.ResetElement(_gameResources.GetUnitIcon(spawn.UnitType, unitLevel));
				createUnitQueueElement.AddUnitSpawn(spawn, interactable);

				// Absorbs following tasks while they share the spawn's unit type and advances i
				// past them. Types A, A, B give one element holding two A tasks and one element
				// for B.
				while (needAdd && i < queuedTasks.Length - 1)
				{
					UnitSpawn next = (UnitSpawn)queuedTasks[i + 1];
					needAdd = spawn.UnitType == next.UnitType;
					if (needAdd)
					{
						createUnitQueueElement.AddUnitSpawn(next, interactable);
						totalTime += next.EstimatedTime - next.ElapsedTime;
						currentQueueLength += next.Count;
						i++;
					}
				}
			}

			_totalTimeValueText.text = MessageHelpers.GetLocalizedTimeSpan(TimeSpan.FromSeconds(totalTime));
			_queueLength.text = currentQueueLength.ToString();

			// Groups occupy the highest child indices, so the unused elements sit at the front and
			// are returned to the pool from index 0.
			while (_unitsRoot.childCount > activeElementCount)
			{
				Transform obj = _unitsRoot.GetChild(0);
				obj.SetParent(_unitsPool, false);
			}

			// Scrolling is on only when there are more elements than fit on screen. Otherwise the
			// view is pinned to its right end.
			if (_unitsRoot.childCount > _elementsOnScreen)
			{
				_scrollRect.enabled = true;
			}
			else
			{
				_scrollRect.enabled = false;
				_scrollRect.horizontalNormalizedPosition = 1f;
			}
		}

		private void Start()
		{
			_totalTimeText.text = "date_time.total_time".Localized();
		}

		private Transform GetOrCreateQueueElement()
		{
			Transform go;
			if (_unitsPool.childCount > 0)
			{
				go = _unitsPool.GetChild(0);
			}
			else
			{
				// The pool is empty, so a new copy of the prefab is made. The caller sets its
				// parent.
				go = Instantiate(_queueElementPrefab).transform;
			}
			go.gameObject.SetActive(true);
			return go.transform;
		}
	}
}
