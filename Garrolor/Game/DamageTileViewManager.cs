/*
 * Keeps one DamageTileView for each map tile within the damage range of a center tile. The views
 * are rebuilt when the center or range changes, or when the map view raises Changed. OnViewAdded
 * initializes each new view with the current center and range.
 */
using System;
using UnityEngine;

namespace Garrolor.Game
{
  // This mediator helps to show markers with tile highlight and sides in order
  // to show friendly or unfriendly area.
  public class DamageTileViewManager : GameViewManager<DamageTileView>, IDamageTileViewManager
  {
    private GameInfo _gameInfo;
    private ITileMapView _mapView;
    private IGameResources _gameResources;
    /// <summary>
    /// Because the center starts out invalid, no views are shown until SetNewDamageRange passes a
    /// valid tile.
    /// </summary>
    private TileId _centerTileId = TileId.Invalid;
    private int _damageRange;

    public void Initialize(GameInfo gameInfo, ITileMapView mapView)
    {
      base.Initialize();

      _gameResources = ResolveDependency<IGameResources>();
      _gameInfo = gameInfo;
      _mapView = mapView;
      _mapView.Changed += OnMapViewChanged;
    }

    public void SetNewDamageRange(TileId selectedCenterTile, int damageRange)
    {
      // Passing the same center and range again does nothing. The fields are set before UpdateView
      // so that OnViewAdded hands the new values to each view.
      if (damageRange != _damageRange || _centerTileId != selectedCenterTile)
      {
        _centerTileId = selectedCenterTile;
        _damageRange = damageRange;

        ReleaseAllViews();
        UpdateView();
      }
    }

    protected override void OnViewAdded(GameView view)
    {
      base.OnViewAdded(view);

      // Safe when we replace TileView by ObjectView
      ((view as DamageTileView))?.Initialize(_gameInfo, _gameResources, _centerTileId, _damageRange);
    }

    protected override bool UpdateViews()
    {
      if (_centerTileId == TileId.Invalid || _damageRange < 0)
      {
        ReleaseAllViews();
      }
      else
      {
        foreach (ITileView tileView in _mapView)
        {
          // The range is inclusive: with range 2, a tile at distance 2 gets a view and a tile at
          // distance 3 does not.
          if (TileHelpers.GetTileDistance(tileView.Model.Position, _centerTileId) <= _damageRange)
          {
            AddOrUpdateView(tileView.Model.Id, tileView.Model);
          }
        }
      }

      return true;
    }

    protected override bool IsViewVisible(GameView view)
    {
      TileId tileId = (view as DamageTileView).Model.Position;

      // A view stays visible only while its tile is still in the map view and within range.
      return _mapView.ContainsView(tileId) && TileHelpers.GetTileDistance(tileId, _centerTileId) <= _damageRange;
    }

    protected override GameView CreateView(GameObject go)
    {

      var view = go.AddComponent<DamageTileView>();

      view.ParentTransform = _mapView.ObjectsTransform;
      view.Enabled = true;

      return view;
    }

    protected override void Dispose(bool disposing)
    {
      _mapView.Changed -= OnMapViewChanged;

      ViewsRoot.SetParent(transform, false);

      base.Dispose(disposing);
    }

    private void OnMapViewChanged(object sender, EventArgs e)
    {
      UpdateView();
    }
  }
}
