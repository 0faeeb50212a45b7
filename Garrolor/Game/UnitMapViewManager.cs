/*
 * Keeps one unit group view per group on the map, tracks which group is selected, and drives three
 * shared overlays for that selection: a route overlay, a realm-location marker and a
 * move-instantly marker. Initialize must run first, because it resolves dependencies, subscribes
 * to map, group, task and user events, and creates the overlays. Almost every change to the map,
 * groups, tasks or users leads to OnMapChanged or OnChanged, which refreshes the group views and
 * then re-derives each overlay from the selected group's current task. OnDestroy removes the same
 * subscriptions.
 */
using System;
using PrineFen.Foundation;
using UnityEngine;

namespace Garrolor.Game
{
    internal class UnitMapViewManager : GarrolorUnitViewManager<IUnitMapView>, IUnitMapViewManager
    {
        private IGameUi _gameUi;
        private IGameResources _gameResources;

        /// <summary>
        /// Zero means no group is selected, and each Update* method checks this before indexing
        /// Model.Groups.
        /// </summary>
        private int _selectedGroupId;

        private IUnitRouteView _unitRoutView;
        private IUnitRealmSelectView _realmSelectView;
        private IUnitMoveInstantlyView _moveInstantlyView;

        public void Initialize(GameInfo gameInfo, IGarrolorMapView mapView)
        {
            // The base call comes first because Model, _mapView and _gameInfo, used below, are
            // read from the base class.
            base.Initialize(gameInfo, mapView);
            _gameResources = ResolveDependency<IGameResources>();
            _gameUi = ResolveDependency<IGameUi>();

            // Map view events:
            mapView.Changed += OnMapChanged;

            // Unit manager events:
            Model.Groups.ObjectAdded += OnMapChanged;
            Model.Groups.ObjectChanged += OnMapChanged;
            Model.Groups.ObjectRemoved += OnGroupRemoved;

            // Task manager events:
            _gameInfo.TaskManager.Routes.ObjectChanged += OnMapChanged;
            _gameInfo.TaskManager.Captures.ObjectChanged += OnMapChanged;
            _gameInfo.TaskManager.Merges.ObjectChanged += OnMapChanged;
            _gameInfo.TaskManager.Battles.ObjectChanged += OnMapChanged;

            _gameInfo.TaskManager.Routes.ObjectAdded += OnMapChanged;
            _gameInfo.TaskManager.Captures.ObjectAdded += OnMapChanged;
            _gameInfo.TaskManager.Merges.ObjectAdded += OnMapChanged;
            _gameInfo.TaskManager.Battles.ObjectAdded += OnMapChanged;

            _gameInfo.TaskManager.Routes.ObjectRemoved += OnMapChanged;
            _gameInfo.TaskManager.Captures.ObjectRemoved += OnMapChanged;
            _gameInfo.TaskManager.Merges.ObjectRemoved += OnMapChanged;
            _gameInfo.TaskManager.Battles.ObjectRemoved += OnMapChanged;
            _gameInfo.TaskManager.CollectionSynced += OnMapChanged;

            //Users info events
            _gameInfo.Users.ObjectChanged += OnUsersObjectChanged;

            // All three overlays are parented under the map's objects transform and start
            // disabled, so nothing shows until a group is selected and the Update* methods decide.
            var view = new GameObject("UnitRouteView").AddComponent<UnitRouteView>();
            view.Initialize(gameInfo, _gameResources, _gameUi, mapView);
            view.ParentTransform = mapView.ObjectsTransform;
            view.Enabled = false;
            _unitRoutView = view;

            var realmView = new GameObject("RealmSelectView").AddComponent<UnitRealmSelectView>();
            realmView.Initialize(gameInfo, _gameResources);
            realmView.ParentTransform = mapView.ObjectsTransform;
            realmView.Enabled = false;
            _realmSelectView = realmView;

            var taskView = new GameObject("MoveInstantlyTask").AddComponent<UnitMoveInstantlyView>();
            taskView.Initialize(gameInfo, _gameResources);
            taskView.ParentTransform = mapView.ObjectsTransform;
            taskView.Enabled = false;
            _moveInstantlyView = taskView;
        }

        internal IUnitBattleUtils UnitTileBattleUtil
        {
            get { return null; }
        }

        #region IUnitMapViewManager

