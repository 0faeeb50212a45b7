/*
 * Base class for views placed on one map tile. OnReset takes the tile position from its argument,
 * which must be a TileInfo. Every OnUpdate then repositions the object: the tile becomes 2D
 * coordinates relative to the map's pivot tile, and the subclass turns those into a local Unity
 * position.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
	internal abstract class GarrolorMapObject : GameView, IMapObject
	{
		private IGarrolorMapView _mapView;
		private TileId _mapPosition;

		internal IGarrolorMapView MapView
		{
			get { return _mapView; }
		}

		internal void Initialize(IGarrolorMapView mapView)
		{
			_mapView = mapView;
		}

		#region GameView Members

		protected override void OnReset(object arg)
		{
			_mapPosition = (arg as TileInfo).Position;
        }

		protected override void OnUpdate()
		{
			ApplyPosition();
		}

		#endregion GameView Members

		#region IMapObject Members

		public TileId MapPosition
		{
			get { return _mapPosition; }
		}

		#endregion IMapObject Members

		private void ApplyPosition()
		{
			Vector2 tilePosition2d = new Vector2();

			var map = GameInfo.Instance;

			TileHelpers.GetTilePosition2d(_mapPosition, map.Map.PivotTileId, out tilePosition2d.x, out tilePosition2d.y);

			var localPosition = GetUnityPosition(tilePosition2d);

			transform.localPosition = localPosition;
		}

		protected abstract Vector3 GetUnityPosition(Vector2 tilePosition2d);
	}
}
