/*
 * Base for auto-battle effects: subclasses supply the PlayAnimation coroutine, and disposal resets
 * local rotation to identity after the base cleanup.
 */
using UnityEngine;

namespace Garrolor.Game
{
	/// <summary>
	/// Game auto battle effect behaviour.
	/// </summary>
	public abstract class GameAutoBattleEffectBehaviour : GameResourceBehaviour, IAutoBattleEffect
	{
		public abstract System.Collections.IEnumerator PlayAnimation();

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			transform.localRotation = Quaternion.identity;
		}
	}
}
