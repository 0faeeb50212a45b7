/*
 * Builds and refreshes the 3D look of one hex map tile from its TileInfo model. Initialize creates
 * the collider and child transforms, and each model update then runs UpdateGarrolor, which swaps
 * resources for coasts, basement, decoration, patches, roads, scaffolding, ridge and a
 * construction progress frame. A slot is replaced only when the type id that the game resources
 * compute for it changes, so repeated updates with the same model keep the existing objects. The
 * basement is the anchor: decoration, patches and roads need its ITileBasementResource form, and
 * ReleaseBasement tears down everything hung on it. The map view drives activation, display mode
 * and the road edges shared with neighbor views.
 */
using System;
using UnityEngine;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using Garrolor.Game.Resources;

namespace Garrolor.Game
{
	class Garrolor : GarrolorView, IGarrolorTileView
	{
		IGameResources _gameResources;
		IGameUi _gameUi;

		[SerializeField]
		[ReadOnlyField]
		GarrolorSubtile _tileBuilding;

		[SerializeField]
		[ReadOnlyField]
		GarrolorChildContainer _children;

		[SerializeField]
		[ReadOnlyField]
		bool _active;

		/// <summary>
		/// Indexed by hex side 0–5; each slot holds the coast piece for that side, or null.
		/// </summary>
		IUnityResource[] _tileSides = new IUnityResource[6];
		/// <summary>
		/// Indexed by hex side 0–5; each slot holds the patch piece shown on that side, or null.
		/// </summary>
		IUnityResource[] _tilePatches = new IUnityResource[6];

		/// <summary>
		/// Raised parent for coasts, patches, basement, ridge and roads, created in Initialize.
		/// </summary>
		Transform _tileData;
		Transform _tileCoastsRoot;
		Transform _tilePatchesRoot;

		IUnityResource _basement;
		IUnityResource _ridge;
		IUnityResource _scaffoldingGo;
		IUnityResource _decoration;
		/// <summary>
		/// Non-null exactly while the tile is shown as selected; IsSelected reads this.
		/// </summary>
		IUnityResource _selection;

		ITileRoadsResource _roads;
		/// <summary>
		/// Same object as _basement when the basement resource implements ITileBasementResource,
		/// else null; decoration, patches and roads are built only while this is set.
		/// </summary>
		ITileBasementResource _basementEx;

		IUiSimpleTextFrame _debugFrame;
		IUiBuildingFrame _constructionProgressFrame;

		GameViewModeId _displayMode;

		#region Interface (Garrolor)

		/// <summary>
		/// Must run once before any reset or update, since the Apply methods use the resources and
		/// the transforms created here.
		/// </summary>
		internal void Initialize( IGameResources gameResources, IGameUi gameUi, GarrolorMap mapView )
		{
			_gameResources = gameResources;
			_gameUi = gameUi;

			// The collider uses the shared tile mesh on the Tile layer, so raycasts filtered to
			// that layer can hit this tile.
			gameObject.AddComponent<MeshCollider>().sharedMesh = _gameResources.TileMesh;
			gameObject.layer = LayerMask.NameToLayer( "Tile" );

			_tileData = new GameObject( "Data" ).transform;
			_tileData.SetParent( transform, false );
			// Data is lifted 2 units above the tile root; Building and Children below are parented
			// to the root itself, not to Data.
			_tileData.localPosition = new Vector3( 0, 2, 0 );

			_tileCoastsRoot = new GameObject( "Coasts" ).transform;
			_tileCoastsRoot.SetParent( _tileData, false );

			_tilePatchesRoot = new GameObject( "Patches" ).transform;
			_tilePatchesRoot.SetParent( _tileData, false );

			var t = new GameObject( "Building", typeof( GarrolorSubtile ) ).transform;
			t.SetParent( transform, false );
			_tileBuilding = t.GetComponent<GarrolorSubtile>();
			_tileBuilding.Initialize( transform, this, _gameResources, _gameUi );

			t = new GameObject( "Children", typeof( GarrolorChildContainer ) ).transform;
			t.SetParent( transform, false );
			_children = t.GetComponent<GarrolorChildContainer>();
			_children.Initialize( mapView, this );
		}

