using System;

namespace Garrolor.Game
{
	public interface IRemoteObject
	{
		int Id { get; }
	}

	public interface IRemoteObjectInstance : IRemoteObject, IDisposable
	{
		long Version { get; }
		bool IsDisposed { get; }
		bool IsSuspended { get; }

		bool Sync(IRemoteObjectProxy data, long timestamp);
	}

	// A game object mirrored from the server: it takes a newer state and ignores an older one.
	public abstract class RemoteObject : IRemoteObjectInstance
	{
		private int _id;
		public int Id { get { return _id; } }

		private long _version;
		public long Version { get { return _version; } }

		private bool _isDisposed;
		public bool IsDisposed { get { return _isDisposed; } }

		private bool _isSuspended;
		public bool IsSuspended { get { return _isSuspended; } }

		protected RemoteObject()
		{
		}

		// The derived class applies the state itself once its own fields are set.
		protected RemoteObject(IRemoteObjectProxy data, long timestamp)
		{
			_id = data.Id;
			_version = GetVersion(data, timestamp);
		}

		// The object's version is its own when the server sends one, else the time of the response.
		public static long GetVersion(IRemoteObjectProxy data, long timestamp)
		{
			return data.Version > 0 ? data.Version : timestamp;
		}

		/// <summary>
		/// Takes the state unless disposed or older than the one held; an equal version is applied
		/// again.
		/// </summary>
		public bool Sync(IRemoteObjectProxy data, long timestamp)
		{
			long version = GetVersion(data, timestamp);
			// An object with id 0 has never synced and takes any version. For example, held
			// version 500 rejects 499 and takes 500.
			if (_isDisposed || (_id != 0 && version < _version))
			{
				return false;
			}
			_id = data.Id;
			_version = version;
			// Any accepted state ends a suspension.
			_isSuspended = false;
			SyncState(data);
			return true;
		}

		protected abstract void SyncState(IRemoteObjectProxy data);

		protected void SetSuspended(bool suspended)
		{
			_isSuspended = suspended;
		}

		public void Dispose()
		{
			// Dispose(bool) runs only on the first call.
			if (!_isDisposed)
			{
				Dispose(true);
				_isDisposed = true;
			}
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
