/*
 * Describes a per-state input manager with its own root GameObject and Enabled switch. It hands
 * out tap, long-press, pan and pinch recognizers, and the tap and pan factories take the touch
 * counts they need.
 */
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    public interface IUnityAppStateInputManager
    {
        bool Enabled { get; set; }
        GameObject Root { get; }

        ITapGestureRecognizer CreateTapRecognizer(int numberOfTouchesRequired);
        ILongPressGestureRecognizer CreateLongPressRecognizer();
        IPanGestureRecognizer CreatePanRecognizer(int minimumNumberOfTouches, int maximumNumberOfTouches);
        IPinchGestureRecognizer CreatePinchRecognizer();
    }
}
