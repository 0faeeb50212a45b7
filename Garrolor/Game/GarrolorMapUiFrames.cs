/*
 * Adds capital and battle frame collections as components on this same object and initializes both
 * with the game info and map view.
 */
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
	internal class GarrolorMapUiFrames : UnityMonoBehaviour
	{
		internal void Initialize(GameInfo gameInfo, IGarrolorMapView mapView)
		{
			var capital = gameObject.AddComponent<CapitalTileMapUiFrameCollection>();
			var battlePoint = gameObject.AddComponent<BattleMapUiFrameCollection>();
			capital.Initialize(gameInfo, mapView);
			battlePoint.Initialize(gameInfo, mapView);
		}
	}
}
