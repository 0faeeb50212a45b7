/*
 * Scatters moving particle effects across the tiles the map view currently shows. Initialize must
 * run before Start, because Start reads the visible tile rect to decide how many effects to spawn,
 * and SpawnEffect pulls resources from the game resources. Each frame, Update moves every effect
 * by its own velocity over the ground plane and counts down its lifetime. When an effect expires,
 * its particle system is stopped. Once its particles have died out, the same resource is placed at
 * a new random visible tile with a fresh velocity and lifetime.
 */
using System.Collections;
using System.Collections.Generic;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
	internal class GarrolorMapEffect : MonoBehaviour
	{
		[SerializeField]
		private float _density = 4.0f;
		[SerializeField]
		private float _velocity = 0.1f;
		[SerializeField, ReadOnlyField]
		private int _resourceType;
		[SerializeField, ReadOnlyField]
		private bool _useWindDirection;

		public int ResourceType
		{
			get { return _resourceType; }
			set { _resourceType = value; }
		}

		public float EffectDensity
		{
			get { return _density; }
			set { _density = value; }
		}

		public float EffectVelocity
		{
			get { return _velocity; }
			set { _velocity = value; }
		}

		public bool UseWindDirection
		{
			get { return _useWindDirection; }
			set { _useWindDirection = value; }
		}

		private List<EffectData> _effectList = new List<EffectData>(8);
		private IGarrolorMapView _mapView;
		private IGameResources _gameResources;
		private TileMap _map;

		internal void Initialize(IGameResources gameResources, IGarrolorMapView mapView)
		{
			_mapView = mapView;
			_gameResources = gameResources;
			_map = mapView.Model;
		}

		private void Start()
		{
			var count = CalcEffectsCount();

			for (var i = 0; i < count; i++)
			{
				_effectList.Add(SpawnEffect(null));
			}
		}

		private void Update()
		{
			var deltaTime = Time.deltaTime;

			for (var i = 0; i < _effectList.Count; i++)
			{
				var effect = _effectList[i];
				// The 2D velocity maps x to world X and y to world Z, so effects drift level with
				// the ground.
				var offset = new Vector3(effect.Velocity.x * deltaTime, 0.0f, effect.Velocity.y * deltaTime);
				effect.Resource.Position += offset;
				effect.Lifetime -= deltaTime;

				if (effect.Lifetime < 0.0f)
				{
					// StartCoroutine runs RespawnEffect up to its first yield at once, which sets
					// this slot's lifetime to float.MaxValue. Later frames keep moving the fading
					// effect but never start a second respawn for it.
					StartCoroutine(RespawnEffect(i));
				}
				else
				{
					// EffectData is a struct, so the reduced lifetime only sticks once it is
					// written back into the list.
					_effectList[i] = effect;
				}
			}
		}

		private EffectData SpawnEffect(IUnityResource resource)
		{
			EffectData effectData;
			// Speed is drawn between half and the full configured velocity.
			var velocity = Random.Range(_velocity * 0.5f, _velocity);

			// A respawn passes its old resource back in; only a first spawn fetches a new one.
			effectData.Resource = resource ?? _gameResources.GetResource(_resourceType);
			effectData.Resource.ParentTransform = transform;
			effectData.Resource.RootTransform.GetComponent<ParticleSystem>().Play();
			effectData.Resource.Position =
				CalcPositionForTile(new TileId(CalcHRectValue(), CalcVRectValue()), effectData.Resource.Position.y);

			if (_useWindDirection)
			{
				effectData.Velocity =
					new Vector2(GameViewConstants.WindDirection.x * velocity, GameViewConstants.WindDirection.z * velocity);
			}
			else
			{
				// Without wind, a random rotation of (1,1,0) is cut down to its x and y, so both
				// direction and speed vary.
				effectData.Velocity = (Vector2)(Random.rotation * (Vector3)Vector2.one * velocity);
			}

			// The integer overload excludes the upper bound, so lifetimes are whole seconds from
			// 30 to 119.
			effectData.Lifetime = Random.Range(30, 120);

			return effectData;
		}

		private IEnumerator RespawnEffect(int index)
		{
			var effectData = _effectList[index];
			var ps = effectData.Resource.RootTransform.GetComponent<ParticleSystem>();
			ps.Stop();
			effectData.Lifetime = float.MaxValue;
			_effectList[index] = effectData;

			// Polls once a second until no particles remain, then reuses the resource for a new
			// spawn in the same list slot.
			while (ps.IsAlive())
			{
				yield return new WaitForSeconds(1.0f);
			}

			_effectList[index] = SpawnEffect(effectData.Resource);
		}

		private struct EffectData
		{
			public IUnityResource Resource;
			public Vector2 Velocity;
			public float Lifetime;
		}

		private int CalcHRectValue()
		{
			var rect = _mapView.VisibleTileRect;
			// Picks a column between Min.X and Max.X: Min 10, Max 20 and Random.value 0.37 give
			// ceil(13.7) = 14.
			return Mathf.CeilToInt(rect.Min.X + (rect.Max.X - rect.Min.X) * Random.value);
		}

		private int CalcVRectValue()
		{
			var rect = _mapView.VisibleTileRect;
			return Mathf.CeilToInt(rect.Min.Y + (rect.Max.Y - rect.Min.Y) * Random.value);
		}

		private Vector3 CalcPositionForTile(TileId tileId, float y)
		{
			float x;
			float z;
			_map.CalcTilePosition(tileId, out x, out z);
			return UnityTileHelpers.Tile2UnityPosition(new Vector2(x, z), y);
		}

		private bool RandomBool()
		{
			return Random.value > 0.5f;
		}

		private int CalcEffectsCount()
		{
			// Density counts effects per 100 visible tiles, rounded up: density 4 over 260 tiles
			// gives ceil(10.4) = 11 effects.
			return Mathf.CeilToInt(_density * _mapView.VisibleTileRect.TileCount / 100.0f);
		}
	}
}
