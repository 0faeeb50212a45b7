/*
 * Turns game enum values, time spans, world end times and version numbers into display strings,
 * mostly by choosing a localization key and passing it to UnityExtensions.Localized. Most methods
 * are independent switch lookups that return an empty string or throw ArgumentException for values
 * they do not list. The time formatting methods share one static StringBuilder, and each clears it
 * before writing. GetLocalizedTimeSpanAgo calls GetLocalizedTimeSpan, ignores its return value,
 * and keeps appending to whatever that call left in the shared builder, so the two must run back
 * to back with no other formatting call in between.
 */
using System;
using System.Linq;
using System.Text;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game {
	public static class MessageHelpers {
		/// <summary>
		/// Scratch buffer shared by GetLocalizedTimeSpan, GetShortLocalizedTimeSpan and
		/// GetLocalizedTimeSpanAgo; its contents are only meaningful until the next of those calls
		/// resets Length to zero.
		/// </summary>
		static StringBuilder _tmpBuilder = new StringBuilder ();

		/// <summary>
		/// Several id pairs share one localization key, so both ids show the same name.
		/// neturalBuildingLevel is read only for NeutralCamp and selects the camp name through
		/// GetLocalizedNeturalCampName.
		/// </summary>
		public static string GetLocalizedBuildingName (TileBuildingId buildingType, int neturalBuildingLevel = 0)
		{
			switch (buildingType) {
			// None is the only listed id that gives an empty string instead of a localized name.
			case TileBuildingId.None:
				return string.Empty;
			case TileBuildingId.Palace:
			case TileBuildingId.Residence:
				return UnityExtensions.Localized ("game.palace");
			case TileBuildingId.NeutralPalace:
			case TileBuildingId.Neutral_Residence:
				return UnityExtensions.Localized ("game.neutral_palace");
			case TileBuildingId.Market:
				return UnityExtensions.Localized ("game.market");
			case TileBuildingId.Barracks:
				return UnityExtensions.Localized ("game.barracks");
			case TileBuildingId.Academy:
			case TileBuildingId.Rune_Magic:
				return UnityExtensions.Localized ("game.academy");
			case TileBuildingId.Blacksmith:
			case TileBuildingId.Pioneer_School:
				return UnityExtensions.Localized ("game.blacksmith");
			case TileBuildingId.Farm:
			case TileBuildingId.Food_Storage:
				return UnityExtensions.Localized ("game.farm");
			case TileBuildingId.Mine:
			case TileBuildingId.Mana_Storage:
				return UnityExtensions.Localized ("game.mine");
			case TileBuildingId.Garrison:
			case TileBuildingId.Defense_Castle:
				return UnityExtensions.Localized ("game.garrison");
			case TileBuildingId.Altar:
			case TileBuildingId.Weapon_Magic:
				return UnityExtensions.Localized ("game.altar");
			case TileBuildingId.Sawmill:
			case TileBuildingId.Stone_Storage:
				return UnityExtensions.Localized ("game.sawmill");
			case TileBuildingId.Watchtower:
			case TileBuildingId.Spy_Tower:
				return UnityExtensions.Localized ("game.watchtower");
			case TileBuildingId.Embassy:
				return UnityExtensions.Localized ("game.embassy");
			case TileBuildingId.Storage:
			case TileBuildingId.Warehouse:
				return UnityExtensions.Localized ("game.storage");
			// With the default level of 0, this branch returns an empty string, because
			// GetLocalizedNeturalCampName only knows levels 1 to 10.
			case TileBuildingId.NeutralCamp:
				return GetLocalizedNeturalCampName (neturalBuildingLevel);
			// Any id not listed above throws, so a new TileBuildingId value needs its own case
			// here before it reaches the UI.
			default:
				throw new ArgumentException ("buildingType");
			}
		}

		/// <summary>
		/// Maps a camp level from 1 to 10 to a name key, one key per level;
		/// GetLocalizedNeturalCampDescription uses the same level order.
		/// </summary>
		public static string GetLocalizedNeturalCampName (int level)
		{
			switch (level) {
			case 1:
				return UnityExtensions.Localized ("game.tiles.rebels.name");
			case 2:
				return UnityExtensions.Localized ("game.tiles.pasture.name");
			case 3:
				return UnityExtensions.Localized ("game.tiles.nomad_camp.name");
			case 4:
				return UnityExtensions.Localized ("game.tiles.barbarians_camp.name");
			case 5:
				return UnityExtensions.Localized ("game.tiles.apostates.name");
			case 6:
				return UnityExtensions.Localized ("game.tiles.mysterious_pirates.name");
			case 7:
				return UnityExtensions.Localized ("game.tiles.castle_ruins.name");
			case 8:
				return UnityExtensions.Localized ("game.tiles.fargot_henchmen.name");
			case 9:
				return UnityExtensions.Localized ("game.tiles.ancient_tree.name");
			case 10:
				return UnityExtensions.Localized ("game.tiles.cave_of_death.name");
			}
			// Levels outside 1 to 10, including 0 and negative values, fall through to an empty
			// string instead of throwing.
			return string.Empty;
		}

		/// <summary>
		/// Mirrors GetLocalizedNeturalCampName level for level, using the description key in place
		/// of the name key.
		/// </summary>
		public static string GetLocalizedNeturalCampDescription (int level)
		{
			switch (level) {
			case 1:
				return UnityExtensions.Localized ("game.tiles.rebels.description");
			case 2:
				return UnityExtensions.Localized ("game.tiles.pasture.description");
			case 3:
				return UnityExtensions.Localized ("game.tiles.nomad_camp.description");
			case 4:
				return UnityExtensions.Localized ("game.tiles.barbarians_camp.description");
			case 5:
				return UnityExtensions.Localized ("game.tiles.apostates.description");
			case 6:
				return UnityExtensions.Localized ("game.tiles.mysterious_pirates.description");
			case 7:
				return UnityExtensions.Localized ("game.tiles.castle_ruins.description");
			case 8:
				return UnityExtensions.Localized ("game.tiles.fargot_henchmen.description");
			case 9:
				return UnityExtensions.Localized ("game.tiles.ancient_tree.description");
			case 10:
				return UnityExtensions.Localized ("game.tiles.cave_of_death.description");
			}
			return string.Empty;
		}

		/// <summary>
		/// Lists only one id from each pair that GetLocalizedBuildingName groups together, and it
		/// has no NeutralCamp case.
		/// </summary>
		public static string GetLocalizedBuildingDescription (TileBuildingId buildingType)
		{
			switch (buildingType) {
			case TileBuildingId.None:
				return string.Empty;
			case TileBuildingId.Palace:
				return UnityExtensions.Localized ("game.palace_desc");
			case TileBuildingId.NeutralPalace:
				return UnityExtensions.Localized ("game.neutral_palace_desc");
			case TileBuildingId.Market:
				return UnityExtensions.Localized ("game.market_desc");
			case TileBuildingId.Barracks:
				return UnityExtensions.Localized ("game.barracks_desc");
			case TileBuildingId.Academy:
				return UnityExtensions.Localized ("game.academy_desc");
			case TileBuildingId.Blacksmith:
				return UnityExtensions.Localized ("game.blacksmith_desc");
			case TileBuildingId.Farm:
				return UnityExtensions.Localized ("game.farm_desc");
			case TileBuildingId.Mine:
				return UnityExtensions.Localized ("game.mine_desc");
			case TileBuildingId.Garrison:
				return UnityExtensions.Localized ("game.garrison_desc");
			case TileBuildingId.Altar:
				return UnityExtensions.Localized ("game.altar_desc");
			case TileBuildingId.Sawmill:
				return UnityExtensions.Localized ("game.sawmill_desc");
			case TileBuildingId.Watchtower:
				return UnityExtensions.Localized ("game.watchtower_desc");
			case TileBuildingId.Embassy:
				return UnityExtensions.Localized ("game.embassy_desc");
			case TileBuildingId.Storage:
				return UnityExtensions.Localized ("game.storage_desc");
			// Throws for every id not listed, including Residence, Warehouse, NeutralCamp and the
			// other second ids that GetLocalizedBuildingName accepts.
			default:
				throw new ArgumentException ("buildingType");
			}
		}

		/// <summary>
		/// Covers nine terrain types. Any other TileTypeId throws instead of returning an empty
		/// string.
		/// </summary>
		public static string GetLocalizedTileName (TileTypeId tileType)
		{
			switch (tileType) {
			case TileTypeId.Forest:
				return UnityExtensions.Localized ("game.tiles.forest.name");
			case TileTypeId.Desert:
				return UnityExtensions.Localized ("game.tiles.desert.name");
			case TileTypeId.FarmingLand:
				return UnityExtensions.Localized ("game.tiles.farming_land.name");
			case TileTypeId.Hills:
				return UnityExtensions.Localized ("game.tiles.hills.name");
			case TileTypeId.Jungle:
				return UnityExtensions.Localized ("game.tiles.jungle.name");
			case TileTypeId.Mountains:
				return UnityExtensions.Localized ("game.tiles.mountains.name");
			case TileTypeId.Ridge:
				return UnityExtensions.Localized ("game.tiles.ridge.name");
			case TileTypeId.Swamp:
				return UnityExtensions.Localized ("game.tiles.swamp.name");
			case TileTypeId.Water:
				return UnityExtensions.Localized ("game.tiles.water.name");
			// Unlisted tile types throw ArgumentException whose message is the parameter name.
			default:
				throw new ArgumentException ("tileType");
			}
		}

		/// <summary>
		/// Same nine cases as GetLocalizedTileName, using the description key of each tile.
		/// </summary>
		public static string GetLocalizedTileDescription (TileTypeId tileType)
		{
			switch (tileType) {
			case TileTypeId.Forest:
				return UnityExtensions.Localized ("game.tiles.forest.description");
			case TileTypeId.Desert:
				return UnityExtensions.Localized ("game.tiles.desert.description");
			case TileTypeId.FarmingLand:
				return UnityExtensions.Localized ("game.tiles.farming_land.description");
			case TileTypeId.Hills:
				return UnityExtensions.Localized ("game.tiles.hills.description");
			case TileTypeId.Jungle:
				return UnityExtensions.Localized ("game.tiles.jungle.description");
			case TileTypeId.Mountains:
				return UnityExtensions.Localized ("game.tiles.mountains.description");
			case TileTypeId.Ridge:
				return UnityExtensions.Localized ("game.tiles.ridge.description");
			case TileTypeId.Swamp:
				return UnityExtensions.Localized ("game.tiles.swamp.description");
			case TileTypeId.Water:
				return UnityExtensions.Localized ("game.tiles.water.description");
			default:
				throw new ArgumentException ("tileType");
			}
		}

		/// <summary>
		/// Builds a multi-part duration from the largest units down, and a unit appears only if all
		/// larger units allow it. Example: 40 days 3 hours gives "1 month 10 days"; 2h 5m 7s gives
		/// "2 hours 5 minutes"; 5m 7s gives "5 minutes 07 seconds". Each unit number is followed
		/// directly by its localized suffix.
		/// </summary>
		static public string GetLocalizedTimeSpan (TimeSpan time)
		{
			// Only whole days feed the year and month split; hours, minutes and seconds are read
			// straight from time later.
			int days = time.Days;
			// Uses an average year length of 365.2425 days and truncates. Example: 400 days gives
			// years = 1; 300 days gives 0.
			int years = (int)(days / 365.2425);
			// The subtraction is also truncated, so one year removes 365 days.
			days -= (int)(years * 365.2425);
			// Uses a 30.436875-day average month. Example: 40 days gives months = 1, then days =
			// 40 - 30 = 10.
			int months = (int)(days / 30.436875);
			days -= (int)(months * 30.436875);

			// Clears the shared builder so text from an earlier call is not carried over.
			_tmpBuilder.Length = 0;

			// Once the span reaches a year, the whole result is this one localized string, and no
			// numbers are shown.
			if (years > 0) {
				_tmpBuilder.Append (UnityExtensions.Localized ("users.no_level"));
			} else {
				if (months > 0) {
					_tmpBuilder.Append ($"{months}{UnityExtensions.Localized ("date_time.month")} ");
				}
				if (days > 0) {
					_tmpBuilder.Append ($"{days}{UnityExtensions.Localized ("date_time.days")} ");
				}
				// Hours are dropped when there are months but kept next to days. Example: 10 days
				// 3 hours gives "10 days 3 hours".
				if (time.Hours > 0 && months == 0) {
					_tmpBuilder.Append ($"{time.Hours}{UnityExtensions.Localized ("date_time.hours")} ");
				}
				// Minutes print only when months and days are both zero. When hours are nonzero,
				// minutes print even if they are 0, e.g. 2h 0m gives "2 hours 0 minutes".
				if (time.Minutes > 0 || time.Hours > 0) {
					if (months == 0 && days == 0) {
						_tmpBuilder
                            .Append ($"{time.Minutes}{UnityExtensions.Localized ("date_time.minutes")} ");
					}
				}
				// Seconds print only when hours, days and months are all zero. D2 pads them to two
				// digits, so 5m 7s shows "07".
				if (time.Seconds > 0 || time.Minutes > 0) {
					if (months == 0 && days == 0 && time.Hours == 0) {
						_tmpBuilder
							.Append (
								$"{time.Seconds:D2}{UnityExtensions.Localized ("date_time.seconds")}");
					}
				}
				// A span of exactly zero gives only "0" plus the seconds suffix; the checks above
				// all skip zero.
				if (time.TotalSeconds == 0) {
					_tmpBuilder
						.Append (
							$"0{UnityExtensions.Localized ("date_time.seconds")}");
				}
			}

			// Trim removes the trailing space left by the unit parts, but only in the returned
			// string; the builder itself keeps that space.
			return _tmpBuilder.ToString ().Trim ();
		}

		/// <summary>
		/// Shows only the single largest nonzero unit, with the same year and month split as
		/// GetLocalizedTimeSpan. Example: 40 days 3 hours gives "1 month"; 2h 5m gives "2 hours".
		/// </summary>
		static public string GetShortLocalizedTimeSpan (TimeSpan time)
		{
			// Same truncating decomposition as GetLocalizedTimeSpan: 365.2425-day years, then
			// 30.436875-day months, then the remaining days.
			int days = time.Days;
			int years = (int)(days / 365.2425);
			days -= (int)(years * 365.2425);
			int months = (int)(days / 30.436875);
			days -= (int)(months * 30.436875);

			_tmpBuilder.Length = 0;

			// The first true branch wins, so smaller units are never added after a larger one.
			if (years > 0) {
				_tmpBuilder.Append (UnityExtensions.Localized ("users.no_level"));
			} else if (months > 0) {
				_tmpBuilder.Append ($"{months}{UnityExtensions.Localized ("date_time.month")}");
			} else if (days > 0) {
				_tmpBuilder.Append ($"{days}{UnityExtensions.Localized ("date_time.days")}");
			} else if (time.Hours > 0) {
				_tmpBuilder.Append ($"{time.Hours}{UnityExtensions.Localized ("date_time.hours")}");
			} else if (time.Minutes > 0) {
				_tmpBuilder.Append ($"{time.Minutes}{UnityExtensions.Localized ("date_time.minutes")}");
			} else if (time.Seconds > 0) {
				_tmpBuilder.Append (
					$"{time.Seconds}{UnityExtensions.Localized ("date_time.seconds")}");
			} else if (time.TotalSeconds == 0) {
				_tmpBuilder.Append ($"0{UnityExtensions.Localized ("date_time.seconds")}");
			}

			return _tmpBuilder.ToString ().Trim ();
		}

		/// <summary>
		/// Appends the localized "ago" word after either a "less than a minute" phrase or the full
		/// span text. The result is returned without trimming.
		/// </summary>
		static public string GetLocalizedTimeSpanAgo (TimeSpan time)
		{
			// Any span under one minute, including zero and negative spans, uses the fixed phrase
			// instead of a number.
			if (time.TotalMinutes < 1)
			{
				// This branch must reset the shared builder itself, because GetLocalizedTimeSpan
				// is not called on this path.
				_tmpBuilder.Length = 0;
				_tmpBuilder.Append ($"{UnityExtensions.Localized ("date_time.less_than_minute")} ");
			}
			else
			{
				// The return value is ignored on purpose: the text is read back from _tmpBuilder,
				// which GetLocalizedTimeSpan filled and left untrimmed.
				GetLocalizedTimeSpan (time);
				_tmpBuilder.Append (" ");
			}

			_tmpBuilder.Append (UnityExtensions.Localized ("date_time.ago"));
			return _tmpBuilder.ToString ();
		}

		/// <summary>
		/// Uses a clock-style "mm:ss" for short spans and switches to the localized full form once
		/// the span is longer than 59 minutes.
		/// </summary>
		static public string GetFormattedTimeSpan (TimeSpan time)
		{
			// The test uses fractional minutes. 59:00 stays on the clock form, while 59:30 (59.5
			// minutes) switches to the localized form.
			if (time.TotalMinutes > 59) {
				return GetLocalizedTimeSpan (time);
			} else {
				// Whole minutes come from the truncated TotalMinutes and are zero-padded to two
				// digits. Example: 12m 5s gives "12:05".
				return string.Format (
					"{0}:{1}",
					((long)time.TotalMinutes).ToString ("00"),
					time.Seconds.ToString ("00"));
			}
		}

		/// <summary>
		/// The value from GameHelpers.GetTimeToEndOfWorld is treated as a number of seconds and
		/// formatted with the full multi-unit text.
		/// </summary>
		public static string GetLocalizedTimeToEndOfWorld (WorldInfo world)
		{
			return GetLocalizedTimeSpan (TimeSpan.FromSeconds (GameHelpers.GetTimeToEndOfWorld (world)));
		}

		/// <summary>
		/// Same seconds value as GetLocalizedTimeToEndOfWorld, but only its largest unit is shown.
		/// </summary>
		public static string GetShortLocalizedTimeToEndOfWorld (WorldInfo world)
		{
			return GetShortLocalizedTimeSpan (TimeSpan.FromSeconds (GameHelpers.GetTimeToEndOfWorld (world)));
		}

		/// <summary>
		/// Four relation types have keys; any other value gives an empty string.
		/// </summary>
		public static string GetLocalizedUserRelationTypeId (UserRelationTypeId relation)
		{
			switch (relation) {
			case UserRelationTypeId.Player:
				return UnityExtensions.Localized ("user_relation_type.player");
			case UserRelationTypeId.Ally:
				return UnityExtensions.Localized ("user_relation_type.ally");
			case UserRelationTypeId.Enemy:
				return UnityExtensions.Localized ("user_relation_type.enemy");
			case UserRelationTypeId.Neutral:
				return UnityExtensions.Localized ("user_relation_type.neutral");
			default:
				return string.Empty;
			}
		}

		/// <summary>
		/// Only Ally and Neutral have an offer label, and Neutral is shown with the "peace" key;
		/// every other relation gives an empty string.
		/// </summary>
		public static string GetLocalizedOfferName(UserRelationTypeId relation)
        {
            switch (relation)
            {
                case UserRelationTypeId.Ally:
                    return UnityExtensions.Localized ("diplomacy_state.ally");
                case UserRelationTypeId.Neutral:
                    return UnityExtensions.Localized ("diplomacy_state.peace");
                default:
                    return string.Empty;
            }
        }

		/// <summary>
		/// resourceType is read only for ResourceProduction; all other stats ignore it.
		/// </summary>
		public static string GetBuildingStatNameLocalized (TileBuildingStatId statId, ResourceTypeId resourceType)
		{
			switch (statId) {
			case TileBuildingStatId.Storage:
				return UnityExtensions.Localized ("building_characteristics.storage");
			case TileBuildingStatId.ResourceProduction:
				// The localized "income" text is used as a format string, and the localized
				// resource name fills its {0} slot.
				return string.Format (
					UnityExtensions.Localized ("building_characteristics.income"),
					GetLocalizedResourceTypeName (resourceType));
			case TileBuildingStatId.FoodLimit:
				return UnityExtensions.Localized ("building_characteristics.food_limit");
			case TileBuildingStatId.VisionDistance:
				return UnityExtensions.Localized ("building_characteristics.unit_capacity");
			case TileBuildingStatId.Damage:
				return UnityExtensions.Localized ("building_characteristics.damage");
			case TileBuildingStatId.Health:
				return UnityExtensions.Localized ("building_characteristics.health");
			case TileBuildingStatId.Attack_Radius:
				return UnityExtensions.Localized ("building_characteristics.damage_radius");
			case TileBuildingStatId.Realm_Size:
				return UnityExtensions.Localized ("building_characteristics.realm_size");
			default:
				return string.Empty;
			}
		}

		/// <summary>
		/// Name and description pair returned by the unit and hero lookups. A default value has
		/// both fields null, not empty.
		/// </summary>
		public struct UnitlocalizedDescription
		{
			public string Name;
			public string Description;
		}

		/// <summary>
		/// Six unit types have entries. Any other type returns a default struct with null Name and
		/// Description, so callers reading the strings must handle null.
		/// </summary>
		public static UnitlocalizedDescription GetUnitLocalizedDescription (UnitTypeId unitType)
		{
			switch (unitType) {
			case UnitTypeId.Warrior:
				return new UnitlocalizedDescription {
					Name = UnityExtensions.Localized ("units.warrior.name"),
					Description = UnityExtensions.Localized ("units.warrior.description")
				};
			case UnitTypeId.Archer:
				return new UnitlocalizedDescription {
					Name = UnityExtensions.Localized ("units.archer.name"),
					Description = UnityExtensions.Localized ("units.archer.description")
				};
			case UnitTypeId.Wizard:
				return new UnitlocalizedDescription {
					Name = UnityExtensions.Localized ("units.wizard.name"),
					Description = UnityExtensions.Localized ("units.wizard.description")
				};
			case UnitTypeId.Spy:
				return new UnitlocalizedDescription {
					Name = UnityExtensions.Localized ("units.spy.name"),
					Description = UnityExtensions.Localized ("units.spy.description")
				};
			case UnitTypeId.Cavalry:
				return new UnitlocalizedDescription {
					Name = UnityExtensions.Localized ("units.cavalry.name"),
					Description = UnityExtensions.Localized ("units.cavalry.description")
				};
			case UnitTypeId.Bandit:
				return new UnitlocalizedDescription {
					Name = UnityExtensions.Localized ("units.bandit.name"),
					Description = UnityExtensions.Localized ("units.bandit.description")
				};
			// The default struct has null strings, unlike the empty-string fallback used by most
			// other lookups here.
			default:
				return new UnitlocalizedDescription ();
			}
		}

		/// <summary>
		/// The localized template gets currentPart as {0} and totalParts as {1}; the numbers are
		/// not checked.
		/// </summary>
		public static string GetLocalizedLoadingParts (int currentPart, int totalParts)
		{
			return string.Format (UnityExtensions.Localized ("loading_hints.assets_loading"), currentPart, totalParts);
		}

		/// <summary>
		/// Heroes reuse the unit name and description struct; an unlisted hero type gives null
		/// fields.
		/// </summary>
		public static UnitlocalizedDescription GetHeroLocalizedDescription (HeroTypeId heroType)
		{
			switch (heroType) {
			case HeroTypeId.Barbarian:
				return new UnitlocalizedDescription {
					Name = UnityExtensions.Localized ("heros.barbarian.name"),
					Description = UnityExtensions.Localized ("heros.barbarian.description")
				};
			case HeroTypeId.General:
				return new UnitlocalizedDescription {
					Name = UnityExtensions.Localized ("heros.general.name"),
					Description = UnityExtensions.Localized ("heros.general.description")
				};
			case HeroTypeId.Assasin:
				return new UnitlocalizedDescription {
					Name = UnityExtensions.Localized ("heros.assassin.name"),
					Description = UnityExtensions.Localized ("heros.assassin.description")
				};
			case HeroTypeId.Defender:
				return new UnitlocalizedDescription {
					Name = UnityExtensions.Localized ("heros.defender.name"),
					Description = UnityExtensions.Localized ("heros.defender.description")
				};
			case HeroTypeId.Hunter:
				return new UnitlocalizedDescription {
					Name = UnityExtensions.Localized ("heros.hunter.name"),
					Description = UnityExtensions.Localized ("heros.hunter.description")
				};
			case HeroTypeId.Engineer:
				return new UnitlocalizedDescription {
					Name = UnityExtensions.Localized ("heros.engineer.name"),
					Description = UnityExtensions.Localized ("heros.engineer.description")
				};
			case HeroTypeId.Alchemist:
				return new UnitlocalizedDescription {
					Name = UnityExtensions.Localized ("heros.alchemist.name"),
					Description = UnityExtensions.Localized ("heros.alchemist.description")
				};
			default:
				return new UnitlocalizedDescription ();
			}
		}

		/// <summary>
		/// Three groups have keys; the Everyone value uses the key ending in "all".
		/// </summary>
		public static string GetLocalizedUserGroupId (UserGroupId id)
		{
			switch (id)
			{
			case UserGroupId.Allies:
				return UnityExtensions.Localized ("game.user_group_id.allies");
			case UserGroupId.Everyone:
				return UnityExtensions.Localized ("game.user_group_id.all");
			case UserGroupId.Enemies:
				return UnityExtensions.Localized ("game.user_group_id.enemies");
			default:
				return string.Empty;
			}
		}

		/// <summary>
		/// Unlike most lookups here, an unlisted stat does not give an empty string.
		/// </summary>
		public static string GetLocalizedUnitStat (BattleStatId stat)
		{
			switch (stat)
			{
			case BattleStatId.AttackRange:
				return UnityExtensions.Localized ("units.stats.attack_range");
			case BattleStatId.AttackStrength:
				return UnityExtensions.Localized ("units.stats.attack_strength");
			case BattleStatId.DefenceStrength:
				return UnityExtensions.Localized ("units.stats.defense_strength");
			case BattleStatId.Health:
				return UnityExtensions.Localized ("units.stats.health");
			case BattleStatId.MapSpeed:
				return UnityExtensions.Localized ("units.stats.map_speed");
			// Falls back to the enum member name, so a new stat shows its raw identifier until a
			// key is added.
			default:
				return stat.ToString();
			}
		}

		/// <summary>
		/// Booster is shown under the "hexanite" key; unlisted types give an empty string.
		/// </summary>
		public static string GetLocalizedResourceTypeName (ResourceTypeId resourceType)
		{
			switch (resourceType) {
			case ResourceTypeId.HexaCoins:
				return UnityExtensions.Localized ("resource_type.hexacoins");
			case ResourceTypeId.Booster:
				return UnityExtensions.Localized ("resource_type.hexanite");
			case ResourceTypeId.Stone:
				return UnityExtensions.Localized ("resource_type.stone");
			case ResourceTypeId.Wood:
				return UnityExtensions.Localized ("resource_type.wood");
			case ResourceTypeId.Board:
				return UnityExtensions.Localized ("resource_type.board");
			case ResourceTypeId.Fur:
				return UnityExtensions.Localized ("resource_type.fur");
			case ResourceTypeId.Bread:
				return UnityExtensions.Localized ("resource_type.bread");
			case ResourceTypeId.Meat:
				return UnityExtensions.Localized ("resource_type.meat");
			case ResourceTypeId.Ale:
				return UnityExtensions.Localized ("resource_type.ale");
			case ResourceTypeId.Iron:
				return UnityExtensions.Localized ("resource_type.iron");
			case ResourceTypeId.Ore:
				return UnityExtensions.Localized ("resource_type.ore");
			default:
				return string.Empty;
			}
		}

		/// <summary>
		/// Nine upgrades share the case list used by the description and multiplier lookups below.
		/// Walls uses a key with a "_title" ending instead of "_name".
		/// </summary>
		public static string GetLocalizedRealmUpgradeName (RealmUpgradeId upgrade)
		{
			switch (upgrade) {
			case RealmUpgradeId.Walls:
				return UnityExtensions.Localized ("upgrades.upgrade_wall_title");
			case RealmUpgradeId.ArmyOnNeighborTiles:
				return UnityExtensions.Localized ("upgrades.see_army_on_neighbor_tiles_name");
			case RealmUpgradeId.ArmyDetails:
				return UnityExtensions.Localized ("upgrades.see_other_army_details_name");
			case RealmUpgradeId.Logistics:
				return UnityExtensions.Localized ("upgrades.logistics_name");
			case RealmUpgradeId.Pillager:
				return UnityExtensions.Localized ("upgrades.pillager_name");
			case RealmUpgradeId.Farming:
				return UnityExtensions.Localized ("upgrades.farming_name");
			case RealmUpgradeId.Mining:
				return UnityExtensions.Localized ("upgrades.mining_name");
			case RealmUpgradeId.Foresting:
				return UnityExtensions.Localized ("upgrades.foresting_name");
			case RealmUpgradeId.Engineering:
				return UnityExtensions.Localized ("upgrades.engineering_name");
			default:
				return string.Empty;
			}
		}

		/// <summary>
		/// Walls takes its description from a "game." key, while the other upgrades use "upgrades."
		/// keys.
		/// </summary>
		public static string GetLocalizedRealmUpgradeDescription (RealmUpgradeId upgrade)
		{
			switch (upgrade) {
			case RealmUpgradeId.Walls:
				return UnityExtensions.Localized ("game.wall_desc");
			case RealmUpgradeId.ArmyOnNeighborTiles:
				return UnityExtensions.Localized ("upgrades.see_army_on_neighbor_tiles_desc");
			case RealmUpgradeId.ArmyDetails:
				return UnityExtensions.Localized ("upgrades.see_other_army_details_desc");
			case RealmUpgradeId.Logistics:
				return UnityExtensions.Localized ("upgrades.logistics_desc");
			case RealmUpgradeId.Pillager:
				return UnityExtensions.Localized ("upgrades.pillager_desc");
			case RealmUpgradeId.Farming:
				return UnityExtensions.Localized ("upgrades.farming_desc");
			case RealmUpgradeId.Mining:
				return UnityExtensions.Localized ("upgrades.mining_desc");
			case RealmUpgradeId.Foresting:
				return UnityExtensions.Localized ("upgrades.foresting_desc");
			case RealmUpgradeId.Engineering:
				return UnityExtensions.Localized ("upgrades.engineering_desc");
			default:
				return string.Empty;
			}
		}

		/// <summary>
		/// Same nine upgrades, each mapped to a key under the realm_upgrade_multiplier group;
		/// others give an empty string.
		/// </summary>
		public static string GetLocalizedRealmUpgradeMultiplierDescription (RealmUpgradeId upgrade)
		{
			switch (upgrade) {
			case RealmUpgradeId.Walls:
				return UnityExtensions.Localized ("upgrades.realm_upgrade_multiplier.walls");
			case RealmUpgradeId.ArmyOnNeighborTiles:
				return UnityExtensions.Localized ("upgrades.realm_upgrade_multiplier.see_army_on_neighbor_tiles");
			case RealmUpgradeId.ArmyDetails:
				return UnityExtensions.Localized ("upgrades.realm_upgrade_multiplier.see_other_army_details");
			case RealmUpgradeId.Logistics:
				return UnityExtensions.Localized ("upgrades.realm_upgrade_multiplier.logistics");
			case RealmUpgradeId.Pillager:
				return UnityExtensions.Localized ("upgrades.realm_upgrade_multiplier.pillager");
			case RealmUpgradeId.Farming:
				return UnityExtensions.Localized ("upgrades.realm_upgrade_multiplier.farming");
			case RealmUpgradeId.Mining:
				return UnityExtensions.Localized ("upgrades.realm_upgrade_multiplier.mining");
			case RealmUpgradeId.Foresting:
				return UnityExtensions.Localized ("upgrades.realm_upgrade_multiplier.foresting");
			case RealmUpgradeId.Engineering:
				return UnityExtensions.Localized ("upgrades.realm_upgrade_multiplier.engineering");
			default:
				return string.Empty;
			}
		}

		/// <summary>
		/// The localized template gets the building name as {0} and targetLevel as {1}. The name
		/// lookup uses level 0, so NeutralCamp yields an empty name and unlisted ids throw.
		/// </summary>
		public static string GetLocalizedUpgradeBuildingNeed (TileBuildingId upgrade, int targetLevel)
		{
			return string.Format (
				UnityExtensions.Localized ("upgrades.upgrade_building"),
				GetLocalizedBuildingName (upgrade),
				targetLevel);
		}

		/// <summary>
		/// Returns tooltip content ids, not localized text; the caller resolves them. Covers the
		/// same resource types, in the same order, as GetLocalizedResourceTypeName.
		/// </summary>
		public static string GetTooltipContentIdFromResourceType (ResourceTypeId resourceType)
		{
			switch (resourceType) {
			case ResourceTypeId.HexaCoins:
				return "tooltips.hexacoins";
			case ResourceTypeId.Booster:
				return "tooltips.booster";
			case ResourceTypeId.Stone:
				return "tooltips.stone";
			case ResourceTypeId.Wood:
				return "tooltips.wood";
			case ResourceTypeId.Board:
				return "tooltips.board";
			case ResourceTypeId.Fur:
				return "tooltips.fur";
			case ResourceTypeId.Bread:
				return "tooltips.bread";
			case ResourceTypeId.Meat:
				return "tooltips.meat";
			case ResourceTypeId.Ale:
				return "tooltips.ale";
			case ResourceTypeId.Iron:
				return "tooltips.iron";
			case ResourceTypeId.Ore:
				return "tooltips.ore";
			default:
				return string.Empty;
			}
		}

		/// <summary>
		/// Extension method on UnitGroup. A group led by a hero takes the hero's name; any other
		/// group gets a numbered name built from its Id.
		/// </summary>
		public static string GetLocalizedArmyName (this UnitGroup unitGroup)
		{
			// When the hero's type has no entry, the hero branch returns null instead of falling
			// back to the numbered name.
			if (unitGroup.Hero != null)
				return GetHeroLocalizedDescription (unitGroup.Hero.Type).Name;
			else
				return string.Format (UnityExtensions.Localized ("game.army_name"), unitGroup.Id.ToString ());
		}

		/// <summary>
		/// Only Enemy has its own message; every other reason, including values added later, shows
		/// the obstacle message.
		/// </summary>
		public static string GetLocalizedUnitRouteStopReason (UnitRouteStopReasonId stopReason)
		{
			return stopReason == UnitRouteStopReasonId.Enemy
				? UnityExtensions.Localized ("notifications_state.route_stopped_enemy")
				: UnityExtensions.Localized ("notifications_state.route_stopped_obstacle");
		}

		/// <summary>
		/// Only counts from 1 to 99 print as themselves. Every other value, including 0, negative
		/// counts and 100 or more, returns the string "99".
		/// </summary>
		public static string NotificationsCountToString (int notificationsCount)
		{
			return notificationsCount > 0 && notificationsCount < 100 ? notificationsCount.ToString () : "99";
		}

		/// <summary>
		/// Returns the localization keys for email login errors as raw keys. A new array is built
		/// on each call, so callers may change it freely.
		/// </summary>
		public static string[] GetLoginEmailErrors ()
		{
			return new[] {
				"login_email.absent_udid_for_credential_token",
				"login_email.absent_udid_for_current_token",
				"login_email.bound_by_email_failed",
				"login_email.bound_by_email_failed_email_already_used",
				"login_email.bound_password_empty",
				"login_email.bound_token_incorrect",
				"login_email.credentials_incorrect",
				"login_email.device_dublication",
				"login_email.device_dublication_another_server",
				"login_email.empty_email_or_password",
				"login_email.invalid_email_format",
				"login_email.invalid_password_format",
				"login_email.switching_current_user_device_failed",
				"login_email.switching_email_user_device_failed",
				"login_email.switching_user_failed",
				"login_email.switching_user_for_token_failed",
				"login_email.token_incorrect"
			};
		}

		/// <summary>
		/// Raw localization keys for Facebook login errors, in a new array on each call; the set
		/// differs from the email list.
		/// </summary>
		public static string[] GetLoginFacebookErrors ()
		{
			return new[] {
				"login_facebook.absent_udid_for_credential_token",
				"login_facebook.absent_udid_for_current_token",
				"login_facebook.bound_auth_problem",
				"login_facebook.bound_by_email_failed_fbid_already_used",
				"login_facebook.bound_by_fbid_failed",
				"login_facebook.bound_token_incorrect",
				"login_facebook.credentials_incorrect",
				"login_facebook.device_dublication",
				"login_facebook.device_dublication_another_server",
				"login_facebook.empty_token_or_fbid",
				"login_facebook.switching_current_user_device_failed",
				"login_facebook.switching_fbid_user_device_failed",
				"login_facebook.switching_user_for_token_failed",
				"login_facebook.token_incorrect"
			};
		}

		/// <summary>
		/// Inserts the "major.minor.build" text from GetBuildVersionText into the localized
		/// outdated-client message.
		/// </summary>
		public static string GetLocalizedUpdateToVersionText (VersionInfo version)
		{
			var buildVersion = GetBuildVersionText (version);
			return string.Format (UnityExtensions.Localized ("client_outdate.text"), buildVersion);
		}

		/// <summary>
		/// Picks the store name from the running platform, with a default key for anything other
		/// than iOS or Android, and inserts it into the localized update button text.
		/// </summary>
		public static string GetLocalizedUpdateToVersionButton ()
		{
			var store = string.Empty;
			switch (UnityEngine.Application.platform)
			{
			case UnityEngine.RuntimePlatform.IPhonePlayer:
				store = UnityExtensions.Localized ("system.ios_store");
				break;
			case UnityEngine.RuntimePlatform.Android:
				store = UnityExtensions.Localized ("system.android_store");
				break;
			default:
				store = UnityExtensions.Localized ("system.default_store");
				break;
			}

			return string.Format (UnityExtensions.Localized ("client_outdate.button"), store);
		}

		/// <summary>
		/// Joins the three numbers with dots and no padding. Example: 1, 4, 230 gives "1.4.230".
		/// </summary>
		public static string GetBuildVersionText (int major, int minor, int build)
		{
			return string.Format ("{0}.{1}.{2}", major, minor, build);
		}

		/// <summary>
		/// Uses BuildNumber as the third part, so the output format matches the three-number
		/// overload.
		/// </summary>
		public static string GetBuildVersionText (VersionInfo version)
		{
			return GetBuildVersionText (version.Major, version.Minor, version.BuildNumber);
		}
	}
}