		internal void ApplyDisplayMode( GameViewModeId displayMode )
		{
			_displayMode = displayMode;
			_children.ResetDisplayMode( displayMode );
		}

		internal void SetActive( bool active )
		{
			// The change check keeps repeated calls from resetting the building and children
			// again; _active is written last, after both have been told.
			if( _active != active )
			{
				_tileBuilding.ResetActive( active );
				_children.ResetActive( active );
				_active = active;
			}
		}

		internal void UpdateRoadsSegment( int sideId, bool roadEnabled )
		{
			// Called by a neighbor view whose roads changed, so this tile's edge toward it
			// matches; without a roads resource there is no edge to update.
			if( _roads != null )
			{
				_roads.SetSideEnabled( sideId, roadEnabled );
			}
		}

		#endregion

		#region Interface (IGarrolorTileView)

		public bool IsActive
		{
			get { return _active; }
		}

		public bool IsSelected
		{
			get { return _selection != null; }
		}

		public IGarrolorSubtileView Building
		{
			get { return _tileBuilding; }
		}

		public IGarrolorChildViewContainer Children
		{
			get { return _children; }
		}

		public Transform BasementPivot
		{
			get
			{
				if( _basement != null )
				{
					return _basement.RootTransform;
				}
				return null;
			}
		}

		public override void SetSelection( bool value )
		{
			// Calls that repeat the current state do nothing; turning selection on takes the
			// shared TileSelection object and hangs it under the basement root, and turning it off
			// disposes it.
			if( value != ( _selection != null ) )
			{
				if( value )
				{
					_selection = _gameResources.GetResource( _gameResources.GetObjectTypeId( ObjectTypeId.TileSelection ) );
					_selection.RootTransform.SetParent( BasementPivot, false );
					_selection.RootTransform.gameObject.SetActive( true );
				}
				else
				{
					_selection?.Dispose();
					_selection = null;
				}
			}
		}

		#endregion

		#region UnityDisposableObject (Overriding)

		protected override void Dispose( bool disposing )
		{
			// Releases every resource the view holds before the base disposal; the building
			// subtile and children container are released here because Initialize created them.
			ReleaseRoadsScaffolding();
			ReleaseTileCoasts();
			ReleaseTilePatches();
			ReleaseDebugFrame();
			ReleaseConstructionProgressFrame();

			_tileBuilding.Dispose();
			_children.Release();

			if( _decoration != null )
			{
				_decoration.Dispose();
				_decoration = null;
			}

			if( _selection != null )
			{
				_selection.Dispose();
				_selection = null;
			}

			if( _basement != null )
			{
				_basement.Dispose();

				_basement = null;
				_basementEx = null;
			}

			if( _ridge != null )
			{
				_ridge.Dispose();
				_ridge = null;
			}

			if( _roads != null )
			{
				_roads.Dispose();
				_roads = null;
			}

			base.Dispose( disposing );
		}

		#endregion

		#region IGameView<TileInfo> (Overriding)

		protected override void OnReset( object arg )
		{
			base.OnReset( arg );

			// The display mode is read from the owning map view, which must implement
			// IGarrolorMapView, so the reset view matches the map's current mode.
			var displayMode = ( MapView as IGarrolorMapView ).DisplayMode;
			_tileBuilding.ResetModel( Model.Building );
			ApplyDisplayMode( displayMode );
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();
			UpdateGarrolor( Model );
		}

		protected override void OnFrameUpdate()
		{
			base.OnFrameUpdate();
			if( _constructionProgressFrame != null )
			{
				var building = _tileBuilding.Model;
				// The building's task wins when one is assigned to it; otherwise the tile's own
				// task drives the frame.
				Task task = building != null && building.IsTaskAssigned ? (Task)building.Task : Model.Task;

				_constructionProgressFrame.UpdateFrame( task );
				_constructionProgressFrame.UpdateFrame();
			}
		}

