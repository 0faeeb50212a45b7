/*
 * Defines how the app moves between states. A transition runs as an IEnumerator from one
 * UnityAppState to another, so a caller can step it over frames. A factory supplies a fade
 * transition with adjustable time and color, and UnityAppStateFlags holds per-state options.
 */
using System;
using System.Collections;
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    public interface IUnityAppStateTransition
    {
        bool IsActive { get; }

        IEnumerator Execute(UnityAppState stateFrom, UnityAppState stateTo);
    }

    public interface IUnityAppStateTransitionFactory
    {
        IUnityAppFadeTransition GetFadeTransition();
    }

    /// <summary>
    /// Each option is its own bit, so values combine with |; Default is zero and means no option is
    /// set.
    /// </summary>
    [Flags]
    public enum UnityAppStateFlags
    {
        Default = 0,
        ForceZeroPosition = 1 << 0,
        ForceUnloadUnusedAssets = 1 << 1,
        EnableMultipleInstances = 1 << 2
    }

    public interface IUnityAppFadeTransition : IUnityAppStateTransition
    {
        float FadeTime { get; set; }
        Color FadeColor { get; set; }
    }
}
