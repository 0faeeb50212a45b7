/*
 * Loads resource prefabs from an AssetBundle, registers their models in one integer-keyed map, and
 * creates copies of those models on request. Callers first pass a bundle to SetAssetBundle, then
 * start LoadAndInitSharedResources or LoadAndInitGameResources. Each of those runs a coroutine
 * that loads one prefab per step through LoadResources, keeps the found component in a field, and
 * then registers models into _resourceMap. The object returns itself as the IAsyncOperation, so
 * Status, Progress and WaitHandle describe whichever load ran last, and only one load may run at a
 * time. The Get...TypeId methods compute map keys by adding offsets to a ResourceTypeGroupId base,
 * and the resource classes call those same methods when registering, so registrations and lookups
 * use matching keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

using UnityEngine;

namespace Garrolor.Game
{
	public class GameResources : UnityServiceManager, IGameResources, IUnityResourceFactory, IGameResources_ResourceTypes, IAsyncWaitHandle, IAsyncOperation, INamedContext, ISharedResources
	{

		/// <summary>
		/// Base values for map keys. Each Get...TypeId method adds offsets to one base, so a
		/// group's offsets have to stay below the gap to the next base or its keys would collide
		/// with another group's in the shared map.
		/// </summary>
		private enum ResourceTypeGroupId
		{
			Default = 0,	// Use to create unique IDs that don't belong to any groups

			Tile = 1000,
			TileBuilding = 2000,
			TileBuildingPlaceholders = 3000,
			TileRoads = 4000,
			TileBattles = 5000,
			TileDecorations = 6000,
			TilePatches = 7000,
			TileBuildingBasement = 10000,


			Units = 101000,
			BattleDust = 102000,
			UnitsHero = 103000,
			BattleHeroDust = 104000,
			UnitWorldRoutes = 105000,
			UnitTent = 106000,
			BattleTent = 107000,
			UnitSelectionMark = 108000,
			Objects = 201000,
			Flags = 202000,
			Borders = 203000,
			Walls = 203010,
			Towers = 203030,
			Ridge = 205000,

			WorldTile = 301000,
		}

		/// <summary>
		/// Set during initialization, or resolved lazily by GetResource if that runs first.
		/// </summary>
		private IUnityResourceManager _resourceManager;

		/// <summary>
		/// One map holds both the shared and the game registrations. Each value is a prefab that
		/// CreateResource copies; it is never handed out directly.
		/// </summary>
		private Dictionary<int, GameObject> _resourceMap;
		/// <summary>
		/// These fields are set by the Load...Resources steps and stay null until the matching load
		/// has run, so the forwarding getters below throw NullReferenceException if called earlier.
		/// </summary>
		private GameUnitsResources _unitResources;
		private GameHeroesResources _heroResources;
		private GameProfileResources _profileResources;
		private GameBuildingsResources _buildingsResources;
		private GameWorldMapResources _worldMapResources;
		private GameEffectsResources _effectsResources;
		private GameMapObjectsResources _mapObjectsResources;
		private GameMapResources _mapResources;
		private GameUiResources _uiResources;
				
		private static GameResources _instance;

		private Coroutine _loadGameResourcesCoroutine;
		private Coroutine _loadSharedResourcesCoroutine;

		/// <summary>
		/// Progress state exposed through IAsyncOperation; LoadResources resets it at the start of
		/// every load.
		/// </summary>
		private AsyncOperationStatusId _loadStatus;
		private string _loadStatusText;
		private float _loadProgress;
		
		#region Public Members
		
		public GameResources()
		{
			_loadStatusText = string.Empty;

			_resourceMap = new Dictionary<int, GameObject>(1024);
		}

		public bool IsGameResourcesInited
		{
			get; private set;
		}

		public bool IsSharedResourcesInited
		{
			get; private set;
		}
		#endregion

		private AssetBundle _assetBundle;
		#region Public Methods
		
		/// <summary>
		/// Must be called before either load. The game load unloads the bundle and clears this
		/// field when it finishes, so any later load needs a new bundle.
		/// </summary>
		public void SetAssetBundle(AssetBundle assetBundle)
		{
			if (_loadSharedResourcesCoroutine != null || _loadGameResourcesCoroutine != null)
			{
				throw new InvalidOperationException("Load call before finish previous operation");
			}
			if (assetBundle == null)
			{
				throw new ArgumentNullException("assetBundle");
			}
			this._assetBundle = assetBundle;
		}

		/// <summary>
		/// If shared resources are already loaded, this marks the status Completed with progress 1
		/// and returns at once, so anything waiting on this object finishes immediately. Otherwise
		/// it requires that no load is running and that a bundle is set.
		/// </summary>
		public IAsyncOperation LoadAndInitSharedResources()
		{
			if (IsSharedResourcesInited)
			{
				this._loadStatus			= AsyncOperationStatusId.Completed;
				this._loadProgress			= 1f;
				return this;
			}

			if (_loadSharedResourcesCoroutine != null)
			{
				throw new InvalidOperationException("Load call before finish previous operation");
			}

			if (_loadGameResourcesCoroutine != null)
			{
				throw new InvalidOperationException("Load call before finish previous operation");
			}

			if (_assetBundle == null)
			{
				throw new InvalidOperationException("AssetBundle does not exist for load resource");
			}

			if (IsSharedResourcesInited == false)
			{
				_loadSharedResourcesCoroutine = StartCoroutine(LoadAndInitSharedResourcesInternal());
			}
			return this;
		}

		
		/// <summary>
		/// Unlike the shared load, an already-initialized game load returns without touching the
		/// status, so Status keeps the value left by the previous load.
		/// </summary>
		public IAsyncOperation LoadAndInitGameResources()
		{
			if (_loadSharedResourcesCoroutine != null || _loadGameResourcesCoroutine != null)
			{
				throw new InvalidOperationException("Load call before finish previous operation");
			}

			if (_assetBundle == null)
			{
				throw new InvalidOperationException("AssetBundle does not exist for load resource");
			}

			if (IsGameResourcesInited == false)
			{
				// This coroutine unloads the bundle at its end, so running the shared load after
				// it requires a fresh SetAssetBundle call.
				_loadGameResourcesCoroutine = StartCoroutine(LoadAndInitGameResourcesInternal());
			}
			return this;
		}

		/// <summary>
		/// Profile and UI forwarders work after the shared load. Map, unit, hero, building and
		/// map-object forwarders work after the game load.
		/// </summary>
		public PrineFen.Foundation.IReadOnlyList<Sprite> UserEmblems 
		{
			get { return _profileResources.UserEmblems; }
		}
		
		public PrineFen.Foundation.IReadOnlyList<Sprite> UserAvatars 
		{
			get { return _profileResources.UserAvatars; }
		}

		public PrineFen.Foundation.IReadOnlyList<Sprite> WorldIcons 
		{
			get { return _uiResources.WorldIcons; }
		}
		
		public Sprite BanditsAvatar
		{
			get { return _profileResources.BanditsAvatar; }
		}
		
		public Mesh TileMesh 
		{
			get { return _mapResources.TileMesh; }
		}
		
		public Mesh WorldTileMesh 
		{
			get { return _mapResources.WorldTileMesh; }
		}
		
		public Sprite XpIcon 
		{
			get { return _uiResources.XpIcon; }
		}
		
		public Sprite RatingIcon 
		{
			get { return _uiResources.RatingIcon; }
		}
		
		public Color GetUserColor(UserRelationTypeId colorId)
		{
			return _mapResources.GetUserColor(colorId);
		}

		public Material GetWaypointMaterial(WaypointMaterialTypeId materialType)
		{
			return _mapObjectsResources.GetWaypointMaterial(materialType);
		}

		public Material GetRealmSelectMaterial(RealmSelectPointMaterialTypeId materialType)
		{
			return _mapObjectsResources.GetRealmSelectMaterial(materialType);
		}
		
		public Material GetBorderMaterial(UserRelationTypeId relation)
		{
			return _mapObjectsResources.GetBorderMaterial(relation);
		}
		
		public Material GetNeutralCampBorderMaterial()
		{
			return _mapObjectsResources.GetNeutralCampBorderMaterial();
		}
		
		public Material GetNeutralPalaceBorderMaterial()
		{
			return _mapObjectsResources.GetNeutralPalaceBorderMaterial();
		}
		
		public Sprite GetBuildingPreviewImage(TileBuildingId buildingId, int level)
		{
			return _buildingsResources.GetBuildingPreviewImage(buildingId, level);
		}
		
		public Sprite GetRealmUpgradePreviewImage(RealmUpgradeId realmUpgradeId, int level)
		{
			return _uiResources.GetUpgradeIcon(realmUpgradeId, level);
		}
		
		public float GetHero3dModelHeight(HeroTypeId type)
		{
			return _heroResources.Get3dModelHeight(type);
		}

		public Sprite GetHeroPreviewImage(HeroTypeId type)
		{
			return _uiResources.GetHeroPreviewImage(type);
		}
		
		public Sprite GetHeroIcon(HeroTypeId type)
		{
			return _uiResources.GetHeroIcon(type);
		}
		
		public float GetUnit3dModelHeight(UnitTypeId type, int level)
		{
			return _unitResources.Get3dModelHeight(type, level);
		}
		
		public Sprite GetUnitIcon(UnitTypeId type, int level)
		{
			return _uiResources.GetUnitIcon(type, level);
		}
		
		public Sprite GetUnitPreview(UnitTypeId type, int level = 1)
		{
			return _uiResources.GetUnitPreview(type, level);
		}
		
		public Sprite GetUnitArmorImage(UnitTypeId type, int level = 1)
		{
			return _uiResources.GetUnitArmorImage(type, level);
		}
		
		public Sprite GetResourceIcon(ResourceTypeId resourceType)
		{
			return _uiResources.GetResourceIcon(resourceType);
		}
		
		/// <summary>
		/// Resolves the manager on first use when initialization has not set it yet; after that the
		/// cached reference is reused.
		/// </summary>
		public IUnityResource GetResource(int resourceTypeId)
		{
			if (_resourceManager == null)
			{
				_resourceManager = this.ResolveDependency<IUnityResourceManager>();
			}
			return _resourceManager.GetResource(resourceTypeId);
		}
		
		public Sprite GetUnitStatIcon(BattleStatId stat)
		{
			return _uiResources.GetUnitStatIcon(stat);
		}

		public Sprite GetRealmUpgradeMultiplierIcon(RealmUpgradeId stat)
		{
			return _uiResources.GetRealmUpgradeStatIcon(stat);
		}

		public T GetResource<T>(int resourceTypeId) 
			where T : IUnityResource
		{
			if (_resourceManager == null)
			{
				_resourceManager = this.ResolveDependency<IUnityResourceManager>();
			}
			return _resourceManager.GetResource<T>(resourceTypeId);
		}
		
		/// <summary>
		/// Picks a model variant from the seed. For example, type 2, seed 7 and 3 models give tile
		/// 1, so the key is 1000 + 200 + 1 + 10 = 1211. With no models the variant is 0.
		/// </summary>
		public int GetTileTypeId(TileTypeId type, int seed)
		{
			var resCount = _mapResources.GetTileModelsCount(type, (int)ResourceTypeGroupId.Tile + 1);
			var tile = (resCount > 0) ? seed % resCount : 0;
			return (int)ResourceTypeGroupId.Tile + (int)type * 100 + tile + 10;
		}
		
				/// <summary>
				/// Ignores both type and seed, and always returns the tile group base.
				/// </summary>
				public int GetTileStrongholdTypeId(TileTypeId type, int seed)
		{
			return (int)ResourceTypeGroupId.Tile;
		}
		
		/// <summary>
		/// Expects CoastModelsCount above zero, because the modulo divides by it; sideId is not
		/// used. For example, seed 7 with 3 coast models gives 1000 + 1 + 2 = 1003.
		/// </summary>
		public int GetTileCoastsTypeId(TileTypeId type, int seed, int sideId)
		{
			return (int)ResourceTypeGroupId.Tile + (seed % _mapResources.CoastModelsCount) + 2;
		}
		
		/// <summary>
		/// Levels of zero or below count as level 1. Buildings step by 20, so building 3 at level 0
		/// gives 2000 + 60 + 1 = 2061.
		/// </summary>
		public int GetTileBuildingTypeId(TileBuildingId buildingId, int level, int seed)
		{
			if (level <= 0)
			{
				level = 1;
			}
			return (int)ResourceTypeGroupId.TileBuilding + (int)buildingId * 20 + level;
		}

		/// <summary>
		/// Neutral tiles use offset 0 within the type's block of 20. Other tiles use 1 plus the
		/// seed modulo the placeholder count, so type 2, seed 5 and 3 placeholders give 3000 + 40 +
		/// 2 + 1 = 3043.
		/// </summary>
		public int GetTileBuildingPlaceholderTypeId(TileTypeId type, int seed, bool isNeutral)
		{
			if (isNeutral)
			{
				return (int)ResourceTypeGroupId.TileBuildingPlaceholders + (int)type * 20;
			}
			return (int)ResourceTypeGroupId.TileBuildingPlaceholders + (int)type * 20 + (seed % _mapResources.GetBuildingPlaceholdersCount(type)) + 1;
		}

		/// <summary>
		/// Same layout as placeholders, in the basement group. For example, type 1, seed 4 and 2
		/// basements give 10000 + 20 + 0 + 1 = 10021.
		/// </summary>
		public int GetTileBuildingBasementTypeId(TileTypeId type, int seed)
		{
			return (int) ResourceTypeGroupId.TileBuildingBasement + (int) type * 20 + (seed % _mapResources.GetBuildingBasementsCount(type)) + 1;
		}

		/// <summary>
		/// The type is not used. The variant always comes from the seed modulo RuinsCount, whatever
		/// the decoration kind.
		/// </summary>
		public int GetTileDecorationTypeId(TileTypeId type, TileDecorationTypeId decorationId, int seed)
		{
			return (int) ResourceTypeGroupId.TileDecorations + (int) decorationId * 10 + (seed % _mapResources.RuinsCount);
		}

		/// <summary>
		/// Uses blocks of 200 per tile type and 20 per group, plus the seed modulo the subtile
		/// count. For example, type 1, group 2, seed 9 and 4 subtiles give 7000 + 200 + 40 + 1 =
		/// 7241.
		/// </summary>
		public int GetTilePatchTypeId(TileTypeId type, int groupId, int seed)
		{
			var count = seed % _mapResources.GetSubtilesCount(type, groupId);
			return (int)ResourceTypeGroupId.TilePatches + (int)type * 200 + groupId * 20 + count ;
		}
		
		/// <summary>
		/// The capital flag is checked before the neutral-camp flag, so a tile flagged as both gets
		/// +50.
		/// </summary>
		public int GetTileWorldTypeId(TileTypeId type, int seed, bool isCapital = false, bool isNeutralCamp = false)
		{
			if (isCapital)
			{
				return (int)ResourceTypeGroupId.WorldTile + 50;
			}
			if (isNeutralCamp)
			{
				return (int)ResourceTypeGroupId.WorldTile + 75;
			}
			var basementLength = _worldMapResources.GetBasementLength(type);
			int basement = 0;
			// For forests, only seeds below 12 choose a varying basement; larger seeds use
			// basement 0. Other types use the seed modulo the basement count when at least one
			// basement exists.
			if (type == TileTypeId.Forest)
			{
				if (seed < 12)
				{
					basement = (seed % basementLength);
				}
			}
			else
			{
				if (basementLength > 0)
				{
					basement = (seed % basementLength);
				}
			}
			// For example, type 2 with seed 5 and 3 basements gives 301000 + 200 + 2 = 301202.
			return (int)ResourceTypeGroupId.WorldTile + (int)type * 100 + basement;
		}

		/// <summary>
		/// Stronghold roads skip the variant and use the group base plus the level. Other roads put
		/// variant roadId + 1 in blocks of 20, so 3 roads, seed 5 and level 2 give 4000 + 60 + 2 =
		/// 4062.
		/// </summary>
		public int GetTileRoadsTypeId(TileTypeId tileType, int level, int seed, bool stronghold)
		{
			var roadId = 0;
			var roadsCount = _mapResources.RoadsCount;
			if (roadsCount > 0)
			{
				roadId = seed % roadsCount;
			}
			if (stronghold)
			{
				return (int)ResourceTypeGroupId.TileRoads + level;
			}
			return (int)ResourceTypeGroupId.TileRoads + (roadId + 1) * 20 + level;
		}
		
		/// <summary>
		/// All non-battle tiles share the group base. Battle tiles add the tile type plus 1, so
		/// tile type 0 still gets a key distinct from that base.
		/// </summary>
		public int GetTileBattleTypeId(TileTypeId tileType, bool isBattleTIle)
		{
			if (!isBattleTIle)
			{
				return (int)ResourceTypeGroupId.TileBattles;
			}
			return (int)ResourceTypeGroupId.TileBattles + (int)tileType + 1;
		}

		/// <summary>
		/// ridgeId 1 maps to the group base itself; the seed is not used.
		/// </summary>
		public int GetRidgeTypeId(int ridgeId, int seed)
		{
			return (int)ResourceTypeGroupId.Ridge + ridgeId - 1;
		}
		
		public int GetWorldMapBorderTypeId()
		{
			return (int)ResourceTypeGroupId.Borders;
		}
		
		public int GetWorldMapRouteTypeId(int deltaSides)
		{
			return (int)ResourceTypeGroupId.UnitWorldRoutes + deltaSides;
		}

		public int GetBorderWallTypeId(int level)
		{
			return (int)ResourceTypeGroupId.Walls + level;
		}

		public int GetBorderConstructionTypeId()
		{
			return (int)ResourceTypeGroupId.Walls + 11;
		}

		public int GetBorderTowerTypeId(int level)
		{
			return (int)ResourceTypeGroupId.Towers + level;
		}

		/// <summary>
		/// Map view and other views use different strides. For example, unit 2 at level 3 gives
		/// 101023 in map view and 101203 otherwise.
		/// </summary>
		public int GetUnitTypeId(UnitTypeId unitType, int level, bool mapView)
		{
			if (mapView)
			{
				return (int)ResourceTypeGroupId.Units + (int)unitType * 10 + level;
			}
			return (int)ResourceTypeGroupId.Units + (int)unitType * 100 + level;
		}

		/// <summary>
		/// Non-map hero keys sit 10 above map keys. GameHeroesResources registers its MapModel and
		/// TileModel under these two keys.
		/// </summary>
		public int GetUnitTypeId(HeroTypeId unitType, bool mapView)
		{
			if (mapView)
			{
				return (int)ResourceTypeGroupId.UnitsHero + (int)unitType;
			}
			return (int)ResourceTypeGroupId.UnitsHero + (int)unitType + 10;
		}

		public int GetUnitSelctionMarkTypeId(UnitTypeId unitType)
		{
			return (int)ResourceTypeGroupId.UnitSelectionMark + (int)unitType;
		}

		/// <summary>
		/// Hero marks are offset by 100 from unit marks so both can share the selection-mark group.
		/// </summary>
		public int GetUnitSelctionMarkTypeId(HeroTypeId heroType)
		{
			return (int)ResourceTypeGroupId.UnitSelectionMark + (int)heroType + 100;
		}

		public int GetBattleDustTypeId(UnitTypeId unitType)
		{
			return (int)ResourceTypeGroupId.BattleDust + (int)unitType;
		}

		/// <summary>
		/// Hero dust uses its own group base, apart from unit dust.
		/// </summary>
		public int GetBattleDustTypeId(HeroTypeId unitType)
		{
			return (int)ResourceTypeGroupId.BattleHeroDust + (int)unitType;
		}

		public int GetUnitTentTypeId(UnitTypeId unitType)
		{
			return (int) ResourceTypeGroupId.UnitTent + (int) unitType;
		}

		public int GetBattleTentTypeId()
		{
			return (int) ResourceTypeGroupId.BattleTent;
		}

		public int GetObjectTypeId(ObjectTypeId objectType)
		{
			return (int)ResourceTypeGroupId.Objects + (int) objectType;
		}

		/// <summary>
		/// Every call instantiates a new copy of the registered prefab. It throws
		/// InvalidOperationException both for an ID that was never registered and for one
		/// registered with a null model.
		/// </summary>
		public GameObject CreateResource(int resourceType)
		{
			GameObject result;
			if (_resourceMap.TryGetValue(resourceType, out result))
			{
				if (result == null)
				{
					throw new InvalidOperationException(string.Format("Resource with identifier {0} is null", resourceType));
				}
				return GameObject.Instantiate(result);
			}

			throw new InvalidOperationException(string.Format("Resource with identifier {0} is not registered", resourceType));
		}

		/// <summary>
		/// Only direct children are changed, not deeper descendants; the object's own renderer and
		/// children without a Renderer are left as they are.
		/// </summary>
		private static void SetChildMaterial(Transform t, Material m)
		{
			for (var i = 0; i < t.childCount; i++)
			{
				var child = t.GetChild(i).GetComponent<Renderer>();
				if (child != null)
				{
					child.material = m;
				}
			}
		}
		#endregion
		
		#region Private Members

		/// <summary>
		/// Sets this object as the manager's resource factory, then adds the profile and UI entries
		/// to the shared map.
		/// </summary>
		private void InitializeSharedResources()
		{
			_resourceManager = this.ResolveDependency<IUnityResourceManager>();
			_resourceManager.ResourceFactory = this;

			_profileResources.RegisterResourcesToMap(_resourceMap, this);
			_uiResources.RegisterResourcesToMap(_resourceMap, this);
		}

		/// <summary>
		/// Reads the seven fields filled by the game load steps directly, so it must run only after
		/// those steps have finished.
		/// </summary>
		private void InitializeGameResources()
		{
			_resourceManager = this.ResolveDependency<IUnityResourceManager>();
			_resourceManager.ResourceFactory = this;
			
			_mapResources.RegisterResourcesToMap(_resourceMap, this);
			_unitResources.RegisterResourcesToMap(_resourceMap, this);
			_heroResources.RegisterResourcesToMap(_resourceMap, this);
			_buildingsResources.RegisterResourcesToMap(_resourceMap, this);
			_worldMapResources.RegisterResourcesToMap(_resourceMap, this);
			_effectsResources.RegisterResourcesToMap(_resourceMap, this);
			_mapObjectsResources.RegisterResourcesToMap(_resourceMap, this);
		}

		/// <summary>
		/// The running game load takes precedence. The value is null once both loads have finished,
		/// because each coroutine clears its own field at the end.
		/// </summary>
		public object WaitHandle 
		{
			get {return _loadGameResourcesCoroutine ?? _loadSharedResourcesCoroutine; }
		} 

		
		/// <summary>
		/// Counts Failed as completed, so callers need IsCompletedSuccessfully or Status to learn
		/// the outcome.
		/// </summary>
		public bool IsCompleted 
		{
			get { return _loadStatus == AsyncOperationStatusId.Completed || _loadStatus == AsyncOperationStatusId.Failed ; }
		}

		public bool IsCompletedSuccessfully
		{
			get { return _loadStatus == AsyncOperationStatusId.Completed; }
		}

		public float Progress
		{
			get { return _loadProgress; }
		}

		public AsyncOperationStatusId Status
		{
			get { return _loadStatus; }
		}

		public string StatusText
		{
			get { return _loadStatusText; }
		}
		private IEnumerator LoadMapResources()
		{
			yield return LoadResourcePrefab<GameMapResources>(GameMapResources.FileName, result =>
			{
				this._mapResources = result;
			});
		}

		private IEnumerator LoadUnitsResources()
		{
			yield return LoadResourcePrefab<GameUnitsResources>(GameUnitsResources.FileName, result =>
			{
				this._unitResources = result;
			});
		}

		private IEnumerator LoadHeroesResources()
		{
			yield return LoadResourcePrefab<GameHeroesResources>(GameHeroesResources.FileName, result =>
			{
				this._heroResources = result;
			});
		}

		private IEnumerator LoadAudioResources()
		{
			yield return LoadResourcePrefab<AudioResources>(AudioResources.FileName, result =>
			{
				// The audio prefab is passed to AudioService instead of being kept in a field.
				this.ResolveDependency<AudioService>().SetAudioResource(result);
			});
		}

		private IEnumerator LoadProfileResources()
		{
			yield return LoadResourcePrefab<GameProfileResources>(GameProfileResources.FileName, result =>
			{
				this._profileResources = result;
			});
		}

		private IEnumerator LoadBuildingsResources()
		{
			yield return LoadResourcePrefab<GameBuildingsResources>(GameBuildingsResources.FileName, result =>
			{
				this._buildingsResources = result;
			});
		}

		private IEnumerator LoadWorldMapResources()
		{
			yield return LoadResourcePrefab<GameWorldMapResources>(GameWorldMapResources.FileName, result =>
			{
				this._worldMapResources = result;
			});
		}
		
		private IEnumerator LoadEffectsResources()
		{
			yield return LoadResourcePrefab<GameEffectsResources>(GameEffectsResources.FileName, result =>
			{
				this._effectsResources = result;
			});
		}
		
		private IEnumerator LoadMapObjectsResources()
		{
			yield return LoadResourcePrefab<GameMapObjectsResources>(GameMapObjectsResources.FileName, result =>
			{
				this._mapObjectsResources = result;
			});
		}
		
		private IEnumerator LoadUiResources()
		{
			yield return LoadResourcePrefab<GameUiResources>(GameUiResources.FileName, result =>
			{
				this._uiResources = result;
			});
		}

		/// <summary>
		/// Loads the named GameObject asynchronously, instantiates it under this object with its
		/// local transform kept and its name set to fileName, and then reports the component.
		/// </summary>
		private IEnumerator LoadResourcePrefab<T>(string fileName, Action<T> callback) 
			where T : GameObjectsResourcesBase
		{
			var loadOp = _assetBundle.LoadAssetAsync<GameObject>(fileName);
			yield return loadOp;

			if (loadOp.asset != null)
			{
				var go = (GameObject.Instantiate(loadOp.asset as GameObject));
				go.name = fileName;
				go.transform.SetParent(transform, false);
			}

			// Searches this object and its active children and passes the first T found. If the
			// asset was missing and no child has T, the callback receives null.
			callback(GetComponentInChildren<T>());
		}

		/// <summary>
		/// Loads the profile, audio and UI prefabs in that order, and only then registers them.
		/// </summary>
		private IEnumerator LoadAndInitSharedResourcesInternal()
		{
			yield return LoadResources(new Func<IEnumerator>[] 
			{ 
				LoadProfileResources,
				LoadAudioResources,
				LoadUiResources
			});
			
			InitializeSharedResources();
			
			IsSharedResourcesInited = true;
			// Clearing the field lets the next load start and makes WaitHandle fall back to the
			// other coroutine.
			_loadSharedResourcesCoroutine = null;
		}

		private IEnumerator LoadAndInitGameResourcesInternal()
		{
			yield return LoadResources(new Func<IEnumerator>[] 
			{
				LoadMapResources,
				LoadUnitsResources,
				LoadHeroesResources,
				LoadBuildingsResources,
				LoadWorldMapResources,
				LoadEffectsResources,
				LoadMapObjectsResources
			});
			
			InitializeGameResources();
			
			IsGameResourcesInited = true;
			_loadGameResourcesCoroutine = null;
			// Unload(false) releases the bundle but keeps the assets already loaded from it, which
			// the instantiated prefabs use. The field is then cleared, so later loads need
			// SetAssetBundle again.
			_assetBundle.Unload(false);
			_assetBundle = null;
		}

		private IEnumerator LoadResources(Func<IEnumerator>[] steps)
		{
			// Each step adds an equal share, about 0.143 each for the seven game steps; progress
			// is then set to exactly 1 so float rounding cannot leave it short.
			var progressStep = 1f / steps.Length;

			_loadStatus = AsyncOperationStatusId.Running;
			_loadStatusText = string.Empty;
			_loadProgress = 0f;

			
			
			// Without a bundle, no step runs and the status becomes Failed.
			if (_assetBundle != null) 
			{
				for (var i = 0; i < steps.Length; i++)
				{
					// Yielding the nested IEnumerator makes Unity run that step to completion
					// before progress advances, so the steps run one after another.
					yield return steps[i]();
					_loadProgress += progressStep;
				}
				_loadProgress = 1f;
				_loadStatus = AsyncOperationStatusId.Completed;
			} 
			else 
			{
				_loadStatus = AsyncOperationStatusId.Failed;
			}
		}

		#endregion
	}
}
