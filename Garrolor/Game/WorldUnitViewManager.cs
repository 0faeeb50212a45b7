/*
 * Maintains world map views for unit groups on top of GarrolorUnitViewManager. Initialize
 * subscribes to group changes, player route and NPC route changes, and map changes. An added or
 * changed group gets a view when the game rules report it visible. Group removals and route
 * progress call ReleaseInvisibleViews, and map changes call UpdateView(). OnDestroy removes the
 * same subscriptions.
 */
using UnityEngine;
using PrineFen.Foundation;

namespace Garrolor.Game
{
  /// <summary>
  /// Garrolor Unit Manager (wrapper for  UnitManager)
  /// </summary>
  internal class WorldUnitViewManager : GarrolorUnitViewManager<IWorldUnitView>, IWorldUnitViewManager
  {
    private IGameResources _gameResources;
    private IWorldMapUi _gameUi;

    ////- Public -/////

    public void Initialize(GameInfo gameInfo, IGarrolorWorldMapView mapView, IWorldMapUi gameUi)
    {
      Initialize(gameInfo, mapView);
      _gameResources = ResolveDependency<IGameResources>();
      _gameUi = gameUi;
      Model.Groups.ObjectChanged += OnGroupAddedOrChanged;
      Model.Groups.ObjectAdded += OnGroupAddedOrChanged;
      Model.Groups.ObjectRemoved += OnGroupRemoved;
      _gameInfo.TaskManager.Routes.ObjectChanged += OnRouteChanged;
      _gameInfo.TaskManager.NpcRoutes.ObjectChanged += OnNpcRouteChanged;
      mapView.Changed += OnMapChanged;
    }

    ////- Private -/////

    protected override GameView CreateView(GameObject go)
    {
      var view = go.AddComponent<WorldUnitView>();
      view.Initialize(_gameInfo, _gameResources, _gameUi);
      return view;
    }

    protected override bool IsGroupVisibleOnTile(UnitGroup group)
    {
      if (group != null && _mapView.Model.GetValue(group.Position) is TileInfo tile)
      {
        // A lone group on its tile that is the player's own and in garrison is shown whatever the
        // base rule says; otherwise the base decides. A null group, or a position with no
        // TileInfo, is hidden.
        return (Model.Groups.Select(tile.Position).Count == 1 &&
          group.UserId == _gameInfo.Player.Id &&
          group.Status == UnitStatusId.InGarrison) || base.IsGroupVisibleOnTile(group);
      }
      return false;
    }

    private void OnDestroy()
    {
      _mapView.Changed -= OnMapChanged;
      Model.Groups.ObjectChanged -= OnGroupAddedOrChanged;
      Model.Groups.ObjectAdded -= OnGroupAddedOrChanged;
      Model.Groups.ObjectRemoved -= OnGroupRemoved;
      _gameInfo.TaskManager.Routes.ObjectChanged -= OnRouteChanged;
      _gameInfo.TaskManager.NpcRoutes.ObjectChanged -= OnNpcRouteChanged;
    }

    private void OnMapChanged(object sender, System.EventArgs e)
    {
      UpdateView();
    }

    private void OnGroupAddedOrChanged(object sender, RemoteObjectEventArgs<UnitGroup> e)
    {
      // Visibility here comes from the game rules, not from IsGroupVisibleOnTile, and a group
      // judged hidden leaves any existing view untouched.
      if (_gameInfo.Rules.IsGroupVisibleOnTile(_gameInfo, e.Object))
      {
        AddOrUpdateView(e.Object);
      }
    }

    private void OnGroupRemoved(object sender, RemoteObjectEventArgs<UnitGroup> e)
    {
      ReleaseInvisibleViews();
    }

    private void OnRouteChanged(object sender, RemoteObjectEventArgs<UnitRoute> e)
    {
      // A change with CurrentWaypointIndex 0 is ignored, so only changes past the first waypoint
      // trigger a release pass.
      if (e.Object.CurrentWaypointIndex != 0)
      {
        ReleaseInvisibleViews();
      }
    }

    private void OnNpcRouteChanged(object sender, RemoteObjectEventArgs<UnitNpcRoute> e)
    {
      // Any NPC route change triggers a release pass.
      ReleaseInvisibleViews();
    }
  }
}
