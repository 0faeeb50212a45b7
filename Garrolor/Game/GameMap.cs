/*
 * Declares the contracts for the game map's views, with no implementation. A tile map view tracks
 * the selected tile, an offset and the visible area, finds tiles by TileId and hit-tests them with
 * a ray. Tile views report their bounds and vertex positions and can be marked selected. A map
 * object manager groups placed objects such as bonus chests and signs, each keyed by the TileId it
 * sits on.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public interface IMapRange : IMvcView
    {
        void SetNewDamageRange ( TileId center, int radius );
    }

    public interface ITileView : IUnityGameView, IGameView<TileInfo>, IMvcView<TileInfo>
    {
        ITileMapView MapView { get; }
        Bounds LocalBounds { get; }
        Bounds WorldBounds { get; }
        Vector3 GetVertexPosition ( byte vertexId );
        void SetSelection ( bool value );
    }
    public interface ITileNotificationTarget
    {
        void ResetPivot ( Transform pivot );
        void ResetDisplayMode ( GameViewModeId displayMode );
        void ResetActive ( bool active );
    }
    public interface ITileMapView : IGameViewManagerEvents<ITileView>, IMvcView<TileMap>, IEnumerable
    {
        TileId SelectedTileId { get; }
        Transform RootTransform { get; }
        Transform ObjectsTransform { get; }
        Plane MapPlane { get; }

        Vector2 Offset { get; set; }

        Vector3[] VisibleRect { get; }
        TileIdRect VisibleTileRect { get; }
        Int32 ViewCount { get; }

        Boolean ContainsView ( TileId tileId );
        void SelectView ( TileId tileId );
        /// <summary>
        /// The flag defaults to true when a caller passes only the camera.
        /// </summary>
        void UpdateView ( Camera mapCamera, Boolean releaseInvisibleTiles = true );
    }
    public interface ITileMapView<T> : ITileMapView, IEnumerable<T> where T : ITileView
    {
        T this[TileId tileId] { get; }

        /// <summary>
        /// C# requires implementations to assign tile on every path, including when false is
        /// returned.
        /// </summary>
        Boolean Raycast ( Ray ray, out T tile );
        T GetView ( TileId tileId );
    }

    public interface IResourceBox : IMapObject
    {
        Boolean Interactable { get; }

        void CreateLootFrame ( IGameUi gameUi, ResourceArray resources );
        void PlayCollectAnimation ();
    }
    public interface IMapObject : IUnityGameView, IGameView
    {
        TileId MapPosition { get; }
    }

    /// <summary>
    /// T must be a reference type implementing IMapObject, so each item carries the MapPosition
    /// that the indexer and GetView take as their key.
    /// </summary>
    public interface IMapObjectCollection<T> : PrineFen.Foundation.IReadOnlyCollection<T>, IMvcView where T : class, IMapObject
    {
        T this[TileId position] { get; }

        T GetView ( TileId position );
    }
    public interface IMapObjectManager : IMvcView, IDisposable
    {
        IMapObjectCollection<IBonusChestObject> BonusChests { get; }
        IMapObjectCollection<IMapSignObject> MapSigns { get; }

        /// <summary>
        /// The hit comes back as the base IMapObject, so a caller needing a chest or a sign must
        /// test its type.
        /// </summary>
        Boolean Raycast ( Ray ray, out IMapObject mapObject );
    }
}
