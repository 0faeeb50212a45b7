/*
 * A targetable effect that adds no members of its own.
 */
namespace Garrolor.Game {

    public interface IFireballEffect : ITargetableEffect {

    }

}
