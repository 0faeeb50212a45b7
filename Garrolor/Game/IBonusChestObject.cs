/*
 * Bonus chest map object collected with a UI frames handle and reward info.
 */
namespace Garrolor.Game
{
    using PrineFen.Foundation;

    public interface IBonusChestObject : IMapObject
    {
        void Collect(IGameUi_Frames gameUi, RewardInfo rewards);
    }
}
