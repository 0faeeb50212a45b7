/*
 * Specializes the generic view container to Unity game views and exposes it as a child view
 * container.
 */
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    internal class GarrolorChildContainer : GarrolorViewContainer<IUnityGameView>,
        IGarrolorChildViewContainer
    {
    }
}
