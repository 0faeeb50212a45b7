/*
 * Owns the Garrolor tile views of a map: CreateView attaches and initializes one per tile, and
 * model events for tiles, buildings and sync completion refresh the matching views. It also tracks
 * a single active view and the display mode, pushing changes to the views. It keeps one water bump
 * object for each 10-unit block that covers the visible area, adding and disposing them as the
 * view rect moves. Initialize subscribes to the model events and OnDestroy unsubscribes from them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
	class GarrolorMap : GarrolorMapView<IGarrolorTileView>, IGarrolorMapView
	{
		/// <summary>
		/// Edge length of one water block, in tile-position units.
		/// </summary>
		const int _waterTileSize = 10;

		IGameResources _gameResources;
		IGameUi _gameUi;
		GarrolorMapBorders _mapBorders;

		[SerializeField]
		[ReadOnlyField]
		GameViewModeId _displayMode = GameViewModeId.Grid;

		[SerializeField]
		[ReadOnlyField]
		Transform _waterRoot;

		/// <summary>
		/// Water bump resource for each water block currently inside the view.
		/// </summary>
		Dictionary<TileId, IUnityResource> _waterTilesMap = new Dictionary<TileId, IUnityResource>( 8, TileId.EqualityComparer );

		IGarrolorTileView _activeView;

		internal void Initialize( TileMap map, GarrolorMapBorders mapBorders )
		{
			Initialize( map );

			_gameResources = ResolveDependency<IGameResources>();
			_gameUi = ResolveDependency<IGameUi>();
			_mapBorders = mapBorders;

			_waterRoot = new GameObject( "Water" ).transform;
			_waterRoot.SetParent( ObjectsTransform, false );

			Model.ObjectChanged += OnTileChanged;
			Model.Buildings.ObjectChanged += OnBuildingChanged;
			Model.CollectionSynced += OnSyncComplete;
		}

		public GameViewModeId DisplayMode
		{
			get { return _displayMode; }
			set
			{
				if( _displayMode != value )
				{
					// The views get the new mode before the field changes.
					ResetDisplayMode( value );
					_displayMode = value;
				}
			}
		}

		public IGarrolorTileView ActiveView
		{
			get { return _activeView; }
			set
			{
				// The old view is deactivated before the new one is activated; both must be
				// Garrolor instances for the casts.
				if( _activeView != value )
				{
					if( _activeView != null )
					{
						( (Garrolor)_activeView ).SetActive( false );
					}
					_activeView = value;
					if( _activeView != null )
					{
						( (Garrolor)_activeView ).SetActive( true );
					}
				}
			}
		}


		protected override void OnViewRectChanged( TileIdRect visibleRect )
		{
			// Calc water tiles positioins
			Vector2 minTilePos;
			Vector2 maxTilePos;

			Model.CalcTilePosition( visibleRect.Min, out minTilePos.x, out minTilePos.y );
			Model.CalcTilePosition( visibleRect.Max, out maxTilePos.x, out maxTilePos.y );

			// Corners map to water blocks, and Normalize orders the rect so that iteration covers
			// min to max.
			TileId minWaterTile = GetWaterTileId( minTilePos );
			TileId maxWaterTile = GetWaterTileId( maxTilePos );

			int objTypeId = _gameResources.GetObjectTypeId( ObjectTypeId.WaterTileBump );

			List<TileId> removeIds = new List<TileId>( 8 );
			TileIdRect rect = new TileIdRect( minWaterTile, maxWaterTile );
			rect.Normalize();

			// Blocks to drop are collected first because the dictionary cannot change while its
			// keys are enumerated; they are disposed after the new blocks are added.
			foreach( var tile in _waterTilesMap.Keys )
			{
				if( !rect.Contains( tile ) )
				{
					removeIds.Add( tile );
				}
			}

			foreach( var tile in rect )
			{
				if( !_waterTilesMap.ContainsKey( tile ) )
				{
					var res = _gameResources.GetResource( objTypeId );
					res.ParentTransform = _waterRoot;
					res.Position = GetWaterTilePosition( tile );
					_waterTilesMap.Add( tile, res );
				}
			}

			foreach( var tile in removeIds )
			{
				_waterTilesMap[tile].Dispose();
				_waterTilesMap.Remove( tile );
			}
		}

		protected override GameView CreateView( GameObject go )
		{
			var view = go.AddComponent<Garrolor>();
			view.Initialize( _gameResources, _gameUi, this );
			return view;
		}

		protected override bool CanReleaseViewsIfDisabled()
		{
			return false;
		}

		void OnDestroy()
		{
			Model.ObjectChanged -= OnTileChanged;
			Model.Buildings.ObjectChanged -= OnBuildingChanged;
			Model.CollectionSynced -= OnSyncComplete;
		}


		void ResetDisplayMode( GameViewModeId displayMode )
		{
			foreach( var item in GetViews() )
			{
				( (Garrolor)item ).ApplyDisplayMode( displayMode );
			}
		}

		void OnSyncComplete( System.Object sender, EventArgs e )
		{
			UpdateView();
		}

		void OnTileChanged( System.Object sender, RemoteObjectEventArgs<TileInfo> e )
		{
			GameView view;
			// Views are looked up by the position's hash code.
			if( TryGetView( e.Object.Position.GetHashCode(), out view ) )
			{
				view.UpdateView();
			}
		}

		void OnBuildingChanged( System.Object sender, RemoteObjectEventArgs<ITileBuilding> e )
		{
			// A missing view or a missing building skips the update.
			GetView( e.Object.Position )?.Building?.UpdateView();
		}

		TileId GetWaterTileId( Vector2 pos )
		{
			// Integer division truncates toward zero, so negative inputs are shifted down one: x =
			// -3 gives 0 and then -1, while x = 23.7 gives 2.
			var result = new TileId( Mathf.FloorToInt( pos.x ) / _waterTileSize, Mathf.FloorToInt( pos.y ) / _waterTileSize );
			if( pos.x < 0 ) result.X--;
			if( pos.y < 0 ) result.Y--;

			return result;
		}

		Vector3 GetWaterTilePosition( TileId tile )
		{
			// Centre of the block at height 0.13: block (2, 3) sits at (25, 0.13, 35).
			return new Vector3( ( tile.X + 0.5f ) * _waterTileSize, 0.13f, ( tile.Y + 0.5f ) * _waterTileSize );
		}
	}
}
