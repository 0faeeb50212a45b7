/*
 * Declares three material kinds, numbered 0 to 2. WhiteColor, GrayColor and RedColor reuse those
 * same values.
 */
namespace Garrolor.Game {
    public enum RealmSelectPointMaterialTypeId {

        DefaultInerCircle,

        DefaultOutCircle,

        Warning,

        // Other versions' names.
        WhiteColor = DefaultInerCircle,

        GrayColor = DefaultOutCircle,

        RedColor = Warning

    }

}
