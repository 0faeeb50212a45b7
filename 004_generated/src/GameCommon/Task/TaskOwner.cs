namespace Garrolor.Game
{
	// An object that runs at most one task at a time.
	public abstract class TaskOwner<T> : RemoteObject where T : Task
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

		protected void SetLocked(bool locked)
		{
			_isLocked = locked;
		}

		// Drops the task; a task the server does not know yet goes away with it.
		protected void CancelTask()
		{
			var task = _task;
			_task = null;
			if (task != null && !task.IsInitialized)
			{
				task.Dispose();
			}
		}

		protected internal void ResetTaskReference(T task)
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
