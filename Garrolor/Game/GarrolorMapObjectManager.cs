/*
 * Owns the map's object overlays: resource boxes, garrison frames, map signs, bonus chests and the
 * range view, each a component on its own child object. Initialize builds them, hides the pool
 * root, and subscribes to map view changes, realm stat syncs and map object changes. OnDestroy
 * unsubscribes, so Initialize must have run first. Broad changes only set a dirty flag, and Update
 * turns any number of them within a frame into one UpdateView per collection. A change to one
 * tile's object instead refreshes that tile's views at once.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
	internal class GarrolorMapObjectManager : UnityDisposableBehaviour, IGarrolorMapObjectManager
	{
		private IGarrolorMapView _mapView;
		private GameInfo _gameInfo;

		private Transform _mapObjectsPool;

		//IGarrolorMapObjectManager
		private GarrolorMapResourceBoxCollection _resourceBoxes;
		private GarrolorMapGarrisonFrameCollection _garrisonFrames;
		private GarrolorMapSignViewCollection _mapSigns;
		private GarrolorMapBonusChestCollection _bonusChests;
		private GarrolorMapRangeItemCollection _mapRadius;

		private bool _needUpdate;

		#region IUnityMapObjectManager Members

		internal void Initialize(GameInfo gameInfo, IGarrolorMapView mapView)
		{
			var gameResources = this.ResolveDependency<IGameResources>();

			_gameInfo = gameInfo;
			_mapView = mapView;
			_mapObjectsPool = CreateObjectPoolRoot();
			// The pool root starts inactive, so anything placed under it stays hidden.
			_mapObjectsPool.gameObject.SetActive(false);

			_resourceBoxes = new GameObject(string.Empty).AddComponent<GarrolorMapResourceBoxCollection>();
			_resourceBoxes.transform.SetParent(transform, false);
			_resourceBoxes.Initialize(_mapView, gameResources, gameInfo.UnitManager.Groups);

			_garrisonFrames = new GameObject(string.Empty).AddComponent<GarrolorMapGarrisonFrameCollection>();
			_garrisonFrames.transform.SetParent(transform, false);
			_garrisonFrames.Initialize(_mapView, gameResources);

			_mapSigns = new GameObject(string.Empty).AddComponent<GarrolorMapSignViewCollection>();
			_mapSigns.transform.SetParent(transform, false);
			_mapSigns.Initialize(_mapView, gameResources);

			_bonusChests = new GameObject(string.Empty).AddComponent<GarrolorMapBonusChestCollection>();
			_bonusChests.transform.SetParent(transform, false);
			_bonusChests.Initialize(_mapView, gameResources, _gameInfo.Map.BonusChests);

			_mapRadius = new GameObject(string.Empty).AddComponent<GarrolorMapRangeItemCollection>();
			_mapRadius.transform.SetParent(transform, false);
			_mapRadius.Initialize(_mapView, gameResources);

			_mapView.Changed += OnMapViewChanged;
			_gameInfo.RealmStats.Synced += OnRealmStatsSynced;
			_gameInfo.Map.ObjectChanged += OnMapObjectChanged;
		}

		public bool Enabled
		{
			// The getter reports only the resource boxes. The setter switches garrison frames and
			// resource boxes and leaves signs, chests and the range view as they are.
			get { return _resourceBoxes.Enabled; }
			set
			{
				_garrisonFrames.enabled = value;
				_resourceBoxes.Enabled = value;
			}
		}

		public void UpdateView()
		{
			// Defers the refresh to the next Update rather than running it now.
			_needUpdate = true;
		}

		public IMapObjectCollection<IResourceBox> ResourceBoxes
		{
			get { return _resourceBoxes; }
		}

		public IMapObjectCollection<IMapObject> GarrisonFrames
		{
			get { return _garrisonFrames; }
		}

		public IMapObjectCollection<IMapSignObject> MapSigns
		{
			get { return _mapSigns; }
		}

		public IMapObjectCollection<IBonusChestObject> BonusChests
		{
			get { return _bonusChests; }
		}

		public IMapRange MapRadiusView
		{
			get { return _mapRadius; }
		}

		private const string _unityLayerMask = "MapObject";
		/// <summary>
		/// Used as the raycast's maximum distance.
		/// </summary>
		private const int _InUnityLayerMask = 100;

		public bool Raycast(Ray ray, out IMapObject mapObject)
		{
			RaycastHit raycastHit;

			if (Physics.Raycast(ray, out raycastHit, _InUnityLayerMask, LayerMask.GetMask(_unityLayerMask)))
			{
				var point = raycastHit.point;

				// A hit below this manager's height counts as a miss even though it struck a
				// MapObject collider. A hit at or above it yields the IMapObject looked up from
				// the struck transform, and false if none is found.
				if (point.y >= transform.position.y)
				{
					mapObject = raycastHit.transform.GetComponentInParent<IMapObject>(false, false);
				}
				else
				{
					mapObject = null;
				}

				return mapObject != null;
			}

			mapObject = null;

			return false;
		}

		#endregion IUnityMapObjectManager Members

		#region MonoBehaviour Members

		private void Update()
		{
			if (_needUpdate)
			{
				OnUpdate();
				// The flag is cleared only after every collection has refreshed, so an exception
				// leaves it set and the refresh runs again next frame.
				_needUpdate = false;
			}
		}

		private void OnDestroy()
		{
			_mapView.Changed -= OnMapViewChanged;
			_gameInfo.RealmStats.Synced -= OnRealmStatsSynced;
			_gameInfo.Map.ObjectChanged -= OnMapObjectChanged;
		}

		#endregion MonoBehaviour Members

		protected override void Dispose(bool disposing)
		{
			// Each collection is disposed and then nulled, so a second Dispose skips it; event
			// subscriptions are left to OnDestroy.
			if (_garrisonFrames != null)
			{
				_garrisonFrames.Dispose();
				_garrisonFrames = null;
			}

			if (_resourceBoxes != null)
			{
				_resourceBoxes.Dispose();
				_resourceBoxes = null;
			}

			if (_mapSigns != null)
			{
				_mapSigns.Dispose();
				_mapSigns = null;
			}

			if (_bonusChests != null)
			{
				_bonusChests.Dispose();
				_bonusChests = null;
			}

			if (_mapRadius != null)
			{
				_mapRadius.Dispose();
				_mapRadius = null;
			}
		}

		private Transform CreateObjectPoolRoot()
		{
			var go = new GameObject("MapObjectsPool");
			var result = go.transform;
			result.SetParent(transform, false);

			return result;
		}

		private void OnUpdate()
		{
			_resourceBoxes.UpdateView();
			_garrisonFrames.UpdateView();
			_mapSigns.UpdateView();
			_bonusChests.UpdateView();
			_mapRadius.UpdateView();
		}

		#region IGameView Members

		private void OnMapViewChanged(object sender, System.EventArgs e)
		{
			_needUpdate = true;
		}

		#endregion IGameView Members

		#region IMapObjectManager Members

		private void OnRealmStatsSynced(object sender, System.EventArgs e)
		{
			_needUpdate = true;
		}

		#endregion IMapObjectManager Members

		#region GameInfo.Map events handlers

		private void OnMapObjectChanged(object sender, RemoteObjectEventArgs<TileInfo> e)
		{
			var position = e.Object.Position;
			// Only this tile's resource box and bonus chest are refreshed, immediately and without
			// setting the dirty flag; a null view means that collection has nothing on this tile.
			var resourceBox = _resourceBoxes.GetView(position);
			var bonusChest = _bonusChests.GetView(position);

			if (resourceBox != null)
			{
				resourceBox.UpdateView();
			}

			if (bonusChest != null)
			{
				bonusChest.UpdateView();
			}
		}

		#endregion GameInfo events handlers
	}
}
