using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    /// <summary>A frame of looted resources flying on the map UI.</summary>
    public interface IUiLootFrame : IUnityUiFrame
    {
    }
}
