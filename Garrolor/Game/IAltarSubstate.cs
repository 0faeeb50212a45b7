/*
 * Lets an altar state report whether a hero spawn boost is possible and apply it.
 */
namespace Garrolor.Game
{
    public interface IAltarSubstate
    {
        bool CanBoostHeroSpawn { get; }

        void BoostHeroSpawn();
    }
}
