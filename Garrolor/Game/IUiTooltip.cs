/*
 * Declares a disposable UI view with settable text and a RectTransform anchor.
 */
using System;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game {

    public interface IUiTooltip : IUnityGameView, IDisposable {

        string Text { get; set; }

        RectTransform Anchor { get; set; }

    }

}