		void UpdateGarrolor( TileInfo tile )
		{
			// Order matters: the basement is built before decoration, patches and roads, which all
			// need _basementEx; the ridge step then drops the basement on ridge tiles; the
			// progress frame comes last because ReleaseBasement can drop it earlier in the same
			// pass.
			ApplyTileCoasts( tile );
			ApplyTileBasement( tile );
			ApplyTileDecoration( tile );
			ApplyTilePatches( tile );
			ApplyTileRoads( tile );
			ApplyTileRoadScaffoldings( tile );
			ApplyTileRidge( tile );
			ApplyConstructionProgressFrame( tile );
		}

		void ApplyTileRoadScaffoldings( TileInfo tile )
		{
			// Scaffolding exists only while the tile's task is a road construction.
			if( tile.Task is TileRoadsConstruction )
			{
				InitScaffolding();
			}
			else
			{
				ReleaseRoadsScaffolding();
			}
		}

		void ApplyTileCoasts( TileInfo tile )
		{
			// Only tiles passing IsNotWaterAndUnreachableTile get coasts; any other tile loses all
			// of them.
			if( tile.Type.IsNotWaterAndUnreachableTile() )
			{
				for( int i = 0; i < 6; i++ )
				{
					var neighbor = tile.GetNeighbor( i );
					// A side gets a coast only when its neighbor exists and is one of the two
					// water types; a missing neighbor clears that side.
					if( neighbor != null && ( neighbor.Type == TileTypeId.Water0 || neighbor.Type == TileTypeId.Water1 ) )
					{
						var typeId = _gameResources.GetTileCoastsTypeId( tile.Type, tile.Seed, i );
						if( _tileSides[i] == null || _tileSides[i].TypeId != typeId )
						{
							_tileSides[i]?.Dispose();
							_tileSides[i] = _gameResources.GetResource( typeId );

							_tileSides[i].ParentTransform = _tileCoastsRoot;
							_tileSides[i].Position = Vector3.zero;
							// Side i faces i * 60 degrees, so side 3 is turned 180 degrees.
							_tileSides[i].Rotation = Quaternion.Euler( 0, i * 60, 0 );
						}
					}
					else
					{
						if( _tileSides[i] != null )
						{
							_tileSides[i].Dispose();
							_tileSides[i] = null;
						}
					}
				}
			}
			else
			{
				ReleaseTileCoasts();
			}
		}

		void ApplyTileBasement( TileInfo tile )
		{
			// Ridge tiles skip this step; ApplyTileRidge handles them.
			if( tile.RidgeId == 0 )
			{
				int typeId;
				if( tile.IsStronghold )
				{
					typeId = _gameResources.GetTileStrongholdTypeId( tile.Type, tile.Seed );
				}
				else
				{
					typeId = _gameResources.GetTileTypeId( tile.Type, tile.Seed );
				}

				// A changed type id rebuilds the basement; an unchanged one only refreshes the
				// building view.
				if( _basement == null || _basement.TypeId != typeId )
				{
					// ReleaseBasement also drops decoration, patches, roads, ridge, selection,
					// scaffolding and the progress frame, so the later steps rebuild them on the
					// new basement.
					ReleaseBasement();
					// Tiles failing this check keep no basement, which leaves _basementEx null and
					// turns off decoration, patches and roads for them.
					if( tile.Type.IsNotWaterAndUnreachableTile() )
					{
						_basement = _gameResources.GetResource( typeId );
						_basementEx = _basement as ITileBasementResource;
					}

					if( _basement != null )
					{
						_basement.ParentTransform = _tileData;
						_basement.Position = Vector3.zero;

						// Only an ITileBasementResource moves the building and children pivots
						// onto the new basement root.
						if( _basementEx != null )
						{
							_tileBuilding.ResetPivot( _basement.RootTransform );

							_children.ResetPivot( _basement.RootTransform );
						}
					}
				}
				else
				{
					_tileBuilding.UpdateView();
				}
			}
		}

