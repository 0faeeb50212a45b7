/*
 * Declares a disposable Unity view resource whose animation plays by iterating the returned
 * IEnumerator, as a coroutine.
 */
using System;
using System.Collections;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game {

    public interface IAutoBattleEffect : IDisposable, IUnityGameView, IUnityResource {

        IEnumerator PlayAnimation();

    }

}
