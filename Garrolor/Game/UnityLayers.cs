/*
 * Holds Unity layer names as constants. Unity's LayerMask.NameToLayer returns -1 for any name that
 * is not defined in the project's layer settings.
 */
namespace Garrolor.Game {

    public static class UnityLayers {

        public const string Default = "Default";

        public const string Ui = "UI";

        public const string TransparentFX = "TransparentFX";

        public const string Tile = "Tile";

        public const string Subtile = "Subtile";

        public const string Unit = "Unit";

        public const string MapObject = "MapObject";        

    }

}