		void ApplyTileDecoration( TileInfo tile )
		{
			// Shown only on a basement without a building: a decoration type if the tile has one,
			// else a building basement when a bonus chest is present, else a placeholder that also
			// depends on IsNetural.
			if( _basementEx != null && !tile.HasBuilding )
			{
				int typeId = 0;

				if( tile.DecorationType != TileDecorationTypeId.None )
				{
					typeId = _gameResources.GetTileDecorationTypeId( tile.Type, tile.DecorationType, tile.Seed );
				}
				else if( tile.BonusChest != null )
				{
					typeId = _gameResources.GetTileBuildingBasementTypeId( tile.Type, tile.Seed );
				}
				else
				{
					typeId = _gameResources.GetTileBuildingPlaceholderTypeId( tile.Type, tile.Seed, tile.IsNetural );
				}

				if( _decoration == null || _decoration.TypeId != typeId )
				{
					_decoration?.Dispose();
					_decoration = _gameResources.GetResource( typeId );

					_decoration.ParentTransform = _basementEx.BuildingPivot;
					// The seed picks one of six facings; seed 8 gives 8 % 6 = 2, so 120 degrees.
					_decoration.Rotation = Quaternion.Euler( 0f, tile.Seed % 6 * 60, 0f );
				}
			}
			else if( _decoration != null )
			{
				_decoration.Dispose();
				_decoration = null;
			}
		}

		void ApplyTilePatches( TileInfo tile )
		{
			if( _basementEx != null )
			{
				// Patch density follows the building level, and stays 0 when there is no building.
				int level = 0;
				var type = tile.Type;

				if( tile.Building != null )
				{
					var buildingType = tile.Building.Type;

					level = tile.Building.Level;

					// Facility buildings show no patches at all.
					if( buildingType == TileBuildingId.Facility )
					{
						ReleaseTilePatches();
						return;
					}

					// On orc, ruins tower and skeleton tower tile types the level counts only for
					// that type's own building; any other building there gives level 0.
					if( buildingType != TileBuildingId.OrcHut )
					{
						if( type == TileTypeId.Orc1 || type == TileTypeId.OrcRich )
						{
							level = 0;
						}
					}

					if( buildingType != TileBuildingId.RuinsTower )
					{
						if( type == TileTypeId.RuinsTower1 || type == TileTypeId.RuinsTower2 )
						{
							level = 0;
						}
					}

					if( buildingType != TileBuildingId.SkeletonsTower )
					{
						if( type == TileTypeId.SkeletonsTower1 || type == TileTypeId.SkeletonsTower2 )
						{
							level = 0;
						}
					}
				}

				var tilePatchMap = GetTilePatchMap( level, tile.Seed );

				for( int i = 0; i < 6; i++ )
				{
					if( tilePatchMap[i] >= 0 )
					{
						// Passing i * tile.Seed varies the pick per side while giving the same
						// result for the same seed.
						int typeId = _gameResources.GetTilePatchTypeId( tile.Type, tilePatchMap[i], i * tile.Seed );
						if( _tilePatches[i] == null || _tilePatches[i].TypeId != typeId )
						{
							_tilePatches[i]?.Dispose();
							_tilePatches[i] = _gameResources.GetResource( typeId );

							_tilePatches[i].ParentTransform = _tilePatchesRoot;
							_tilePatches[i].Position = Vector3.zero;
							_tilePatches[i].Rotation = Quaternion.Euler( 0f, i * 60, 0f );
						}
					}
					else
					{
						if( _tilePatches[i] != null )
						{
							_tilePatches[i].Dispose();
							_tilePatches[i] = null;
						}
					}
				}
			}
			else
			{
				ReleaseTilePatches();
			}
		}