        public event EventHandler Changed;
        public event EventHandler<GameViewEventArgs<IGameView>> ViewAdded;
        public event EventHandler<GameViewEventArgs<IGameView>> ViewRemoved;

        protected override GameView CreateView(GameObject go)
        {
            var view = go.AddComponent<UnitGroupView>();
            view.Initialize(this, _gameResources, _gameInfo, _gameUi);
            return view;
        }

        /// <summary>
        /// After the base refresh, the realm and move-instantly overlays are recomputed before
        /// subscribers hear Changed, so listeners see overlays that already match the selection.
        /// </summary>
        protected override void OnChanged()
        {
            base.OnChanged();
            UpdateRealmSelectedView();
            UpdateMoveInstantlyView();
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnViewAdded(GameView view)
        {
            base.OnViewAdded(view);
            ViewAdded?.Invoke(this, new GameViewEventArgs<IGameView>(view));
        }

        protected override void OnViewRemoved(GameView view)
        {
            base.OnViewRemoved(view);
            ViewRemoved?.Invoke(this, new GameViewEventArgs<IGameView>(view));
        }

        /// <summary>
        /// Chooses between a full SetRoute and a cheap refresh. The view is only refreshed when it
        /// already shows this exact task and is not in preview. A preview route stays enabled even
        /// when the selected group has no route task of the player's own.
        /// </summary>
        private void UpdateRouteView()
        {
            if (_selectedGroupId == 0)
            {
                _unitRoutView.Enabled = false;
                return;
            }

            var group = Model.Groups[_selectedGroupId];
            // The overlay only shows routes of the local player's own groups, and only when the
            // assigned task is of type Route.
            if (group.UserId == _gameInfo.Player.Id && group.IsTaskAssigned && group.Task.Type == UnitTaskTypeId.Route)
            {
                if (_unitRoutView.Model == group.Task && !_unitRoutView.IsPreview)
                    //TaskView.SetTask.. skip when view is set as preview (1st sent-task view:)
                {
                    _unitRoutView.UpdateView();
                }
                else
                {
                    // A different task, or a view still in preview, gets a full rebuild from index
                    // 0, which also replaces the preview with the real route.
                    _unitRoutView.SetRoute(group.Task as UnitRoute, 0);
                }

                if (!_unitRoutView.Enabled)
                    _unitRoutView.Enabled = true;
            }
            else
            {
                // A route still in preview keeps its overlay and only refreshes its visible
                // routes. Otherwise the overlay is hidden.
                if (!_unitRoutView.IsPreview)
                    _unitRoutView.Enabled = false;
                if (_unitRoutView.Enabled)
                    _unitRoutView.UpdateVisibleRoutes();
            }
        }

        /// <summary>
        /// The realm marker is cleared when the manager is disabled, nothing is selected, the
        /// player's state is not InProgress, the group already has a task, or it has no hero. If
        /// the group's tile is missing from the map model, the marker keeps its previous location.
        /// </summary>
        private void UpdateRealmSelectedView()
        {
            if (!Enabled || _selectedGroupId == 0 || _gameInfo.Player.State != UserStateId.InProgress)
            {
                _realmSelectView.SetRealmLocation(null);
                return;
            }

            var group = Model.Groups[_selectedGroupId];

            if (group.IsTaskAssigned || group.Hero == null)
            {
                _realmSelectView.SetRealmLocation(null);
                return;
            }

            TileInfo info;
            if (_mapView.Model.TryGetValue(group.Position, out info))
            {
                _realmSelectView.SetRealmLocation(info);
            }
        }

        /// <summary>
        /// Shows the marker only while the selected group's assigned task is a UnitMoveInstantly.
        /// Any other task, or no task, clears it with null.
        /// </summary>
        private void UpdateMoveInstantlyView()
        {
            if (_selectedGroupId == 0)
            {
                _moveInstantlyView.SetMoveInstantlyTask(null);
                return;
            }

            var group = Model.Groups[_selectedGroupId];
            if (!group.IsTaskAssigned || !(group.Task is UnitMoveInstantly))
            {
                _moveInstantlyView.SetMoveInstantlyTask(null);
                return;
            }
            _moveInstantlyView.SetMoveInstantlyTask(group.Task as UnitMoveInstantly);
        }

        public IUnitRouteView RouteView
        {
            get { return _unitRoutView; }
        }

        public int SelectedGroupId
        {
            get { return _selectedGroupId; }
            set
            {
                // Setting the same id again does nothing, so no views are refreshed twice.
                if (value == _selectedGroupId) return;

                GameView view;
                // The old selection is cleared while _selectedGroupId still holds the old id, so
                // the assignment must stay after both TryGetView calls. Id 0, or a group with no
                // view, is skipped.
                if (TryGetView(_selectedGroupId, out view))
                    (view as UnitGroupView).SetSelection(false);
                if (TryGetView(value, out view))
                    (view as UnitGroupView).SetSelection(true);
                _selectedGroupId = value;
                // The group views are refreshed before the route overlay, which reads the new
                // selection.
                UpdateView();
                UpdateRouteView();
            }
        }

        #endregion

        #region MonoBehaviour, IUnityResource

        protected override void Dispose(bool disposing)
        {
            // Each overlay is disposed and set to null, so a second Dispose skips them.
            base.Dispose(disposing);
            _unitRoutView?.Dispose();
            _unitRoutView = null;
            _realmSelectView?.Dispose();
            _realmSelectView = null;
            _moveInstantlyView?.Dispose();
            _moveInstantlyView = null;
        }

        /// <summary>
        /// Hides all three overlays along with the manager. They stay disabled until an Update*
        /// path enables them again.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            _realmSelectView.Enabled = false;
            _unitRoutView.Enabled = false;
            _moveInstantlyView.Enabled = false;
        }

