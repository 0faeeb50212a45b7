/*
 * Exposes the HUD canvas and the hexanite icon transform, and raises BuyHexaniteClicked.
 */
using System;
using UnityEngine;

namespace Garrolor.Game
{
    public interface IResourcesHudContainer
    {
        event EventHandler BuyHexaniteClicked;
        Canvas HudCanvas { get; }
        Transform HexanitesPivot { get; }

    }
}
