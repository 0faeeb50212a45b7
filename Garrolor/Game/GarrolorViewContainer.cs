/*
 * Groups the extra views attached to one tile view and forwards the tile's notifications to them.
 * Pivot, display mode and active changes go to every child that is itself an
 * ITileNotificationTarget. Add parents an item under this container and brings it in line with the
 * tile's basement pivot, the map's display mode and the tile's active state, so Initialize must
 * run first. Removing a child detaches it by clearing its pivot and parent.
 */
using System.Collections;
using System.Collections.Generic;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    internal class GarrolorViewContainer<T> : UnityMonoBehaviour, ICollection<T>, ITileNotificationTarget where T : IUnityGameView
	{
		protected List<T> _children = new List<T>(8);
		protected GarrolorMap _mapView;
		protected Garrolor _tileView;

		public T this[int index]
		{
			get { return _children[index]; }
		}

		internal void Initialize(GarrolorMap mapView, Garrolor tileView)
		{
			_mapView = mapView;
			_tileView = tileView;
		}
		
		internal void AddNoReset(T item)
		{
			// Null items are ignored, here and in Add; this variant only parents and stores the
			// item.
			if (item != null)
			{
				item.ParentTransform = transform;
				_children.Add(item);
			}
		}

		public void ResetPivot(Transform pivot)
		{
			foreach (var child in _children)
			{
				var target = child as ITileNotificationTarget;

				if (target != null)
				{
					target.ResetPivot(pivot);
				}
			}
		}

		public void ResetDisplayMode(GameViewModeId displayMode)
		{
			foreach (var child in _children)
			{
				var target = child as ITileNotificationTarget;

				if (target != null)
				{
					target.ResetDisplayMode(displayMode);
				}
			}
		}

		public void ResetActive(bool active)
		{
			foreach (var child in _children)
			{
				var target = child as ITileNotificationTarget;

				if (target != null)
				{
					target.ResetActive(active);
				}
			}
		}

		#region ICollection<T> Members

		public int Count
		{
			get { return _children.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public void Add(T item)
		{
			if (item != null)
			{
				item.ParentTransform = transform;
				_children.Add(item);

				if (item is ITileNotificationTarget)
				{
					var target = (ITileNotificationTarget)item;
					target.ResetPivot(_tileView.BasementPivot);
					target.ResetDisplayMode(_mapView.DisplayMode);
					target.ResetActive(_tileView.IsActive);
				}
			}
		}

		public bool Remove(T item)
		{
			// An item not in the list is left untouched and false is returned.
			if (_children.Remove(item))
			{
				RemoveItem(item);

				return true;
			}

			return false;
		}

		public bool Contains(T item)
		{
			return _children.Contains(item);
		}

		public void Clear()
		{
			// Each child is detached before the list is emptied; RemoveItem does not change the
			// list, so the loop stays valid.
			foreach (var child in _children)
			{
				RemoveItem(child);
			}

			_children.Clear();
		}

		// The tile view goes back to the pool: its children leave it.
		public void Release()
		{
			Clear();
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			_children.CopyTo(array, arrayIndex);
		}

		private void RemoveItem(IUnityGameView item)
		{
			if (item is ITileNotificationTarget)
			{
				((ITileNotificationTarget)item).ResetPivot(null);
			}

			item.ParentTransform = null;
		}

		#endregion ICollection<T> Members

		#region IEnumerable<T> Members

		/// <summary>
		/// Returns List's struct enumerator, so a foreach over this class does not allocate; the
		/// interface versions box it.
		/// </summary>
		public List<T>.Enumerator GetEnumerator()
		{
			return _children.GetEnumerator();
		}

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			return _children.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _children.GetEnumerator();
		}

		#endregion IEnumerable<T> Members
	}
}
