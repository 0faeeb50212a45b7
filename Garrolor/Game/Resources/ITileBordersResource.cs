/*
 * Joins IUnityGameView and IUnityResource into one type without adding members.
 */
using PrineFen.Foundation.Unity;

namespace Garrolor.Game.Resources {

    public interface ITileBordersResource : IUnityGameView, IUnityResource {

    }

}
