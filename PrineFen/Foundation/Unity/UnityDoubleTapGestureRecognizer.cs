/*
 * Holds the settings of a two-touch tap recognizer: a fixed touch count of 2 and
 * inspector-editable limits on tap duration and finger offset, exposed as read/write properties.
 * It overrides none of the recognizer hooks, so recognition itself is left to the base class.
 */
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    // Represents double-tap gesture recognizer for Unity.
    internal sealed class UnityDoubleTapGestureRecognizer : UnityGestureRecognizer, ITapGestureRecognizer
    {
        [SerializeField]
        [Tooltip("Maximum time until touch end")]
        private float _maximumTouchDuration = 0.5f;
        [SerializeField]
        [Tooltip("Maximum touch offset from initial position")]
        private float _maximumTouchOffset = 5.0f;

        /// <summary>
        /// Constant; the setter-less property means the touch count can't be changed per instance.
        /// </summary>
        public int NumberOfTouchesRequired { get { return 2; } }

        public float MaximumTouchOffset
        {
            get { return _maximumTouchOffset; }
            set { _maximumTouchOffset = value; }
        }

        public float MaximumTouchDuration
        {
            get { return _maximumTouchDuration; }
            set { _maximumTouchDuration = value; }
        }
    }
}
