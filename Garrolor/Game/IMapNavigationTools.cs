/*
 * Declares camera moves to a tile or unit group, each returned as a Coroutine.
 */
using UnityEngine;

namespace Garrolor.Game
{
	public interface IMapNavigationTools
	{
		Coroutine MoveCameraOnTile(TileId tileId, float animationTime = 0.5f);

		Coroutine FocusOnGroup(UnitGroup group, float animationTime = 0.5f);
	}
}
