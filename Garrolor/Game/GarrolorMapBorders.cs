/*
 * Keeps wall segments, scaffolding and corner towers in the scene in step with the tiles of a map
 * view of six-sided tiles. Map view, capture, tile and palace-wall upgrade events only raise a
 * dirty flag, and Update then runs RebuildBorders once. RebuildBorders adds or recreates walls on
 * every viewed tile's six sides, then releases walls whose tile left the view or no longer
 * qualifies. Every wall lives in a dictionary keyed by tile position and side that owns its
 * resources. Initialize must run before events arrive. OnDestroy unsubscribes, and user changes
 * recolor walls in place without a rebuild.
 */
using System.Collections.Generic;
using UnityEngine;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
	class GarrolorMapBorders : UnityMonoBehaviour
	{
		/// <summary>
		/// Names one wall by the tile it stands on and the side index, 0 to 5, in the numbering
		/// GetNeighbor uses.
		/// </summary>
		struct BorderId
		{
			public TileId TileId;
			public int SideId;

			public BorderId(TileId tileId, int sideId)
			{
				TileId = tileId;
				SideId = sideId;
			}

			public static IEqualityComparer<BorderId> EqualityComparer { get { return _comparerInstance; } }
			static IEqualityComparer<BorderId> _comparerInstance = new DefaultEqualityComparer();

			class DefaultEqualityComparer : IEqualityComparer<BorderId>
			{
				public bool Equals(BorderId x, BorderId y)
				{
					return x.TileId.Equals(y.TileId) && x.SideId == y.SideId;
				}

				public int GetHashCode(BorderId border)
				{
					// Sums the tile hash and the side, so the six walls of one tile get hashes
					// that differ by 0 to 5.
					return border.TileId.GetHashCode() + border.SideId.GetHashCode();
				}
			}
		}

		/// <summary>
		/// Holds a wall's resources together with the inputs it was built from, which
		/// CheckIsChanged compares to decide whether to rebuild it.
		/// </summary>
		struct BorderInfo
		{
			public IUnityResource Border;
			public IUnityResource Tower;
			public IUnityResource Scaffolding;
			public UserRelationTypeId Relation;
			public int Level;
			public bool IsCaptureWall;
			public bool IsUnderConstruction;

			/// <summary>
			/// Tower starts null because AddBorder creates the tower after this value and assigns
			/// it afterwards.
			/// </summary>
			public BorderInfo(IUnityResource border, IUnityResource scaffolding, UserRelationTypeId relation, int level, bool isCaptureWall, bool isUnderConstruction)
			{
				Border = border;
				Scaffolding = scaffolding;
				Tower = null;
				Relation = relation;
				Level = level;
				IsCaptureWall = isCaptureWall;
				IsUnderConstruction = isUnderConstruction;
			}

			/// <summary>
			/// Border must be set; scaffolding and tower are optional. Every caller removes the
			/// dictionary entry right after, because on a struct copy this clears fields only on
			/// that copy.
			/// </summary>
			public void Release()
			{
				Border.Dispose();
				Border = null;
				Scaffolding?.Dispose();
				Scaffolding = null;
				Tower?.Dispose();
				Tower = null;
			}
		}

		/// <summary>
		/// Walls below this level never get towers.
		/// </summary>
		const int BuildTowerFromNLevel = 3;

		IGameResources _resourceManager;
		GameInfo _gameInfo;

		/// <summary>
		/// One entry per wall currently in the scene; entries are released before they are removed.
		/// </summary>
		Dictionary<BorderId, BorderInfo> _borders = new Dictionary<BorderId, BorderInfo>(BorderId.EqualityComparer);

		IGarrolorMapView _mapView;
		Transform _bordersRoot;
		/// <summary>
		/// Set by event handlers and cleared by Update.
		/// </summary>
		bool _needUpdate;


		/// <summary>
		/// Resolves the resource manager, creates a "Borders" child to parent all walls and towers,
		/// and subscribes to every event that can change walls.
		/// </summary>
		internal void Initialize(GameInfo gameInfo, IGarrolorMapView mapView)
		{
			_resourceManager = this.ResolveDependency<IGameResources>();

			_gameInfo = gameInfo;
			_mapView = mapView;

			_bordersRoot = new GameObject("Borders").transform;
			_bordersRoot.SetParent(transform, false);

			_mapView.Changed += OnMapViewChanged;

			// Adding or removing a capture changes which tiles count as capture tiles, so either
			// triggers a rebuild.
			_gameInfo.TaskManager.Captures.ObjectAdded += OnMapViewChanged;
			_gameInfo.TaskManager.Captures.ObjectRemoved += OnMapViewChanged;

			_gameInfo.Map.ObjectChanged += OnMapObjectChanged;

			_gameInfo.TaskManager.RealmUpgrades.ObjectRemoved += OnRealmUpgradesObjectRemoved;

			_gameInfo.Users.ObjectChanged += OnUserChanged;
		}

		/// <summary>
		/// The add pass recreates changed walls for tiles in the view; the remove pass then drops
		/// walls for tiles no longer in view or that fail CanSetupBorder.
		/// </summary>
		public void RebuildBorders()
		{
			foreach(var view in _mapView)
			{
				AddBordersToTile(view);
			}

			RemoveUnusedBorders(_mapView);
		}

		// Обновляем границы в следующем кадре, чтобы избежать зависимости от порядка выполнения Update() других объектов.
		void Update()
		{
			// Many events in one frame collapse into a single rebuild.
			if(_needUpdate)
			{
				UnityEngine.Profiling.Profiler.BeginSample("GarrolorMapBorders.Update");

				_needUpdate = false;
				RebuildBorders();

				UnityEngine.Profiling.Profiler.EndSample();
			}
		}

		void OnDestroy()
		{
			if(_mapView != null)
			{
				_mapView.Changed -= OnMapViewChanged;
				_mapView = null;
			}

			if(_gameInfo != null)
			{
				_gameInfo.TaskManager.Captures.ObjectAdded -= OnMapViewChanged;
				_gameInfo.TaskManager.Captures.ObjectRemoved -= OnMapViewChanged;

				_gameInfo.TaskManager.RealmUpgrades.ObjectRemoved -= OnRealmUpgradesObjectRemoved;

				_gameInfo.Map.ObjectChanged -= OnMapObjectChanged;

				_gameInfo.Users.ObjectChanged -= OnUserChanged;
				_gameInfo = null;
			}
		}

		/// <summary>
		/// Keys are collected first and removed after the loop, since removing from a dictionary
		/// while enumerating it throws.
		/// </summary>
		void RemoveUnusedBorders(IGarrolorMapView mapView)
		{
			var toRemove = new List<BorderId>();

			foreach(var border in _borders)
			{
				if(!mapView.ContainsView(border.Key.TileId))
				{
					border.Value.Release();
					toRemove.Add(border.Key);
				}
				else
				{
					var tile = mapView.Model[border.Key.TileId];
					var neighborTile = mapView.Model.GetNeighbor(tile.Position, border.Key.SideId);
					var relation = _gameInfo.Users.GetRelation(tile.UserId);

					if(!CanSetupBorder(tile, neighborTile))
					{
						border.Value.Release();
						toRemove.Add(border.Key);
					}
				}
			}

			foreach(var borderId in toRemove)
			{
				_borders.Remove(borderId);
			}
		}

		void AddBordersToTile(IGarrolorTileView tileView)
		{
			var tile = tileView.Model;
			var relation = _gameInfo.Users.GetRelation(tile.UserId);
			
			TileInfo realmCapital;
			tile.TryGetParentTile(out realmCapital);

			// Scaffolding is shown only on friendly tiles whose capital has a pending
			// BuildPalaceWall upgrade.
			var isUnderConstruction = IsWallsUnderConstruction(realmCapital) && relation == UserRelationTypeId.Friend;

			// Нет границ на воде, горах или необитаемых землях
			if(!TileHelpers.IsNotWaterAndUnreachableTile(tile.Type) || tile.Type == TileTypeId.NoTile)
			{
				return;
			}

			// UserId 0 is treated as an unowned tile, but capture tiles still get walls.
			if(tile.UserId == 0 && !IsCaptureTile(tile.Position))
			{
				// tile is free - do not add borders
				return;
			}

			for(int side = 0; side < 6; ++side)
			{
				// Determine the neighboring tile
				var neighborTile = _mapView.Model.GetNeighbor(tile.Position, side);

				var borderId = new BorderId(tile.Position, side);

				// An unchanged wall is kept as is; a changed one is released and then recreated
				// below only if CanSetupBorder still allows it.
				if(_borders.ContainsKey(borderId))
				{
					if(CheckIsChanged(tile, _borders[borderId], isUnderConstruction))
					{
						_borders[borderId].Release();
						_borders.Remove(borderId);
					}
					else
					{
						continue;
					}
				}

				if(!CanSetupBorder(tile, neighborTile))
				{
					continue;
				}

				// Add the border
				AddBorder(tileView, borderId, side, relation, neighborTile, isUnderConstruction);
			}
		}

		/// <summary>
		/// A land capture tile always shows a wall toward a neutral land neighbor; every other
		/// case, a null neighbor included, is decided by the map's IsBorderTiles.
		/// </summary>
		bool CanSetupBorder(TileInfo tile, TileInfo neighborTile)
		{
			// Если это точка захвата, то отображаем границу всегда
			// Если точка захвата на воде, ее границы не отображаются
			if(TileHelpers.IsNotWaterAndUnreachableTile(tile.Type)
				&& tile.Type != TileTypeId.NoTile
				&& IsCaptureTile(tile.Position)
				&& neighborTile != null && neighborTile.IsNetural
				&& TileHelpers.IsNotWaterAndUnreachableTile(neighborTile.Type))
			{
				return true;
			}

			return _gameInfo.Map.IsBorderTiles(tile, neighborTile);
		}

		void AddBorder(IGarrolorTileView tileView, BorderId borderId, int side, UserRelationTypeId relation, TileInfo neighborTile, bool isUnderConstruction)
		{
			var tile = tileView.Model;
			TileInfo realmCapital;
			tile.TryGetParentTile(out realmCapital);

			// A tile without a parent passes a null building to the level lookup.
			var level = GameHelpers.GetUserWallLevel(tile.UserId, realmCapital?.Building);

			var isCaptureWall = IsCaptureTile(tile.Position);
			IUnityResource scaffolding = null;

			// Capture tiles use the construction resource whatever the wall level.
			var borderResourceTypeId = !isCaptureWall
				? _resourceManager.GetBorderWallTypeId(level)
				: _resourceManager.GetBorderConstructionTypeId();

			var border = _resourceManager.GetResource(borderResourceTypeId);;

			SetupBorderColor(border.RootTransform.gameObject, tile);

			border.ParentTransform = _bordersRoot;
			border.Position = tileView.Position + new Vector3(0, 2.001f, 0);
			// Each side turns the wall 60 degrees more: side 0 gives 90, side 1 gives 150, side 5
			// gives 390.
			border.Rotation = Quaternion.Euler(0, 90 + side * 60, 0);

			if(isUnderConstruction)
			{
				scaffolding = _resourceManager.GetResource(_resourceManager.GetObjectTypeId(ObjectTypeId.BuildingConstruction));
				// The scaffolding is parented to the wall so it moves with it.
				scaffolding.RootTransform.SetParent(border.RootTransform, false);
			}

			var info = new BorderInfo(border, scaffolding, relation, level, isCaptureWall, isUnderConstruction);

			// Try to create a tower
			var tower = AddTowerIfRequired(tileView, neighborTile, side, relation);

			if(tower != null)
			{
				info.Tower = tower;
			}

			// Store the border
			_borders.Add(borderId, info);
		}

		// Попытаться построить башню. Башня будет стоять, если это последний тайл, на котором стоит граница
		IUnityResource AddTowerIfRequired(IGarrolorTileView tileView, TileInfo neighborTile, int side, UserRelationTypeId relation)
		{
			// Edge tile, no need to build a tower
			if(neighborTile == null)
			{
				return null;
			}

			var tile = tileView.Model;

			// Finds the neighbor's side that meets this corner, (side + 2) mod 6: side 4 gives 6,
			// wrapped to 0. If the neighbor already has a wall there, the tower is left out so the
			// corner does not get a second one.
			var sideTileOneLoopIdx = side + 3 - 1; //Вычисляем id стороны тайла с которой должна стоять башня
			if(sideTileOneLoopIdx > 5) sideTileOneLoopIdx -= 6; //Преобразуем, чтобы id вышел в границах массива

			var testSideOneBorder = new BorderId(neighborTile.Position, sideTileOneLoopIdx); //Определяем соседний тайл от первой стороны

			if(_borders.ContainsKey(testSideOneBorder)) //Если на соседнем тайле граница уже стоит - не строим тут башню
			{
				return null;
			}

			// Wraps 5 to 0.
			int nextSideIdx = side >= 5 ? 0 : side + 1; //Вычисляем сторону дельше по часовой стрелке
			var nextTile = _mapView.Model.GetNeighbor(tile.Position, nextSideIdx); //Получаем соседний тайл с этой стороны текущей

			if(nextTile == null)
			{
				return null;
			}

			// The same check from the next tile: (side + 4) mod 6, so side 3 gives 7, wrapped to
			// 1.
			var sideTwoLoopIdx = side + 3 + 1; //Вычисляем id стороны тайла с которой должна стоять башня, Если она дальше по часовой стрелке
			if(sideTwoLoopIdx > 5) sideTwoLoopIdx -= 6; //Преобразуем, чтобы id вышел в границах массива

			var testSideTwoBorder = new BorderId(nextTile.Position, sideTwoLoopIdx); //Определяем соседний тайл от второй стороны

			if(_borders.ContainsKey(testSideTwoBorder)) //Если на соседнем тайле граница уже стоит - не строим тут башню
			{
				return null;
			}
			
			// Do not setup the tower if the wall is not rendered
			if(TileHelpers.IsNotWaterAndUnreachableTile(neighborTile.Type) && TileHelpers.IsNotWaterAndUnreachableTile(nextTile.Type))
			{
				float offsetDistance;
				float offsetAngle;
				// When the next side also carries a wall the tower moves 0.03 inward; otherwise it
				// moves 0.01 inward and turns by one degree.
				if(CanSetupBorder(tile, nextTile))
				{
					offsetDistance = -0.03f;
					offsetAngle = 0;
				}
				else
				{
					offsetDistance = -0.01f;
					offsetAngle = 1;
				}

				return AddTower(tileView, side, offsetDistance, offsetAngle);
			}

			return null;
		}

		/// <summary>
		/// Towers appear only from wall level 3. The tower stands on the corner between side and
		/// side + 1, which lies at -30 + 60 * side degrees: for side 0 the offset (0.97, 2, 0) is
		/// turned -30 degrees about Y and added to the tile position.
		/// </summary>
		IUnityResource AddTower(IGarrolorTileView tileView, int side, float offsetDistance, float offsetAngle)
		{
			var parentUserId = tileView.Model.UserId;
			TileInfo realmCapital;
			tileView.Model.TryGetParentTile(out realmCapital);

			var level = GameHelpers.GetUserWallLevel(parentUserId, realmCapital?.Building);

			if(level >= BuildTowerFromNLevel)
			{
				var borderTowerTypeId = _resourceManager.GetBorderTowerTypeId(level);
				var tower = _resourceManager.GetResource(borderTowerTypeId);

				SetupBorderColor(tower.RootTransform.gameObject, tileView.Model);

				var offset = new Vector3(1 + offsetDistance, 2f, 0);

				tower.ParentTransform = _bordersRoot;
				tower.Position = tileView.Position + Quaternion.Euler(0, -30 + 60 * side + offsetAngle, 0) * offset;

				return tower;
			}

			return null;
		}

		/// <summary>
		/// Sets the owner material only on MeshRenderers of direct children, so the root's own
		/// renderer and deeper descendants keep theirs.
		/// </summary>
		void SetupBorderColor(GameObject border, TileInfo tile)
		{
			// Фикс бага с неправильной раскраской границ
			// Раскраску нужно делать после родителя
			if(border.transform.childCount > 0)
			{
				foreach(Transform child in border.transform)
				{
					var renderer = child.GetComponent<MeshRenderer>();
					if(renderer != null)
					{
						renderer.material = GetBorderMaterial(tile.UserId, tile.IsNeutralPalace);
					}
				}
			}
		}

		/// <summary>
		/// Returns true at the first stored input that differs from the current state, which makes
		/// AddBordersToTile rebuild that wall.
		/// </summary>
		bool CheckIsChanged(TileInfo tileInfo, BorderInfo info, bool isUnderConstruction)
		{
			TileInfo realmCapital;
			tileInfo.TryGetParentTile(out realmCapital);

			int level = GameHelpers.GetUserWallLevel(tileInfo.UserId, realmCapital?.Building);

			if(level != info.Level)
			{
				return true;
			}

			if(_gameInfo.Users.GetRelation(tileInfo.UserId) != info.Relation)
			{
				return true;
			}

			if(IsCaptureTile(tileInfo.Position) != info.IsCaptureWall)
			{
				return true;
			}

			if(info.IsUnderConstruction != isUnderConstruction)
			{
				return true;
			}

			return false;
		}

		void OnMapViewChanged(object sender, System.EventArgs e)
		{
			_needUpdate = true;
		}

		void OnMapObjectChanged(object sender, RemoteObjectEventArgs<TileInfo> e)
		{
			_needUpdate = true;
		}

		/// <summary>
		/// Only removal of a BuildPalaceWall upgrade changes what IsWallsUnderConstruction returns,
		/// so other removals are ignored.
		/// </summary>
		void OnRealmUpgradesObjectRemoved(object sender, RemoteObjectEventArgs<RealmUpgrade> e)
		{
			if(e.Object.Type == RealmUpgradeId.BuildPalaceWall)
			{
				_needUpdate = true;
			}
		}

		/// <summary>
		/// Recolors the walls of a user who is no longer a friend without a rebuild; only the wall
		/// resource is recolored, towers are not.
		/// </summary>
		void OnUserChanged(object sender, RemoteObjectEventArgs<IUserInfo> e)
		{
			var user = e.Object;

			// Перекрасить границы, если пользователь привернул
			if(user.Relation != UserRelationTypeId.Friend)
			{
				foreach(var border in _borders)
				{
					var tilePosition = border.Key.TileId;
					var tile = _gameInfo.Map.GetValue(tilePosition);

					if(tile != null && tile.UserId == user.Id)
					{
						SetupBorderColor(border.Value.Border.RootTransform.gameObject, tile);
					}
				}
			}
		}

		/// <summary>
		/// A linear scan over all captures, run for each tile and wall checked.
		/// </summary>
		bool IsCaptureTile(TileId position)
		{
			foreach(var capture in _gameInfo.TaskManager.Captures)
			{
				if(capture.Position == position)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A tile with no capital never counts as under construction.
		/// </summary>
		bool IsWallsUnderConstruction(TileInfo realmCapital)
		{
			if(realmCapital == null)
			{
				return false;
			}

			foreach(var upgrade in _gameInfo.TaskManager.RealmUpgrades)
			{
				if(upgrade.Type == RealmUpgradeId.BuildPalaceWall && upgrade.Building == realmCapital.Building)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Owner -1 gets the neutral camp material, and a neutral-relation palace gets the palace
		/// material. Every other owner gets the material for its relation.
		/// </summary>
		Material GetBorderMaterial(int userId, bool isNeutralPalace)
		{
			if(userId == -1)
			{
				return _resourceManager.GetNeutralCampBorderMaterial();
			}

			var relation = _gameInfo.Users.GetRelation(userId);

			if(relation == UserRelationTypeId.Neutral && isNeutralPalace)
			{
				return _resourceManager.GetNeutralPalaceBorderMaterial();
			}

			return _resourceManager.GetBorderMaterial(relation);
		}

		class CaptureTile
		{
			public int TaskId { get; set; }
			public TileId Position { get; set; }
		}
	}
}
