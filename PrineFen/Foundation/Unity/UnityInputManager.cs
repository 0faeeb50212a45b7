using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PrineFen.Foundation.Unity
{
    // Class represents Unity-based service that provides device-independent input synthesization and actions.
    internal class UnityInputManager : UnityServiceManager, IInputManager
    {
        // Called when service needs to initialize itself.
        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Both components go on this service's own object. Enabled below goes through
            // EventSystem.current, which is the active event system and may not be this one if the
            // scene holds another.
            gameObject.AddComponent<EventSystem>();
            gameObject.AddComponent<StandaloneInputModule>();
        }

        // Enables or disables the input system.
        public bool Enabled
        {
            get { return EventSystem.current.enabled; }
            set { EventSystem.current.enabled = value; }
        }

        // Creates the tap gesture recognizer.
        public ITapGestureRecognizer CreateTapRecognizer(int numberOfTouchesRequired, object owner)
        {
            // Only one or two touches are supported. Any other count throws NotSupportedException.
            if (numberOfTouchesRequired == 1)
            {
                return GetSceneGestureRecognizer<UnitySingleTapGestureRecognizer>(owner as GameObject);
            }
            else if (numberOfTouchesRequired == 2)
            {
                return GetSceneGestureRecognizer<UnityDoubleTapGestureRecognizer>(owner as GameObject);
            }

            throw new NotSupportedException();
        }

        // Creates the long press gesture recognizer.
        public ILongPressGestureRecognizer CreateLongPressRecognizer(object owner)
        {
            throw new NotSupportedException();
        }

        // Creates the pan gesture recognizer.
        public IPanGestureRecognizer CreatePanRecognizer(int minimumNumberOfTouches, int maximumNumberOfTouches, object owner)
        {
            // Only the one-finger range exists. Any other minimum or maximum throws.
            if ((minimumNumberOfTouches == 1) && (maximumNumberOfTouches == 1))
            {
                return GetSceneGestureRecognizer<UnityOneFingerPanGestureRecognizer>(owner as GameObject);
            }

            throw new NotSupportedException();
        }

        // Creates the pinch gesture recognizer.
        public IPinchGestureRecognizer CreatePinchRecognizer(object owner)
        {
            return GetSceneGestureRecognizer<UnityPinchGestureRecognizer>(owner as GameObject);
        }

        // Gets the name of service manager.
        public override string Name
        {
            get { return "InputManager"; }
        }

        /// <summary>
        /// An owner that is null or not a GameObject makes "as" yield null, so the recognizer lands
        /// on the input manager's own object. Each call adds a new component, so repeated calls on
        /// one owner stack duplicates.
        /// </summary>
        private T GetSceneGestureRecognizer<T>(GameObject owner) where T : UnityGestureRecognizer
        {
            if (owner != null)
            {
                return owner.AddComponent<T>();
            }

            return gameObject.AddComponent<T>();
        }
    }
}
