/*
 * Declares the input-gesture contracts. IInputManager creates tap, long-press, pan and pinch
 * recognizers, each for an owner object. A recognizer exposes its state, an IGestureInfo with the
 * touches, phase and input source, and a Delegate callback. The phase and state enums carry alias
 * names that share values with the main names.
 */
using System;
using System.Collections.Generic;

namespace PrineFen.Foundation
{
    // Two framework versions name the end states differently: Ended is Recognized, Canceled is Cancelled.
    public enum GestureRecognizerStateId
    {
        Possible,
        PossibleToBegin,
        Began,
        Recognized,
        Ended = Recognized,
        Cancelled,
        Canceled = Cancelled,
        Failed,
    }

    public enum GesturePhaseId
    {
        Undefined,
        Began,
        /// <summary>
        /// Begin, Change, Continued and End share their values with Began, Changed and Ended, so a
        /// switch cannot use an alias and its main name as separate cases.
        /// </summary>
        Begin = Began,
        Changed,
        Change = Changed,
        Continued = Changed,
        Ended,
        End = Ended,
    }

    public enum GestureInputSourceId
    {
        Mouse,
        Touches,
    }

    public struct GestureTouchPosition
    {
        public float X;
        public float Y;
        public float LastX;
        public float LastY;

        public void Reset()
        {
            // Zeroes both the current and the last coordinates.
            X = Y = LastX = LastY = 0f;
        }
    }

    public interface IGestureInfo : IEnumerable<GestureTouchPosition>
    {
        GestureTouchPosition CenterPoint { get; }
        GesturePhaseId Phase { get; }
        GestureInputSourceId InputSource { get; }
        float TimeSinceStarted { get; }
        bool IsContinuous { get; }
        int TouchCount { get; }

        /// <summary>
        /// Returns the position of the touch with the given id.
        /// </summary>
        GestureTouchPosition GetTouch(int touchId);
    }

    public interface IGestureRecognizer
    {
        bool Enabled { get; set; }
        GestureRecognizerStateId State { get; }
        IGestureInfo TouchInfo { get; }
        Action<IGestureRecognizer> Delegate { get; set; }

        /// <summary>
        /// This recognizer depends on whether the other recognizer fails.
        /// </summary>
        void RequireGestureRecognizerToFail(IGestureRecognizer other);
        void Reset();
    }

    public interface ITapGestureRecognizer : IGestureRecognizer
    {
        int NumberOfTouchesRequired { get; }
        float MaximumTouchOffset { get; set; }
        float MaximumTouchDuration { get; set; }
    }

    public interface ILongPressGestureRecognizer : IGestureRecognizer
    {
    }

    public interface IPanGestureRecognizer : IGestureRecognizer
    {
        int MinimumNumberOfTouches { get; }
        int MaximumNumberOfTouches { get; }
        float MaximumTouchesDistance { get; set; }
    }

    public interface IPinchGestureRecognizer : IGestureRecognizer
    {
        float Scale { get; }
        float Velocity { get; }
        float Angle { get; }
    }

    public interface IInputManager
    {
        bool Enabled { get; set; }

        /// <summary>
        /// The touch count given here is what NumberOfTouchesRequired returns.
        /// </summary>
        ITapGestureRecognizer CreateTapRecognizer(int numberOfTouchesRequired, object owner);
        ILongPressGestureRecognizer CreateLongPressRecognizer(object owner);
        /// <summary>
        /// The minimum and maximum given here are what MinimumNumberOfTouches and
        /// MaximumNumberOfTouches return.
        /// </summary>
        IPanGestureRecognizer CreatePanRecognizer(int minimumNumberOfTouches, int maximumNumberOfTouches, object owner);
        IPinchGestureRecognizer CreatePinchRecognizer(object owner);
    }
}
