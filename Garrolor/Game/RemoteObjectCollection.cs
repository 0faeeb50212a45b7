/*
 * Keeps client mirrors of server objects in a dictionary keyed by server id and raises events as
 * objects arrive, change and go. AddOrUpdate is the core: it creates unknown objects through the
 * derived CreateObject and lets each known object's Sync accept or refuse the data by version. It
 * also removes objects whose data carries Removed. Sync feeds a full snapshot through AddOrUpdate
 * and then drops in-scope objects it did not mention. Every removal goes through RemoveObject,
 * which raises ObjectRemoved before disposing.
 */
using PrineFen.Foundation;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Garrolor.Game
{
	public class RemoteObjectEventArgs<T> : EventArgs
	{
		public T Object { get; }

		public RemoteObjectEventArgs(T obj)
		{
			Object = obj;
		}
	}

	public interface IRemoteObjectEvents<T>
	{
		event EventHandler<RemoteObjectEventArgs<T>> ObjectAdded;
		event EventHandler<RemoteObjectEventArgs<T>> ObjectChanged;
		event EventHandler<RemoteObjectEventArgs<T>> ObjectRemoved;
		event EventHandler<RemoteObjectEventArgs<T>> ObjectSuspended;
		event EventHandler CollectionSynced;
	}

	public interface IRemoteObjectCollection<T, TData> : IEnumerable<T>
	{
		int Count { get; }

		T AddOrUpdate(TData data, long timestamp);
		void AddOrUpdate(TData[] data, long timestamp);
		void Remove(int[] ids, long timestamp);
		void Sync(TData[] data, long timestamp);
		bool TryGetValue(int id, out T obj);
		bool ContainsKey(int id);
	}

	// Objects by id; syncing adds new ones, updates known ones by version and removes the ones gone.
	public abstract class RemoteObjectCollection<T, TData>
		: IRemoteObjectCollection<T, TData>, IRemoteObjectEvents<T>, IReadOnlyCollection<int, T>, IDisposable
		where T : class, IRemoteObjectInstance
		where TData : RemoteObjectData
	{
		/// <summary>
		/// Id 0 is never a key, because AddOrUpdate and Add refuse data without an id.
		/// </summary>
		private readonly Dictionary<int, T> _objects;

		public event EventHandler<RemoteObjectEventArgs<T>> ObjectAdded;
		public event EventHandler<RemoteObjectEventArgs<T>> ObjectChanged;
		public event EventHandler<RemoteObjectEventArgs<T>> ObjectRemoved;
		public event EventHandler<RemoteObjectEventArgs<T>> ObjectSuspended;
		public event EventHandler CollectionSynced;

		protected RemoteObjectCollection(int capacity)
		{
			_objects = new Dictionary<int, T>(capacity);
		}

		public int Count { get { return _objects.Count; } }

		public T[] ToArray()
		{
			var objects = new T[_objects.Count];
			_objects.Values.CopyTo(objects, 0);
			return objects;
		}

		/// <summary>
		/// Throws KeyNotFoundException for an unknown id, whereas GetValue returns null instead.
		/// </summary>
		public T this[int id] { get { return _objects[id]; } }

		public T GetValue(int id)
		{
			T obj;
			return _objects.TryGetValue(id, out obj) ? obj : null;
		}

		public bool TryGetValue(int id, out T obj)
		{
			return _objects.TryGetValue(id, out obj);
		}

		public bool ContainsKey(int id)
		{
			return _objects.ContainsKey(id);
		}

		public T AddOrUpdate(TData data, long timestamp)
		{
			// Null or id-less data changes nothing and yields null.
			if (data == null || data.Id == 0)
			{
				return null;
			}
			T obj;
			if (_objects.TryGetValue(data.Id, out obj))
			{
				if (data.Removed)
				{
					// the removal carries the object's last state (a task's end status), which the removal's listeners read
					if (obj.Sync(data, timestamp))
					{
						// The object is removed only when Sync accepts the removal's version: an
						// object at version 5 is kept when the removal carries version 3.
						RemoveObject(obj);
					}
					return null;
				}
				// When Sync refuses stale data, the object is still returned but no ObjectChanged
				// is raised.
				if (obj.Sync(data, timestamp))
				{
					OnObjectChanged(obj);
				}
				return obj;
			}
			// A removal for an object never seen creates nothing.
			if (data.Removed)
			{
				return null;
			}
			obj = CreateObject(data, timestamp);
			// The object is stored before ObjectAdded so that handlers can already look it up by
			// id.
			_objects[data.Id] = obj;
			OnObjectAdded(obj);
			return obj;
		}

		public void AddOrUpdate(TData[] data, long timestamp)
		{
			if (data != null)
			{
				foreach (var item in data)
				{
					AddOrUpdate(item, timestamp);
				}
			}
		}

		public T Add(TData data, long timestamp)
		{
			return AddOrUpdate(data, timestamp);
		}

		// Registers an object the client made (no id yet) with the state the server gave it;
		// an object already known by that id is kept instead and the client's one is disposed.
		public T Add(T obj, TData data, long timestamp)
		{
			if (obj == null || obj.Id != 0)
			{
				// An object that already has an id is not registered here; only the data is
				// applied.
				return AddOrUpdate(data, timestamp);
			}
			// The checks run in order, so obj.Sync is attempted only when the data is new, live
			// and unclaimed. Any failure applies the data the usual way and disposes the client
			// object.
			if (data == null || data.Id == 0 || data.Removed || _objects.ContainsKey(data.Id) || !obj.Sync(data, timestamp))
			{
				var known = AddOrUpdate(data, timestamp);
				obj.Dispose();
				return known;
			}
			// obj.Sync has just copied data.Id into the object, so the key and the object's Id
			// agree.
			_objects[data.Id] = obj;
			OnObjectAdded(obj);
			return obj;
		}

		public void Remove(int[] ids, long timestamp)
		{
			if (ids != null)
			{
				foreach (var id in ids)
				{
					Remove(id, timestamp);
				}
			}
		}

		public void Remove(int id, long timestamp)
		{
			T obj;
			// A removal stamped earlier than the object's version is ignored: an object at version
			// 120 survives a removal at 100.
			if (_objects.TryGetValue(id, out obj) && timestamp >= obj.Version)
			{
				RemoveObject(obj);
			}
		}

		public void Remove(IRemoteObject obj, long timestamp)
		{
			if (obj != null)
			{
				Remove(obj.Id, timestamp);
			}
		}

		// Removes the object whatever its version.
		public void Remove(int id)
		{
			RemoveObject(GetValue(id));
		}

		public virtual void Sync(TData[] data, long timestamp)
		{
			Sync(data, timestamp, null);
		}

		// The data is the whole state of the objects in scope (all when scope is null): the others are removed.
		public void Sync(IEnumerable<TData> data, long timestamp, Predicate<T> scope)
		{
			// Collects the ids of every object AddOrUpdate returned. A known object whose stale
			// data Sync refused is still returned, so it counts as present and is kept.
			var ids = new HashSet<int>();
			if (data != null)
			{
				foreach (var item in data)
				{
					if (item != null && AddOrUpdate(item, timestamp) != null)
					{
						ids.Add(item.Id);
					}
				}
			}
			// Removal waits for a second loop because removing from the dictionary while
			// enumerating its Values would throw.
			var gone = new List<T>();
			foreach (var obj in _objects.Values)
			{
				// Objects newer than the snapshot stay: with timestamp 100, an object at version
				// 130 that is missing from the data is kept.
				if (!ids.Contains(obj.Id) && obj.Version <= timestamp && (scope == null || scope(obj)))
				{
					gone.Add(obj);
				}
			}
			foreach (var obj in gone)
			{
				RemoveObject(obj);
			}
			// Raised even when data is null; in that case every in-scope object at or below the
			// timestamp has been removed.
			CollectionSynced?.Invoke(this, EventArgs.Empty);
		}

		protected abstract T CreateObject(TData data, long timestamp);

		protected bool RemoveObject(T obj)
		{
			// ObjectRemoved fires before Dispose so listeners still see a live object. Null or
			// unknown objects return false.
			if (obj != null && _objects.Remove(obj.Id))
			{
				OnObjectRemoved(obj);
				obj.Dispose();
				return true;
			}
			return false;
		}

		// Raises ObjectChanged for a registered object the client changed itself.
		internal void NotifyChanged(T obj)
		{
			T known;
			// The reference check means another instance sharing the id raises nothing.
			if (obj != null && _objects.TryGetValue(obj.Id, out known) && known == obj)
			{
				OnObjectChanged(obj);
			}
		}

		protected virtual void OnObjectAdded(T obj)
		{
			ObjectAdded?.Invoke(this, new RemoteObjectEventArgs<T>(obj));
		}

		protected virtual void OnObjectChanged(T obj)
		{
			ObjectChanged?.Invoke(this, new RemoteObjectEventArgs<T>(obj));
		}

		protected virtual void OnObjectRemoved(T obj)
		{
			ObjectRemoved?.Invoke(this, new RemoteObjectEventArgs<T>(obj));
		}

		protected virtual void OnObjectSuspended(T obj)
		{
			ObjectSuspended?.Invoke(this, new RemoteObjectEventArgs<T>(obj));
		}

		public IEnumerator<T> GetEnumerator()
		{
			return _objects.Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Disposes every object and clears the dictionary without raising ObjectRemoved.
			foreach (var obj in _objects.Values)
			{
				obj.Dispose();
			}
			_objects.Clear();
		}
	}
}
