/*
 * Declares a disposable world-unit view resource with a settable tint color and emblem sprite, and
 * a garrison icon that can be shown or hidden.
 */
using System;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game {

    public interface IWorldUnitResource : IDisposable, IUnityGameView, IUnityResource {

        Color TintColor { get; set; }

        Sprite Emblem { get; set; }

        void SetGarrisonIconVisible(bool isVisible);

    }

}
