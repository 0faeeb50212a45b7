/*
 * Answers rule and price questions for the game: build, upgrade, boost, cancel and destroy costs,
 * building stats and income, movement times, visibility, capture and realm placement. Every figure
 * is read from estimation tables that Sync replaces as one set. Sync also rebuilds the per-level
 * building stat cache, so the public GetBuildingStats depends on Sync having run first. Most
 * lookups turn a 1-based level into a 0-based table index and clamp it. Realm upgrade bonuses then
 * act as multipliers on times, incomes and speeds. MathRound turns the fractional results back
 * into ints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PrineFen.Foundation;

namespace Garrolor.Game
{
	public sealed class GameRules
	{
		/// <summary>
		/// Added to the realm size limit once for each neutral capital the player holds, on top of
		/// the palace-based limit in GetRealmSizeLimit(TileMap).
		/// </summary>
		private const int RealmSizeIncrementPerNeutralPalace = 7;

		/// <summary>
		/// Each estimations field starts as an empty instance and is overwritten by Sync, so
		/// lookups made before Sync see empty tables.
		/// </summary>
		private TileBuildingEstimations _buildingEstimations = new TileBuildingEstimations();
		/// <summary>
		/// Indexed by (int)TileTypeId, one slot per enum value; Sync replaces the whole array with
		/// the one from the received data, which can be null.
		/// </summary>
		private TileTypeEstimations[] _tileEstimations = new TileTypeEstimations[Utility.GetEnumLength(typeof(TileTypeId))];
		private TileRoadEstimations _roadsEstimations = new TileRoadEstimations();
		private RealmUpgradeEstimations _realmUpgradeEstimations = new RealmUpgradeEstimations();
		private UnitEstimations _unitEstimations = new UnitEstimations();
		private HeroEstimations _heroEstimations = new HeroEstimations();
		private UserEstimations _userEstimations = new UserEstimations();
		private MarketEstimations _marketEstimations = new MarketEstimations();
		private RatingEstimations _ratingEstimations = new RatingEstimations();
		private InternalStoreWorkerEstimations _internalStoreWorkerEstimations = new InternalStoreWorkerEstimations();

		/// <summary>
		/// Cache of per-level stat rows, indexed by (int)TileBuildingId and filled by
		/// InitializeBuildingLevelsStats; types without estimations keep a default entry whose
		/// BuildingStats is null.
		/// </summary>
		private GameRules.BuildingLevelStats[] _buildingLevelStats = new GameRules.BuildingLevelStats[Utility.GetEnumLength(typeof(TileBuildingId))];

		/// <summary>
		/// Shared empty result for GetUnitRequiredBuildings when a unit type has no requirement
		/// list, so callers can loop without a null check.
		/// </summary>
		private RequiredBuildingData[] _defaultRequiredBuildings = new RequiredBuildingData[0];
		/// <summary>
		/// Returned by GetTradeData when no market row or rate exists for the pair; Value1 is
		/// int.MaxValue and Value2 is 0.
		/// </summary>
		private MarketResourceExchangeRate _defaultTradeDataExchangeRate = new MarketResourceExchangeRate {
			Value1 = 2147483647,
			Value2 = 0
		};
		/// <summary>
		/// Fallback costs used whenever a lookup finds no estimation entry, and the starting value
		/// of the summed boost price.
		/// </summary>
		private UpgradeCosts _defaultCosts = new UpgradeCostsDummy();

		/// <summary>
		/// Per-unit-type ranking used by GetTheCoolestUnitInGroup, filled once in the constructor
		/// and not touched by Sync.
		/// </summary>
		private int[] _unitCoolnessOrder = new int[Utility.GetEnumLength(typeof(UnitTypeId))];

		public GameRules() {
			InitializeUnitCoolnessOrder();
		}

		/// <summary>
		/// Swaps in a complete new set of estimations. The building stat cache is rebuilt at the
		/// end because it is derived from the new building, rating and user estimations.
		/// </summary>
		public void Sync( GameRulesData data ) {
			_buildingEstimations = data.BuildingEstimations;
			_roadsEstimations = data.RoadEstimations;
			_realmUpgradeEstimations = data.RealmUpgradeEstimations;
			_unitEstimations = data.UnitEstimations;
			// Null-conditional: when TileEstimations is missing, _tileEstimations becomes null,
			// and the tile lookups that index it need it set.
			_tileEstimations = data.TileEstimations?.TypeEstimations;
			_heroEstimations = data.HeroEstimations;
			_marketEstimations = data.MarketEstimations;
			_userEstimations = data.UserEstimations;
			_ratingEstimations = data.RatingEstimations;
			_internalStoreWorkerEstimations = data.InternalStoreEstimations;
			// Must come after all assignments above, because CalculateBuildingStats reads the
			// building estimations and, for the palace RealmSize stat, the user estimations.
			InitializeBuildingLevelsStats();
		}
		
		#region task_boost
		
		/// <summary>
		/// Picks the boost price by task kind. Road and building tasks with Level 0 match their
		/// branch but return nothing there, so they get the default boost price and no later branch
		/// is tried.
		/// </summary>
		public ResourceArray GetBoostPrice(Task task) {
			// Only the first matching kind is priced, so branch order matters when one task type
			// derives from another.
			if(task is TileRoadsConstruction) {
				TileRoadsConstruction roadsConstruction = task as TileRoadsConstruction;
				if(roadsConstruction.Level > 0) {
					return this.GetRoadsBoostPrice(roadsConstruction.Level);
				}
			} else if(task is TileBuildingConstruction) {
				TileBuildingConstruction buildingConstruction = task as TileBuildingConstruction;
				if(buildingConstruction.Level > 0) {
					return this.GetBuildingBoostPrice(buildingConstruction.BuildingType, buildingConstruction.Level);
				}
			} else if(task.IsInitialized && task is UnitSpawn) {
				UnitSpawn unitSpawn = task as UnitSpawn;
				return this.GetUnitSpawnBoostPrice(unitSpawn.UnitType) * unitSpawn.Count;
			} else if(task is HeroSpawn) {
				HeroSpawn heroSpawn = task as HeroSpawn;
				return this.GetHeroSpawnBoostPrise(heroSpawn.HeroType);
			} else if(task is RealmUpgrade) {
				RealmUpgrade realmUpgrade = task as RealmUpgrade;
				return this.GetRealmUpgradeBoostPrice(realmUpgrade.Type, realmUpgrade.Building.Type, realmUpgrade.TargetLevel);
			} else if(task is UnitUpgrade) {
				UnitUpgrade unitUpgrade = task as UnitUpgrade;
				return this.GetUnitUpgradeBoostPrice(unitUpgrade.UnitType, unitUpgrade.Level);
			}
			
			// Reached for unknown task kinds and for level-0 road or building tasks.
			return this._defaultCosts.Price.BoostPrice;
		}

		/// <summary>
		/// Adds up the boost price of every task. The sum starts from the default boost price, not
		/// from an empty array, so an empty task list returns that default.
		/// </summary>
		public ResourceArray GetBoostPrice(Task[] tasks) {
			var totalPrice = this._defaultCosts.Price.BoostPrice;			
			for (int i = 0; i < tasks.Length; i++) {
				totalPrice = totalPrice + this.GetBoostPrice(tasks[i]);
			}
			return totalPrice;
		}

		/// <summary>
		/// Rating gained for a finished task: building upgrades use the quadratic rating table,
		/// while captures and hero spawns give fixed amounts from the rating estimations; other
		/// tasks give 0.
		/// </summary>
		public int GetRatingForTask(Task task) {
			if(task is TileBuildingConstruction) {
				TileBuildingConstruction buildingConstruction = task as TileBuildingConstruction;
				return this.GetRatingForBuildingUpgraded(buildingConstruction.BuildingType, buildingConstruction.Level);
			} else if(task is UnitCapture) {
				return this._ratingEstimations.CaptureTileRating;
			} else if(task is HeroSpawn) {
				return this._ratingEstimations.CreateHeroRating;
			}
			return 0;
		}
		#endregion

		#region buildings

		/// <summary>
		/// Accepts levels 0 through the building's max level. It compares resources against the
		/// price of the level passed in, so callers pass the target level. IsGreater decides
		/// whether equal resources are enough.
		/// </summary>
		public bool CanCreateOrUpgradeBuilding( RealmStatistics stats, TileBuildingId buildingId, int level, bool isExist ) {
			return level >= 0 && level <= GameConstants.GetMaxBuildingLevel(buildingId) && stats.Resources.IsGreater(this.GetBuildingUpgradePrice(buildingId, level, isExist));
		}

		/// <summary>
		/// Garrison, Watchtower, Palace and NeutralPalace have a battle radius;
		/// GetBuildingDamageRange returns 0 for every other type.
		/// </summary>
		public bool IsBuildingHaveDamageRange( TileBuildingId buildingId ) {
			return buildingId == TileBuildingId.Garrison || buildingId == TileBuildingId.Watchtower || buildingId == TileBuildingId.Palace || buildingId == TileBuildingId.NeutralPalace;
		}

		/// <summary>
		/// Rating is A·level² + B·level + C from the table entry for this building. For example,
		/// A=2, B=1, C=0 at level 3 gives 18+3+0=21. Buildings without an entry give 0.
		/// </summary>
		public int GetRatingForBuildingUpgraded( TileBuildingId buildingId, int level ) {
			SqrEstimations sqrEstim = this._ratingEstimations.BuildingUpgradeRating[(int)buildingId];
			if(sqrEstim == null) {
				return 0;
			}
			return CalculateSqrEstim(sqrEstim, level);
		}

		/// <summary>
		/// Returns the level's costs with the upgrade time scaled by the realm's Engineering bonus.
		/// For example, a time of 100 with a multiplier of 0.8 becomes 80. With a null realmInfo
		/// the multiplier stays 1.0. Only BasePrice is changed for buildings that do not exist yet.
		/// </summary>
		public UpgradeCosts GetBuildingCosts( IUserRealmInfo realmInfo, TileBuildingId buildingId, int level, bool isBuildingExist = true ) {
			var buildingEstimations = this.GetBuildingEstimations(buildingId, level);
			var multiplier = 1.0f;
			// Engineering level 0 finds no upgrade data, so GetRealmUpgradeBonusMultiplier returns
			// 1.0 and the time is unchanged.
			if(realmInfo != null) {
				var engineeringLevel = realmInfo.GetRealmUpgradeLevel(RealmUpgradeId.Engineering);
				multiplier = this.GetRealmUpgradeBonusMultiplier(RealmUpgradeId.Engineering, engineeringLevel);
			}

			var cost = new UpgradeCostsDummy {
				Level = buildingEstimations.Level,
				Price = buildingEstimations.Price,
				UpgradeTime = MathRound(buildingEstimations.UpgradeTime * multiplier)
			};

			/* If the building does not exist, the calculation of the base price will be different
			/ > 1 Zero level
			/ > 2 First level -> BasePrice
			/ > 3 Second level -> BasePrice + prevLevel.BasePrice
			/ > 4 Third level -> BasePrice + prevLevel.BasePrice + prevLevel2.BasePrice
			*/
			if(!isBuildingExist) {
				// The base price is copied out, raised, and written back into cost.Price. For
				// level 3 the loop adds the base prices of levels 1 and 2 to the level-3 base
				// price. For level 0 or 1 the loop does not run.
				var priceInfo = cost.Price;
				var basePrice = cost.Price.BasePrice;
				for (int prevLevel = 1; prevLevel < level; prevLevel++) {
					basePrice += this.GetBuildingEstimations(buildingId, prevLevel).Price.BasePrice;
				}
				priceInfo.BasePrice = basePrice;
				cost.Price = priceInfo;
			}
			return cost;
		}

		/// <summary>
		/// Passes a null realm, so this price ignores Engineering; only the BasePrice part is used,
		/// and Engineering affects only time.
		/// </summary>
		public ResourceArray GetBuildingUpgradePrice( TileBuildingId buildingId, int level, bool isBuildingExist = true ) {
			return this.GetBuildingCosts(null, buildingId, level, isBuildingExist).Price.BasePrice;
		}

		public ResourceArray GetBuildingBoostPrice( TileBuildingId buildingId, int level, bool isBuildingExist = true ) {
			return this.GetBuildingCosts(null, buildingId, level, isBuildingExist).Price.BoostPrice;
		}

		public ResourceArray GetBuildingCancelPrice( TileBuildingId buildingId, int level ) {
			// Refund or charge on cancel is only the level's own base price times
			// CancelMultiplier, never the sum over earlier levels.
			return this.GetBuildingEstimations(buildingId, level).Price.BasePrice * this._buildingEstimations.CancelMultiplier;
		}

		/// <summary>
		/// Sums the base prices of levels 1..level and scales the total by DestroyMultiplier. For
		/// example, base prices of 10, 20 and 30 with a multiplier of 0.5 give 30 at level 3. Level
		/// 0 gives an empty array scaled.
		/// </summary>
		public ResourceArray GetBuildingDestroyPrice( TileBuildingId buildingId, int level ) {
			ResourceArray price = new ResourceArray();
			for (int i = 0; i < level; i++) {
				price += this.GetBuildingEstimations(buildingId, i + 1).Price.BasePrice;
			}
			return price * this._buildingEstimations.DestroyMultiplier;
		}

		public int GetBuildingLimit( TileBuildingId buildingId, int level ) {
			return this.GetBuildingEstimations(buildingId, level).Limit;
		}

		/// <summary>
		/// Only garrisons report unit capacity; every other building returns 0 even if its table
		/// has a value.
		/// </summary>
		public int GetBuildingUnitCapacity( TileBuildingId buildingId, int level ) {
			if(buildingId == TileBuildingId.Garrison) {
				return this.GetBuildingEstimations(buildingId, level).UnitCapacity;
			}
			return 0;
		}

		/// <summary>
		/// levelSchem is an index into the level's Income array, and must be in range. The income
		/// is scaled by the Farming, Mining or Foresting bonus for farms, mines and sawmills, and
		/// by 1.0 for other buildings.
		/// </summary>
		public ResourceArray GetBuildingLevelIncomeSchema( IUserRealmInfo realmInfo, TileBuildingId buildingId, int level, int levelSchem ) {
			var buildingIncome = this.GetBuildingEstimations(buildingId, level).Income[levelSchem];
			var multiplier = GetBuildingIncomeMultiplayer(realmInfo, buildingId);
			return buildingIncome * multiplier;
		}

		public int GetBuildingStorageCapacity( TileBuildingId building, int level ) {
			return this.GetBuildingEstimations(building, level).StorageCapacity;
		}

		public int GetBuildingDamageRange(TileBuildingId buildingId, int level) {
			if(this.IsBuildingHaveDamageRange(buildingId)) {
				return this.GetBuildingEstimations(buildingId, level).BattleRadius;
			}
			return 0;
		}

		/// <summary>
		/// Only Watchtower and Palace report attack strength; Garrison and NeutralPalace have a
		/// range but return 0 damage here.
		/// </summary>
		public int GetBuildingDamage(TileBuildingId buildingId,int level) {
			if(buildingId == TileBuildingId.Watchtower || buildingId == TileBuildingId.Palace ) {
				return this.GetBuildingEstimations(buildingId, level).BattleStats[(int)BattleStatId.AttackStrength];
			}
			return 0;
		}

		/// <summary>
		/// MaxCountTable is indexed by palace level minus one. For example, palace level 2 reads
		/// entry 1. Level 0, a level beyond the table, or a missing table gives 0.
		/// </summary>
		public int GetMaxBuildingNumber(TileBuildingId buildingType, int palaceLevel) {
			TileBuildingTypeEstimations buildingTypeEstimation = this._buildingEstimations.TypeEstimations[(int)buildingType];
			if(buildingTypeEstimation.MaxCountTable != null && palaceLevel > 0 && palaceLevel <= buildingTypeEstimation.MaxCountTable.Length) {
				return buildingTypeEstimation.MaxCountTable[palaceLevel - 1];
			}
			return 0;
		}

		/// <summary>
		/// Looks for the first palace level above the current one that allows more buildings of
		/// this type. The current palace level must be strictly below the table length, so the last
		/// table level always returns false. For example, a table of [1,1,2] at palace level 1
		/// yields 3.
		/// </summary>
		public bool TryGetNearPalaceLevelToBuildMore(TileBuildingId buildingType, int palaceLevel,
		out int needPalaceLevel) {
			needPalaceLevel = -1;

			TileBuildingTypeEstimations buildingTypeEstimation = this._buildingEstimations.TypeEstimations[(int)buildingType];
			int palaceLevelIndex = palaceLevel - 1;
			if(buildingTypeEstimation.MaxCountTable != null && palaceLevel > 0 &&
			   palaceLevel < buildingTypeEstimation.MaxCountTable.Length) {

				int maxBuildingCountAtCurrentLevel = buildingTypeEstimation.MaxCountTable[palaceLevelIndex];

				// The scan starts at the current index, which can never exceed itself, so in
				// effect it starts at the next palace level; the returned needPalaceLevel is
				// 1-based.
				for (var i = palaceLevelIndex; i < GameConstants.GetMaxBuildingLevel(buildingType); i++) {
					if(buildingTypeEstimation.MaxCountTable[i] > maxBuildingCountAtCurrentLevel) {
						needPalaceLevel = i + 1;
						return true;
					}
				}

			}

			return false;
		}
        /// <summary>
        /// Gets the building level and income schema to collect resource
        /// </summary>
        /// <returns><c>true</c>, if building level to collect resource was tryed, <c>false</c> otherwise.</returns>
        /// <param name="buildingType">Building type.</param>
        /// <param name="resourceType">Resource type.</param>
        /// <param name="buildingLevel">Building level.</param>
        /// <param name="incomeSchema">Income schema.</param>
        public bool TryGetBuildingLevelToCollectResource( TileBuildingId buildingType, ResourceTypeId resourceType, out int buildingLevel, out int incomeSchema ) {
			// Both outputs stay -1 when no level of this building yields the resource.
			buildingLevel = -1;
			incomeSchema = -1;

			// Levels are scanned from 1 upward and schemas in order, so the result is the lowest
			// level and, within it, the first schema with non-zero income of the resource.
			for (int i = 1; i <= GameConstants.GetMaxBuildingLevel(buildingType); i++) {
				var buildingEstimations = this.GetBuildingEstimations(buildingType, i);
				var income = buildingEstimations.Income;
				for (int j = 0; j < income.Length; j++) {
					if(income[j][resourceType] != 0) {
						buildingLevel = i;
						incomeSchema = j;
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Out-of-range schema indexes and missing income tables give an empty ResourceArray
		/// instead of throwing.
		/// </summary>
		public ResourceArray GetIncomeSchemaForBuilding(TileBuildingId buildingType, int buildingLevel,
		                                                int incomeSchemaIndex) {
			var buildingEstimations = GetBuildingEstimations(buildingType, buildingLevel);
			var incomeSchema = buildingEstimations.Income;
			if(incomeSchema != null && incomeSchema.Length > incomeSchemaIndex) {
				return incomeSchema[incomeSchemaIndex];
			}
			return new ResourceArray();
		}
		#endregion buildings

		#region roads

		/// <summary>
		/// Road levels 0 to 9 can be raised, and the check uses the price of the next level. For
		/// example, level 9 checks the level-10 price, and level 10 is refused.
		/// </summary>
		public bool CanCreateOrUpgradeRoads( RealmStatistics stats, int level ) {
			return level >= 0 && level < 10 && stats.Resources.IsGreater(this.GetRoadsUpgradePrice(level + 1));
		}

		/// <summary>
		/// Converts a 1-based road level to a table index; levels 0 and 1 both read entry 0, and
		/// negative levels clamp to 0.
		/// </summary>
		public UpgradeCosts GetRoadsCosts( int level ) {
			level = Math.Max(0, level - 1);
			return this._roadsEstimations.LevelEstimations[level];
		}
		
		public ResourceArray GetRoadsUpgradePrice( int level ) {
			return this.GetRoadsCosts(level).Price.BasePrice;
		}

		public ResourceArray GetRoadsBoostPrice( int level ) {
			return this.GetRoadsCosts(level).Price.BoostPrice;
		}

		/// <summary>
		/// Sums the base prices of road levels 1..level and scales by DestroyMultiplier; level 0
		/// gives an empty array scaled.
		/// </summary>
		public ResourceArray GetRoadsDestroyPrice( int level ) {
			ResourceArray price = new ResourceArray();
			for (int i = 1; i <= level; i++) {
				price += this.GetRoadsCosts(i).Price.BasePrice;
			}
			return price * this._roadsEstimations.DestroyMultiplier;
		}

		/// <summary>
		/// Uses only the current level's base price times CancelMultiplier.
		/// </summary>
		public ResourceArray GetRoadsCancelPrice( int level ) {
			return this.GetRoadsCosts(level).Price.BasePrice * this._roadsEstimations.CancelMultiplier;
		}
		
		#endregion roads
		
		#region territory
		/// <summary>
		/// Speed is roadsLevel times the tile type's multiplier, divided by the Logistics bonus.
		/// For example, roads 3, tile multiplier 2 and Logistics 0.5 give 12.
		/// </summary>
		public int GetTileMoveSpeed( IUserRealmInfo realmInfo, TileInfo tile, int roadsLevel ) {
			int logisticsLevel = realmInfo.GetRealmUpgradeLevel(RealmUpgradeId.Logistics);
			float multiplier = this.GetRealmUpgradeBonusMultiplier(RealmUpgradeId.Logistics, logisticsLevel);
			// A non-positive bonus is replaced by 1 so the division below can never divide by zero
			// or flip the sign.
			multiplier = multiplier > 0 ? multiplier : 1;

			TileTypeEstimations tileMoveMultiplier = this._tileEstimations[(int)tile.Type];

			return MathRound((roadsLevel * tileMoveMultiplier.MoveSpeedMultiplier) / multiplier);
		}
		#endregion territory
		

		#region realm_upgrades
		/// <summary>
		/// Needs the level within the count of level entries for this upgrade at this building,
		/// resources above the price, and, for the Health upgrade only, at least one free builder.
		/// </summary>
		public bool CanStartRealmUpgrade( RealmUpgradeId realmUpgradeType, ITileBuilding building, RealmStatistics stats, int level ) {
			return level <= this.GetRealmMaxLevel(realmUpgradeType, building) && (realmUpgradeType != RealmUpgradeId.Health || stats.AvailableBuilders > 0) && stats.Resources.IsGreater(this.GetRealmUpgradePrice(realmUpgradeType, level));
		}

		/// <summary>
		/// The building filter is optional; with TileBuildingId.None the first upgrade entry of
		/// that type is used, whatever building it belongs to.
		/// </summary>
		public UpgradeCosts GetRealmUpgradeCosts( RealmUpgradeId realmUpgradeType, int level, TileBuildingId buildingId = TileBuildingId.None ) {
			RealmUpgradeLevelEstimations realmUpgradeData;
			return this.TryGetRealmUpgradeData(realmUpgradeType, level, out realmUpgradeData, buildingId) ? realmUpgradeData : this._defaultCosts;
		}

		/// <summary>
		/// Yields 1.0 when the level is 0 or no data exists, so callers can always multiply by the
		/// result.
		/// </summary>
		public float GetRealmUpgradeBonusMultiplier( RealmUpgradeId realmUpgradeType, int level ) {
			RealmUpgradeLevelEstimations realmUpgradeData;
			if(this.TryGetRealmUpgradeData(realmUpgradeType, level, out realmUpgradeData, TileBuildingId.None)) {
				return realmUpgradeData.BonusMultiplier;
			}
			return 1.0f;
		}

		/// <summary>
		/// Falls back to 10 when no data exists for this upgrade, level and building.
		/// </summary>
		public int GetRealmUpgradeMinBuildingLevel( RealmUpgradeId realmUpgradeType, TileBuildingId buildingId, int level ) {
			RealmUpgradeLevelEstimations realmUpgradeData;
			if(this.TryGetRealmUpgradeData(realmUpgradeType, level, out realmUpgradeData, buildingId)) {

				return realmUpgradeData.BuildingLevel;
			}
			return 10;
		}

		public ResourceArray GetRealmUpgradePrice( RealmUpgradeId realmUpgradeType, int level ) {
			return this.GetRealmUpgradeCosts(realmUpgradeType, level).Price.BasePrice;
		}

		public ResourceArray GetRealmUpgradeCancelPrice( RealmUpgradeId realmUpgradeType, int level ) {
			return this.GetRealmUpgradePrice(realmUpgradeType, level) * this._realmUpgradeEstimations.CancelMultiplier;
		}

		/// <summary>
		/// Collects every upgrade type whose entry names this building's type; a null building or
		/// missing upgrade list gives an empty array.
		/// </summary>
		public RealmUpgradeId[] GetRealmUpgradesForBuilding( ITileBuilding building ) {
			List<RealmUpgradeId> list = new List<RealmUpgradeId>();
			var upgrades = this._realmUpgradeEstimations.Upgrades;
			if(upgrades != null && building != null) {
				var type = building.Type;
				foreach (var item in upgrades) {
					if(item.Building == type) {
						list.Add(item.Type);
					}
				}
			}
			return list.ToArray();
		}

		public ResourceArray GetRealmUpgradeBoostPrice( RealmUpgradeId upgradeType, TileBuildingId buildingId, int level ) {
			return this.GetRealmUpgradeCosts(upgradeType, level, buildingId).Price.BoostPrice;
		}
		#endregion realm_upgrades
		
		#region market
		/// <summary>
		/// Reads only the Hexanite part of the reset-offers base price.
		/// </summary>
		public int GetMarketResetOffersHexanitePrice() {
			return this._marketEstimations.ResetOffersPrice.BasePrice[ResourceTypeId.Hexanite];
		}
		#endregion market
		
		#region battle
		/// <summary>
		/// Only the Health stat has realm upgrade values; any other stat, or a missing level, gives
		/// 0.
		/// </summary>
		public int GetRealmUpgradeBattleState( BattleStatId stat, RealmUpgradeId upgradeType, int level ) {
			RealmUpgradeLevelEstimations realmUpgradeData;
			if(stat == BattleStatId.Health && this.TryGetRealmUpgradeData(upgradeType, level, out realmUpgradeData, TileBuildingId.None)) {
				return realmUpgradeData.Health;
			}
			return 0;
		}

		/// <summary>
		/// Matches GetRealmUpgradeBattleState: the Health upgrade lists Health, and all others list
		/// nothing.
		/// </summary>
		public BattleStatId[] GetRealmUpgradeBattleStats( RealmUpgradeId upgradeType ) {
			if(upgradeType == RealmUpgradeId.Health) {
				return new BattleStatId[]{ BattleStatId.Health };
			}
			return new BattleStatId[0];
		}
		#endregion battle
		

		/// <summary>
		/// The time is the larger unit or hero multiplier, times the tile multiplier, times the
		/// larger basic speed, minus the road level. That result is scaled by Logistics, and never
		/// falls below 1.
		/// </summary>
		public int GetTimeToPassTile( IUserRealmInfo realmInfo, UnitTypeId slowestUnit, HeroInfo hero, TileInfo tile ) {
			int timeToPassTile = 0;
			var tileMoveMultiplier = this._tileEstimations[(int)tile.Type].MoveSpeedMultiplier;
			var roadsLevel = tile.RoadsLevel;
			var logisticsLevel = realmInfo.GetRealmUpgradeLevel(RealmUpgradeId.Logistics);
			float multiplier = this.GetRealmUpgradeBonusMultiplier(RealmUpgradeId.Logistics, logisticsLevel);
			int unitMoveMultiplier = 0;
			int heroMoveMultiplier = 0;
			var unitMoveSpeedBasic = 0;
			var heroMoveSpeedBasic = 0;

			if(slowestUnit != UnitTypeId.Undefined) {
				unitMoveMultiplier = this._unitEstimations.TypeEstimations[(int)slowestUnit].MoveSpeedMultiplier;
				unitMoveSpeedBasic = this._unitEstimations.BasicMoveSpeed;
			}

			if(hero != null) {
				heroMoveMultiplier = this._heroEstimations.TypeEstimations[(int)hero.Type].MoveSpeedMultiplier;
				heroMoveSpeedBasic = this._heroEstimations.BasicMoveSpeed;
			}

			// Taking the larger multiplier and larger basic speed makes the group move at the pace
			// of whichever of the hero and the slowest unit gives the longer time.
			var heroOrUnitMoveMultiplier = Math.Max(unitMoveMultiplier, heroMoveMultiplier);
			var moveSpeedBasic = Math.Max(unitMoveSpeedBasic, heroMoveSpeedBasic);
			// For example, multiplier 3, tile multiplier 2, basic speed 10 and roads 2 give
			// 3·2·10−2 = 58. With Logistics 0.9 that rounds to 52.
			timeToPassTile = (heroOrUnitMoveMultiplier * tileMoveMultiplier * moveSpeedBasic) - roadsLevel;


			// Unlike GetTileMoveSpeed, the Logistics bonus multiplies here, and a zero bonus is
			// not replaced, so it would produce 0 and then be lifted to 1.
			timeToPassTile = MathRound(timeToPassTile * multiplier);
			// A group with no units and no hero, or roads that outweigh the product, would give
			// zero or less; the floor of 1 keeps every tile costing time.
			timeToPassTile = timeToPassTile > 0 ? timeToPassTile : 1;
			return timeToPassTile;
		}

		/// <summary>
		/// Sums the time for every tile in the path, including the first. The first and last tiles
		/// count half. For example, three tiles of 10 each give 5+10+5 = 20, and a one-tile path
		/// gives 5.
		/// </summary>
		public int GetRouteEstimatedTime( IUserRealmInfo realmInfo, UnitGroup unitGroup, TileId[] path, TileMap map ) {
			double timeSpent = 0.0;
			var slowestUnit = this.GetSlowestUnitInGroup(unitGroup);

			for (int i = 0; i < path.Length; i++) {
				TileInfo info = map[path[i]];
				double timeToPassTile = this.GetTimeToPassTile(realmInfo, slowestUnit, unitGroup.Hero, info);
				// For a single-tile path both conditions hold, but the tile is halved only once.
				if(i == 0 || i == path.Length - 1) {
					// if moving from own realm or into a new tile
					// we need a halved penalty
					timeToPassTile /= 2;
				}
				timeSpent += timeToPassTile;
			}

			return MathRound(timeSpent);
		}

		/// <summary>
		/// Returns the unit type with the largest MoveSpeedMultiplier, which gives the longest time
		/// per tile. An empty group returns Undefined, and on a tie the first type seen is kept.
		/// </summary>
		public UnitTypeId GetSlowestUnitInGroup( UnitGroup unitGroup ) {
			int lowestVelocity = int.MinValue;
			UnitTypeId slowestUnit = UnitTypeId.Undefined;

			foreach (var unitType in unitGroup.UnitTypes) {
				int velocity = _unitEstimations.TypeEstimations[(int)unitType].MoveSpeedMultiplier;
				// Strictly greater, so on a tie the type met first stays selected.
				if(velocity > lowestVelocity) {
					slowestUnit = unitType;
					lowestVelocity = velocity;
				}
			}
			return slowestUnit;
		}

		[System.Obsolete]
		public int GetUnitMinBarracksLevel( UnitTypeId unitType ) {
			return 1;
		}

		/// <summary>
		/// Returns the unit type's own requirement array, or the shared empty array if the
		/// estimation or its list is null.
		/// </summary>
		public RequiredBuildingData[] GetUnitRequiredBuildings( UnitTypeId unitType ) {
			var typeEstimation = this._unitEstimations.TypeEstimations[(int)unitType];
			if(typeEstimation != null && typeEstimation.RequiredBuildings != null) {
				return typeEstimation.RequiredBuildings;
			}
			return _defaultRequiredBuildings;
		}

		/// <summary>
		/// Finds the first requirement the player does not meet. A requirement for the building's
		/// own type is checked against that building's level. Any other type must be met by some
		/// building of the player's at or above the required level. A null tileBuilding returns
		/// false.
		/// </summary>
		public bool TryGetMisingUnitRequiredBuilding( UnitTypeId unitType, ITileBuilding tileBuilding, int playerId, ITileBuildingCollection buildings, out RequiredBuildingData misingBuilding ) {
			misingBuilding = null;

			if(tileBuilding == null) {
				return false;
			}

			var unitRequiredBuildings = this.GetUnitRequiredBuildings(unitType);
			var tileBuildingType = tileBuilding.Type;

			// The loop stops as soon as misingBuilding is set, so only the first unmet requirement
			// is reported.
			for (int i = 0; i < unitRequiredBuildings.Length && misingBuilding == null; i++) {
				var rBuilding = unitRequiredBuildings[i];
				// Other building types are checked against the collection; the foreach itself
				// tests owner, type and level, so it does not depend on what the collection holds.
				if(rBuilding.Type != tileBuildingType) {
					var hasRequiredBuilding = false;
					buildings.GetBuildings(rBuilding.Type, playerId);
					foreach (ITileBuilding b in buildings) {
						if(b.UserId == playerId && b.Type == rBuilding.Type && b.Level >= rBuilding.Level) {
							hasRequiredBuilding = true;
							break;
						}
					}
					if(!hasRequiredBuilding) {
						misingBuilding = rBuilding;
					}
				} else if(tileBuilding.Level < rBuilding.Level) {
					misingBuilding = rBuilding;
				}
			}
			return misingBuilding != null;
		}
		
		/// <summary>
		/// unitLevel is 1-based and must be at least 1, since it indexes LevelEstimations at
		/// unitLevel - 1.
		/// </summary>
		public int GetUnitMinBlacksmithLevel( UnitTypeId unitType, int unitLevel ) {
			return this._unitEstimations.TypeEstimations[(int)unitType].LevelEstimations[unitLevel - 1].MinBlacksmithLevel;
		}

		public int GetUnitLimit( UnitTypeId unitType ) {
			return this._unitEstimations.TypeEstimations[(int)unitType].Limit;
		}

		/// <summary>
		/// Spawn level is 1-based and indexed directly, with no clamping; a missing type estimation
		/// gives the default costs.
		/// </summary>
		public UpgradeCosts GetUnitSpawnCosts( UnitTypeId unitType, int level = 1 ) {
			var typeEstimation = this._unitEstimations.TypeEstimations[(int)unitType];
			return typeEstimation != null ? typeEstimation.LevelEstimations[level - 1] : this._defaultCosts;
		}

		/// <summary>
		/// Upgrade level is clamped like road levels, so 0 and 1 both read entry 0; a missing
		/// upgrade table gives the default costs.
		/// </summary>
		public UpgradeCosts GetUnitUpgradeCosts( UnitTypeId unitType, int level = 0 ) {
			var typeEstimation = this._unitEstimations.TypeEstimations[(int)unitType];
			return typeEstimation != null && typeEstimation.UpgradeEstimations != null ? typeEstimation.UpgradeEstimations[Math.Max(0, level - 1)] : this._defaultCosts;
		}

		/// <summary>
		/// Undefined and Bandit are always refused before the table is read; other types use the
		/// table's EnabledForPlayer flag.
		/// </summary>
		public bool IsUnitEnabledForPlayer( UnitTypeId unitType ) {
			if(unitType == UnitTypeId.Undefined || unitType == UnitTypeId.Bandit) {
				return false;
			}
			return this._unitEstimations.TypeEstimations[(int)unitType].EnabledForPlayer;
		}

		public UnitTypeId[] GetUnitCanUpgrade() {
			return new UnitTypeId[]{
				UnitTypeId.Warrior,
				UnitTypeId.Archer,
				UnitTypeId.Wizard,
				UnitTypeId.Cavalry
			};
		}

		/// <summary>
		/// Indexes the result of GetUnitStats, which is null for level 0 or a missing estimation,
		/// so callers need a valid type and level.
		/// </summary>
		public int GetUnitStat( BattleStatId stat, UnitTypeId unitType, int level = 1 ) {
			return this.GetUnitStats(unitType, level)[stat];
		}

		/// <summary>
		/// Holds one stat row per building level, built by CalculateBuildingStats; index 0 is level
		/// 1.
		/// </summary>
		public struct BuildingLevelStats {
			public GameRules.BuildingStat[][] BuildingStats { get; set; }

			/// <summary>
			/// Levels 0 and 1 both map to index 0; levels above the row count are not clamped.
			/// </summary>
			public GameRules.BuildingStat[] GetBuildingStatsForLevel( int level ) {
				int index = Math.Max(level - 1, 0);
				return this.BuildingStats[index];
			}
		}

		/// <summary>
		/// Copies the level's stats into a new BattleStats, so callers can change it without
		/// touching the table; it returns null for level 0 or below or a missing type.
		/// </summary>
		public BattleStats GetUnitStats( UnitTypeId unitType, int level = 1 ) {
			UnitTypeEstimations typeEstimation = this._unitEstimations.TypeEstimations[(int)unitType];
			if(typeEstimation != null && level > 0) {
				var battleStats = new BattleStats();
				battleStats.Sync(typeEstimation.LevelEstimations[level - 1].Stats);
				return battleStats;
			}
			return null;
		}

		/// <summary>
		/// Fixed caps that do not come from the estimations: 10 for the four upgradable combat
		/// types, 1 for Spy, and 0 for everything else.
		/// </summary>
		public int GetUnitMaxLevel( UnitTypeId unitType ) {
			switch(unitType) {
				case UnitTypeId.Warrior:
				case UnitTypeId.Archer:
				case UnitTypeId.Wizard:
				case UnitTypeId.Cavalry: {
						return 10;
					}
				case UnitTypeId.Spy: {
						return 1;
					}
				default: {
						return 0;
					}
			}
		}

		/// <summary>
		/// Max level is the number of level entries in the first upgrade entry matching both the
		/// upgrade type and the building's type; with no match it is 0.
		/// </summary>
		public int GetRealmMaxLevel( RealmUpgradeId realmUpgradeId, ITileBuilding realmCapital ) {
			for (int i = 0; i < this._realmUpgradeEstimations.Upgrades.Length; i++) {
				RealmUpgradeTypeEstimations realmUpgradeTypeEstimations = this._realmUpgradeEstimations.Upgrades[i];
				if(realmUpgradeTypeEstimations != null && realmUpgradeTypeEstimations.Type == realmUpgradeId && realmUpgradeTypeEstimations.Building == realmCapital.Type && realmUpgradeTypeEstimations.LevelEstimations != null) {
					return realmUpgradeTypeEstimations.LevelEstimations.Length;
				}
			}
			return 0;
		}

		public ResourceArray GetUnitSpawnPrice( UnitTypeId unitType, int level = 1 ) {
			return this.GetUnitSpawnCosts(unitType, level).Price.BasePrice;
		}

		public ResourceArray GetUnitSpawnBoostPrice( UnitTypeId unitType, int level = 1 ) {
			// The level passed in is replaced by the current player's level for this unit type,
			// read through GameInfo.Instance.
			level = GameInfo.Instance.Player.Realm.GetUnitTypeLevel(unitType);
			return this.GetUnitSpawnCosts(unitType, level).Price.BoostPrice;
		}

		/// <summary>
		/// Uses the level-1 spawn price times the unit CancelMultiplier.
		/// </summary>
		public ResourceArray GetUnitSpawnCancelPrice( UnitTypeId unitType ) {
			return this.GetUnitSpawnPrice(unitType) * this._unitEstimations.CancelMultiplier;
		}

		public ResourceArray GetUnitUpgradePrice( UnitTypeId unitType, int level = 0 ) {
			return this.GetUnitUpgradeCosts(unitType, level).Price.BasePrice;
		}

		public ResourceArray GetUnitUpgradeBoostPrice( UnitTypeId unitType, int level = 0 ) {
			return this.GetUnitUpgradeCosts(unitType, level).Price.BoostPrice;
		}

		public ResourceArray GetUnitUpgradeCancelPrice( UnitTypeId unitType ) {
			return this.GetUnitUpgradePrice(unitType) * this._unitEstimations.CancelMultiplier;
		}

		/// <summary>
		/// The refund is based on the store item's own price times the hero CancelMultiplier.
		/// </summary>
		public ResourceArray GetHeroSpawnCancelPrice( HeroStoreItem storeItem ) {
			var heroTypeEstimation = this._heroEstimations.TypeEstimations[(int)storeItem.Type];
			return storeItem.Price * this._heroEstimations.CancelMultiplier;
		}

		public int GetHeroLimit( HeroTypeId heroType ) {
			return this._heroEstimations.TypeEstimations[(int)heroType].Limit;
		}

		/// <summary>
		/// Uses the first catalog entry of this hero type; it returns 0 when the type is not listed
		/// or the catalog is null.
		/// </summary>
		public int GetHeroMinAltarLevel( HeroTypeId heroType ) {
			if(this._heroEstimations.CatalogEstimations != null) {
				foreach (var entry in this._heroEstimations.CatalogEstimations) {
					if(entry.Type == heroType) {
						return entry.MinAltarLevel;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Takes the boost price of the first catalog entry for this hero type; the level argument
		/// is not used, and an unlisted type gives an empty ResourceArray.
		/// </summary>
		public ResourceArray GetHeroSpawnBoostPrise( HeroTypeId heroType, int level = 1 ) {
			var heroCatalogItem = _heroEstimations.CatalogEstimations;
			for (int i = 0; i < heroCatalogItem.Length; i++) {
				var heroTypeId = heroCatalogItem[i];
				if(heroTypeId.Type == heroType) {
					return heroTypeId.Price.BoostPrice;
				}
			}
			return new ResourceArray();
		}

		public int GetHeroStat( BattleStatId stat, HeroTypeId heroType, int level = 1 ) {
			return this.GetHeroBattleStats(heroType, level)[stat];
		}

		/// <summary>
		/// Returns empty BattleStats when the hero type is not in the catalog, so GetHeroStat then
		/// reads from an empty set.
		/// </summary>
		public BattleStats GetHeroBattleStats( HeroTypeId heroType, int level = 1 ) {
			var battleStats = new BattleStats();
			var heroCatalogItem = _heroEstimations.CatalogEstimations;
			for (int i = 0; i < heroCatalogItem.Length; i++) {
				var heroTypeId = heroCatalogItem[i];
				if(heroTypeId.Type == heroType) {
					battleStats.Sync(heroTypeId.Stats);
					break;
				}
			}
			return battleStats;
		}
		
		/// <summary>
		/// Compares ids with string Equals, which is an exact ordinal match; it returns null when
		/// no worker matches.
		/// </summary>
		public InternalStoreWorkerInfo GetInternalWorkerStoreItem(string itemId) {
			foreach (var item in this._internalStoreWorkerEstimations.Workers) {
				if(item.Id.Equals(itemId)) {
					return item;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Returns null when there are no workers; otherwise it returns the worker with the largest
		/// Time.
		/// </summary>
		public InternalStoreWorkerInfo GetInternalWorkerStoreItemWithMaxActiveTime() {
			InternalStoreWorkerInfo workerInfo = null;
			if(this._internalStoreWorkerEstimations.Workers.Length > 0) {
				workerInfo = this._internalStoreWorkerEstimations.Workers[0];
				for (int i = 0; i < this._internalStoreWorkerEstimations.Workers.Length; i++) {
					// Uses >=, so among workers with equal maximum Time the last one wins.
					if(this._internalStoreWorkerEstimations.Workers[i].Time >= workerInfo.Time) {
						workerInfo = this._internalStoreWorkerEstimations.Workers[i];
					}
				}
			}
			
			return workerInfo;
		}

		/// <summary>
		/// A group is shown only if it is non-empty and not a non-bandit group sitting in a
		/// garrison. It must also stand on a friendly or neutral tile, or be in a started battle
		/// involving the player. The last option is an owned Spy on an adjacent tile while the
		/// SeeArmyOnNeighborTiles upgrade is active.
		/// </summary>
		public bool IsGroupVisibleOnTile( GameInfo gameInfo, UnitGroup group ) {
			if(group == null || group.IsDisposed) {
				return false;
			}
			TileInfo tile = gameInfo.Map.GetValue(group.Position);
			if(tile == null) {
				return false;
			}
			IUserInfo currentUser = gameInfo.Player;
			int userId = currentUser.Id;
			bool isGroupEmpty = group.IsEmpty;
			var relation = gameInfo.Users.GetRelation(tile.UserId);
			// Bandit groups stay visible even when their status is InGarrison.
			bool isGroupVisibleInGarrison = group.Status == UnitStatusId.InGarrison && !group.IsBandits;
			bool isFriendlyTile = relation == UserRelationTypeId.Player || relation == UserRelationTypeId.Ally;
			bool isFighting = group.IsTaskAssigned && group.Task.Type == UnitTaskTypeId.Attack;
			UnitBattle unitBattle = group.Task as UnitBattle;
			bool isPreparationEnded = unitBattle != null && unitBattle.PreparationEnded;
			// A battle counts as started only once preparation has ended and the player owns
			// either the attacking group or the target group.
			bool isBattleStarted = isFighting && isPreparationEnded && ((unitBattle.Group != null && unitBattle.Group.UserId == userId) || (unitBattle.TargetGroup != null && unitBattle.TargetGroup.UserId == userId));
			// The Spy check below is used only when this upgrade has at least level 1.
			bool canViewEnemyNearby = currentUser.Realm.GetRealmUpgradeLevel(RealmUpgradeId.SeeArmyOnNeighborTiles) > 0;

			return !isGroupEmpty && !isGroupVisibleInGarrison && (isFriendlyTile || tile.IsNetural || isBattleStarted || (canViewEnemyNearby && IsUserUnitNear(group.Position, userId, UnitTypeId.Spy, gameInfo.UnitManager.Groups)));
		}

		/// <summary>
		/// Scores each unit type as its order plus 100 times its level, so a higher level outranks
		/// any order below 100. With no realm info every level counts as 1. An empty group returns
		/// Undefined.
		/// </summary>
		public UnitTypeId GetTheCoolestUnitInGroup( IUserRealmInfo userInfo, UnitGroup group ) {
			UnitTypeId returnValue = UnitTypeId.Undefined;
			int greaterCoolness = 0;
			foreach (var unitType in group.UnitTypes) {
				int unitLevel = userInfo != null ? userInfo.GetUnitTypeLevel(unitType) : 1;
				int unitCoolnessOrder = this._unitCoolnessOrder[(int)unitType] + unitLevel * 100;
				// Strictly greater, so the first type reaching the top score is kept; scores of 0
				// or less are never chosen.
				if(unitCoolnessOrder > greaterCoolness) {
					greaterCoolness = unitCoolnessOrder;
					returnValue = unitType;
				}
			}
			return returnValue;
		}

		/// <summary>
		/// Returns the tile type's deposit array as stored in the estimations, which may be null.
		/// </summary>
		public ResourceTypeId[] GetTileDeposits( TileTypeId tileType ) {
			return this._tileEstimations[(int)tileType].Resources;
		}

		/// <summary>
		/// Palaces and capital tiles are always refused. The test uses the income of the building's
		/// max level. A building with no income may go on any tile. Otherwise the tile must have a
		/// deposit of a resource the building produces with a non-zero amount.
		/// </summary>
		public bool CanCreateBuildingOnTile( TileBuildingId buildingType, TileInfo tile ) {
			if(buildingType == TileBuildingId.Palace || tile.IsCapital) {
				return false;
			}

			TileTypeId tileType = tile.Type;
			ResourceTypeId[] deposits = this.GetTileDeposits(tileType);

			var maxLevel = GameConstants.GetMaxBuildingLevel(buildingType);
			// Max-level income is used because it lists every resource the building can ever
			// produce.
			ResourceArray[] income = this.GetBuildingEstimations(buildingType, maxLevel).Income;
			var isBuildingHasNoIncome = true;
			// A missing or empty income table means no production, so placement is allowed.
			if(income == null || income.Length == 0) {
				return true;
			}

			for (int i = 0; i < income.Length; i++) {
				ResourceArray islvel = income[i];
				// Stays true only while every schema is empty; a non-empty schema with no matching
				// deposit leads to false at the end.
				isBuildingHasNoIncome &= islvel.IsEmpty;
				
				for (int j = 0; j < islvel.Count; j++) {
					ResourceTypeId resourceType = islvel[j].Type;
					if(islvel[j].Value != 0 && deposits != null) {
						for (int k = 0; k < deposits.Length; k++) {
							if(resourceType == deposits[k]) {
								return true;
							}
						}
					}
				}
			}

			// Reached when no produced resource matched a deposit; it is true only if all schemas
			// were empty.
			return isBuildingHasNoIncome;
		}

		/// <summary>
		/// Returns the cached stat row for this level with income values scaled by the realm's
		/// production bonus. Building None, level 0 or below, and levels above max give an empty
		/// array.
		/// </summary>
		public BuildingStat[] GetBuildingStats( IUserRealmInfo realmInfo, TileBuildingId buildingId, int level ) {
			if(buildingId == TileBuildingId.None || level <= 0 || level > GameConstants.GetMaxBuildingLevel(buildingId)) {
				return new BuildingStat[0];
			}

			// The cached row is cloned; BuildingStat is a struct, so scaling the copy leaves
			// _buildingLevelStats unchanged.
			var stats		= (BuildingStat[])this._buildingLevelStats[(int)buildingId].GetBuildingStatsForLevel(level).Clone();
			var multiplier	= this.GetBuildingIncomeMultiplayer(realmInfo, buildingId);

			for (var i = 0; i < stats.Length; ++i) {
				var buildingStat = stats[i];
				if(buildingStat.ResourceStat.Stat == TileBuildingStatId.Income) {
					buildingStat.Value = MathRound(buildingStat.Value * multiplier);
				}
				// The struct was copied into buildingStat, so the changed copy has to be written
				// back into the array.
				stats[i] = buildingStat;
			}
			
			return stats;
		}

		/// <summary>
		/// Level 0 or below is refused. Outside the Tutorial2 world, each resource held must reach
		/// a share of this level's income, and the share depends on the level. For example, at
		/// level 1 with income 200 the share is 0.05, so a value of 9 is below the minimum of 10.
		/// Finally the resources must not be empty.
		/// </summary>
		public bool IsResourcesEnoughToCollectStorage(ITileBuilding building, ResourceArray resources) {
			var level = building.Level;
			if(level <= 0) {
				return false;
			}

			// The minimum check runs when the world type is anything other than Tutorial2.
			var inTutorial = GameInfo.Instance.World.Type != WorldTypeId.Tutorial2;
			if(inTutorial) {
				float limitMul = 1;
				ResourceArray buildingLevelIncome = this.GetBuildingEstimations(building.Type, level).Income[(int)building.IncomeSchemaIndex];
				if(level == 1) {
					limitMul = 0.05f;
				} else if(level == 2) {
					limitMul = 0.041f;
				} else if(level == 3 || level == 6) {
					limitMul = 0.044f;
				} else if(level == 4 || level > 7) {
					limitMul = 0.042f;
				} else if(level == 5) {
					limitMul = 0.045f;
				} else if(level == 7) {
					limitMul = 0.043f;
				}

				// A single resource below its minimum refuses collection; resources with no income
				// in the schema have a minimum of 0.
				for (int i = 0; i < resources.Count; ++i) {
					ResourceValue resource = resources[i];
					int currentResourceValue = resource.Value;
					float minValue	= buildingLevelIncome[resource.Type] * limitMul;
					if(currentResourceValue < minValue) {
						return false;
					}
				}
			}

			// Also returns false for an empty resource set, even after the minimum checks pass.
			return !resources.IsEmpty;
		}

		/// <summary>
		/// Rates are a table with one row per offered resource, and each row is indexed by the
		/// wanted resource. A missing table, row or entry gives the default rate.
		/// </summary>
		public MarketResourceExchangeRate GetTradeData( ResourceTypeId myResource, ResourceTypeId targetResource ) {
			MarketResourceExchangeRate[] tradeValues;
			if(this._marketEstimations != null && this._marketEstimations.Resources != null && this._marketEstimations.Resources.Length > 0) {
				tradeValues = this._marketEstimations.Resources[(int)myResource]?.TradeValues;
				if(tradeValues != null && tradeValues.Length > 0) {
					return tradeValues[(int)targetResource] ?? this._defaultTradeDataExchangeRate;
				}
			}
			return this._defaultTradeDataExchangeRate;
		}

		/// <summary>
		/// The limit is the palace-level quadratic plus 7 per neutral capital. For example, with
		/// A=1, B=0 and C=5, palace level 2 gives 9, and two neutral capitals raise it to 23.
		/// Without a capital tile only the neutral capital part counts.
		/// </summary>
		public int GetRealmSizeLimit( TileMap map ) {
			int limit = 0;
			if(map.CapitalTile != null) {
				limit = this.GetRealmSizeLimit(map.CapitalTile.Building != null ? map.CapitalTile.Building.Level : 0);
			}
			// Neutral capitals count even when the map has no capital tile.
			limit += map.Player.Realm.NeutralCapitals.Length * RealmSizeIncrementPerNeutralPalace;
			return limit;
		}

		/// <summary>
		/// Evaluates the user realm-size quadratic at this palace level; a missing table gives 0,
		/// and it also feeds the palace RealmSize stat.
		/// </summary>
		public int GetRealmSizeLimit(int palaceLevel) {
			SqrEstimations realmSizeEstimations = this._userEstimations.RealmSizeEstimations;
			if(realmSizeEstimations != null) {
				return CalculateSqrEstim(realmSizeEstimations, palaceLevel);
			}
			return 0;
		}

		public int GetFbLoginResourcesOnHexanite() {
			return this._userEstimations.FbLoginResources.Boosters;
		}

		/// <summary>
		/// Capture is allowed only while the current realm size is strictly below the limit.
		/// </summary>
		public bool CanTileBeCaptured( TileMap map, RealmStatistics realmStatistics ) {
			int realmSize = realmStatistics.RealmSize;
			int realmMaxSize = this.GetRealmSizeLimit(map);
			return realmSize < realmMaxSize;
		}

		/// <summary>
		/// The group needs a hero, no assigned task, and room in the realm. The target tile must be
		/// unowned. Every owned neighbour must share one ParentTileId, and at least one of them
		/// must belong to the group's owner.
		/// </summary>
		public bool CanTileBeCapturedByGroup( UnitGroup @group, TileId tilePosition, TileMap map, RealmStatistics realmStatistics ) {
			TileInfo tile;
			if(@group != null && map.TryGetValue(tilePosition, out tile)) {
				var isHeroNearUnits = @group.Hero != null;
				var realmSizeCheck = CanTileBeCaptured(map, realmStatistics);
				var isEmptyTile = tile.UserId == 0;
				var isFrontier = false;
				// The filter keeps only owned neighbours and, as a side effect, sets isFrontier
				// when one belongs to the group's user, so isFrontier is valid only after this
				// call.
				List<TileInfo> neighborTiles = map.GetNeighborTiles(tilePosition, delegate( TileInfo i ) {
					if(i.UserId != 0) {
						if(i.UserId == group.UserId) {	//Is my realm?
							isFrontier = true;
						}
						return true;
					}
					return false;
				});

				// With no owned neighbours this is false, so the tile must touch the owner's
				// realm.
				var isOneFrontier = neighborTiles.Count > 0 && isFrontier;	//Only one frontier.
				// Each neighbour is compared with the one before it, so any change of ParentTileId
				// means more than one frontier; with 0 or 1 neighbours nothing is compared.
				for (int i = Math.Min(1, neighborTiles.Count); i < neighborTiles.Count; i++) {
					if(neighborTiles[i].ParentTileId != neighborTiles[i - 1].ParentTileId) {
						isOneFrontier = false;
						break;
					}
				}
				var groupAvailable = !@group.IsTaskAssigned;

				return realmSizeCheck
					   && groupAvailable
					   && isHeroNearUnits
					   && isEmptyTile
					   && isOneFrontier;
			}
			return false;
		}

		/// <summary>
		/// A tile is blocked when any group on it is visible to the player, and otherwise follows
		/// the tile's own IsPassable; a null tile is not passable.
		/// </summary>
		public bool IsTilePassable( GameInfo gameInfo, TileInfo tile ) {
			if(tile != null) {
				ReadOnlyList<UnitGroup> groups = gameInfo.UnitManager.Groups.Select(tile.Position);
				for (int i = 0; i < groups.Count; i++) {
					UnitGroup group = groups[i];
					if(this.IsGroupVisibleOnTile(gameInfo, group)) {
						return false;
					}
				}
				return tile.IsPassable;
			}
			return false;
		}

		/// <summary>
		/// Only the current player's hero group may found a realm, only while the player is
		/// choosing a realm location, and only on a valid empty spot.
		/// </summary>
		public bool CanGroupCreateRealm( GameInfo gameInfo, UnitGroup group ) {
			IUserInfo currentUser = gameInfo.Player;
			return currentUser.State == UserStateId.WorldInitRealmLocation && group.UserId == currentUser.Id && group.Hero != null && this.IsEmptyRealmLocation(gameInfo, group.Position, group.UserId);
		}
				
		/// <summary>
		/// Checks the centre tile, its 6 neighbours, and for each neighbour i the tiles reached
		/// from it in directions i and (i+1) mod 6. Each tile is judged by its distance from the
		/// centre in IsValidRealmTile. Any failure returns false at once.
		/// </summary>
		public bool IsEmptyRealmLocation( GameInfo gameInfo, TileId tileId, int userId ) {
			if(!this.IsValidRealmTile(gameInfo, tileId, tileId, userId)) {
				return false;
			}
			for (int i = 0; i < 6; i++) {
				TileId tileNeighborId = TileHelpers.GetTileNeighborId(tileId, i);
				if(!this.IsValidRealmTile(gameInfo, tileId, tileNeighborId, userId)) {
					return false;
				}
				// j takes i and i+1, and the modulo wraps direction 6 back to 0.
				for (int j = i; j < i + 2; j++) {
					TileId tileNeighborId2 = TileHelpers.GetTileNeighborId(tileNeighborId, j % 6);
					if(!this.IsValidRealmTile(gameInfo, tileId, tileNeighborId2, userId)) {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Rules depend on distance from the centre. Distance 0 needs the player's hero group on a
		/// passable, neutral tile without a bonus chest. Distance 1 needs a tile passable for
		/// groups, neutral and without a chest. Distance 2 needs no group, a neutral tile and no
		/// chest. Farther tiles always pass, and tiles missing from the map always fail.
		/// </summary>
		public bool IsValidRealmTile( GameInfo gameInfo, TileId centerTileId, TileId tileId, int userId ) {
			var distance = TileHelpers.GetTileDistance(centerTileId, tileId);
			TileInfo tile;
			if(!gameInfo.Map.TryGetValue(tileId, out tile)) {
				return false;
			}
			UnitGroup group = gameInfo.UnitManager.Groups.SelectOne(tileId);
			// Holds true when the tile has no bonus chest, which each distance rule requires.
			var hasBonusChest = tile.BonusChest == null;
			switch(distance) {
				case 0: {
					return group != null
						&& group.UserId == userId
						&& group.Hero != null
						&& tile.IsPassable
						&& tile.IsNetural
						&& hasBonusChest;
				}
				case 1: {
					return this.IsTilePassable(gameInfo, tile) && tile.IsNetural && hasBonusChest;
				}
				case 2: {
					return group == null
						&& tile.IsNetural
						&& hasBonusChest;
				}
				default: {
					return true;
				}
			}
		}

		/// <summary>
		/// Looks only at the 6 neighbouring tiles, not at the position itself, and only at the one
		/// group SelectOne returns for each tile.
		/// </summary>
		public bool IsUserUnitNear( TileId position, int userId, UnitTypeId unitType, UnitGroupManager groups ) {
			for (int i = 0; i < 6; i++) {
				TileId tileNeighborId = TileHelpers.GetTileNeighborId(position, i);
				UnitGroup group = groups.SelectOne(tileNeighborId);
				if(group != null && group.UserId == userId && group.ContainsUnit(unitType)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Details show for the player's own groups, or for others when the SeeOtherArmyDetails
		/// upgrade is active and the player's Spy is on an adjacent tile; a null group shows
		/// nothing.
		/// </summary>
		public bool CanSeeArmyDetails( UnitGroup group, GameInfo gameInfo ) {
			if(group != null) {
				IUserInfo currentUser = gameInfo.Player;
				var isFriend = group.UserId == currentUser.Id;
				var hasCanView = currentUser.Realm.GetRealmUpgradeLevel(RealmUpgradeId.SeeOtherArmyDetails) > 0;

				return isFriend || (hasCanView && IsUserUnitNear(group.Position, currentUser.Id, UnitTypeId.Spy, gameInfo.UnitManager.Groups));
			}
			return false;
		}

		/// <summary>
		/// Every resource except Hexanite and Physical counts as a storage resource.
		/// </summary>
		public bool IsStorageResource( ResourceTypeId resource ) {
			return resource != ResourceTypeId.Hexanite && resource != ResourceTypeId.Physical;
		}

		/// <summary>
		/// Owned tiles can be attacked when the user collection allows attacking their owner.
		/// Neutral tiles can be attacked only if they hold a NeutralCamp. A null tile cannot be
		/// attacked.
		/// </summary>
		public bool CanTileBeAttacked( IUserInfoCollection users, TileInfo tileInfo ) {
			if(tileInfo != null) {
				return (users.CanAttack(tileInfo.UserId) && !tileInfo.IsNetural) || (tileInfo.IsNetural && tileInfo.BuildingType == TileBuildingId.NeutralCamp);
			}
			return false;
		}

		/// <summary>
		/// Turns the hero's multiplier into a display value: (10 − multiplier) · 2. For example,
		/// multiplier 3 gives 14, so slower heroes get lower values.
		/// </summary>
		public int GetHeroMoveSpeedValue( HeroTypeId heroType ) {
			var moveSpeedHeroLevel = _heroEstimations.TypeEstimations[(int)heroType].MoveSpeedMultiplier;
			return (10 - moveSpeedHeroLevel) * 2;
		}

		/// <summary>
		/// Conditional("DEBUG") removes calls to this method from builds without the DEBUG symbol.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		private void CheckBuildingLevel( int level, TileBuildingId buildingId ) {
			if(level < 0 || level > GameConstants.GetMaxBuildingLevel(buildingId)) {
				throw new ArgumentOutOfRangeException("level", string.Format("Building level {0} is out of range [{1},{2}].", level, 0, GameConstants.GetMaxBuildingLevel(buildingId)));
			}
		}

		/// <summary>
		/// Roads use the fixed range 0..10, matching CanCreateOrUpgradeRoads.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		private void CheckRoadsLevel( int level ) {
			if(level < 0 || level > 10) {
				throw new ArgumentOutOfRangeException("level", string.Format("Roads level {0} is out of range [{1},{2}].", level, 0, 10));
			}
		}

		/// <summary>
		/// Builds the list of stat kinds a building shows, in display order; CalculateBuildingStats
		/// fills values in the same order. A resource listed in several income schemas yields
		/// several Income entries.
		/// </summary>
		private ResourceStat[] GetBuildingStats( TileBuildingId buildingId, int level ) {
			var buildingEstimations = this.GetBuildingEstimations(buildingId, level);
			// Storage buildings always show the storage stat; any building with at least one
			// income value gets it too.
			var checkMark = buildingId == TileBuildingId.Storage;
			var list = new List<ResourceStat>();

			if(buildingEstimations.Income != null) {
				for (int i = 0; i < buildingEstimations.Income.Length; i++) {
					ResourceArray rArray = buildingEstimations.Income[i];
					for (int j = 0; j < rArray.Count; j++) {
						ResourceValue resourceValue = rArray[j];
						list.Add(new ResourceStat {
							Stat = TileBuildingStatId.Income,
							Resource = resourceValue.Type
						});
						checkMark = true;
					}
				}
			}

			if(checkMark) {
				list.Add(new ResourceStat {
					Stat = TileBuildingStatId.Storage
				});
			}

			if(buildingEstimations.Limit > 0) {
				list.Add(new ResourceStat {
					Stat = TileBuildingStatId.Limit
				});
			}

			// Health appears only when the level's battle stats give it a positive value.
			if(buildingEstimations.BattleStats[(int)BattleStatId.Health] > 0) {
				list.Add(new ResourceStat {
					Stat = TileBuildingStatId.Health
				});
			}

			if(buildingId == TileBuildingId.Garrison) {
				list.Add(new ResourceStat {
					Stat = TileBuildingStatId.UnitCapacity
				});

				list.Add(new ResourceStat {
					Stat = TileBuildingStatId.DamageRadius
				});
			}

			if(buildingId == TileBuildingId.Watchtower) {
				list.Add(new ResourceStat {
					Stat = TileBuildingStatId.Damage
				});

				list.Add(new ResourceStat {
					Stat = TileBuildingStatId.DamageRadius
				});
			}

			if(buildingId == TileBuildingId.Embassy) {
				list.Add(new ResourceStat {
					Stat = TileBuildingStatId.DamageRadius
				});
			}

			if(buildingId == TileBuildingId.Palace) {
				list.Add(new ResourceStat {
					Stat = TileBuildingStatId.RealmSize
				});

				list.Add(new ResourceStat {
					Stat = TileBuildingStatId.Damage
				});
			}

			return list.ToArray();
		}

		/// <summary>
		/// Clamps the level to the type's max, then converts it to a 0-based index. For example,
		/// with max 10, level 12 reads index 9, and levels 0 and 1 both read index 0.
		/// </summary>
		private TileBuildingLevelEstimations GetBuildingEstimations(TileBuildingId buildingId, int normalizeLevel) {
			byte maxLevel = GameConstants.GetMaxBuildingLevel(buildingId);
			if(normalizeLevel >= maxLevel) {
				normalizeLevel = maxLevel;
			}
			normalizeLevel = Math.Max(0, normalizeLevel - 1);
			return this._buildingEstimations.TypeEstimations[(int)buildingId].LevelEstimations[normalizeLevel];
		}

		/// <summary>
		/// Fills each stat kind from GetBuildingStats with its value for this level, using the same
		/// estimations row and the public per-stat helpers.
		/// </summary>
		private BuildingStat[] CalculateBuildingStats( TileBuildingId buildingId, int level ) {
			var resources = this.GetBuildingStats(buildingId, level);
			var buildingStats = new BuildingStat[resources.Length];
			int value = 0;
			
			var buildingEstimations = this.GetBuildingEstimations(buildingId, level);

			for (int i = 0; i < resources.Length; i++) {
				var resourceStat = resources[i];
				var buildingStat = new BuildingStat();
				buildingStat.ResourceStat = resourceStat;
				switch(resourceStat.Stat) {
					case TileBuildingStatId.Storage: {
							value = buildingEstimations.StorageCapacity;
							break;
						}
					// Takes the amount from the first schema that gives this resource a non-zero
					// income.
					case TileBuildingStatId.Income: {
							if(buildingEstimations.Income != null) {
								for (int j = 0; j < buildingEstimations.Income.Length; j++) {
									var islvel = buildingEstimations.Income[j];
									if(islvel[resourceStat.Resource] != 0) {
										value = islvel[resourceStat.Resource];
										break;
									}
								}
							}
							break;
						}
					case TileBuildingStatId.Limit: {
							value = buildingEstimations.Limit;
							break;
						}
					case TileBuildingStatId.Health: {
							value = buildingEstimations.BattleStats[(int)BattleStatId.Health];
							break;
						}
					case TileBuildingStatId.UnitCapacity: {
							value = this.GetBuildingUnitCapacity(buildingId, level);
							break;
						}
					case TileBuildingStatId.DamageRadius: {
							value = this.GetBuildingDamageRange(buildingId, level);
							break;
						}
					case TileBuildingStatId.Damage: {
							value = this.GetBuildingDamage(buildingId, level);
							break;
						}
					case TileBuildingStatId.RealmSize: {
							value = this.GetRealmSizeLimit(level);
							break;
						}
				}
				buildingStat.Value = value;
				buildingStats[i] = buildingStat;
			}
			return buildingStats;
		}

		/// <summary>
		/// Only Farm, Mine and Sawmill are tied to an upgrade (Farming, Mining, Foresting). Other
		/// buildings return 1.0 without touching realmInfo, but these three need a non-null
		/// realmInfo.
		/// </summary>
		private float GetBuildingIncomeMultiplayer( IUserRealmInfo realmInfo, TileBuildingId buildingId ) {
			RealmUpgradeId realmUpgradeType;
			switch(buildingId) {
				case TileBuildingId.Farm: {
						realmUpgradeType = RealmUpgradeId.Farming;
						break;
					}
				case TileBuildingId.Mine: {
						realmUpgradeType = RealmUpgradeId.Mining;
						break;
					}
				case TileBuildingId.Sawmill: {
						realmUpgradeType = RealmUpgradeId.Foresting;
						break;
					}
				default: {
						return 1.0f;
					}
			}
			var level = realmInfo.GetRealmUpgradeLevel(realmUpgradeType);
			return this.GetRealmUpgradeBonusMultiplier(realmUpgradeType, level);
		}

		/// <summary>
		/// Precomputes a stat row for every level of every building type that has estimations, so
		/// GetBuildingStats only clones and scales.
		/// </summary>
		private void InitializeBuildingLevelsStats() {
			foreach (TileBuildingId buildingId in Enum.GetValues(typeof(TileBuildingId))) {
				if(this._buildingEstimations.TypeEstimations[(int)buildingId] != null) {
					var buildingLevelStats = new BuildingLevelStats();
					// One row per level from 1 to the type's max, so row index is level − 1,
					// matching GetBuildingStatsForLevel.
					buildingLevelStats.BuildingStats = new BuildingStat[GameConstants.GetMaxBuildingLevel(buildingId)][];
					for (int level = 1; level <= GameConstants.GetMaxBuildingLevel(buildingId); level++) {
						buildingLevelStats.BuildingStats[level - 1] = this.CalculateBuildingStats(buildingId, level);
					}
					this._buildingLevelStats[(int)buildingId] = buildingLevelStats;
				}
			}
		}

		/// <summary>
		/// Types between Undefined and Spy get their enum value plus one, while Cavalry gets
		/// Undefined's value plus one. That puts Cavalry below every other type in that range.
		/// Types from Spy onward get their own value.
		/// </summary>
		private void InitializeUnitCoolnessOrder() {
			var startId = (int)UnitTypeId.Undefined;
			var exclusionStartId = (int)UnitTypeId.Spy;
			
			for (int i = startId + 1; i < exclusionStartId; i++) {
				int order = i == (int)UnitTypeId.Cavalry ? startId + 1 : i + 1;
				this._unitCoolnessOrder[i] = order;
			}

			for (var i = exclusionStartId; i < _unitCoolnessOrder.Length; i++) {
				this._unitCoolnessOrder[i] = i;
			}
		}

		/// <summary>
		/// Uses the first upgrade entry of the given type that also matches the building filter. A
		/// level of 0 or below, a level above that entry's count, or a missing table returns false
		/// with null data.
		/// </summary>
		private bool TryGetRealmUpgradeData( RealmUpgradeId realmUpgradeType, int level, out RealmUpgradeLevelEstimations realmUpgradeData, TileBuildingId buildingId = TileBuildingId.None ) {
			realmUpgradeData = null;
			if(this._realmUpgradeEstimations != null && this._realmUpgradeEstimations.Upgrades != null && level > 0) {
				for (int i = 0; i < this._realmUpgradeEstimations.Upgrades.Length; i++) {
					RealmUpgradeTypeEstimations rUpgradeTypeEstimation = this._realmUpgradeEstimations.Upgrades[i];
					if(rUpgradeTypeEstimation.Type == realmUpgradeType) {
						if(buildingId == TileBuildingId.None || buildingId == rUpgradeTypeEstimation.Building) {
							// The search stops at the first matching entry even when the level is
							// out of its range, so a later entry of the same type is never tried.
							if(rUpgradeTypeEstimation.LevelEstimations.Length < level) {
								break;
							}
							realmUpgradeData = rUpgradeTypeEstimation.LevelEstimations[level - 1];
							break;
						}
					}
				}
			}
			return realmUpgradeData != null;
		}

		/// <summary>
		/// Adds 0.5 and truncates toward zero, so 2.5 becomes 3 and 2.4 becomes 2; for negative
		/// values truncation moves them toward zero.
		/// </summary>
		private static int MathRound( double value ) {
			return (int)(value + 0.5);
		}

		/// <summary>
		/// Concrete type used only to build local UpgradeCosts values for fallbacks and for
		/// GetBuildingCosts.
		/// </summary>
		private class UpgradeCostsDummy : UpgradeCosts {
		}

		/// <summary>
		/// One displayed building stat: which stat and resource, and its integer value at a level.
		/// </summary>
		public struct BuildingStat {
			public ResourceStat ResourceStat;
			public int Value;
		}

		/// <summary>
		/// Resource is set only for Income stats; other stats leave it at its default.
		/// </summary>
		public struct ResourceStat {
			public ResourceTypeId Resource;
			public TileBuildingStatId Stat;
		}

		/// <summary>
		/// Quadratic table evaluation A·x² + B·x + C in int arithmetic. For example, A=1, B=2, C=3
		/// at x=4 gives 16+8+3 = 27.
		/// </summary>
		private static int CalculateSqrEstim(SqrEstimations sqrEstim, int x) {
			return x * x * sqrEstim.A + sqrEstim.B * x + sqrEstim.C;
		}
	}
}