		void ApplyTileRidge( TileInfo tile )
		{
			// A ridge tile drops its basement, and only the tile standing at the ridge pivot
			// carries the ridge object; the other tiles with this ridge id get none.
			if( tile.RidgeId > 0 )
			{
				if( _basement != null )
				{
					ReleaseBasement();
				}

				if( tile.RidgePivot == tile.Position )
				{
					int typeId = _gameResources.GetRidgeTypeId( (int)tile.RidgeId, tile.Seed );
					if( _ridge == null || _ridge.TypeId != typeId )
					{
						_ridge?.Dispose();
						_ridge = _gameResources.GetResource( typeId );

						_ridge.ParentTransform = _tileData;
						_ridge.Position = Vector3.zero;
					}
				}
			}
			else if( _ridge != null )
			{
				_ridge.Dispose();
				_ridge = null;
			}
		}

		void ApplyTileRoads( TileInfo tile )
		{
			// Roads need both a basement and roads on the tile; the type id also depends on roads
			// level and stronghold status.
			if( _basementEx != null && tile.HasRoads )
			{
				int typeId = _gameResources.GetTileRoadsTypeId( tile.Type, tile.RoadsLevel, tile.Seed, tile.IsStronghold );
				if( _roads == null || _roads.TypeId != typeId )
				{
					_roads?.Dispose();
					_roads = _gameResources.GetResource<ITileRoadsResource>( typeId );

					_roads.ParentTransform = _tileData;
					_roads.Position = Vector3.zero;
				}

				for( int i = 0; i < 6; i++ )
				{
					var neighbor = tile.GetNeighbor( i );

					var hasSegment = neighbor != null && neighbor.HasRoads;
					// When SetSideEnabled returns true, the neighbor's view is told to match on
					// its opposite side, so the shared edge is drawn on both tiles.
					if( _roads.SetSideEnabled( i, hasSegment ) )
					{
						var neighborView = MapViewEx.GetView( neighbor.Position ) as Garrolor;
						if( neighborView != null )
						{
							neighborView.UpdateRoadsSegment( i.GetTileNeighborSideId(), hasSegment );
						}
					}
				}
			}
			else if( _roads != null )
			{
				_roads.Dispose();
				_roads = null;

				// After the roads go, every neighbor with a view turns off its side facing this
				// tile.
				for( int i = 0; i < 6; i++ )
				{
					var neighborId = tile.Position.GetTileNeighborId( i );
					var neighborView = MapViewEx.GetView( neighborId ) as Garrolor;
					if( neighborView != null )
					{
						neighborView.UpdateRoadsSegment( i.GetTileNeighborSideId(), false );
					}
				}
			}
		}

		void ApplyDiscoverState( TileInfo tile )
		{
			if( _ridge != null )
			{
				int tmpLayer = LayerMask.NameToLayer( "TransparentFX" );
				var blockParticles = _ridge.RootTransform.GetComponentsInChildren<ParticleSystem>( true );
				foreach( var p in blockParticles )
				{
					p.gameObject.layer = tmpLayer;
				}
			}
		}

		void ApplyConstructionProgressFrame( TileInfo tile )
		{
			// The frame is shown only while the tile is not active and a task is assigned to the
			// tile or to its building.
			if( !_active  && tile != null && ( tile.IsTaskAssigned || tile.Building != null && tile.Building.IsTaskAssigned ) )
			{
				InitConstructionProgressFrame();
			}
			else
			{
				ReleaseConstructionProgressFrame();
			}
		}

		/// <summary>
		/// Releases everything that hangs on the basement and detaches the building and children
		/// pivots before disposing the basement itself.
		/// </summary>
		void ReleaseBasement()
		{
			ReleaseConstructionProgressFrame();
			ReleaseRoadsScaffolding();
			ReleaseTilePatches();

			_tileBuilding.ResetPivot( null );
			_children.ResetPivot( null );

			if( _ridge != null )
			{
				_ridge.Dispose();
				_ridge = null;
			}

			if( _decoration != null )
			{
				_decoration.Dispose();
				_decoration = null;
			}

			if( _roads != null )
			{
				_roads.Dispose();
				_roads = null;
			}

			if( _selection != null )
			{
				_selection.Dispose();
				_selection = null;
			}

			if( _basement != null )
			{
				_basement.Dispose();
				_basement = null;
				_basementEx = null;
			}
		}

