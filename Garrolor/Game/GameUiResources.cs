/*
 * Maps game enum ids for realm upgrades, resources, battle stats, heroes and units to sprites that
 * are assigned in the Unity inspector and serialized with this object. Each public getter switches
 * on the id and returns either a single sprite field or an element of a per-level array. Hero and
 * unit lookups first pick an icon data record through private helpers. The world icon list stays
 * null until RegisterResourcesToMap runs, because that override is the only place it is built.
 */
using System;
using System.Collections.Generic;
using PrineFen.Foundation;
using UnityEngine;

namespace Garrolor.Game
{
    public class GameUiResources : GameObjectsResourcesBase
    {
        /// <summary>
        /// Per-level icon arrays: element 0 is the level 1 icon, and GetUpgradeIcon indexes them
        /// with level - 1.
        /// </summary>
        [Header("RealmUpgrades")]
        [SerializeField]
        private UnityEngine.Sprite[] _wallIcons;
        [SerializeField]
        private UnityEngine.Sprite[] _seeOtherArmyDetailsIcons;
        [SerializeField]
        private UnityEngine.Sprite[] _seeArmyOnNeighborTilesIcons;

        /// <summary>
        /// One icon per upgrade regardless of level, returned by GetRealmUpgradeStatIcon.
        /// </summary>
        [Header("RealmUpgradesStats")]
        [SerializeField]
        private UnityEngine.Sprite _wallMultiplayerIcon;
        [SerializeField]
        private UnityEngine.Sprite _seeOtherArmyDetailsMultiplayerIcon;
        [SerializeField]
        private UnityEngine.Sprite _seeArmyOnNeighborTilesMultiplayerIcon;

        /// <summary>
        /// Icons for resource types, picked in GetResourceIcon; _hexacoins is also the fallback for
        /// any type that switch does not list.
        /// </summary>
        [Header("ResourceIcons")]
        [SerializeField]
        private Sprite _hexacoins;
        [SerializeField]
        private Sprite _hexanite;
        [SerializeField]
        private Sprite _wood;
        [SerializeField]
        private Sprite _board;
        [SerializeField]
        private Sprite _fur;
        [SerializeField]
        private Sprite _bread;
        [SerializeField]
        private Sprite _meat;
        [SerializeField]
        private Sprite _ale;
        [SerializeField]
        private Sprite _stone;
        [SerializeField]
        private Sprite _iron;
        [SerializeField]
        private Sprite _ore;

        [Header("UnitStatIcons")]
        [SerializeField]
        private Sprite _attackRange;
        [SerializeField]
        private Sprite _attackSpeed;
        [SerializeField]
        private Sprite _attackStrength;
        [SerializeField]
        private Sprite _battleSpeed;
        [SerializeField]
        private Sprite _defenseStrength;
        [SerializeField]
        private Sprite _health;
        [SerializeField]
        private Sprite _mapSpeed;
        
        [Header("UserXp")]
        [SerializeField]
        private Sprite _xpIcon;
        [SerializeField]
        private Sprite _ratingIcon;

        public Sprite XpIcon { get { return _xpIcon; } }

        public Sprite RatingIcon { get { return _ratingIcon; } }
        
        /// <summary>
        /// Serializable so the inspector can edit the nested sprites; holds a preview sprite and a
        /// regular icon for one hero type.
        /// </summary>
        [Serializable]
        private class HeroIconsData
        {
            public Sprite PreviewIcon;
            public Sprite Icon;
        }

        /// <summary>
        /// Adds an armor sprite; unit arrays hold one of these per unit level.
        /// </summary>
        [Serializable]
        private class UnitIconsData:HeroIconsData
        {
            public Sprite ArmorIcon;
        }

