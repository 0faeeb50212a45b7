/*
 * Tutorial mask with a hole over a rect, a button or a centred group, raising HoleAreaClicked for
 * clicks in the hole; SwitchRaycaster toggles a custom tutorial raycaster.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	public interface IHintMask
	{
        event EventHandler HoleAreaClicked;
        void Show(RectTransform target, float smoothingRadius = 1, bool showWithClickableObject = true);
        void Show(Button target, float smoothingRadius = 1);
        void ShowOnGroupInCreenCenter();
        void ShowEmpty();
		void Hide();
        void SwitchRaycaster(bool isCustomTutorialRaycasterEnabled);
	}
}
