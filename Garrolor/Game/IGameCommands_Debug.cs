/*
 * An empty interface; it declares no members.
 */
namespace Garrolor.Game
{
    public interface IGameCommands_Debug
    {
    }
}
