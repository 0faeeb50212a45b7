/*
 * Wind orientation computed once in the static constructor: a 30 degree turn about Y, plus a
 * direction vector pointing opposite to that rotation applied to +X.
 */
using UnityEngine;

namespace Garrolor.Game
{
	public static class GameViewConstants
	{
		public static readonly Quaternion WindRotation;
		public static readonly Vector3 WindDirection;

		static GameViewConstants()
		{
			WindRotation = Quaternion.Euler(0, 30, 0);
			WindDirection = -(WindRotation * Vector3.right);
		}
	} // of class GameViewConstants

} // of namespace Garrolor.Game
