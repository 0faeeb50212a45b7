/*
 * Keeps one WorldRouteView for each route in the task manager's route collection that belongs to
 * the local player and is not finished. Added, changed and removed events add, update or dispose
 * the matching view, and a collection sync calls UpdateView(). Map changes shift the views root so
 * that routes stay placed relative to the map's pivot tile. Dispose removes every subscription
 * that Initialize made.
 */
using UnityEngine;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
  internal class WorldRouteViewManager : GameViewManager<WorldRouteView>
  {
    private IGameResources _gameResources;
    private IGarrolorWorldMapView _mapView;
    private UnitRouteTaskCollection _routs;
    private int _playerId;

    ////- Public -/////

    internal void Initialize(GameInfo gameInfo, IGarrolorWorldMapView mapView)
    {
      _playerId = gameInfo.Player.Id;
      _mapView = mapView;
      _routs = gameInfo.TaskManager.Routes;

      // The map view and resources are set before Initialize() and before the subscriptions,
      // because CreateViewsRoot and CreateView read them.
      _gameResources = ResolveDependency<IGameResources>();
      Initialize();
      _mapView.Changed += OnMapChanged;
      _routs.ObjectAdded += OnRouteAdded;
      _routs.ObjectRemoved += OnRoutRemoved;
      _routs.ObjectChanged += OnRoutChanged;
      _routs.CollectionSynced += OnRoutsSynced;
      // Builds views for routes that already exist, then places the root once without waiting for
      // a map change.
      UpdateView();
      OnMapChanged(null, null);
    }

    protected override Transform CreateViewsRoot()
    {
      var transform = new GameObject("Routs").transform;
      // Route views hang under the map's objects transform, not under this manager.
      transform.SetParent(_mapView.ObjectsTransform, false);
      return transform;
    }

    protected override GameView CreateView(GameObject go)
    {
      var view = go.AddComponent<WorldRouteView>();
      view.Initialize(_gameResources);
      return view;
    }

    protected override bool UpdateViews()
    {
      foreach (var group in _routs)
      {
        UpdateView(group);
      }
      return true;
    }

    protected override bool IsViewVisible(GameView view)
    {
      var model = (view as WorldRouteView)?.Model;
      return IsRoutVisible(model);
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      // The handlers are unsubscribed and the fields set to null, so the unsubscription runs only
      // once even if Dispose is called again, for example from OnDestroy.
      if (_routs != null)
      {
        _routs.ObjectChanged -= OnRoutChanged;
        _routs.ObjectRemoved -= OnRoutRemoved;
        _routs.ObjectAdded -= OnRouteAdded;
        _routs.CollectionSynced -= OnRoutsSynced;
        _routs = null;
      }
      if (_mapView != null)
      {
        _mapView.Changed -= OnMapChanged;
        _mapView = null;
      }
      _gameResources = null;
    }

    ////- Private -/////

    private void OnDestroy()
    {
      Dispose();
    }

    private void OnRoutChanged(object sender, RemoteObjectEventArgs<UnitRoute> e)
    {
      UpdateView(e.Object);
    }

    private void OnRoutRemoved(object sender, RemoteObjectEventArgs<UnitRoute> e)
    {
      // A locked view is left in place.
      if (TryGetView(e.Object.Id, out var view) && !view.IsLocked)
      {
        view.Dispose();
      }
    }

    private void OnRouteAdded(object sender, RemoteObjectEventArgs<UnitRoute> e)
    {
      UpdateView(e.Object);
    }

    private void OnRoutsSynced(object sender, System.EventArgs e)
    {
      UpdateView();
    }

    private bool IsRoutVisible(UnitRoute route)
    {
      // An owner that is not a UnitGroup gives a null UserId, which never equals the player id, so
      // such routes stay hidden.
      return route != null && !route.IsFinished && (route.Owner as UnitGroup)?.UserId == _playerId;
    }

    private void UpdateView(UnitRoute route)
    {
      if (IsRoutVisible(route))
      {
        AddOrUpdateView(route.Id, route);
      }
      else
      {
        // A route that has become hidden, for example a finished one, loses its view unless that
        // view is locked.
        if (TryGetView(route.Id, out var view) && !view.IsLocked)
        {
          view.Dispose();
        }
      }
    }

    private void OnMapChanged(object sender, System.EventArgs e)
    {
      // Computes the 2D position of tile zero relative to the pivot tile and moves the root there,
      // so waypoint positions stay aligned as the pivot changes.
      TileHelpers.GetTilePosition2d(TileId.Zero, _mapView.Model.PivotTileId, out var p);
      var localPosition = UnityTileHelpers.Tile2UnityPosition(p);
      ViewsRoot.localPosition = localPosition;
    }
  }
}
