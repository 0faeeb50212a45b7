using UnityEngine;

namespace Garrolor.Game
{
	public static class UnitRotationHelper
	{
		public static float LookAt(Vector3 from, Vector3 to)
		{
			var difference = to - from;

			// Axis changed, componends changed.
			var xy = Mathf.Atan2(difference.x, difference.z);

			// Atan2(x, z) measures from +Z toward +X, matching Unity's Y rotation: a difference of
			// (1,0,0) gives 90, (0,0,-1) gives 180, equal points give 0.
			return xy / Mathf.PI * 180;
		}

		public static float LookAtOX(Vector3 from, Vector3 to)
		{
			var difference = to - from;

			return Mathf.Atan2(difference.y, difference.x) / Mathf.PI * 180;
		}

		public static float ClampAngle(float draftAngel)
		{
			if (draftAngel > -180 && draftAngel <= 180)
			{
				return draftAngel;
			}

			// Wraps into (-180, 180]: 190 gives mod -10 and returns -170; -180 gives 180.
			var mod = (180f - draftAngel) % 360;
			var zero = -(mod - Mathf.Sign(mod) * 180);

			if (zero <= -180 || zero > 180)
			{
				mod = (180f - draftAngel) % 360;
				zero = -(mod - Mathf.Sign(mod) * 180);
			}

			return zero;
		}

		/// <param name="position">Position witch looks at target</param>
		/// <param name="startRottion">Start rotation, minimum -180 maximum 180</param>
		/// <param name="target">Looking at target</param>
		/// <param name="rotationSpeed">Angular rotation speed, unit degree/second</param>
		/// <param name="time">Passed actual time</param>
		/// <returns>Rotation in Y axix after passed time, minimum -180 maximum 180</returns>
		public static float GetNextRotation(Vector3 position, float startRottion, Vector3 target, float rotationSpeed, float time)
		{
			return GetNextRotation(startRottion, LookAt(position, target), rotationSpeed, time);
		}

		/// <inheritdoc />
		/// <param name="startRottion">Start angle, minimum -180 maximum 180</param>
		/// <param name="targetRotation">Target angle, minimum -180 maximum 180</param>
		public static float GetNextRotation(float startRottion, float targetRotation, float rotationSpeed, float time)
		{
			var passedRotation = rotationSpeed * time;
			// Shortest signed turn: start 170, target -170 gives 20, not -340.
			var rotationDifference = ClampAngle(targetRotation - startRottion);

			// Snapping when the remaining turn fits in this step keeps the unit from overshooting
			// and oscillating around the target.
			if (Mathf.Abs(rotationDifference) <= passedRotation)
			{
				return targetRotation;
			}
			else
			{
				return ClampAngle(startRottion + Mathf.Sign(rotationDifference) * passedRotation);
			}
		}
	}
}
