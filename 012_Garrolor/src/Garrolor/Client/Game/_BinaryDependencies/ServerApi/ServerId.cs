namespace Garrolor.Game
{
    public enum ServerId
    {
        Production,
        Development,
        Development2,
        Stage,
        GameResources
    }
}
