using System;

namespace Garrolor.Game
{
	// A timed operation; the server sends its state, the client counts its time left down.
	public abstract class Task : RemoteObject
	{
		private TileId _position;
		public TileId Position { get { return _position; } }

		private TaskStatusId _status;
		public TaskStatusId Status { get { return _status; } }

		private int _totalTime;
		public int EstimatedTime { get { return _totalTime; } }

		private float _timeLeft;
		public float TimeLeft { get { return _timeLeft; } }
		// Whole seconds until the task ends, and since it began.
		public int TimeToNextEvent { get { return (int)Math.Ceiling(_timeLeft); } }
		/// <summary>
		/// Uses the rounded-up time left. With 10 in total and 3.2 left, that is 4 to go and 6
		/// elapsed.
		/// </summary>
		public int ElapsedTime { get { return _totalTime - TimeToNextEvent; } }
		/// <summary>
		/// A zero total counts as done instead of dividing by zero. The cap at 1 covers a negative
		/// time left.
		/// </summary>
		public float Progress { get { return _totalTime > 0 ? Math.Min(1.0f, (_totalTime - _timeLeft) / _totalTime) : 1.0f; } }

		// Known to the server (a task begun by the client has no id until it answers).
		public bool IsInitialized { get { return Id != 0; } }
		public bool IsRunning { get { return _status == TaskStatusId.InProgress || _status == TaskStatusId.Active; } }
		public bool IsFinishedOrSuspended { get { return IsFinished || IsSuspended; } }
		/// <summary>
		/// Running out of time counts as finished even before the server sends a finished status.
		/// </summary>
		public bool IsFinished { get { return IsInitialized && (_timeLeft <= 0 || _status == TaskStatusId.Complete || _status == TaskStatusId.Completed || _status == TaskStatusId.Finished); } }

		protected Task()
		{
		}

		protected Task(TaskData data, long timestamp)
			: base(data, timestamp)
		{
			SyncTask(data);
		}

		protected void SetPosition(TileId position)
		{
			_position = position;
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			SyncTask(data as TaskData);
		}

		// Returns true when the time has just run out: the task then waits for the server's word.
		internal bool Update(float deltaTime)
		{
			// Unknown, suspended, idle or expired tasks keep their time, so the run-out is
			// reported only once.
			if (!IsInitialized || IsSuspended || !IsRunning || _timeLeft <= 0)
			{
				return false;
			}
			// Clamped so TimeToNextEvent never goes below zero.
			_timeLeft = Math.Max(0, _timeLeft - deltaTime);
			if (_timeLeft <= 0)
			{
				// Suspending stops any further countdown until the server's state comes in.
				SetSuspended(true);
				return true;
			}
			return false;
		}

		private void SyncTask(TaskData data)
		{
			_position = data.Position;
			_status = data.Status;
			_totalTime = data.TotalTime;
			_timeLeft = data.TimeLeft;
		}
	}
}