        [Header("Heroes")]
        [SerializeField]
        private HeroIconsData _general;
        [SerializeField]
        private HeroIconsData _assassin;
        [SerializeField]
        private HeroIconsData _defender;
        [SerializeField]
        private HeroIconsData _hunter;
        [SerializeField]
        private HeroIconsData _engineer;
        [SerializeField]
        private HeroIconsData _alchemist;
        [SerializeField]
        private HeroIconsData _barbarian;

        /// <summary>
        /// Each array element is one unit level, starting at level 1; lookups wrap around modulo
        /// the array length instead of failing past the end.
        /// </summary>
        [Header("Units")]
        [SerializeField]
        private UnitIconsData[] _archer;
        [SerializeField]
        private UnitIconsData[] _warrior;
        [SerializeField]
        private UnitIconsData[] _spy;
        [SerializeField]
        private UnitIconsData[] _wizard;
        [SerializeField]
        private UnitIconsData[] _cavalry;
        [SerializeField]
        private UnitIconsData[] _bandit;

        [Header("Worlds")]
        [SerializeField]
        private Sprite[] _worldIcons;
        /// <summary>
        /// Read-only wrapper over _worldIcons; null until RegisterResourcesToMap runs, so
        /// WorldIcons returns null before then.
        /// </summary>
        private PrineFen.Foundation.IReadOnlyList<Sprite> _cachedWorldIcons;
        public PrineFen.Foundation.IReadOnlyList<Sprite> WorldIcons { get { return _cachedWorldIcons; } }

        /// <summary>
        /// Level is 1-based: level 1 reads index 0. A level of 0, or one above the array length,
        /// throws IndexOutOfRangeException, and an id outside the three cases returns null.
        /// </summary>
        public Sprite GetUpgradeIcon(RealmUpgradeId upgradeId, int level)
        {
            switch (upgradeId)
            {
                case RealmUpgradeId.WallDefence:
                    return _wallIcons[level - 1];
                case RealmUpgradeId.SeeOtherArmyDetails:
                    return _seeOtherArmyDetailsIcons[level - 1];
                case RealmUpgradeId.SeeArmyOnNeighborTiles:
                    return _seeArmyOnNeighborTilesIcons[level - 1];
            }

            return null;
        }
        /// <summary>
        /// Any resource type not named below, including one added to the enum later, falls to the
        /// default and gets the hexacoins icon.
        /// </summary>
        public Sprite GetResourceIcon(ResourceTypeId resourceType)
        {
            switch (resourceType)
            {
                case ResourceTypeId.Hexanite:
                    return _hexanite;
                case ResourceTypeId.Iron:
                    return _iron;
                case ResourceTypeId.Lumber:
                    return _wood;
                case ResourceTypeId.Plank:
                    return _board;
                case ResourceTypeId.Pelt:
                    return _fur;
                case ResourceTypeId.Baguette:
                    return _bread;
                case ResourceTypeId.RoastedMeat:
                    return _meat;
                case ResourceTypeId.Beer:
                    return _ale;
                case ResourceTypeId.Brick:
                    return _stone;
                case ResourceTypeId.Ore:
                    return _ore;
                default:
                    return _hexacoins;
            }
        }

        /// <summary>
        /// Returns null for any stat not listed, so callers should be ready for a missing sprite.
        /// </summary>
        public Sprite GetUnitStatIcon(BattleStatId stat)
        {
            switch (stat)
            {
                   case BattleStatId.AttackRange:
                    return _attackRange;
                   case BattleStatId.AttackStrength:
                    return _attackStrength;
                   case BattleStatId.DefenseStrenth:
                    return _defenseStrength;
                   case BattleStatId.Health:
                    return _health;
                   case BattleStatId.MapSpeed:
                    return _mapSpeed;
            }
            return null;
        }

