/*
 * Prepares a holder for map effects: Initialize stores the map view and game info, resolves game
 * resources through the dependency lookup, and creates an empty "Effects" object as a child of
 * this one, keeping local coordinates.
 */
using System.Collections.Generic;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
	internal class GarrolorMapEffects : UnityMonoBehaviour
	{
		private IGarrolorMapView _mapView;
		private IGameResources _gameResources;
		private GameInfo _gamInfo;

		private Transform _effectsRoot;

		internal void Initialize(GameInfo gameInfo, IGarrolorMapView mapView)
		{
			_mapView = mapView;
			_gameResources = this.ResolveDependency<IGameResources>();
			_gamInfo = gameInfo;
			_effectsRoot = new GameObject("Effects").transform;
			_effectsRoot.SetParent(transform, false);
		}
		
		private List<IUnityResource> _fogList = new List<IUnityResource>();
		private List<IUnityResource> _cloudList = new List<IUnityResource>();
	}
}
