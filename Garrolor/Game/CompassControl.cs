/*
 * Shows a compass arrow and fades it out. Show makes the group fully opaque, and Hide starts a
 * one-second delay. After that delay, Update lowers alpha by frame time until it reaches zero.
 */
using UnityEngine;

namespace Garrolor.Game
{
	internal class CompassControl : MonoBehaviour, ICompassControl
	{
		private const float _secondsToFade = 1.0f;

		[SerializeField]
		private CanvasGroup _root;
		[SerializeField]
		private RectTransform _arrowTransform;

		private float _timeAccumulator;
		private bool _isHiding = true;

		private void Update()
		{
			if(_isHiding && _root.alpha > 0f)
			{
				if(_timeAccumulator < CompassControl._secondsToFade)
				{
					_timeAccumulator += Time.deltaTime;
				}
				else
				{
					// Alpha falls by deltaTime each frame, so fading from 1 takes about one more
					// second.
					_root.alpha -= Time.deltaTime;
				}
			}
		}

		#region ICompassControl Members

		public void Hide()
		{
			_isHiding = true;
			_timeAccumulator = 0f;
		}

		public void SetRotation(float degrees)
		{
			this._arrowTransform.localRotation = Quaternion.Euler(_arrowTransform.eulerAngles.x, 0, degrees);
		}

		public void Show()
		{
			_isHiding = false;
			_root.alpha = 1f;
		}

		#endregion
	}
}
