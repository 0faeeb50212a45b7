/*
 * A collection of child views with an added Release call.
 */
namespace Garrolor.Game
{
    using System.Collections.Generic;
    using PrineFen.Foundation.Unity;

    public interface IGarrolorChildViewContainer : ICollection<IUnityGameView>
    {
        void Release();
    }
}
