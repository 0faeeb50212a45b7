namespace Garrolor.Game {
    public enum GameViewModeId {

        TileView,

        MapView,

    }

}
