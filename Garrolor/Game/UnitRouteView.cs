/*
 * Shows a unit's route on the map as large markers on each remaining path tile and small markers
 * spaced between them, plus an estimated-time label for preview routes. Initialize must run before
 * SetRoute. SetRoute rebuilds every marker from the route, choosing materials by whether tiles can
 * be attacked, whether the route is a preview and whether a marker is highlighted. Routes that are
 * not previews play a highlight sweep through the coroutine controller and, after two seconds,
 * fade their markers toward a minimum alpha in Update. Markers outside the visible tile rectangle
 * are stored as templates and disposed, then rebuilt when their tile comes back into view;
 * UpdateView trims markers the unit has already passed.
 */
using System;
using System.Collections.Generic;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    internal class UnitRouteView : UnityGameViewBehaviour, IUnitRouteView
    {
        //Initialize settings
        private GameInfo _gameInfo;
        private IGameResources _gameResources;
        private IGameUi _gameUi;
        private IGarrolorMapView _mapView;
        /// <summary>
        /// Lower bound for the fade, taken from the alpha of the last-point waypoint material in
        /// Initialize.
        /// </summary>
        private float _minOpacity = 1f;
        private TimeDelayCoroutineController _coroutineController = new TimeDelayCoroutineController();

        /// <summary>
        /// Small markers are raised this far above the straight line between big markers.
        /// </summary>
        private const float _waypointHeight = 0.03f;
        /// <summary>
        /// Target spacing for small markers; it also sets the label's vertical offset.
        /// </summary>
        private const float _distanceBetweenSmallWaypoints = 0.35f;
        /// <summary>
        /// Seconds a non-preview route stays fully opaque before fading starts.
        /// </summary>
        private const float _hideAnimationDuration = 2f;

        /// <summary>
        /// Added to the tile's basement position in the parent's local space, before it is
        /// converted to world space.
        /// </summary>
        private static readonly Vector3 _bigTileOffset = new Vector3(0f, 0.05f);

        private UnitRoute _unitRoute;
        /// <summary>
        /// A route with no owner is a preview: it shows the time label and shield frames, and it
        /// gets neither the highlight sweep nor the fade.
        /// </summary>
        private bool _isPreview;

        //Animation
        private float _timeAccumulator;
        /// <summary>
        /// Current marker alpha during the fade; it starts at 1 and falls by one per second.
        /// </summary>
        private float _blendParam;

        //UI part
        private IUiSimpleTextFrame _estimatedTimeFrame;

        //List of waypoints on screen
        private List<WaypointData> _bigWaypoints;
        /// <summary>
        /// Small markers are stored segment by segment in route order, which lets the trim and
        /// highlight code find the ones between two big markers by count.
        /// </summary>
        private List<WaypointData> _smallWaypoints;
        /// <summary>
        /// Markers culled for being off screen, kept as templates so they can be rebuilt.
        /// </summary>
        private List<WaypointDataSettingsTemplate> _unvisibleWaypoints;

        internal void Initialize(GameInfo gameInfo,  IGameResources gameResources, IGameUi gameUi, IGarrolorMapView mapView)
        {
            _gameInfo = gameInfo;
            _gameResources = gameResources;
            _gameUi = gameUi;
            _mapView = mapView;

            _bigWaypoints = new List<WaypointData>();
            _smallWaypoints = new List<WaypointData>();
            _unvisibleWaypoints = new List<WaypointDataSettingsTemplate>();

            // With no UI the frame stays null, and every later use checks for that.
            _estimatedTimeFrame = gameUi?.MapFrames.CreateSimpleTextFrame(RootTransform, new Vector3(0f, _distanceBetweenSmallWaypoints,0f));

            _minOpacity = _gameResources.GetWaypointMaterial(WaypointMaterialTypeId.LastPoint).color.a;
        }


        /// <summary>
        /// Holds enough to rebuild a culled marker: big markers rebuild their position from the
        /// tile, small markers reuse the stored position.
        /// </summary>
        private struct WaypointDataSettingsTemplate
        {
            public TileId TilePositionPosition;
            public Vector3 ResourcePosition;
            public Material Material;
            public bool IsBigWaypoint;

            public WaypointDataSettingsTemplate(TileId tilePosition, Material material, bool isBigWaypoint)
            {
                ResourcePosition = new Vector3();
                TilePositionPosition = tilePosition;
                Material = material;
                IsBigWaypoint = isBigWaypoint;
            }

            public WaypointDataSettingsTemplate(TileId tilePosition, Vector3 resourcePosition, Material material,
                bool isBigWaypoint)
            {
                ResourcePosition = resourcePosition;
                TilePositionPosition = tilePosition;
                Material = material;
                IsBigWaypoint = isBigWaypoint;
            }
        }

        /// <summary>
        /// Pairs a spawned marker with its renderer, its default material and the tile used for
        /// visibility checks; big markers in a preview may also own a shield frame.
        /// </summary>
        private struct WaypointData
        {
            public IUnityResource ResourceObject;
            public MeshRenderer MeshRenderer;
            public Material DefaultMaterial;
            public TileId Position;
            public IUiRealmBuffFrame RealmShieldFrame;

            public WaypointData(IUnityResource resourceObject, MeshRenderer renderer, Material defaultMaterial,
                TileId position, IUiRealmBuffFrame realmShieldFrame = null)
            {
                ResourceObject = resourceObject;
                MeshRenderer = renderer;
                DefaultMaterial = defaultMaterial;
                Position = position;
                RealmShieldFrame = realmShieldFrame;
            }

            public void Dispose()
            {
                ResourceObject.Dispose();
                DisposeFrame();
            }

            public void DisposeFrame()
            {
                if (RealmShieldFrame != null)
                {
                    RealmShieldFrame.Dispose();
                    RealmShieldFrame = null;
                }
            }
        }

        public bool IsPreview => _isPreview;

        /// <summary>
        /// The highlight sweep and fade restart on every call. A null route only disables the view
        /// and leaves existing markers in place; any other route replaces all markers.
        /// </summary>
        public void SetRoute(UnitRoute route, int timeToPass = 0)
        {
            ResetFadeAnimation();
            _coroutineController.StopAll();

            if (route != null)
            {
                DisposeWaypoints();

                ResetModel(route);
                ResetBigWaypoints();
                ResetSmallWaypoints();

                ResetTextFrame(timeToPass);

                if (!_isPreview)
                {
                    _coroutineController.Start(HighlightAnimation());
                }

                // Routes whose group has a task assigned skip visibility culling here.
                if (route.Group == null || (route.Group != null && !route.Group.IsTaskAssigned))
                {
                    UpdateVisibleRoutes();
                }
            }

            Enabled = route != null;
        }

        private void ResetModel(UnitRoute route)
        {
            _unitRoute = route;
            _isPreview = route.Owner == null;
        }

        private void ResetBigWaypoints()
        {
            // One big marker is created for each tile left on the route, in path order.
            var routePoints = _unitRoute.PathLeft;
            
            for (var i = 0; i < routePoints.Length; i++)
            {
                InitializeNewBigWayPoint(routePoints[i]);
            }
        }

        /// <summary>
        /// A segment with count n gets n - 1 small markers at offsets j/n. A distance of 1.0 gives
        /// n = floor(1.0 / 0.35) = 2, so one marker at offset 0.5; a distance under 0.7 gives none.
        /// </summary>
        private void ResetSmallWaypoints()
        {
            //Small waypoints
            for (var i = 0; i < _bigWaypoints.Count - 1; i++)
            {
                var first = _bigWaypoints[i];
                var second = _bigWaypoints[i + 1];

                var firstPos = first.ResourceObject.Position;
                var secondPos = second.ResourceObject.Position;

                //calculate the number of waypoints to place in between major waypoints
                var count = GetSmallWaypointCountBetweenTwoBigWaypoints(first, second);

                for (var j = 1; j < count; j++)
                {
                    var offset = ((float) j) / count;

                    var position = new Vector3();
                    // The material uses the tiles at the same index in Path, with the marker's
                    // offset along the segment.
                    Material material = GetMaterialForSmallWaypoint(_unitRoute.Path[i], _unitRoute.Path[i + 1], offset);

                    position.x = Mathf.Lerp(firstPos.x, secondPos.x, offset);
                    position.y = Mathf.Lerp(firstPos.y, secondPos.y, offset);
                    position.z = Mathf.Lerp(firstPos.z, secondPos.z, offset);
                    position += new Vector3(0, _waypointHeight, 0);

                    // Each small marker is tagged with the tile of the big marker before it, so it
                    // is culled with that tile.
                    InitializeNewSmallWaypoint(first.Position, material, position);
                }
            }
        }

        private void InitializeNewBigWayPoint(TileId tilePosition, Material waypointMaterial = null)
        {
            var position = tilePosition;
            // The tile position is computed in the parent's local space, then converted to world
            // space so it can be set after reparenting.
            var waypoint = _gameResources.GetResource(_gameResources.GetObjectTypeId(ObjectTypeId.MapUnitWaypointBig));
            var objectPosition = UnityTileHelpers.CalcTileBasementPosition3d(_gameInfo.Map, position);
            var globalPosition = transform.parent.TransformPoint(objectPosition + _bigTileOffset);

            if (waypointMaterial == null)
            {
                waypointMaterial = GetMaterialForBigWaypoint(position);
            }

            var meshRenderer = waypoint.RootTransform.GetComponent<MeshRenderer>();
            // Shield frames are only created for previews; TryCreateShieldFrame returns null
            // otherwise.
            var shieldFrame = TryCreateShieldFrame(position, waypoint.RootTransform);

            // The marker is reparented first and then given its world position, so the world
            // position is the one that holds.
            waypoint.ParentTransform = gameObject.transform;
            waypoint.RootTransform.position = globalPosition;
            meshRenderer.material = waypointMaterial;
            _bigWaypoints.Add(new WaypointData(waypoint, meshRenderer, waypointMaterial, position, shieldFrame));

            if (shieldFrame != null)
            {
                shieldFrame.UpdateFrame();
            }
        }

        private void InitializeNewSmallWaypoint(TileId tilePosition ,Material waypointMaterial, Vector3 waypointPosition)
        {
            var waypoint = _gameResources.GetResource(_gameResources.GetObjectTypeId(ObjectTypeId.MapUnitWaypointSmall));
            var meshRenderer = waypoint.RootTransform.GetComponent<MeshRenderer>();

            waypoint.ParentTransform = gameObject.transform;
            waypoint.Position = waypointPosition;
            meshRenderer.material = waypointMaterial;
            _smallWaypoints.Add(new WaypointData(waypoint, meshRenderer, waypointMaterial, tilePosition));
        }

        /// <summary>
        /// The label hangs on the last big marker and is only visible for previews. The time is in
        /// seconds, so 90 is shown as a localized 1 minute 30 seconds.
        /// </summary>
        private void ResetTextFrame(int time)
        {
            if (_estimatedTimeFrame == null || _bigWaypoints.Count == 0)
            {
                return;
            }
            _estimatedTimeFrame.Anchor = _bigWaypoints[_bigWaypoints.Count - 1].ResourceObject.RootTransform;
            _estimatedTimeFrame.Visible = _isPreview;
            _estimatedTimeFrame?.SetText(MessageHelpers.GetLocalizedTimeSpan(TimeSpan.FromSeconds(time)));
            _estimatedTimeFrame.UpdateFrame();
        }

        private void DisposeWaypoints()
        {
            DisposeWaypointsList(_bigWaypoints);
            DisposeWaypointsList(_smallWaypoints);
            _unvisibleWaypoints.Clear();
        }

        /// <summary>
        /// Each marker is disposed before the list is cleared, which also releases any shield frame
        /// it owns.
        /// </summary>
        private void DisposeWaypointsList(List<WaypointData> waypoints)
        {
            for (var i = 0; i < waypoints.Count; i++)
            {
                waypoints[i].Dispose();
            }
            waypoints.Clear();
        }

        /// <summary>
        /// A shield frame is only made in a preview, for an attackable tile whose owner's realm is
        /// under shield protection, and it shows the Citadel buff.
        /// </summary>
        private IUiRealmBuffFrame TryCreateShieldFrame(TileId waypointTilePosition, Transform anchor)
        {
            if(_isPreview && CanTileBeAttacked(waypointTilePosition))
            {
                var tile = _gameInfo.Map[waypointTilePosition];
                var user = _gameInfo.Users.GetValue(tile.UserId);

                if (user != null && user.Realm.IsUnderShieldProtection)
                {
                    RealmBuffInfo shieldBuff;
                    user.Realm.TryGetBuff(RealmBuffId.Citadel, out shieldBuff);
                    return _gameUi.MapFrames.CreateRealmBuffFrame(shieldBuff, anchor);
                }
            }
            return null;
        }

        private Material GetMaterialForBigWaypoint(TileId waypointTilePosition, bool isHighlighted = false)
        {
            var isWarning = CanTileBeAttacked(waypointTilePosition);
            return GetMaterialForWaypoint(isWarning, isHighlighted);
        }

        /// <summary>
        /// A small marker warns when both ends are attackable, or when only the end tile is and the
        /// offset is at least 0.5, or when only the start tile is and the offset is at most 0.5.
        /// With the start safe and the end attackable, offset 0.25 stays normal, while 0.5 and 0.75
        /// warn.
        /// </summary>
        private Material GetMaterialForSmallWaypoint(TileId from, TileId to, float waypointOffset, bool isHighlighted = false)
        {
            var fromCanBeAttacked = CanTileBeAttacked(from);
            var toCanBeAttacked = CanTileBeAttacked(to);
            var isWarning = (fromCanBeAttacked || toCanBeAttacked) && ((fromCanBeAttacked && toCanBeAttacked) ||
                            (!fromCanBeAttacked && waypointOffset >= 0.5f) || (!toCanBeAttacked && waypointOffset <= 0.5f));
            return GetMaterialForWaypoint(isWarning,isHighlighted);
        }

        /// <summary>
        /// Highlight wins over warning, warning over the non-preview route material, and previews
        /// fall back to the direction material.
        /// </summary>
        private Material GetMaterialForWaypoint(bool isWarning, bool isHighlighted)
        {
            var waypointMaterial = WaypointMaterialTypeId.Direction;

            if (isHighlighted)
            {
                waypointMaterial = WaypointMaterialTypeId.HighlightDirection;
            }
            else if (isWarning)
            {
                waypointMaterial = WaypointMaterialTypeId.WarningDirection;
            }
            else if (!_isPreview)
            {
                waypointMaterial = WaypointMaterialTypeId.Route;
            }
            return _gameResources.GetWaypointMaterial(waypointMaterial);
        }

        private bool CanTileBeAttacked(TileId tileId)
        {
            var tile = _gameInfo.Map[tileId];
            return _gameInfo.Rules.CanTileBeAttacked(_gameInfo.Users, tile);
        }

        private int GetSmallWaypointCountBetweenTwoBigWaypoints(WaypointData firstWaypoint, WaypointData secondWaypoint)
        {
            var firstPos = firstWaypoint.ResourceObject.Position;
            var secondPos = secondWaypoint.ResourceObject.Position;

            // Uses the same formula as creation, so the count of small markers in a segment can be
            // rebuilt later. A distance of 1.2 gives floor(3.43) = 3, meaning two small markers.
            return Mathf.FloorToInt(Vector3.Distance(firstPos, secondPos) / _distanceBetweenSmallWaypoints);
        }

        private void ResetFadeAnimation()
        {
            _timeAccumulator = 0f;
            _blendParam = 1;
        }

        /// <summary>
        /// The coroutine controller is advanced every frame. For non-preview routes, time is
        /// counted up to two seconds, and then alpha drops by the frame time until it is at or
        /// below the minimum. With a minimum of 0.4 that takes about 0.6 seconds; the alpha is
        /// still written every frame after that.
        /// </summary>
        void Update()
        {
            _coroutineController.Update();
            if (_unitRoute != null && !_isPreview)
            {
                if (_timeAccumulator >= _hideAnimationDuration)
                {
                    if (_blendParam > _minOpacity)
                    {
                        _blendParam -= Time.deltaTime;
                    }
                    BlendWaypointColor(_bigWaypoints, _blendParam);
                    BlendWaypointColor(_smallWaypoints, _blendParam);
                }
                else
                {
                    _timeAccumulator += Time.deltaTime;
                }
            }
        }

        /// <summary>
        /// Only the alpha is replaced and the renderer's RGB is kept. Writing through
        /// MeshRenderer.material changes that renderer's own material instance.
        /// </summary>
        private void BlendWaypointColor(List<WaypointData> waypoints, float blendParam)
        {
            for (var i = 0; i < waypoints.Count; i++)
            {
                var waypoint = waypoints[i];
                var previousColor = waypoint.MeshRenderer.material.color;
                waypoint.MeshRenderer.material.color = new Color(previousColor.r, previousColor.g, previousColor.b, blendParam);
            }
        }

        /// <summary>
        /// As the unit moves along, PathLeft shrinks. Each big marker beyond its length is removed
        /// from the front, together with the n - 1 small markers of its first segment, counted with
        /// the same formula used at creation. A route with one tile or none left has all its
        /// markers removed.
        /// </summary>
        private void UpdateWaypointsOnScreen()
        {
            if (_unitRoute != null)
            {
                if (_unitRoute.PathLeft.Length > 1)
                {
                    while (_bigWaypoints.Count > _unitRoute.PathLeft.Length)
                    {
                        //Releasing small waypoints between two big points
                        if (_bigWaypoints.Count > 1)
                        {
                            var waypractionsBetweenFirstAndSecondPoint =
                                GetSmallWaypointCountBetweenTwoBigWaypoints(
                                    _bigWaypoints[0], _bigWaypoints[1]);
                            for (var i = 0; i < waypractionsBetweenFirstAndSecondPoint - 1; i++)
                            {
                                _smallWaypoints[0].Dispose();
                                _smallWaypoints.RemoveAt(0);
                            }
                        }
                        else
                        {
                            DisposeWaypointsList(_smallWaypoints);
                        }
                        //Releasing big waypoints
                        if (_bigWaypoints.Count > 0)
                        {
                            _bigWaypoints[0].Dispose();
                            _bigWaypoints.RemoveAt(0);
                        }
                    }
                }
                else
                {
                    DisposeWaypoints();
                }
            }
        }

        private void UpdateWaypointMaterials()
        {
        }

        /// <summary>
        /// Runs two sweeps that highlight each big marker and then the small markers after it for
        /// 0.05 seconds each, restoring the default material, and waits 1 between sweeps. The
        /// yielded floats are handed to the coroutine controller.
        /// </summary>
        private IEnumerator<float> HighlightAnimation()
        {
            var frameDuration = 0.05f;
            //Two cycles
            for (var cycleIndex = 0; cycleIndex < 2; cycleIndex++)
            {
                var smallWaypointIndex = 0;
                //Playing animation for a big object
                for (var bigWaypointIndex = 0; bigWaypointIndex < _bigWaypoints.Count; bigWaypointIndex++)
                {
                    var oldMaterial = _bigWaypoints[bigWaypointIndex].DefaultMaterial;
                    _bigWaypoints[bigWaypointIndex].MeshRenderer.material = GetMaterialForWaypoint(false, true);

                    yield return frameDuration;

                    // The lists can shrink during a wait, so the index is checked again before the
                    // material is restored, and the sweep ends if the marker is gone.
                    if (bigWaypointIndex < _bigWaypoints.Count)
                    {
                        _bigWaypoints[bigWaypointIndex].MeshRenderer.material = oldMaterial;
                    }
                    else
                    {
                        yield break;
                    }

                    if (bigWaypointIndex != _bigWaypoints.Count - 1)
                    {
                        //Playing animation for small object
                        var smallWaypointsCount = GetSmallWaypointCountBetweenTwoBigWaypoints(
                                                      _bigWaypoints[bigWaypointIndex],
                                                      _bigWaypoints[bigWaypointIndex + 1]) - 1;
                        // smallWaypointIndex carries the position in the small list across
                        // segments, because that list is a flat sequence of segments in route
                        // order.
                        for (var i = smallWaypointIndex; i < smallWaypointIndex + smallWaypointsCount; i++)
                        {
                            if (i >= _smallWaypoints.Count)
                            {
                                yield break;
                            }
                            oldMaterial = _smallWaypoints[i].DefaultMaterial;
                            _smallWaypoints[i].MeshRenderer.material = GetMaterialForWaypoint(false, true);

                            yield return frameDuration;

                            if (i < _smallWaypoints.Count)
                            {
                                _smallWaypoints[i].MeshRenderer.material = oldMaterial;
                            }
                            else
                            {
                                yield break;
                            }
                        }
                        smallWaypointIndex += smallWaypointsCount;
                    }
                }
                yield return 1f;
            }
        }
        
        /// <summary>
        /// Both lists are walked backward so that RemoveAt does not shift markers not yet checked.
        /// Big templates keep only the tile; small templates also keep the marker's position.
        /// </summary>
        private void ReleaseInvisibleWayPoints(TileIdRect visibleTileIdRect)
        {
            if (_bigWaypoints.Count > 0)
            {
                for (var i = _bigWaypoints.Count - 1; i >= 0; i--)
                {
                    if (!visibleTileIdRect.Contains(_bigWaypoints[i].Position))
                    {
                        _unvisibleWaypoints.Add(new WaypointDataSettingsTemplate(_bigWaypoints[i].Position, _bigWaypoints[i].DefaultMaterial, true));
                        _bigWaypoints[i].Dispose();
                        _bigWaypoints.RemoveAt(i);
                    }
                }
            }

            if (_smallWaypoints.Count > 0)
            {
                for (var i = _smallWaypoints.Count - 1; i >= 0; i--)
                {
                    if (!visibleTileIdRect.Contains(_smallWaypoints[i].Position))
                    {
                        _unvisibleWaypoints.Add(new WaypointDataSettingsTemplate(_smallWaypoints[i].Position,
                            _smallWaypoints[i].ResourceObject.Position, _smallWaypoints[i].DefaultMaterial, false));
                        _smallWaypoints[i].Dispose();
                        _smallWaypoints.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Culls off-screen markers first, then rebuilds any stored template whose tile is now in
        /// view. Rebuilt markers are appended to the end of their list and take their stored
        /// material.
        /// </summary>
        public void UpdateVisibleRoutes()
        {
            var visibleTileIdRect = _mapView.VisibleTileRect;

            ReleaseInvisibleWayPoints(visibleTileIdRect);

            for (var i = _unvisibleWaypoints.Count - 1; i >= 0; i--)
            {
                if (visibleTileIdRect.Contains(_unvisibleWaypoints[i].TilePositionPosition))
                {
                    if (_unvisibleWaypoints[i].IsBigWaypoint)
                    {
                        InitializeNewBigWayPoint(_unvisibleWaypoints[i].TilePositionPosition, _unvisibleWaypoints[i].Material);
                    }
                    else
                    {
                        InitializeNewSmallWaypoint(_unvisibleWaypoints[i].TilePositionPosition, _unvisibleWaypoints[i].Material, _unvisibleWaypoints[i].ResourcePosition);
                    }
                    _unvisibleWaypoints.RemoveAt(i);
                }
            }
        }

        public UnitRoute Model => _unitRoute;

        /// <summary>
        /// Called to refresh the label position and trim markers the unit has passed.
        /// </summary>
        public void UpdateView()
        {
            _estimatedTimeFrame?.UpdateFrame();
            UpdateWaypointsOnScreen();
            UpdateWaypointMaterials();
        }

        /// <summary>
        /// Disposes the label and all markers, then destroys this object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _estimatedTimeFrame?.Dispose();
            _estimatedTimeFrame = null;
            _gameResources = null;
            _unitRoute = null;
            DisposeWaypoints();
            Destroy(gameObject);
        }

        /// <summary>
        /// Showing the view again sets the label's visibility for the route type and, for
        /// non-preview routes, restarts the fade and the highlight sweep.
        /// </summary>
        void OnEnable()
        {
            if (_estimatedTimeFrame != null)
            {
                _estimatedTimeFrame.Visible = _isPreview;
            }

            if (_unitRoute != null && !_isPreview)
            {
                ResetFadeAnimation();
                _coroutineController.StopAll();
                _coroutineController.Start(HighlightAnimation());
            }
        }

        /// <summary>
        /// Hiding the view hides the label and disposes the big markers' shield frames, but keeps
        /// the markers themselves.
        /// </summary>
        void OnDisable()
        {
            if (_estimatedTimeFrame != null)
            {
                _estimatedTimeFrame.Visible = false;
            }

            for (int i = 0; i < _bigWaypoints.Count; i++)
            {
                _bigWaypoints[i].DisposeFrame();
            }
        }
    }
}
