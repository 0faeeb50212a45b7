/*
 * Shows the building standing on one map tile. UpdateView reads the building from the tile view's
 * model and, in order, loads or swaps the building resource, shows or hides construction
 * scaffolding and switches the idle animation. With no building, everything is released. A held
 * resource is disposed before a different one is loaded. ResetPivot moves the view under a tile
 * basement's building pivot, or releases everything and returns the view to the parent given at
 * Initialize; Dispose does the latter.
 */
using System;
using Garrolor.Game.Resources;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
	internal class GarrolorSubtile : UnityGameViewBehaviour, IGarrolorSubtileView
	{
		private readonly Vector2 _coinAnimationDropOffset = new Vector2(200.0f, 0.0f);

		private IGameResources _gameResources;
		private IGameUi _gameUi;
		private Garrolor _tileView;
		private ITileBuilding _buildingInfo;
		private bool _active;

		private Transform _parentTransform;
		private IUnityResource _basementResource;
		private ITileBuildingBasement _basement;
		private IUnityResource _subtile;
		private ISubtileBuildingResource _buildingResource;
		private IUnityResource _scaffoldingGo;

		internal void Initialize(Transform parent, Garrolor tileView, IGameResources resourceManager, IGameUi gameUi)
		{
			_tileView = tileView;
			_gameResources = resourceManager;
			_gameUi = gameUi;
			_parentTransform = parent;
			gameObject.layer = LayerMask.NameToLayer("Subtile");
		}

		internal void ResetModel(ITileBuilding buildingInfo)
		{
			ResetDisposed();
			// UpdateView later replaces this with the tile view model's current building.
			_buildingInfo = buildingInfo;
		}

		public void ResetPivot(Transform pivot)
		{
			if (pivot != null)
			{
				var tileBasementResource = pivot.GetComponent<ITileBasementResource>();

				if (tileBasementResource != null)
				{
					// With a basement, the view sits at its building pivot, keeping local
					// coordinates, and rebuilds at once.
					transform.SetParent(tileBasementResource.BuildingPivot, false);
					UpdateView();
				}
				else
				{
					// A pivot without a basement resource is handled like a null pivot: building
					// and scaffolding are disposed and the view returns to its original parent.
					ReleaseBuilding();
					transform.SetParent(_parentTransform, false);
				}
			}
			else
			{
				ReleaseBuilding();
				transform.SetParent(_parentTransform, false);
			}
		}

		public void ResetDisplayMode(GameViewModeId displayMode)
		{
		}

		public void ResetActive(bool active)
		{
			if (_active != active)
			{
				_active = active;
			}
		}

		public IGarrolorTileView TileView
		{
			get { return _tileView; }
		}

		public float RoofOffset
		{
			get
			{											       
				// 0.5 is used when no building is loaded or the loaded resource is not an
				// ISubtileBuildingResource.
				return _buildingResource != null ? _buildingResource.RoofOffset : 0.5f;
			}
		}

		public void PlayCollectResourcesAnimation(ResourceArray resources)
		{
			// Needs a loaded building, because the loot animation starts from the building
			// resource's parent transform.
			_gameUi.MapFrames.CreateLootToHud(_subtile.ParentTransform, _gameResources, new RewardInfo() { Resources = resources });
		}

		protected override void Dispose(bool disposing)
		{
			_active = false;
			ResetPivot(null);
		}

		#region IMvcView<ITileBuilding> Members

		public ITileBuilding Model
		{
			get { return _buildingInfo; }
		}

		public void UpdateView()
		{
			_buildingInfo = _tileView.Model.Building;

			if (_buildingInfo != null)
			{
				// Scaffolding comes after the building because swapping the building also disposes
				// scaffolding. Animation comes last because it reads the resource just loaded.
				UpdateBuilding();
				UpdateScaffolding();
				UpdateAnimation();
			}
			else
			{
				ReleaseBuilding();
			}
		}

		#endregion IMvcView<ITileBuilding> Members

		#region Building

		private void UpdateBuilding()
		{
			if (_buildingInfo.Type != TileBuildingId.Nothing)
			{
				var buildingTypeId = _gameResources.GetTileBuildingTypeId(_buildingInfo.Type, _buildingInfo.Level, _buildingInfo.Seed);

				ResetBuilding(buildingTypeId);
			}
			else
			{
				ReleaseBuilding();
			}
		}

		#endregion

		#region Scaffolding

		private void UpdateScaffolding()
		{
			ShowScaffolding(_buildingInfo.IsTaskAssigned);
		}

		#endregion

		private void UpdateAnimation()
		{
			if (_buildingResource != null)
			{
				// Idle animation is off only while the assigned task is a
				// TileBuildingConstruction; any other task, or no task, leaves it on.
				_buildingResource.IsIdleAnimationEnabled = !_buildingInfo.IsTaskAssigned || !(_buildingInfo.Task is TileBuildingConstruction);
			}
		}

		private void ShowScaffolding(bool show)
		{
			if (show)
			{
				InitScaffolding();
			}
			else
			{
				ReleaseScaffolding();
			}
		}

		private void ResetBuilding(int buildingTypeId)
		{
			// The type id already combines type, level and seed, so an equal id keeps the current
			// resources and orientation untouched.
			if (_subtile == null || _subtile.TypeId != buildingTypeId)
			{
				if (_subtile != null)
				{
					ReleaseBuilding();
				}

				_subtile = _gameResources.GetResource(buildingTypeId);
				var pivot = transform;

				// Strongholds, shipyards and siege towers stand on this transform itself. Every
				// other building stands on a basement's pivot, and this transform's scale is reset
				// to 1.
				if (!_tileView.Model.IsStronghold && _buildingInfo.Type != TileBuildingId.Shipyard && _buildingInfo.Type != TileBuildingId.SiegeTower)
				{
					pivot = CreateBuildingBasement();
				    transform.localScale = Vector3.one;
				}

				_buildingResource = _subtile as ISubtileBuildingResource;

				_subtile.ParentTransform = pivot;
				_subtile.Position = Vector3.zero;

				if (_buildingInfo.Type == TileBuildingId.Harbor)
				{
					_subtile.Rotation = Quaternion.identity;
				}
				else if (_buildingInfo.Type == TileBuildingId.SiegeTower)
				{
					_subtile.Rotation = Quaternion.Euler(0f, 180.0f, 0f);
				}
				else
				{
					// The seed picks one of six 60 degree steps: seed 14 gives 14 % 6 = 2, so 120
					// degrees.
					_subtile.Rotation = Quaternion.Euler(0f, _buildingInfo.Seed % 6 * 60, 0f);
				}

				if (_buildingInfo.Type == TileBuildingId.Harbor || _buildingInfo.Type == TileBuildingId.ArcherCamp ||
					_buildingInfo.Type == TileBuildingId.InfantryCamp || _buildingInfo.Type == TileBuildingId.CavalryCamp ||
					_buildingInfo.Type == TileBuildingId.SiegeWorkshop || _buildingInfo.Type == TileBuildingId.SiegeTower ||
					_buildingInfo.Type == TileBuildingId.Capitol || _buildingInfo.Type == TileBuildingId.ArmyRecruitment ||
					_buildingInfo.Type == TileBuildingId.Mill || _buildingInfo.Type == TileBuildingId.TradingPost)
				{
					// Scale goes on the pivot, which is the basement's pivot or, for buildings
					// without a basement, this transform: the listed types keep 1 and all others
					// become 1.5.
					pivot.localScale = Vector3.one;
				}
				else
				{
					pivot.localScale = Vector3.one * 1.5f;
				}
			}
		}

		private Transform CreateBuildingBasement()
		{
			var typeId = _gameResources.GetTileBuildingBasementTypeId(_tileView.Model.Type, _buildingInfo.Seed);
			_basementResource = _gameResources.GetResource(typeId);
			_basementResource.ParentTransform = transform;
			_basementResource.Position = Vector3.zero;
			_basementResource.Rotation = Quaternion.Euler(0f, _buildingInfo.Seed % 6 * 60, 0f);
			_basement = _basementResource as ITileBuildingBasement;

			// The basement resource must implement ITileBuildingBasement, since its building pivot
			// becomes the building's parent.
			return _basement.BuildingPivot;
		}

		private void ReleaseBuilding()
		{
			ReleaseScaffolding();
			ReleaseSubtileResource();
		}

		private void ReleaseSubtileResource()
		{
			// Basement and building are disposed together and their cached casts cleared, so
			// RoofOffset and UpdateAnimation see no building.
			if (_basementResource != null)
			{
				_basementResource.Dispose();
				_basementResource = null;
				_basement = null;
			}

			if (_subtile != null)
			{
				_subtile.Dispose();
				_subtile = null;
				_buildingResource = null;
			}
		}

		private void InitScaffolding()
		{
			var task = _buildingInfo.Task;

			// Nothing happens if scaffolding already exists or the task is not a construction, so
			// existing scaffolding keeps its kind until it is released.
			if (_scaffoldingGo == null && task is TileBuildingConstruction)
			{
				var construction = task as TileBuildingConstruction;
				ObjectTypeId typeId = ObjectTypeId.ScaffoldingConstruction;

				//если строится автоматически, то выставляем золотистые леса
				if (_buildingInfo.IsTaskAssigned && construction.BuildingType == TileBuildingId.Nothing)
				{
					typeId = ObjectTypeId.AutomaticScaffolding;
				}

				_scaffoldingGo = _gameResources.GetResource(_gameResources.GetObjectTypeId(typeId));
				// Parented to this view's parent rather than to this view, so the scale set on
				// this transform does not reach it.
				_scaffoldingGo.RootTransform.SetParent(transform.parent, false);
			}
		}

		private void ReleaseScaffolding()
		{
			if (_scaffoldingGo != null)
			{
				_scaffoldingGo.Dispose();
				_scaffoldingGo = null;
			}
		}
	}
}
