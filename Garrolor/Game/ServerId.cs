/*
 * Server choices in which aliases share values: Development2 and DevelopmentAlternative are both
 * 2, and GameResources and GameImages are both 4.
 */
namespace Garrolor.Game
{
    public enum ServerId
    {
        Production,
        Development,
        Development2,
        DevelopmentAlternative = Development2,
        Stage,
        GameResources,
        GameImages = GameResources,
        Custom
    }
}
