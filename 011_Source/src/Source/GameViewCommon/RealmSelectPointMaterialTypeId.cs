namespace Garrolor.Game {
    public enum RealmSelectPointMaterialTypeId {

        DefaultInerCircle,

        DefaultOutCircle,

        Warning

    }

}
