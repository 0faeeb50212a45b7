/*
 * Declares five waypoint material kinds, numbered 0 to 4. Each alias below reuses one of those
 * values, so Route == Default == 0.
 */
namespace Garrolor.Game {
    public enum WaypointMaterialTypeId {

        Default,

        DefaultPreview,

        Highlight,

        Warning,

        DefaultTransperent,

        // Other versions' names.
        Route = Default,

        Direction = DefaultPreview,

        HighlightDirection = Highlight,

        WarningDirection = Warning,

        LastPoint = DefaultTransperent

    }

}