        /// <summary>
        /// Mirrors every subscription made in Initialize, using the same handlers, so this object
        /// stops receiving events after it is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            // Map view events:
            _mapView.Changed -= OnMapChanged;

            // Unit manager events:
            Model.Groups.ObjectAdded -= OnMapChanged;
            Model.Groups.ObjectChanged -= OnMapChanged;
            Model.Groups.ObjectRemoved -= OnGroupRemoved;

            // Task manager events:
            _gameInfo.TaskManager.Routes.ObjectChanged -= OnMapChanged;
            _gameInfo.TaskManager.Captures.ObjectChanged -= OnMapChanged;
            _gameInfo.TaskManager.Merges.ObjectChanged -= OnMapChanged;
            _gameInfo.TaskManager.Battles.ObjectChanged -= OnMapChanged;

            _gameInfo.TaskManager.Routes.ObjectAdded -= OnMapChanged;
            _gameInfo.TaskManager.Captures.ObjectAdded -= OnMapChanged;
            _gameInfo.TaskManager.Merges.ObjectAdded -= OnMapChanged;
            _gameInfo.TaskManager.Battles.ObjectAdded -= OnMapChanged;

            _gameInfo.TaskManager.Routes.ObjectRemoved -= OnMapChanged;
            _gameInfo.TaskManager.Captures.ObjectRemoved -= OnMapChanged;
            _gameInfo.TaskManager.Merges.ObjectRemoved -= OnMapChanged;
            _gameInfo.TaskManager.Battles.ObjectRemoved -= OnMapChanged;
            _gameInfo.TaskManager.CollectionSynced -= OnMapChanged;

            // Users info events
            _gameInfo.Users.ObjectChanged -= OnUsersObjectChanged;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Any map, group or task change runs one full refresh: group views, then the realm marker,
        /// then the route overlay.
        /// </summary>
        private void OnMapChanged(object sender, EventArgs e)
        {
            UpdateView();
            UpdateRealmSelectedView();
            UpdateRouteView();
        }

        /// <summary>
        /// Only a change to the local player's user info matters, because only the player's state
        /// decides whether the realm marker may show.
        /// </summary>
        private void OnUsersObjectChanged(object sender, RemoteObjectEventArgs<IUserInfo> e)
        {
            if (e.Object.IsPlayer)
                UpdateRealmSelectedView();
        }

        /// <summary>
        /// Only the removed group's own view is disposed. Adds and changes go through OnMapChanged
        /// instead.
        /// </summary>
        private void OnGroupRemoved(object sender, RemoteObjectEventArgs<UnitGroup> e)
        {
            int groupId = e.Object.Id;
            GameView groupView;
            if (TryGetView(groupId, out groupView))
            {
                groupView.Dispose();
            }
        }
        #endregion
    }
}
