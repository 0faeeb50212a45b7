using UnityEngine;

namespace Garrolor.Game
{
    /// <summary>Turns its object about an axis (x, y or z) by the given angle (a looped one spins).</summary>
    public class RotateAxisUiAnimation : UiAnimation
    {
        [SerializeField]
        private Vector3 _axis = Vector3.forward;

        [SerializeField]
        private float _angle = -360f;

        private Quaternion _startRotation;

        protected override void OnPlay()
        {
            // Captured at each play; the angle is added on top of this rotation.
            _startRotation = transform.localRotation;
        }

        protected override void Animate(float progress)
        {
            // For example, progress 0.25 at -360 turns -90 degrees about the normalized axis.
            transform.localRotation = _startRotation * Quaternion.Euler(_axis.normalized * (_angle * progress));
        }
    }
}
