using System.Collections;
using UnityEngine;

namespace Garrolor.Game
{
	/// <summary>
	/// Базовый интерфейс для определения анимации диалоговых окон
	/// </summary>
	public interface IAnimationTransitionBehaviour
	{
		/// <summary>
		/// Coroutines: run via StartCoroutine or yield them; ending marks completion.
		/// </summary>
		IEnumerator PlayShowAnimation();
		IEnumerator PlayHideAnimation();
	}
}
