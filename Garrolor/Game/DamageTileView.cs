/*
 * Draws border pieces around one hex tile of a damage area. Each side whose neighbor lies within
 * range of the center may get a marker piece, and each side facing out of range gets a danger
 * piece. Pieces are kept per side and disposed when the view is disposed or initialized again.
 */
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
  public class DamageTileView : GameView<TileInfo>
  {
    private static readonly Vector3 _tileOffset = new Vector3(0, 0.275f);

    private GameInfo _gameInfo;
    private IGameResources _gameResources;
    private IUnityResource[] _selectionResources = new IUnityResource[6];
    private TileId _centerTile;
    private int _damageRange;

    internal void Initialize(GameInfo gameInfo, IGameResources gameResources, TileId centerTile, int damageRange)
    {
      _gameInfo = gameInfo;
      _gameResources = gameResources;
      _centerTile = centerTile;
      _damageRange = damageRange;

      // When a model is already assigned, the old pieces are dropped and rebuilt for the new
      // center and range, so calling this again refreshes the view.
      if (Model != null)
      {
        ClearResources();
        CreateTileSelection(Model);
      }
    }

    protected override void Dispose(bool disposing)
    {
      ClearResources();
      base.Dispose(disposing);
    }

    protected override void OnUpdate()
    {
    }

    private void CreateTileSelection(TileInfo tile)
    {
      if (TileHelpers.IsNotWaterAndUnreachableTile(tile.Type))
      {
        Vector3 pos = UnityTileHelpers.CalcTileBasementPosition3d(_gameInfo.Map, tile.Position);
        transform.position = transform.parent.TransformPoint(pos + _tileOffset);

        int markerResId = _gameResources.GetObjectTypeId(ObjectTypeId.DamageForeground);
        int dangerResId = _gameResources.GetObjectTypeId(ObjectTypeId.DangerForeground);
        TileInfo tileInfo;

        for (int i = 0; i < 6; i++)
        {
          TileId tileId = TileHelpers.GetTileNeighborId(tile.Position, i);

          if (TileHelpers.GetTileDistance(_centerTile, tileId) <= _damageRange)
          {
            bool tileFound = _gameInfo.Map.TryGetValue(tileId, out tileInfo);

            // Sides 0 to 2 always get a marker when in range, while sides 3 to 5 get one only when
            // the neighbor exists in the map and is Gray or Black.
            if (i < 3 || (tileFound && (tileInfo.Type == TileTypeId.Gray || tileInfo.Type == TileTypeId.Black)))
            {
              SetResource(markerResId, i);
            }
          }
          else
          {
            SetResource(dangerResId, i);
          }
        }
      }
    }

    private void SetResource(int resourceId, int sideIndex)
    {
      // A filled slot is kept, so a side shows its first piece until ClearResources empties it.
      if (_selectionResources[sideIndex] == null)
      {
        _selectionResources[sideIndex] = _gameResources.GetResource(resourceId);
        _selectionResources[sideIndex].RootTransform.SetParent(transform);
        _selectionResources[sideIndex].RootTransform.localPosition = _tileOffset;
        // The side index times 60 degrees turns the piece toward its side, so side 2 is rotated
        // 120 degrees around the vertical axis.
        _selectionResources[sideIndex].Rotation = Quaternion.Euler(0, 60 * sideIndex, 0);
      }
    }

    private void ClearResources()
    {
      for (int i = 0; i < _selectionResources.Length; i++)
      {
        _selectionResources[i]?.Dispose();
        _selectionResources[i] = null;
      }
    }
  }
}
