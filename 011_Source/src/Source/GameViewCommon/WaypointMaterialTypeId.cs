namespace Garrolor.Game {
    public enum WaypointMaterialTypeId {

        Default,

        DefaultPreview,

        Highlight,

        Warning,

        DefaultTransperent

    }

}
