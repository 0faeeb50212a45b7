/*
 * Flies an arrow along a quadratic Bezier arc from StartPosition to TargetPosition, turning it to
 * face its direction of travel, and enables its animator near the end of the flight; disposal
 * switches the animator off.
 */
using UnityEngine;

namespace Garrolor.Game
{
	/// <summary>
	/// Game auto battle arrow effect.
	/// </summary>
	public class GameAutoBattleArrowEffect : GameAutoBattleTargetableEffectBehaviour, IArrowEffect
	{
		[SerializeField]
		private Animator _animator;

		/// <summary>
		/// Updates the movement.
		/// </summary>
		/// <param name="time">Time.</param>
		protected override void UpdateMovement(float time)
		{
			// Sampling the eased curve now and one frame ahead, both clamped to 0..1, gives two
			// points whose direction sets the arrow's rotation.
			float prevTime = Mathf.Clamp01(AnimationCurve.Evaluate(time));
			float nextTime = Mathf.Clamp01(AnimationCurve.Evaluate(time + Time.deltaTime));

			// Middle point bezier curve
			Vector3 middlePoint = (StartPosition + TargetPosition) * 0.5f;
			// The control point is raised above the midpoint by the full start-to-target distance,
			// so longer shots arc higher: from (0,0) to (4,0) the control point is (2,4) and the
			// arc peaks at (2,2).
			middlePoint = new Vector3(middlePoint.x, middlePoint.y + Vector3.Distance(StartPosition, TargetPosition), middlePoint.z);

			Vector2 prevPosition = UnityUiHelper.GetPointOnBezuerCurve(StartPosition, middlePoint, TargetPosition, prevTime);
			Vector2 nextPosition = UnityUiHelper.GetPointOnBezuerCurve(StartPosition, middlePoint, TargetPosition, nextTime);
			transform.localPosition = prevPosition;
			transform.localRotation = Quaternion.Euler(0, 0, UnitRotationHelper.LookAtOX(prevPosition, nextPosition));

            // The animator is switched on once 70% of the eased path is reached and is never
            // switched off here, only by Dispose.
            if (prevTime >= 0.7f)
            {
                if (!_animator.enabled)
                {
                    _animator.enabled = true;
                }
            };
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			_animator.enabled = false;
		}
	}
}
