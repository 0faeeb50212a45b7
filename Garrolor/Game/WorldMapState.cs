/*
 * Runs the world map screen as a map state. Base hooks build the map view, world UI and unit
 * managers and register them, while tap, pan and pinch gestures select tiles, scroll the map
 * offset and zoom the orthographic camera. Each map view change requests newly visible 10×10 tile
 * blocks, once per block. On pop, the map offset and any still-visible selection are saved into
 * MapAttributes and then restored on activation. A running camera animation blocks pan and pinch
 * input. CreateUiModule reads _uiBehaviour, which only OnAddContent sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Garrolor.Game.Requests;
using GameLogic;
using GameUi;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    public class WorldMapState : MapBaseState
    {
        /// <summary>
        /// Orthographic size range allowed for zoom; SetCameraDistance clamps to it.
        /// </summary>
        const float _minimumCameraDistance = 5.0f;
        const float _maximumCameraDistance = 20.0f;
        const float _defoultCameraDistance = 8.0f;

        const float _minimumAnimTime = 0.2f;
        const float _maximumAnimTime = 0.5f;

        /// <summary>
        /// How far beyond a zoom limit a request may fall and still count as in range.
        /// </summary>
        const float _epsilon = 0.1f;

        /// <summary>
        /// The 10×10 tile blocks already requested. Entries are only ever added, so each block is
        /// fetched at most once per instance of this state.
        /// </summary>
        private readonly HashSet<TileIdRect> _rects = new HashSet<TileIdRect>(TileIdRect.EqualityComparer);

        IGarrolorWorldMapView _worldMapView;
        IWorldUnitViewManager _worldUnitManager;
        WorldMapUi _gameUi;
        WorldUiBehaviour _uiBehaviour;

        /// <summary>
        /// Non-null while a camera move runs; pinch and scroll input are ignored during that time.
        /// </summary>
        Coroutine _cameraAnimation;

        ITapGestureRecognizer _tapRecognizer;
        IPanGestureRecognizer _panRecognizer;
        IPinchGestureRecognizer _pinchRecognizer;

        /// <summary>
        /// Orthographic size when the current pinch began; zooming divides it by the pinch scale.
        /// </summary>
        float _pinchCameraDistance;
        /// <summary>
        /// Map-plane point under the gesture centre on the previous update; scrolling moves the
        /// offset by the change from this point.
        /// </summary>
        Vector3 _panPosition;

        public WorldMapState()
            : base()
        {
        }

        /// <summary>
        /// Runs as a coroutine because the tile may first have to be fetched and awaited.
        /// </summary>
        public void SelectTile(TileId tileId)
        {
            StartCoroutine(SelectTileInternal(tileId));
        }

        public void DismissWorldMap()
        {
            Exit();
        }

        public void OpenSearchTileWindow()
        {
            // The search window substate receives the currently selected tile id.
            SubstateManager.PushState<SearchTileWindowSubstate>(this, _worldMapView.SelectedTileId);
        }

        #region MapBaseState
        protected override void CreateMapViewModule()
        {
            _worldMapView = GameMapRoot.InitializeWorldMap(ContentManager.Root, _gameInfo, _gameUi);
            // Registered in the dependency container so it can be resolved later.
            DependencyContainer.Register(_worldMapView);
        }

        protected override void CreateUiModule()
        {
            var ui = _uiBehaviour.gameObject.GetComponent<WorldMapUi>();

            // Without a WorldMapUi component, _gameUi stays unset and no initialization happens.
            if (ui != null)
            {
                var initData = new GameUiInitData
                {
                    MainCamera = MainCamera,
                    Player = _gameInfo.Player,
                    SharedUi = _sharedUi,
                };

                _gameUi = ui;
                _gameUi.Initialize(initData);
            }
        }

        protected override void CreateUnitViewModule()
        {
            _worldUnitManager = GameUnitsRoot.InitializeWorldUnitManager(ContentManager.Root, _gameInfo, _worldMapView, _gameUi);
            DependencyContainer.Register(_worldUnitManager);
        }

        protected override void CreateExtraModules()
        {
            // The base modules are created before the route manager.
            base.CreateExtraModules();

            GameUnitsRoot.InitializeWorldRoutManager(ContentManager.Root, _gameInfo, _worldMapView);
        }

        protected override void SubscribeForEvents()
        {
            // Each map change runs OnMapChanged, which requests tiles for newly visible blocks;
            // UnsubscribeForEvents removes the same handler.
            _worldMapView.Changed += OnMapChanged;
        }

        protected override void UnsubscribeForEvents()
        {
            _worldMapView.Changed -= OnMapChanged;
        }

        #region ContainerState
        protected override string[] GetSceneNames()
        {
            // The level scene plus the world UI and shared UI scenes; OnAddContent picks up the
            // WorldUiBehaviour from the added content.
            return new string[]
            {
                GetLevelName(),
                "WorldUi",
                "SharedUi"
            };
        }

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            // If several MapAttributes are passed, the last one wins.
            foreach (var arg in args)
            {
                if (arg is MapAttributes)
                {
                    _mapAttributes = arg as MapAttributes;
                }
            }

            InitInput();

            // Clears the stored selection on every push.
            _mapAttributes.SelectedTileId = TileId.Invalid;
        }

        protected override void OnPop()
        {
            // Saves the offset before base.OnPop runs. The selection is kept only if a tile is
            // selected and still lies inside the visible tile rect; otherwise the stored id is
            // left as it was.
            _mapAttributes.Offset = _worldMapView.Offset;
            if (_worldMapView.SelectedTileId != TileId.Invalid)
            {
                if (_worldMapView.VisibleTileRect.Contains(_worldMapView.SelectedTileId))
                {
                    _mapAttributes.SelectedTileId = _worldMapView.SelectedTileId;
                }
            }

            base.OnPop();
        }

        protected override void OnActivate(bool firstActivated)
        {
            base.OnActivate(firstActivated);

            if (firstActivated)
            {
                // The light that OnLevelRootLoaded disables is turned back on only at the first
                // activation.
                ContentManager.GetComponentRecursive<Light>().enabled = true;
            }

            // Restores the saved offset, redraws, and then selects whatever tile lies under the
            // screen centre.
            _worldMapView.Offset = _mapAttributes.Offset;
            _worldMapView.UpdateView(MainCamera, true);

            SelectTile(GetCenterScreenTile());
        }

        protected override void OnLevelRootLoaded(IUnityScene scene)
        {
            base.OnLevelRootLoaded(scene);
            ContentManager.GetComponentRecursive<Light>().enabled = false;
        }

        protected override void OnAddContent(GameObject go)
        {
            base.OnAddContent(go);

            var ui = go.GetComponent<WorldUiBehaviour>();
            if (ui != null)
            {
                _uiBehaviour = ui;
                ui.ButtonClickEvent += OnButtonClick;
            }
        }

        #endregion
        #endregion

        #region Focus On

        public override Coroutine MoveCameraOnTile(TileId tileId, float animationTime = 0.5f)
        {
            // Any running move is stopped first, so only one camera animation exists at a time;
            // the returned coroutine lets callers yield until it ends.
            StopCameraAnimation();
            _cameraAnimation = StartCoroutine(MoveCameraToTileAnimation(tileId, _maximumAnimTime));

            return _cameraAnimation;
        }

        public override Coroutine FocusOnGroup(UnitGroup group, float animationTime = 0.5f)
        {
            // Selection starts its own coroutine, which runs alongside the camera move.
            SelectTile(group.Position);
            return MoveCameraOnTile(group.Position, animationTime);
        }

        public override void OpenStore()
        {
            var resourcesHud = ContentManager.GetComponent<IResourcesHudContainer>();
            // The store opens only when purchasing is initialized and a resources HUD is present;
            // the HUD supplies the pivot and canvas passed to StoreState. Otherwise a localized
            // warning is shown.
            if (ResolveDependency<IPurchaseManager>().IsInitialized && resourcesHud != null)
            {
                StateManager.PushState<StoreState>(StoreState.StoreType.RealStore, resourcesHud.HexanitesPivot, resourcesHud.HudCanvas);
            }
            else
            {
                AppTools.MessageBox(UnityExtensions.Localized("purchase.store_unavailable"), UnityExtensions.Localized("purchase.store"), PopupMessageTypeId.WarningMessage);
            }
        }

        IEnumerator MoveCameraToTileAnimation(TileId tileId, float animationTime = 0.5f)
        {
            float endX;
            float endY;
            _worldMapView.Model.CalcTilePosition(tileId, out endX, out endY);
            // The target offset is the negated tile position; for example, a tile at (3, 4) gives
            // the offset (−3, −4).
            var finishOffset = new Vector2(-endX, -endY);

            // One WaitForEndOfFrame instance is reused for every frame.
            var eof = new WaitForEndOfFrame();

            var startOffset = _worldMapView.Offset;

            // Distance is measured in orthographic sizes, and endTime = T·d/(d + 0.5/T) grows
            // toward T as distance grows. With T = 0.5 and a move of two sizes, d = 2 and endTime
            // = 0.5·2/3 ≈ 0.33 s. A zero distance gives endTime 0, so the loop is skipped and the
            // offset is set directly.
            float distanceScale = (finishOffset - startOffset).magnitude / MainCamera.orthographicSize;
            float endTime = animationTime * distanceScale / (distanceScale + 0.5f / animationTime);
            float time = 0;

            while (time < endTime)
            {
                // t is the remaining time. The factor is 0 on the first frame and approaches 1 as
                // t reaches 0, easing out. With T = 0.5, d = 2 and t = 1/6, the subtracted term is
                // (1/12)/(1/6)·0.5 = 0.25, so the factor is 0.75 halfway through the time.
                float t = endTime - time;
                float factor = 1 - t * 0.5f / (animationTime * (animationTime - t)) * MainCamera.orthographicSize / (finishOffset - startOffset).magnitude;

                _worldMapView.Offset = Vector2.Lerp(startOffset, finishOffset, factor);
                _worldMapView.UpdateView(MainCamera, true);

                time += Time.deltaTime;

                yield return eof;
            }

            // Snaps to the exact target, because the loop stops on elapsed time before the factor
            // reaches 1. The handle is then cleared so input resumes.
            _worldMapView.Offset = finishOffset;
            _worldMapView.UpdateView(MainCamera, true);

            _cameraAnimation = null;
        }

        /// <summary>
        /// StopCoroutine skips the coroutine's own final snap and reset, so the handle is cleared
        /// here instead.
        /// </summary>
        void StopCameraAnimation()
        {
            if (_cameraAnimation != null)
            {
                StopCoroutine(_cameraAnimation);
                _cameraAnimation = null;
            }
        }
        #endregion

        #region Map Chage Eventrs

        void OnMapChanged(System.Object sender, EventArgs e)
        {
            ITileMapView tileMapView = sender as ITileMapView;

            var rectanglesToLoad = new List<TileIdRect>();
            // Walks the aligned visible rect in 10-tile steps from its minimum. For an aligned
            // rect from (0, 0) to (20, 10), the blocks are (0, 0, 10, 10) and (10, 0, 20, 10).
            var alignedRect = tileMapView.VisibleTileRect.Aligned(10);
            for (int i = alignedRect.Min.X; i < alignedRect.Max.X; i += 10)
            {
                for (int j = alignedRect.Min.Y; j < alignedRect.Max.Y; j += 10)
                {
                    var rect = new TileIdRect(i, j, i + 10, j + 10);
                    // Blocks are marked as requested before any response arrives, so this method
                    // does not ask for them again.
                    if (!_rects.Contains(rect))
                    {
                        rectanglesToLoad.Add(rect);
                        _rects.Add(rect);
                    }
                }
            }

            // All new blocks go into one GetTiles call, and nothing is sent when no block is new.
            if (rectanglesToLoad.Count > 0)
            {
                _gameCommands.Tiles.GetTiles(rectanglesToLoad.ToArray());
            }
        }

        #endregion

        #region Do input from input manager

        IEnumerator SelectTileInternal(TileId tileId)
        {
            // Tiles missing from the map, or still of type Any, are fetched first and awaited.
            if (!_gameInfo.Map.Contains(tileId) || _gameInfo.Map[tileId].Type == TileTypeId.Any)
            {
                var tileMas = new TileId[1] { tileId };
                yield return _gameCommands.Tiles.GetTiles(tileMas).WaitHandle;
            }

            // Only tiles that pass IsNotWaterAndUnreachableTile are selected and have their info
            // shown.
            if (TileHelpers.IsNotWaterAndUnreachableTile(_gameInfo.Map[tileId].Type))
            {
                _worldMapView.SelectView(tileId);
                _gameUi.ShowTileInfo(tileId);
            }
        }

        TileId FindTileFromRay(Ray ray)
        {
            // Returns TileId.Invalid when the ray hits no tile view.
            var tileId = TileId.Invalid;
            IGarrolorWorldTileView tile;
            if (_worldMapView.Raycast(ray, out tile))
            {
                tileId = tile.Model.Position;
            }

            return tileId;
        }

        TileId GetCenterScreenTile()
        {
            // Uses integer division, so a 1081-pixel width gives x = 540.
            var center = MainCamera.ScreenPointToRay(new Vector2(Screen.width / 2, Screen.height / 2));
            return FindTileFromRay(center);
        }

        void InitInput()
        {
            _tapRecognizer = InputManager.CreateTapRecognizer(1);
            _tapRecognizer.Delegate = ProcessTap;

            _panRecognizer = InputManager.CreatePanRecognizer(1, 1);
            _panRecognizer.Delegate = ProcessPan;

            _pinchRecognizer = InputManager.CreatePinchRecognizer();
            _pinchRecognizer.Delegate = ProcessPinch;

            // Pan waits for the tap recognizer to fail, so a tap does not also scroll the map.
            _panRecognizer.RequireGestureRecognizerToFail(_tapRecognizer);
        }

        void ProcessTap(IGestureRecognizer gestureRecognizer)
        {
            var info = gestureRecognizer.TouchInfo;

            var ray = MainCamera.ScreenPointToRay(new Vector2(info.CenterPoint.X, info.CenterPoint.Y));

            // A miss passes TileId.Invalid to SelectTile.
            SelectTile(FindTileFromRay(ray));
        }

        void ProcessPan(IGestureRecognizer gestureRecognizer)
        {
            ProcessScroll(gestureRecognizer);
        }

        void ProcessPinch(IGestureRecognizer gestureRecognizer)
        {
            if (_cameraAnimation != null)
            {
                return;
            }

            var info = gestureRecognizer.TouchInfo;

            // Began records the starting size and seeds _panPosition; later phases zoom relative
            // to that size.
            if (info.Phase == GesturePhaseId.Began)
            {
                _pinchCameraDistance = MainCamera.orthographicSize;

                ProcessScroll(gestureRecognizer);
            }
            else if (
                info.Phase == GesturePhaseId.Ended ||
                info.Phase == GesturePhaseId.Continued)
            {
                var pinch = gestureRecognizer as IPinchGestureRecognizer;
                if (pinch != null)
                {
                    // The new size is the start size divided by the pinch scale: 8 / 2 = 4, which
                    // is clamped to 5. That request falls 1 beyond the limit, more than the 0.1
                    // tolerance, so SetCameraDistance returns false and the scroll step is
                    // skipped.
                    if (SetCameraDistance(_pinchCameraDistance / pinch.Scale))
                    {
                        ProcessScroll(gestureRecognizer);
                    }
                }
            }
        }

        void ProcessScroll(IGestureRecognizer gestureRecognizer)
        {
            if (_cameraAnimation != null)
            {
                return;
            }

            var info = gestureRecognizer.TouchInfo;

            Vector3 point;
            if (GetMapPlaneProjection(info.CenterPoint.X, info.CenterPoint.Y, out point))
            {
                // Began only stores the point; later phases shift the offset by the map-plane
                // movement, using world x and z as offset x and y.
                if (info.Phase != GesturePhaseId.Began)
                {
                    var p = point - _panPosition;

                    _worldMapView.Offset = _worldMapView.Offset + new Vector2(p.x, p.z);
                    _worldMapView.UpdateView(MainCamera, true);

                    _gameUi.UpdateFrames();
                }

                // Stored on Began too, so the next update measures from here; a ray that misses
                // the plane leaves the previous point in place.
                _panPosition = point;
            }
        }

        protected bool GetMapPlaneProjection(float x, float y, out Vector3 mapPoint)
        {
            var ray = MainCamera.ScreenPointToRay(new Vector2(x, y));

            float dist;
            // Plane.Raycast returns false for rays parallel to or pointing away from the plane,
            // and mapPoint is then zero.
            if (_worldMapView.MapPlane.Raycast(ray, out dist))
            {
                mapPoint = ray.GetPoint(dist);

                return true;
            }
            else
            {
                mapPoint = Vector3.zero;
            }

            return false;
        }

        protected bool SetCameraDistance(float newDistance)
        {
            // Clamps to [5, 20] and always applies the result. Returns false only when the request
            // was more than 0.1 outside the range, so 4.95 still returns true.
            bool up = true;
            if (newDistance < _minimumCameraDistance)
            {
                up = Mathf.Abs(_minimumCameraDistance - newDistance) > _epsilon;
                newDistance = _minimumCameraDistance;
            }
            else if (newDistance > _maximumCameraDistance)
            {
                up = Mathf.Abs(_maximumCameraDistance - newDistance) > _epsilon;
                newDistance = _maximumCameraDistance;
            }

            MainCamera.orthographicSize = newDistance;
            _gameUi.UpdateFrames();

            return up;
        }

        #endregion
    }
}
