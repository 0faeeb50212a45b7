/*
 * Tile view with a basement pivot, active and selected flags, the view of its building and a
 * container of child views.
 */
namespace Garrolor.Game
{
    using PrineFen.Foundation;
    using UnityEngine;

    public interface IGarrolorTileView : ITileView
    {
        Transform BasementPivot { get; }
        bool IsActive { get; }
        bool IsSelected { get; }
        IGarrolorSubtileView Building { get; }
        IGarrolorChildViewContainer Children { get; }
    }
}
