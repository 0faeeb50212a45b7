/*
 * Stacks child RectTransforms top-down with a 10-unit gap and resizes itself to fit, recomputing
 * on its first Update and again after each NeedRebuild call.
 */
using UnityEngine;

namespace Garrolor.Game
{
	public class ChatLayout : MonoBehaviour
	{
		private const float _space = 10f;

		private bool _needUpdate = true;

		#region Public API:

		public void NeedRebuild()
		{
			_needUpdate = true;
		}
		
		#endregion

		#region Monobehaviour:

		private void Update()
		{
			if (_needUpdate)
			{
				float currentPosition = 0;
				float height = 0;
				for (int i = 0; i < transform.childCount; ++i)
				{
					var child = transform.GetChild(i).transform as RectTransform;
					child.anchoredPosition = new Vector2(0, -currentPosition);
					height = child.rect.height + _space;
					currentPosition += height;
				}
				var parentTransform = transform.parent as RectTransform;
				if (parentTransform != null)
				{
					// Adds the parent's height minus the last child's slot, so the last child can
					// scroll to the top: children 40 and 60 tall in a 300 parent give 120 + 300 -
					// 70 = 350.
					currentPosition += parentTransform.rect.height - height;
				}
				(transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, currentPosition);
			}
			_needUpdate = false;
		}

		#endregion
	}
}
