namespace Garrolor.Game
{
	public interface ITaskOwner<out T> where T : Task
	{
		T Task { get; }
		bool IsTaskAssigned { get; }
	}

	// An object that runs at most one task at a time.
	public abstract class TaskOwner<T> : RemoteObject, ITaskOwner<T> where T : Task
	{
		private T _task;
		public T Task { get { return _task; } }
		public bool IsTaskAssigned { get { return _task != null; } }

		private bool _isLocked;
		public bool IsLocked { get { return _isLocked; } }

		protected TaskOwner()
		{
		}

		protected TaskOwner(IRemoteObjectProxy data, long timestamp)
			: base(data, timestamp)
		{
		}

		protected internal void SetLocked(bool locked)
		{
			_isLocked = locked;
		}

		// Drops the task; a task the server does not know yet goes away with it.
		public void CancelTask()
		{
			CancelTask(_task);
		}

		// Drops the task if it is still this object's task.
		public void CancelTask(T task)
		{
			// A task that is not the current one is ignored, so a stale cancel cannot drop a newer
			// task.
			if (task != null && task == _task)
			{
				// The reference is cleared before disposing, so the owner never points at a
				// disposed task.
				ResetTaskReference(null);
				// Tasks with a server id are only dropped from the owner, not disposed.
				if (!task.IsInitialized)
				{
					task.Dispose();
				}
			}
		}

		/// <summary>
		/// TileBuilding overrides this to pull in its next queued task.
		/// </summary>
		protected internal virtual void ResetTaskReference(T task)
		{
			_task = task;
		}

		protected override void Dispose(bool disposing)
		{
			_task = null;
			base.Dispose(disposing);
		}
	}
}