        /// <summary>
        /// Same three upgrades as GetUpgradeIcon, but with one level-independent sprite each; any
        /// other id gives null.
        /// </summary>
        public Sprite GetRealmUpgradeStatIcon(RealmUpgradeId upgradeId)
        {
            switch (upgradeId)
            {
                   case RealmUpgradeId.WallDefence:
                    return _wallMultiplayerIcon;
                   case RealmUpgradeId.SeeOtherArmyDetails:
                    return _seeOtherArmyDetailsMultiplayerIcon;
                   case RealmUpgradeId.SeeArmyOnNeighborTiles:
                    return _seeArmyOnNeighborTilesMultiplayerIcon;
            }

            return null;
        }
        /// <summary>
        /// Unknown hero types throw from the helper rather than returning null.
        /// </summary>
        public Sprite GetHeroPreviewImage(HeroTypeId type)
        {
            var data = GetGameUnitResourceData(type);
            return data.PreviewIcon;
        }
        public Sprite GetHeroIcon(HeroTypeId type)
        {
            var data = GetGameUnitResourceData(type);
            return data.Icon;
        }
        /// <summary>
        /// Levels past the array length wrap around: with three entries, level 5 gives (5 - 1) % 3
        /// = 1, the second entry.
        /// </summary>
        public Sprite GetUnitIcon(UnitTypeId type, int level)
        {
            var data = GetGameUnitResourceData(type, level);
            return data.Icon;
        }
        /// <summary>
        /// With the default level 1 this reads index 0, the first entry in the unit's array.
        /// </summary>
        public Sprite GetUnitPreview(UnitTypeId type, int level = 1)
        {
            UnitIconsData data = GetGameUnitResourceData(type, level);
            return data.PreviewIcon;
        }
        /// <summary>
        /// Resolves the entry the same way as GetUnitPreview, including the wrap-around on level.
        /// </summary>
        public Sprite GetUnitArmorImage(UnitTypeId type, int level = 1)
        {
            UnitIconsData data = GetGameUnitResourceData(type, level);
            return data.ArmorIcon;
        }

        public static string FileName { get { return "UI"; } }

        /// <summary>
        /// Both parameters go unused; the override only wraps the inspector array so WorldIcons can
        /// hand it out as a read-only list.
        /// </summary>
        public override void RegisterResourcesToMap(Dictionary<int, GameObject> resourceMap, IGameResources gameResources)
        {
            _cachedWorldIcons = new ReadOnlyArray<Sprite>(_worldIcons);
        }

        /// <summary>
        /// Shared by GetHeroPreviewImage and GetHeroIcon; it maps each hero type to its inspector
        /// record.
        /// </summary>
        private HeroIconsData GetGameUnitResourceData(HeroTypeId type)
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
                default:
                    // Builds a message such as "Unknown HeroTypeId type X" from the enum's type
                    // name and the value.
                    throw new Exception(string.Concat("Unknown ", typeof (HeroTypeId).Name, " type ", type));
            }
        }
        private UnitIconsData GetGameUnitResourceData(UnitTypeId type, int level)
        {
            var data = GetGameUnitResourceDataArray(type);
            // C# remainder keeps the sign, so a level below 1 gives a negative index and
            // IndexOutOfRangeException. An empty array makes the modulo throw
            // DivideByZeroException.
            return data[(level - 1) % data.Length];
        }
        /// <summary>
        /// Maps each unit type to its per-level array; any type not listed throws instead of
        /// returning null.
        /// </summary>
        private UnitIconsData[] GetGameUnitResourceDataArray(UnitTypeId type)
        {
            switch (type)
            {
                case UnitTypeId.Warrior:
                    return _warrior;
                case UnitTypeId.Archer:
                    return _archer;
                case UnitTypeId.Wizard:
                    return _wizard;
                case UnitTypeId.Spy:
                    return _spy;
                case UnitTypeId.Cavalry:
                    return _cavalry;
                case UnitTypeId.Bandit:
                    return _bandit;
                default:
                    throw new Exception(string.Concat("Unknown ", typeof(UnitTypeId).Name, " type ", type));
            }
        }
    }
}
