/*
 * Holds the inspector-assigned models for each hero type, plus one world-map hero object, and adds
 * them to the shared resource map when game resources are initialized. RegisterResourcesToMap asks
 * the IGameResources it is given for each entry's numeric ID, so the keys come from that object
 * and not from this class. Get3dModelHeight reads per-hero heights through the same switch that
 * maps a hero type to its data.
 */
using System;
using System.Collections.Generic;

using PrineFen.Foundation.Unity;

using UnityEngine;

namespace Garrolor.Game
{
	/// This represents hero resource template that allows to store hero models and pass them to resource manager
	/// during game resources initialization .
	public class GameHeroesResources : GameObjectsResourcesBase
	{
		#region Private Members

		#pragma warning disable 0649

		/// <summary>
		/// One entry per supported hero type; each one is read both by the registration below and
		/// by GetGameUnitResourceData, so adding a hero type means touching both.
		/// </summary>
		[SerializeField][UnityEngine.Header("Heroes")]
		private GameUnitResourceData _general;
		[SerializeField]
		private GameUnitResourceData _assassin;
		[SerializeField]
		private GameUnitResourceData _defender;
		[SerializeField]
		private GameUnitResourceData _hunter;
		[SerializeField]
		private GameUnitResourceData _engineer;
		[SerializeField]
		private GameUnitResourceData _alchemist;
        [SerializeField]
        private GameUnitResourceData _barbarian;
		/// <summary>
		/// Registered under an object ID rather than a hero ID, so its key lands in the Objects
		/// group instead of the hero group.
		/// </summary>
		[SerializeField][UnityEngine.Header("World")]
		private GameObject _worldHero;
	
		#pragma warning restore 0649

		#endregion

		[System.Serializable]
		private struct GameUnitResourceData
		{
			public GameObject MapModel;
			public GameObject TileModel;
			public float Height;
		}

		#region Public Methods

		/// <summary>
		/// Gets the height through GetGameUnitResourceData, so it throws for any hero type that has
		/// no case there.
		/// </summary>
		public float Get3dModelHeight(HeroTypeId type)
		{
			return GetGameUnitResourceData(type).Height;
		}

		#endregion

		public static string FileName { get { return "Heroes"; } }

		/// <summary>
		/// Map models and the world hero use Add, which throws ArgumentException if the ID is
		/// already present, so a second call on the same map fails. Tile models use the indexer and
		/// replace any entry already stored under their ID.
		/// </summary>
		public override void RegisterResourcesToMap(Dictionary<int, GameObject> resourceMap, IGameResources gameResources)
		{
			resourceMap.Add(gameResources.GetUnitTypeId(HeroTypeId.Alchemist, true), _alchemist.MapModel);
			resourceMap.Add(gameResources.GetUnitTypeId(HeroTypeId.Assasin, true), _assassin.MapModel);
			resourceMap.Add(gameResources.GetUnitTypeId(HeroTypeId.Defender, true), _defender.MapModel);
			resourceMap.Add(gameResources.GetUnitTypeId(HeroTypeId.Engineer, true), _engineer.MapModel);
			resourceMap.Add(gameResources.GetUnitTypeId(HeroTypeId.General, true), _general.MapModel);
			resourceMap.Add(gameResources.GetUnitTypeId(HeroTypeId.Hunter, true), _hunter.MapModel);
            resourceMap.Add(gameResources.GetUnitTypeId(HeroTypeId.Barbarian, true), _barbarian.MapModel);

			resourceMap[gameResources.GetUnitTypeId(HeroTypeId.Alchemist, false)] = _alchemist.TileModel;
			resourceMap[gameResources.GetUnitTypeId(HeroTypeId.Assasin, false)] = _assassin.TileModel;
			resourceMap[gameResources.GetUnitTypeId(HeroTypeId.Defender, false)] = _defender.TileModel;
			resourceMap[gameResources.GetUnitTypeId(HeroTypeId.Engineer, false)] = _engineer.TileModel;
			resourceMap[gameResources.GetUnitTypeId(HeroTypeId.General, false)] = _general.TileModel;
			resourceMap[gameResources.GetUnitTypeId(HeroTypeId.Hunter, false)] = _hunter.TileModel;
            resourceMap[gameResources.GetUnitTypeId(HeroTypeId.Barbarian, false)] = _barbarian.TileModel;

			resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.WorldHero), _worldHero);
		}

		#region Private Members

		private GameUnitResourceData GetGameUnitResourceData(HeroTypeId type)
		{
			switch (type)
			{
				case HeroTypeId.General:
					return _general;
				
				case HeroTypeId.Assasin:
					return _assassin;
				
				case HeroTypeId.Defender:
					return _defender;
				
				case HeroTypeId.Hunter:
					return _hunter;
				
				case HeroTypeId.Engineer:
					return _engineer;
				
				case HeroTypeId.Alchemist:
					return _alchemist;
				
				case HeroTypeId.Barbarian: 
					return _barbarian;
				
				// Any hero type without a case, including an integer cast to HeroTypeId outside
				// the named values, ends here and throws.
				default:
					throw new Exception("Unknown " + typeof(HeroTypeId).Name + " type " + type);
			}
		}

		#endregion
	}
}
