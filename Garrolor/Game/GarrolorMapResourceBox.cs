/*
 * A map object that shows a collectable resource box above a tile. Its height clears the tile
 * building's roof or the unit group standing on the tile, whichever is higher. The group height is
 * cached, and a group-change subscription is held only while a group is cached. OnReset takes the
 * box resource from the parent collection once. OnUpdate switches the interactable visuals
 * according to whether the realm can collect the tile's storage. PlayCollectAnimation opens the
 * box, and OnFrameUpdate disposes it when the animator reaches the close state.
 */
namespace Garrolor.Game
{
    using global::Garrolor.Game.Resources;
    using PrineFen.Foundation;
    using UnityEngine;

    internal class GarrolorMapResourceBox : GarrolorMapObject, IResourceBox
    {
        #region Fields
        /// <summary>
        /// Animator state name that marks the end of the collect animation; reaching it disposes
        /// the box.
        /// </summary>
        private const string _storageCloseState = "close";

        private bool _interactable;
        private bool _isOpenAnimationPlaying;
        private Animator _animator;
        private IResourceBoxResource _resourceBox;

        /// <summary>
        /// Cached group height includes a 0.1 margin, and it is 0 whenever no group is cached.
        /// </summary>
        private float _cachedGroupHeight;
        private UnitGroup _cachedGroup;
        #endregion Fields

        #region Properties
        protected GarrolorMapResourceBoxCollection ParentCollection
        {
            get { return GetViewManager() as GarrolorMapResourceBoxCollection; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// The vertical offset is 0.2 plus the larger of roof offset and cached group height. For
        /// example, roof 0.5 with a group height of 0.8 gives a cached value of 0.9, so the offset
        /// is 0.2 + 0.9 = 1.1.
        /// </summary>
        protected override Vector3 GetUnityPosition(Vector2 tilePosition2d)
        {
            IGarrolorTileView tile = MapView.GetView(MapPosition);
            float baseOffset = 0.2f;
            float roofOffset = 0;
            if (tile == null)
            {
                // With no tile view there is no roof and no group, so the box sits at 0.2.
                ResetCaches();
            }
            else
            {
                roofOffset = tile.Building.RoofOffset;
                var group = GameInfo.Instance.UnitManager.Groups.SelectOne(MapPosition);
                if (group == null)
                {
                    ResetCaches();
                }
                else if (_cachedGroup != group)
                {
                    CacheGroup(group);
                }
            }
            return UnityTileHelpers.Tile2UnityPosition(tilePosition2d, baseOffset + Mathf.Max(roofOffset, _cachedGroupHeight));
        }

        public override bool IsLocked
        {
            // Locked only while the open animation runs on an active component in the Normal
            // display mode.
            get { return isActiveAndEnabled && _isOpenAnimationPlaying && MapView.DisplayMode == GameViewModeId.Normal; }
        }

        protected override void OnReset(object arg)
        {
            base.OnReset(arg);
            // The resource is fetched once and reused across resets; Dispose nulls it so a later
            // reset fetches a new one.
            if (_resourceBox == null)
            {
                var gameResources = ParentCollection.GameResources;
                _resourceBox = gameResources.GetResource<IResourceBoxResource>(gameResources.GetObjectTypeId(ObjectTypeId.ResourceBox));
                _resourceBox.ParentTransform = transform;
                _resourceBox.Position = Vector3.zero;
                _animator = _resourceBox.Animator;
            }
            // Re-enables the collider that PlayCollectAnimation turned off.
            _resourceBox.Collider.enabled = true;
            _isOpenAnimationPlaying = false;
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            // While locked, the interactable state is left alone so the open animation is not
            // disturbed.
            if (IsLocked) return;
            var gameInfo = GameInfo.Instance;
            var stats = gameInfo.RealmStats;
            var tile = gameInfo.Map.GetValue(MapPosition);
            var resources = stats.GetStorage(tile.Position);
            Interactable = stats.CanCollectResources(resources);

        }

        protected override void OnFrameUpdate()
        {
            base.OnFrameUpdate();
            if(_isOpenAnimationPlaying)
            {
                 if(_animator.GetCurrentAnimatorStateInfo(0).IsName(_storageCloseState))
                 {
                     Dispose();
                 }
            }
        }

        public bool Interactable
        {
            // Reads false during the open animation even if the stored flag is true.
            get { return _interactable && !IsLocked; }
            private set
            {
                _interactable = value;
                // Exactly one of the two box variants is active. This needs _resourceBox, which
                // OnReset provides.
                _resourceBox.IntractableBox.SetActive(_interactable);
                _resourceBox.NotIntractableBox.SetActive(!_interactable);
            }
        }

        public void CreateLootFrame(IGameUi gameUi, ResourceArray resources)
        {
            var gameResources = ParentCollection.GameResources;
            gameUi.MapFrames.CreateLootToHud(transform, gameResources, new RewardInfo() { Resources = resources});
        }

        public void PlayCollectAnimation()
        {
            // Setting IsLocked through the flag stops OnUpdate from touching the box, and the
            // disabled collider stops further hits until the next reset.
            _animator.SetBool("Open", true);
            _isOpenAnimationPlaying = true;
            _resourceBox.Collider.enabled = false;
        }

        protected override void Dispose(bool disposing)
        {
            // Caches are reset first so the group-change subscription is dropped before the
            // resource is released.
            ResetCaches();

            if (_resourceBox != null)
            {
                _resourceBox.Dispose();
                _resourceBox = null;
            }
            _isOpenAnimationPlaying = false;

            base.Dispose(disposing);
        }
        #endregion Methods

        #region Methods

        /// <summary>
        /// Only changes to the cached group matter; UpdateView recomputes the position with the new
        /// group height.
        /// </summary>
        void GroupChangeCallback(object sender, RemoteObjectEventArgs<UnitGroup> remoteObjectEventArgs)
        {
            if (remoteObjectEventArgs.Object == _cachedGroup)
            {
                UpdateView();
            }
        }

        /// <summary>
        /// Unsubscribes only when a group is cached, matching CacheGroup, which subscribes only on
        /// the switch from no group.
        /// </summary>
        private void ResetCaches()
        {
            if (_cachedGroup != null)
            {
                GameInfo.Instance.UnitManager.Groups.ObjectChanged -= GroupChangeCallback;
            }
            _cachedGroup = null;
            _cachedGroupHeight = 0;
        }

        private void CacheGroup(UnitGroup group)
        {
            // Switching from one group to another keeps the single existing subscription instead
            // of adding a second.
            if (_cachedGroup == null)
            {
                GameInfo.Instance.UnitManager.Groups.ObjectChanged += GroupChangeCallback;
            }
            _cachedGroup = group;
            _cachedGroupHeight = UnityUiHelper.GetGroupHeight(_cachedGroup, this.ResolveDependency<IGameResources>()) + 0.1f;
        }

        #endregion Methods
    }
}
