/*
 * Can be shown and hidden, and raises Tap when tapped.
 */
using System;
using UnityEngine;

namespace Garrolor.Game
{
    public interface ITapWaiter
	{
        event EventHandler Tap;
        void Show();
        void Hide();
	}
}
