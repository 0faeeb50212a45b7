/*
 * Holds inspector-assigned effect prefabs for the map, battles and selection marks, and registers
 * each of them into the shared id-to-GameObject map. Most prefabs go in under an id from
 * GetObjectTypeId. Dust and selection marks are shared among many unit and hero types, and each
 * type is keyed through its own per-type id. Every entry uses Dictionary.Add, so this must run
 * once per map, and no two types may resolve to the same id.
 */
using UnityEngine;
using System.Collections.Generic;


namespace Garrolor.Game
{
   public class GameEffectsResources : GameObjectsResourcesBase
   {
      /// <summary>
      /// Header only groups the following serialized fields under a label in the Unity inspector;
      /// the fields stay private.
      /// </summary>
      [Header("MapEffects")]
      [SerializeField] GameObject _water;

      [Header("AutoBattleEffects")]
      [SerializeField] GameObject _wallDamage;
      [SerializeField] GameObject _friendlyUnitExplosion;
      [SerializeField] GameObject _enemyUnitExplosion;
      [SerializeField] GameObject _arrow;
      [SerializeField] GameObject _fireball;

      [Header("BattleEffets")]
      [SerializeField] GameObject _battleFog;
      [SerializeField] GameObject _mapWarriorDust;
      [SerializeField] GameObject _mapCavarlyDust;

      [Header("SelectionMark")]
      [SerializeField] GameObject _unitKnightSelectionMark;
      [SerializeField] GameObject _unitWarriorSelectionMark;
      [SerializeField] GameObject _heroSelectionMark;

      /// <summary>
      /// These two marks have no Header of their own, so the inspector shows them below the
      /// SelectionMark group.
      /// </summary>
      [SerializeField] GameObject _tileSelectionMark;
      [SerializeField] GameObject _worldTileSelectionMark;

      public static string FileName
      {
         get { return "Effects"; }
      }

      /// <summary>
      /// A duplicate key makes Add throw ArgumentException, which stops registration at that entry
      /// and leaves the later prefabs out of the map.
      /// </summary>
      public override void RegisterResourcesToMap(Dictionary<int, GameObject> resourceMap, IGameResources gameResources)
      {
         // Water is the only map effect, and it is keyed by its object type id like the battle
         // effects below.
         resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.Water), _water);

         resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.BattleEffectWallDamageTypeId), _wallDamage);
         resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.BattleEffectFriendlyUnitExplosionTypeId), _friendlyUnitExplosion);
         resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.BattleEffectEnemyUnitExplosionTypeId), _enemyUnitExplosion);
         resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.BattleEffectArrowTypeId), _arrow);
         resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.BattleEffectFireballTypeId), _fireball);

         resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.Selection_Tile), _tileSelectionMark);
         resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.Selection_WorldTile), _worldTileSelectionMark);

         // Fog sits with the object-type entries. The two dust prefabs are never keyed this way,
         // only through GetBattleDustTypeId.
         resourceMap.Add(gameResources.GetObjectTypeId(ObjectTypeId.BattleEffectFogTypeId), _battleFog);

         // battle dust
         // cavalry
         resourceMap.Add(gameResources.GetBattleDustTypeId(UnitTypeId.RoyalistHussars), _mapCavarlyDust);
         // marines
         resourceMap.Add(gameResources.GetBattleDustTypeId(UnitTypeId.RoyalistMarines), _mapWarriorDust);
         // The remaining marines types and each hero share the warrior dust prefab; only hussars
         // take the cavalry dust.
         resourceMap.Add(gameResources.GetBattleDustTypeId(UnitTypeId.RepublicanMarines), _mapWarriorDust);
         resourceMap.Add(gameResources.GetBattleDustTypeId(UnitTypeId.RebelMarines), _mapWarriorDust);
         resourceMap.Add(gameResources.GetBattleDustTypeId(UnitTypeId.LeagueMarines), _mapWarriorDust);
         resourceMap.Add(gameResources.GetBattleDustTypeId(UnitTypeId.PauperMarines), _mapWarriorDust);
         resourceMap.Add(gameResources.GetBattleDustTypeId(HeroTypeId.Baka), _mapWarriorDust);
         resourceMap.Add(gameResources.GetBattleDustTypeId(HeroTypeId.Belka), _mapWarriorDust);
         resourceMap.Add(gameResources.GetBattleDustTypeId(HeroTypeId.Kalista), _mapWarriorDust);
         resourceMap.Add(gameResources.GetBattleDustTypeId(HeroTypeId.Lilott), _mapWarriorDust);
         resourceMap.Add(gameResources.GetBattleDustTypeId(HeroTypeId.Odud), _mapWarriorDust);
         resourceMap.Add(gameResources.GetBattleDustTypeId(HeroTypeId.Rogar), _mapWarriorDust);
         resourceMap.Add(gameResources.GetBattleDustTypeId(HeroTypeId.Zira), _mapWarriorDust);

         // selection
         resourceMap.Add(gameResources.GetUnitSelctionMarkTypeId(UnitTypeId.RepublicanMarines), _unitWarriorSelectionMark);
         resourceMap.Add(gameResources.GetUnitSelctionMarkTypeId(UnitTypeId.RebelMarines), _unitWarriorSelectionMark);
         resourceMap.Add(gameResources.GetUnitSelctionMarkTypeId(UnitTypeId.RoyalistMarines), _unitWarriorSelectionMark);
         resourceMap.Add(gameResources.GetUnitSelctionMarkTypeId(UnitTypeId.LeagueMarines), _unitWarriorSelectionMark);
         // Hussars are the only entry in this list given the knight mark. Heroes take the hero
         // mark, and the other marines types take the warrior mark.
         resourceMap.Add(gameResources.GetUnitSelctionMarkTypeId(UnitTypeId.RoyalistHussars), _unitKnightSelectionMark);
         resourceMap.Add(gameResources.GetUnitSelctionMarkTypeId(UnitTypeId.PauperMarines), _unitWarriorSelectionMark);
         resourceMap.Add(gameResources.GetUnitSelctionMarkTypeId(HeroTypeId.Baka), _heroSelectionMark);
         resourceMap.Add(gameResources.GetUnitSelctionMarkTypeId(HeroTypeId.Belka), _heroSelectionMark);
         resourceMap.Add(gameResources.GetUnitSelctionMarkTypeId(HeroTypeId.Kalista), _heroSelectionMark);
         resourceMap.Add(gameResources.GetUnitSelctionMarkTypeId(HeroTypeId.Lilott), _heroSelectionMark);
         resourceMap.Add(gameResources.GetUnitSelctionMarkTypeId(HeroTypeId.Odud), _heroSelectionMark);
         resourceMap.Add(gameResources.GetUnitSelctionMarkTypeId(HeroTypeId.Rogar), _heroSelectionMark);
         resourceMap.Add(gameResources.GetUnitSelctionMarkTypeId(HeroTypeId.Zira), _heroSelectionMark);

         // this version's unit and hero types (the units' and heroes' resources name them so)
         foreach (var type in new[] { UnitTypeId.Warrior, UnitTypeId.Archer, UnitTypeId.Wizard, UnitTypeId.Spy, UnitTypeId.Bandit, UnitTypeId.Cavalry })
         {
            // Cavalry is the single type in this loop that gets the cavalry dust and the knight
            // mark. Warrior, Archer, Wizard, Spy and Bandit all take the warrior dust and mark.
            resourceMap.Add(gameResources.GetBattleDustTypeId(type), type == UnitTypeId.Cavalry ? _mapCavarlyDust : _mapWarriorDust);
            resourceMap.Add(gameResources.GetUnitSelctionMarkTypeId(type), type == UnitTypeId.Cavalry ? _unitKnightSelectionMark : _unitWarriorSelectionMark);
         }
         // Every hero type in this list takes the same pair as the named heroes above: warrior
         // dust and the hero selection mark.
         foreach (var type in new[] { HeroTypeId.Alchemist, HeroTypeId.Assasin, HeroTypeId.Defender, HeroTypeId.Engineer, HeroTypeId.General, HeroTypeId.Hunter, HeroTypeId.Barbarian })
         {
            resourceMap.Add(gameResources.GetBattleDustTypeId(type), _mapWarriorDust);
            resourceMap.Add(gameResources.GetUnitSelctionMarkTypeId(type), _heroSelectionMark);
         }
      }
   }
}