		/// <summary>
		/// Builds per-side patch variants from a seeded generator, so the same level and seed give
		/// the same layout on every refresh. Level 0 or below leaves all sides 0; 1–4 sets level +
		/// 1 random picks to 1, where picks can repeat; 5–6 sets all to 1 and then (level - 4) * 2
		/// picks to 2; 7–9 sets all to 2 and then (level - 7) * 2 picks to 3; 10 and up sets all to
		/// 3. For example, level 6 makes four picks of 2, and level 7 makes none, so every side is
		/// 2.
		/// </summary>
		int[] GetTilePatchMap( int level, int seed )
		{
			var random = new System.Random( seed );

			var map = new int[6];
			if( level == 0 ) { }
			else if( level < 5 )
			{
				for( int i = 0; i <= level; i++ )
				{
					map[random.Next( 6 )] = 1;
				}
			}
			else if( level < 7 )
			{
				for( int i = 0; i < 6; i++ )
				{
					map[i] = 1;
				}

				int n = ( level - 4 ) * 2;
				for( int i = 0; i < n; i++ )
				{
					map[random.Next( 6 )] = 2;
				}
			}
			else if( level < 10 )
			{
				for( int i = 0; i < 6; i++ )
				{
					map[i] = 2;
				}

				var n = ( level - 7 ) * 2;
				for( int i = 0; i < n; i++ )
				{
					map[random.Next( 6 )] = 3;
				}
			}
			else
			{
				for( int i = 0; i < 6; i++ )
				{
					map[i] = 3;
				}
			}

			return map;
		}

		void InitScaffolding()
		{
			if( _scaffoldingGo == null )
			{
				_scaffoldingGo = _gameResources.GetResource( _gameResources.GetObjectTypeId( ObjectTypeId.RoadScaffoldings ) );

				// Parented under the basement root, so this expects a basement to exist whenever a
				// road construction task is present.
				_scaffoldingGo.RootTransform.SetParent( _basement.RootTransform );
				_scaffoldingGo.RootTransform.localPosition = Vector3.zero;
				_scaffoldingGo.RootTransform.localRotation = Quaternion.identity;
			}
		}

		void InitConstructionProgressFrame()
		{
			if( _constructionProgressFrame == null && _tileBuilding != null )
			{
				// The frame follows the building subtile's transform, offset by its RoofOffset.
				var roofOffset = _tileBuilding != null ? _tileBuilding.RoofOffset : 0.5f;
				_constructionProgressFrame = _gameUi.MapFrames.CreateBuildingTaskProgressFrame( _tileBuilding.transform, roofOffset );
			}
		}

		void ReleaseRoadsScaffolding()
		{
			if( _scaffoldingGo != null )
			{
				_scaffoldingGo.Dispose();
				_scaffoldingGo = null;
			}
		}

		void ReleaseTileCoasts()
		{
			for( int i = 0; i < _tileSides.Length; i++ )
			{
				if( _tileSides[i] != null )
				{
					_tileSides[i].Dispose();
					_tileSides[i] = null;
				}
			}
		}

		void ReleaseTilePatches()
		{
			for( int i = 0; i < _tilePatches.Length; i++ )
			{
				if( _tilePatches[i] != null )
				{
					_tilePatches[i].Dispose();
					_tilePatches[i] = null;
				}
			}
		}

		void ReleaseDebugFrame()
		{
			if( _debugFrame != null )
			{
				_debugFrame.Dispose();
				_debugFrame = null;
			}
		}

		void ReleaseConstructionProgressFrame()
		{
			if( _constructionProgressFrame != null )
			{
				_constructionProgressFrame.Dispose();
				_constructionProgressFrame = null;
			}
		}

		#endregion
	}
}
