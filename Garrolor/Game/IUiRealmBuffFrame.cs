using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    /// <summary>
    /// The frame that shows a realm buff (the realm shield) over its tile.
    /// </summary>
    public interface IUiRealmBuffFrame : IUnityUiFrame
    {
    }
}
