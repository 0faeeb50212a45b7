namespace Garrolor.Game {
    /// <summary>
    /// Only two values exist. Every other name equals TileView or MapView, so a switch cannot have
    /// separate cases for an alias and its target.
    /// </summary>
    public enum GameViewModeId {

        TileView,

        MapView,

        // Other versions' names. The map shows either the whole map or one zoomed tile: the map
        // controller's mode (ThreeDimensional) is the map view, the tile controller's (Normal) the tile view.
        ThreeDimensional = MapView,

        Grid = MapView,

        Game = MapView,

        Realm = MapView,

        WorldMap = MapView,

        Normal = TileView,

        Map = TileView,

        World = TileView,

    }

}
