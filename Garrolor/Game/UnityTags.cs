/*
 * Holds tag names for use with Unity's tag checks, such as CompareTag.
 */
namespace Garrolor.Game {

    public static class UnityTags {

        public const string Flag = "Flag";

    }

}
