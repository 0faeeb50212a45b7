/*
 * Converts game data between SimpleJSON trees and in-memory objects through extension methods that
 * pass the field-level work to JsonHelpers. Every type other than the two managers has three
 * methods. One ToJson builds a new string in a local StringBuilder with a starting capacity of 64,
 * the other ToJson writes into a builder the caller supplies, and FromJsonNode fills an existing
 * instance but does nothing when JsonHelpers.IsValidNode rejects the node. The TaskManagerData and
 * UnitManagerData loaders walk named arrays, build one fresh object per element, fill it through
 * the matching per-type FromJsonNode and add it to the manager. The class holds no state of its
 * own, so all results live in the objects and builders passed in.
 */
namespace Garrolor.Game.Serialization
{
    public static class JsonExtensions
    {
        /// <summary>
        /// Reads up to eleven named arrays from node into the matching collections of data, in a
        /// fixed order from routes to unit upgrades. Each element becomes a new object filled by
        /// its own FromJsonNode and is then added under its Id, so the key is whatever Id that
        /// object holds after parsing. Nothing is cleared first, so calling this twice on the same
        /// data tries to add every entry a second time.
        /// </summary>
        public static void FromJsonNode(this TaskManagerData data, SimpleJSON.JSONNode node)
        {
            // An invalid root leaves data untouched, and none of the section keys are looked up.
            if (!JsonHelpers.IsValidNode(node))
                return;

            // All section nodes are fetched up front, and the IsValidNode check before each loop
            // screens whatever the indexer returns for an absent key, so any subset of the eleven
            // sections may be present.
            var routesNode = node["routes"];
            var routesNpcNode = node["npcRoutes"];
            var mergesNode = node["merges"];
            var capturesNode = node["captures"];
            var battlesNode = node["battles"];
            // The JSON key is "constructions", but its entries go to data.Buildings as
            // TileBuildingConstructionData.
            var buildingsNode = node["constructions"];
            // Likewise, "tileConstructions" feeds data.Roads with TileRoadsConstructionData
            // entries.
            var roadsNode = node["tileConstructions"];
            var realmUpgradesNode = node["realmUpgrades"];
            var heroSpawnsNode = node["heroSpawns"];
            var unitSpawnsNode = node["unitSpawns"];
            var unitUpgradesNode = node["unitUpgrades"];

            // Example: if routes holds two elements whose parsed Ids are 5 and 9, the loop runs
            // for i = 0 and i = 1 and data.Routes gains keys 5 and 9. An empty array has Count 0,
            // so nothing is added.
            if (JsonHelpers.IsValidNode(routesNode))
            {
                for (int i = 0; i < routesNode.Count; i++)
                {
                    // A fresh object per element keeps entries independent, because a reused
                    // instance would leave every key pointing at the same object.
                    var tmInfo = new UnitRouteData();
                    // Resolves statically to the UnitRouteData overload. If the element fails
                    // IsValidNode, that overload returns early and the still-default object is
                    // added under whatever Id a new UnitRouteData starts with.
                    FromJsonNode(tmInfo, routesNode[i]);

                    // Two elements with the same Id reach Add with the same key, and the outcome
                    // then depends on the collection type behind data.Routes.
                    data.Routes.Add(tmInfo.Id, tmInfo);
                }
            }

            // NPC routes use their own type and go to data.RoutesNpc, kept apart from data.Routes
            // even when Ids coincide.
            if (JsonHelpers.IsValidNode(routesNpcNode))
            {
                for (int i = 0; i < routesNpcNode.Count; i++)
                {
                    var tmInfo = new UnitNpcRouteData();
                    FromJsonNode(tmInfo, routesNpcNode[i]);

                    data.RoutesNpc.Add(tmInfo.Id, tmInfo);
                }
            }

            // Merge entries follow the same build, fill and add-by-Id steps into data.Merges.
            if (JsonHelpers.IsValidNode(mergesNode))
            {
                for (int i = 0; i < mergesNode.Count; i++)
                {
                    var tmInfo = new UnitMergeData();
                    FromJsonNode(tmInfo, mergesNode[i]);

                    data.Merges.Add(tmInfo.Id, tmInfo);
                }
            }

            // Capture entries are keyed by UnitCaptureData.Id in data.Captures.
            if (JsonHelpers.IsValidNode(capturesNode))
            {
                for (int i = 0; i < capturesNode.Count; i++)
                {
                    var tmInfo = new UnitCaptureData();
                    FromJsonNode(tmInfo, capturesNode[i]);

                    data.Captures.Add(tmInfo.Id, tmInfo);
                }
            }

            // Sections load one after another with no rollback, so an exception while loading this
            // section leaves the routes, NPC routes, merges and captures above already added to
            // data.
            if (JsonHelpers.IsValidNode(battlesNode))
            {
                for (int i = 0; i < battlesNode.Count; i++)
                {
                    var tmInfo = new UnitBattleData();
                    FromJsonNode(tmInfo, battlesNode[i]);

                    data.Battles.Add(tmInfo.Id, tmInfo);
                }
            }

            if (JsonHelpers.IsValidNode(buildingsNode))
            {
                for (int i = 0; i < buildingsNode.Count; i++)
                {
                    var tmInfo = new TileBuildingConstructionData();
                    FromJsonNode(tmInfo, buildingsNode[i]);

                    data.Buildings.Add(tmInfo.Id, tmInfo);
                }
            }

            if (JsonHelpers.IsValidNode(roadsNode))
            {
                for (int i = 0; i < roadsNode.Count; i++)
                {
                    var tmInfo = new TileRoadsConstructionData();
                    FromJsonNode(tmInfo, roadsNode[i]);

                    data.Roads.Add(tmInfo.Id, tmInfo);
                }
            }

            // Realm upgrades are parsed through the RealmUpgradeData overload, which is also the
            // one used for standalone RealmUpgradeData nodes.
            if (JsonHelpers.IsValidNode(realmUpgradesNode))
            {
                for (int i = 0; i < realmUpgradesNode.Count; i++)
                {
                    var tmInfo = new RealmUpgradeData();
                    FromJsonNode(tmInfo, realmUpgradesNode[i]);

                    data.RealmUpgrades.Add(tmInfo.Id, tmInfo);
                }
            }

            // The remaining three sections, hero spawns, unit spawns and unit upgrades, load in
            // that order after realm upgrades.
            if (JsonHelpers.IsValidNode(heroSpawnsNode))
            {
                for (int i = 0; i < heroSpawnsNode.Count; i++)
                {
                    var tmInfo = new HeroSpawnData();
                    FromJsonNode(tmInfo, heroSpawnsNode[i]);

                    data.HeroSpawns.Add(tmInfo.Id, tmInfo);
                }
            }

            if (JsonHelpers.IsValidNode(unitSpawnsNode))
            {
                for (int i = 0; i < unitSpawnsNode.Count; i++)
                {
                    var tmInfo = new UnitSpawnData();
                    FromJsonNode(tmInfo, unitSpawnsNode[i]);

                    data.UnitSpawns.Add(tmInfo.Id, tmInfo);
                }
            }

            if (JsonHelpers.IsValidNode(unitUpgradesNode))
            {
                for (int i = 0; i < unitUpgradesNode.Count; i++)
                {
                    var tmInfo = new UnitUpgradeData();
                    FromJsonNode(tmInfo, unitUpgradesNode[i]);

                    data.UnitUpgrades.Add(tmInfo.Id, tmInfo);
                }
            }
        }

        /// <summary>
        /// Loads unit groups and then heroes into data through its AddGroup and AddHero methods
        /// rather than a keyed Add, so any bookkeeping those methods do runs once per item. All
        /// groups are handed over, in array order, before any hero.
        /// </summary>
        public static void FromJsonNode(this UnitManagerData data, SimpleJSON.JSONNode node)
        {
            // An invalid root skips both arrays and leaves data as it was.
            if (!JsonHelpers.IsValidNode(node))
                return;

            // An absent or invalid "groups" node skips only the group half, and heroes are still
            // read below.
            var groupsNode = node["groups"];

            if (JsonHelpers.IsValidNode(groupsNode))
            {
                for (int i = 0; i < groupsNode.Count; i++)
                {
                    var groupInfo = new UnitGroupData();
                    // The UnitGroupData overload fills the new group. An element that fails
                    // IsValidNode still yields an unfilled group, which is passed to AddGroup.
                    FromJsonNode(groupInfo, groupsNode[i]);

                    data.AddGroup(groupInfo);
                }
            }

            // The heroes node is looked up only after every group has been added.
            var heroesNode = node["heroes"];

            if (JsonHelpers.IsValidNode(heroesNode))
            {
                for (int i = 0; i < heroesNode.Count; i++)
                {
                    var heroInfo = new HeroInfoData();
                    // The HeroInfoData overload fills each hero before AddHero sees it, so AddHero
                    // receives a parsed object.
                    FromJsonNode(heroInfo, heroesNode[i]);

                    data.AddHero(heroInfo);
                }
            }
        }

        /// <summary>
        /// Returns a standalone JSON string for a RemoteResourceInfo. The 64-character capacity is
        /// only a starting size, and StringBuilder grows as Serialize writes more.
        /// </summary>
        public static string ToJson(this RemoteResourceInfo data)
        {
            var sb = new System.Text.StringBuilder(64);
            // The RemoteResourceInfo overload of JsonHelpers.Serialize is chosen at compile time
            // from the static type of data.
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Writes into a builder the caller owns, so several objects can share one buffer without a
        /// separate string per object. Neither data nor text is checked for null here.
        /// </summary>
        public static void ToJson(this RemoteResourceInfo data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills the existing instance in place. When the node fails IsValidNode the method returns
        /// with data unchanged, and nothing signals to the caller that the node was skipped.
        /// </summary>
        public static void FromJsonNode(this RemoteResourceInfo data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeRemoteResourceInfo(data, node);
            }
        }

        /// <summary>
        /// Each call allocates a builder and a result string, which suits one-off RewardInfo
        /// output.
        /// </summary>
        public static string ToJson(this RewardInfo data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Makes the same Serialize call as the string form, but into text instead of a fresh
        /// builder.
        /// </summary>
        public static void ToJson(this RewardInfo data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// An invalid node is ignored, so a RewardInfo keeps the values it held before the call.
        /// </summary>
        public static void FromJsonNode(this RewardInfo data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeRewardInfo(data, node);
            }
        }

        /// <summary>
        /// The builder is local to the call, so concurrent calls on different objects share nothing
        /// inside this method.
        /// </summary>
        public static string ToJson(this NeutralCapitalInfo data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// A null text is not caught here and goes straight to JsonHelpers.Serialize.
        /// </summary>
        public static void ToJson(this NeutralCapitalInfo data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Reads into data rather than returning a new NeutralCapitalInfo, so the caller must
        /// construct the instance first.
        /// </summary>
        public static void FromJsonNode(this NeutralCapitalInfo data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeNeutralCapitalInfo(data, node);
            }
        }

        /// <summary>
        /// Starts from an empty builder, so the returned string holds only this BattleResult's
        /// output.
        /// </summary>
        public static string ToJson(this BattleResult data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Lets a BattleResult be written inside a larger document the caller is assembling in
        /// text.
        /// </summary>
        public static void ToJson(this BattleResult data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// DeserializeBattleResult runs only after the whole node passes IsValidNode.
        /// </summary>
        public static void FromJsonNode(this BattleResult data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeBattleResult(data, node);
            }
        }

        /// <summary>
        /// The StringBuilder is discarded after ToString, so no buffer outlives the call.
        /// </summary>
        public static string ToJson(this StoreInfo data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// The caller decides what surrounds the StoreInfo text in the builder, such as separators
        /// between items.
        /// </summary>
        public static void ToJson(this StoreInfo data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// A rejected node makes this a no-op, and an accepted one is handed whole to
        /// DeserializeStoreInfo.
        /// </summary>
        public static void FromJsonNode(this StoreInfo data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeStoreInfo(data, node);
            }
        }

        /// <summary>
        /// For lists of items, the builder overload below avoids creating one string per StoreItem.
        /// </summary>
        public static string ToJson(this StoreItem data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// No capacity hint applies here, and the caller's builder keeps whatever size it already
        /// has.
        /// </summary>
        public static void ToJson(this StoreItem data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// The validity check covers the StoreItem node as a whole; anything finer is left to
        /// DeserializeStoreItem.
        /// </summary>
        public static void FromJsonNode(this StoreItem data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeStoreItem(data, node);
            }
        }

        /// <summary>
        /// Returns the JSON for one WorkerStoreItem. Output past 64 characters only makes the local
        /// builder grow.
        /// </summary>
        public static string ToJson(this WorkerStoreItem data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Appending several WorkerStoreItem objects to one builder costs no intermediate strings.
        /// </summary>
        public static void ToJson(this WorkerStoreItem data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// The WorkerStoreItem is mutated in place, so any references to it held elsewhere see the
        /// parsed values.
        /// </summary>
        public static void FromJsonNode(this WorkerStoreItem data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeWorkerStoreItem(data, node);
            }
        }

        /// <summary>
        /// The WorkerStoreInfo overload of Serialize is bound from the parameter type, not from the
        /// runtime type of data.
        /// </summary>
        public static string ToJson(this WorkerStoreInfo data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// The caller owns text and its lifetime, and nothing here clears it or reads from it.
        /// </summary>
        public static void ToJson(this WorkerStoreInfo data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fields of a WorkerStoreInfo are only touched when IsValidNode accepts the node.
        /// </summary>
        public static void FromJsonNode(this WorkerStoreInfo data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeWorkerStoreInfo(data, node);
            }
        }

        /// <summary>
        /// Allocates a new builder for every call, so repeated StoreResult output in a loop is
        /// cheaper through the builder overload.
        /// </summary>
        public static string ToJson(this StoreResult data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Writes the StoreResult into text without allocating a builder.
        /// </summary>
        public static void ToJson(this StoreResult data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Parsing into an existing StoreResult lets one instance be refilled from successive
        /// nodes.
        /// </summary>
        public static void FromJsonNode(this StoreResult data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeStoreResult(data, node);
            }
        }

        /// <summary>
        /// Builds the JSON for a StoreOrderId from scratch each call.
        /// </summary>
        public static string ToJson(this StoreOrderId data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Fits a StoreOrderId into a larger message the caller is building in text.
        /// </summary>
        public static void ToJson(this StoreOrderId data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Skips DeserializeStoreOrderId entirely on an invalid node, leaving every field of data
        /// as before.
        /// </summary>
        public static void FromJsonNode(this StoreOrderId data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeStoreOrderId(data, node);
            }
        }

        /// <summary>
        /// Serializes one WorldWinCondition into a fresh string.
        /// </summary>
        public static string ToJson(this WorldWinCondition data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Useful when several WorldWinCondition objects go into one shared builder.
        /// </summary>
        public static void ToJson(this WorldWinCondition data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// An invalid node returns silently, so a default WorldWinCondition stays default.
        /// </summary>
        public static void FromJsonNode(this WorldWinCondition data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeWorldWinCondition(data, node);
            }
        }

        /// <summary>
        /// Produces the JSON for a whole WorldWinConditionSet in one string; how nested conditions
        /// are written is decided by JsonHelpers.
        /// </summary>
        public static string ToJson(this WorldWinConditionSet data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Writes the set into text through the same Serialize overload the string form uses.
        /// </summary>
        public static void ToJson(this WorldWinConditionSet data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// The set is filled only when its node passes IsValidNode, and the nested parsing is left
        /// to DeserializeWorldWinConditionSet.
        /// </summary>
        public static void FromJsonNode(this WorldWinConditionSet data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeWorldWinConditionSet(data, node);
            }
        }

        /// <summary>
        /// Serializes a WorldReward into a new string starting from a 64-character buffer.
        /// </summary>
        public static string ToJson(this WorldReward data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// No string is created for a WorldReward written this way.
        /// </summary>
        public static void ToJson(this WorldReward data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Leaves the WorldReward untouched when the node is not valid.
        /// </summary>
        public static void FromJsonNode(this WorldReward data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeWorldReward(data, node);
            }
        }

        /// <summary>
        /// Returns WorldFinishInfo JSON, and a larger object simply grows the builder.
        /// </summary>
        public static string ToJson(this WorldFinishInfo data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// The caller's builder receives the WorldFinishInfo output directly.
        /// </summary>
        public static void ToJson(this WorldFinishInfo data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// A rejected node leaves the WorldFinishInfo unchanged with no error raised here.
        /// </summary>
        public static void FromJsonNode(this WorldFinishInfo data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeWorldFinishInfo(data, node);
            }
        }

        /// <summary>
        /// Serializes the WorldRules via the overload selected by its static type.
        /// </summary>
        public static string ToJson(this WorldRules data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Writes WorldRules into text; managing text, including reuse and clearing, is the
        /// caller's job.
        /// </summary>
        public static void ToJson(this WorldRules data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// WorldRules is filled in place and must already exist before the call.
        /// </summary>
        public static void FromJsonNode(this WorldRules data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeWorldRules(data, node);
            }
        }

        /// <summary>
        /// Builds a self-contained JSON string for a WorldInfo.
        /// </summary>
        public static string ToJson(this WorldInfo data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Lets a WorldInfo be combined with other output in one builder.
        /// </summary>
        public static void ToJson(this WorldInfo data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// An invalid node leaves the WorldInfo as it was.
        /// </summary>
        public static void FromJsonNode(this WorldInfo data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeWorldInfo(data, node);
            }
        }

        /// <summary>
        /// Serializes RealmLimits into a string from a fresh builder.
        /// </summary>
        public static string ToJson(this RealmLimits data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Adds the RealmLimits text to the caller's builder without an intermediate string.
        /// </summary>
        public static void ToJson(this RealmLimits data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fields of RealmLimits change only when IsValidNode accepts the node.
        /// </summary>
        public static void FromJsonNode(this RealmLimits data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeRealmLimits(data, node);
            }
        }

        /// <summary>
        /// Returns the JSON for a RealmInfoData, with a new builder and string per call.
        /// </summary>
        public static string ToJson(this RealmInfoData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Writes RealmInfoData into text, which suits batching several realms.
        /// </summary>
        public static void ToJson(this RealmInfoData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Parses into an existing RealmInfoData, so the caller chooses and reuses the instance.
        /// </summary>
        public static void FromJsonNode(this RealmInfoData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeRealmInfoData(data, node);
            }
        }

        /// <summary>
        /// Produces a standalone string of RealmStatisticsData.
        /// </summary>
        public static string ToJson(this RealmStatisticsData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// The builder form avoids one allocation per RealmStatisticsData written.
        /// </summary>
        public static void ToJson(this RealmStatisticsData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// An invalid node leaves the statistics object exactly as it was.
        /// </summary>
        public static void FromJsonNode(this RealmStatisticsData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeRealmStatisticsData(data, node);
            }
        }

        /// <summary>
        /// Serializes a DailyQuestData from an empty builder.
        /// </summary>
        public static string ToJson(this DailyQuestData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Writes a DailyQuestData into text.
        /// </summary>
        public static void ToJson(this DailyQuestData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// A rejected node skips DeserializeDailyQuestData, so data keeps its prior state.
        /// </summary>
        public static void FromJsonNode(this DailyQuestData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeDailyQuestData(data, node);
            }
        }

        /// <summary>
        /// Returns the JSON of one DailyQuestInstanceData.
        /// </summary>
        public static string ToJson(this DailyQuestInstanceData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Lets many quest instances be written into one buffer.
        /// </summary>
        public static void ToJson(this DailyQuestInstanceData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills a DailyQuestInstanceData in place, provided the node is valid.
        /// </summary>
        public static void FromJsonNode(this DailyQuestInstanceData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeDailyQuestInstanceData(data, node);
            }
        }

        /// <summary>
        /// Serializes DailyQuestsInfo as a whole; the shape of any nested quest data is decided by
        /// JsonHelpers.
        /// </summary>
        public static string ToJson(this DailyQuestsInfo data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Writes DailyQuestsInfo into the caller's builder.
        /// </summary>
        public static void ToJson(this DailyQuestsInfo data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// An invalid node leaves the DailyQuestsInfo unchanged.
        /// </summary>
        public static void FromJsonNode(this DailyQuestsInfo data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeDailyQuestsInfo(data, node);
            }
        }

        /// <summary>
        /// Builds the online-status JSON string for a UserOnlineStatusInfo.
        /// </summary>
        public static string ToJson(this UserOnlineStatusInfo data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Appending status entries to one builder avoids a string per user.
        /// </summary>
        public static void ToJson(this UserOnlineStatusInfo data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Only a node that passes IsValidNode changes the status object.
        /// </summary>
        public static void FromJsonNode(this UserOnlineStatusInfo data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUserOnlineStatusInfo(data, node);
            }
        }

        /// <summary>
        /// Returns the JSON of a UserRealmInfo.
        /// </summary>
        public static string ToJson(this UserRealmInfo data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes UserRealmInfo into text with no builder allocated here.
        /// </summary>
        public static void ToJson(this UserRealmInfo data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// The UserRealmInfo must be constructed by the caller, because this method fills it rather
        /// than creating it.
        /// </summary>
        public static void FromJsonNode(this UserRealmInfo data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUserRealmInfo(data, node);
            }
        }

        /// <summary>
        /// Serializes UserBankInfo into a new string.
        /// </summary>
        public static string ToJson(this UserBankInfo data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Writes UserBankInfo straight into text.
        /// </summary>
        public static void ToJson(this UserBankInfo data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Skips parsing when the node is invalid, leaving the UserBankInfo's previous values in
        /// place.
        /// </summary>
        public static void FromJsonNode(this UserBankInfo data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUserBankInfo(data, node);
            }
        }

        /// <summary>
        /// Returns UserRankInfo JSON built from a local builder.
        /// </summary>
        public static string ToJson(this UserRankInfo data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Puts the UserRankInfo output into the caller's builder.
        /// </summary>
        public static void ToJson(this UserRankInfo data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// A rejected node is ignored silently, and data is not reset.
        /// </summary>
        public static void FromJsonNode(this UserRankInfo data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUserRankInfo(data, node);
            }
        }

        /// <summary>
        /// Serializes the UserInfoData; whatever nested user data it carries is handled inside
        /// JsonHelpers.
        /// </summary>
        public static string ToJson(this UserInfoData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes UserInfoData into text through the statically chosen Serialize overload.
        /// </summary>
        public static void ToJson(this UserInfoData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills UserInfoData in place from a valid node only.
        /// </summary>
        public static void FromJsonNode(this UserInfoData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUserInfoData(data, node);
            }
        }

        /// <summary>
        /// Builds a JSON string from a LoginInfo.
        /// </summary>
        public static string ToJson(this LoginInfo data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes LoginInfo into a builder the caller owns.
        /// </summary>
        public static void ToJson(this LoginInfo data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// An invalid node leaves the LoginInfo fields as they were before the call.
        /// </summary>
        public static void FromJsonNode(this LoginInfo data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeLoginInfo(data, node);
            }
        }

        /// <summary>
        /// Serializes a MessageInfoData into a fresh string.
        /// </summary>
        public static string ToJson(this MessageInfoData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Lets several messages share one builder.
        /// </summary>
        public static void ToJson(this MessageInfoData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Parses a MessageInfoData only once its node passes IsValidNode.
        /// </summary>
        public static void FromJsonNode(this MessageInfoData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeMessageInfoData(data, node);
            }
        }

        /// <summary>
        /// Returns DiplomacyOfferData as a standalone JSON string.
        /// </summary>
        public static string ToJson(this DiplomacyOfferData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Writes DiplomacyOfferData into text.
        /// </summary>
        public static void ToJson(this DiplomacyOfferData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// The offer object keeps its previous state when the node is rejected.
        /// </summary>
        public static void FromJsonNode(this DiplomacyOfferData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeDiplomacyOfferData(data, node);
            }
        }

        /// <summary>
        /// Serializes BattleResultInfoData, which is a separate type from BattleResult and binds to
        /// a different Serialize overload.
        /// </summary>
        public static string ToJson(this BattleResultInfoData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes BattleResultInfoData into the caller's builder.
        /// </summary>
        public static void ToJson(this BattleResultInfoData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills BattleResultInfoData in place when the node is valid.
        /// </summary>
        public static void FromJsonNode(this BattleResultInfoData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeBattleResultInfoData(data, node);
            }
        }

        /// <summary>
        /// Produces JSON for a TileRoadsConstructionData, the element type of the
        /// "tileConstructions" section.
        /// </summary>
        public static string ToJson(this TileRoadsConstructionData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes a TileRoadsConstructionData into text.
        /// </summary>
        public static void ToJson(this TileRoadsConstructionData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Called by the TaskManagerData loader for each "tileConstructions" element, and whatever
        /// Id the object holds afterwards becomes its key in data.Roads.
        /// </summary>
        public static void FromJsonNode(this TileRoadsConstructionData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeTileRoadsConstructionData(data, node);
            }
        }

        /// <summary>
        /// Returns the JSON of a RealmStateInfo.
        /// </summary>
        public static string ToJson(this RealmStateInfo data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes RealmStateInfo into text.
        /// </summary>
        public static void ToJson(this RealmStateInfo data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// A rejected node leaves the RealmStateInfo unchanged.
        /// </summary>
        public static void FromJsonNode(this RealmStateInfo data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeRealmStateInfo(data, node);
            }
        }

        /// <summary>
        /// Serializes a RealmUpgradeData, the element type of the "realmUpgrades" section.
        /// </summary>
        public static string ToJson(this RealmUpgradeData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes a RealmUpgradeData into the caller's builder.
        /// </summary>
        public static void ToJson(this RealmUpgradeData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// The TaskManagerData loader relies on this overload, and an invalid element leaves the
        /// new object unfilled before it is added to RealmUpgrades.
        /// </summary>
        public static void FromJsonNode(this RealmUpgradeData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeRealmUpgradeData(data, node);
            }
        }

        /// <summary>
        /// Serializes a TileBuildingConstructionData, which the loader reads from the
        /// "constructions" key.
        /// </summary>
        public static string ToJson(this TileBuildingConstructionData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes a TileBuildingConstructionData into text.
        /// </summary>
        public static void ToJson(this TileBuildingConstructionData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills each "constructions" element for the loader, which then files it under its Id in
        /// data.Buildings.
        /// </summary>
        public static void FromJsonNode(this TileBuildingConstructionData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeTileBuildingConstructionData(data, node);
            }
        }

        /// <summary>
        /// Returns the JSON for a UnitUpgradeData.
        /// </summary>
        public static string ToJson(this UnitUpgradeData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes a UnitUpgradeData into text.
        /// </summary>
        public static void ToJson(this UnitUpgradeData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Used for each "unitUpgrades" element, the last section the TaskManagerData loader reads.
        /// </summary>
        public static void FromJsonNode(this UnitUpgradeData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUnitUpgradeData(data, node);
            }
        }

        /// <summary>
        /// Serializes a UnitSpawnData to a string.
        /// </summary>
        public static string ToJson(this UnitSpawnData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes a UnitSpawnData into the caller's builder.
        /// </summary>
        public static void ToJson(this UnitSpawnData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills each "unitSpawns" element for the loader before it is added to data.UnitSpawns by
        /// Id.
        /// </summary>
        public static void FromJsonNode(this UnitSpawnData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUnitSpawnData(data, node);
            }
        }

        /// <summary>
        /// Returns HeroSpawnData JSON.
        /// </summary>
        public static string ToJson(this HeroSpawnData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes HeroSpawnData into text.
        /// </summary>
        public static void ToJson(this HeroSpawnData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Used for each "heroSpawns" element, and an invalid one leaves the new object at its
        /// defaults.
        /// </summary>
        public static void FromJsonNode(this HeroSpawnData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeHeroSpawnData(data, node);
            }
        }

        /// <summary>
        /// Serializes a TileInfoData into a new string.
        /// </summary>
        public static string ToJson(this TileInfoData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Lets many tiles be written into one builder without a string per tile.
        /// </summary>
        public static void ToJson(this TileInfoData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// An invalid node leaves the TileInfoData as it was.
        /// </summary>
        public static void FromJsonNode(this TileInfoData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeTileInfoData(data, node);
            }
        }

        /// <summary>
        /// Returns the JSON of a TileBuildingInfoData.
        /// </summary>
        public static string ToJson(this TileBuildingInfoData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Writes TileBuildingInfoData into text.
        /// </summary>
        public static void ToJson(this TileBuildingInfoData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Parses into the existing TileBuildingInfoData only from a valid node.
        /// </summary>
        public static void FromJsonNode(this TileBuildingInfoData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeTileBuildingInfoData(data, node);
            }
        }

        /// <summary>
        /// Serializes a TileBuildingState into a fresh string.
        /// </summary>
        public static string ToJson(this TileBuildingState data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes TileBuildingState into the caller's builder.
        /// </summary>
        public static void ToJson(this TileBuildingState data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// A rejected node keeps the previous TileBuildingState values.
        /// </summary>
        public static void FromJsonNode(this TileBuildingState data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeTileBuildingState(data, node);
            }
        }

        /// <summary>
        /// Returns TileRoadsState as JSON.
        /// </summary>
        public static string ToJson(this TileRoadsState data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes TileRoadsState into text.
        /// </summary>
        public static void ToJson(this TileRoadsState data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills TileRoadsState in place, but only for a node that passes IsValidNode.
        /// </summary>
        public static void FromJsonNode(this TileRoadsState data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeTileRoadsState(data, node);
            }
        }

        /// <summary>
        /// Serializes a MapSignData.
        /// </summary>
        public static string ToJson(this MapSignData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes a MapSignData into the caller's builder.
        /// </summary>
        public static void ToJson(this MapSignData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// An invalid node leaves the MapSignData unchanged.
        /// </summary>
        public static void FromJsonNode(this MapSignData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeMapSignData(data, node);
            }
        }

        /// <summary>
        /// Returns the JSON of a BonusChestData.
        /// </summary>
        public static string ToJson(this BonusChestData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes a BonusChestData into text.
        /// </summary>
        public static void ToJson(this BonusChestData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// The BonusChestData is filled only when its node is valid.
        /// </summary>
        public static void FromJsonNode(this BonusChestData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeBonusChestData(data, node);
            }
        }

        /// <summary>
        /// Serializes a BattleArmyState into a new string.
        /// </summary>
        public static string ToJson(this BattleArmyState data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes BattleArmyState into the caller's builder.
        /// </summary>
        public static void ToJson(this BattleArmyState data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// A rejected node skips DeserializeBattleArmyState, and data stays as before.
        /// </summary>
        public static void FromJsonNode(this BattleArmyState data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeBattleArmyState(data, node);
            }
        }

        /// <summary>
        /// Returns the JSON of a UnitState.
        /// </summary>
        public static string ToJson(this UnitState data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes UnitState into text.
        /// </summary>
        public static void ToJson(this UnitState data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills an existing UnitState from a valid node.
        /// </summary>
        public static void FromJsonNode(this UnitState data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUnitState(data, node);
            }
        }

        /// <summary>
        /// Serializes a UnitHeroState, which binds to its own Serialize overload separate from
        /// UnitState's.
        /// </summary>
        public static string ToJson(this UnitHeroState data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes UnitHeroState into the caller's builder.
        /// </summary>
        public static void ToJson(this UnitHeroState data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// An invalid node leaves the UnitHeroState unchanged.
        /// </summary>
        public static void FromJsonNode(this UnitHeroState data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUnitHeroState(data, node);
            }
        }

        /// <summary>
        /// Returns UnitSpawnState JSON.
        /// </summary>
        public static string ToJson(this UnitSpawnState data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes UnitSpawnState into text.
        /// </summary>
        public static void ToJson(this UnitSpawnState data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills UnitSpawnState in place when IsValidNode accepts the node.
        /// </summary>
        public static void FromJsonNode(this UnitSpawnState data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUnitSpawnState(data, node);
            }
        }

        /// <summary>
        /// Serializes a HeroSpawnState into a string.
        /// </summary>
        public static string ToJson(this HeroSpawnState data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes HeroSpawnState into the caller's builder.
        /// </summary>
        public static void ToJson(this HeroSpawnState data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// A rejected node leaves the HeroSpawnState as it was.
        /// </summary>
        public static void FromJsonNode(this HeroSpawnState data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeHeroSpawnState(data, node);
            }
        }

        /// <summary>
        /// Serializes a UnitRouteData, the element type of the "routes" section.
        /// </summary>
        public static string ToJson(this UnitRouteData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Writes a UnitRouteData into text.
        /// </summary>
        public static void ToJson(this UnitRouteData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// The TaskManagerData loader calls this for each "routes" element and keys the result by
        /// its Id in data.Routes.
        /// </summary>
        public static void FromJsonNode(this UnitRouteData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUnitRouteData(data, node);
            }
        }

        /// <summary>
        /// Returns the JSON of a UnitNpcRouteData.
        /// </summary>
        public static string ToJson(this UnitNpcRouteData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Writes a UnitNpcRouteData into the caller's builder.
        /// </summary>
        public static void ToJson(this UnitNpcRouteData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills each "npcRoutes" element for the loader, and its Id becomes the key in
        /// data.RoutesNpc.
        /// </summary>
        public static void FromJsonNode(this UnitNpcRouteData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUnitNpcRouteData(data, node);
            }
        }

        /// <summary>
        /// Serializes a UnitMergeData.
        /// </summary>
        public static string ToJson(this UnitMergeData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes a UnitMergeData into text.
        /// </summary>
        public static void ToJson(this UnitMergeData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Used by the loader for each "merges" element before it is added to data.Merges.
        /// </summary>
        public static void FromJsonNode(this UnitMergeData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUnitMergeData(data, node);
            }
        }

        /// <summary>
        /// Returns the JSON for a UnitUnmergeData.
        /// </summary>
        public static string ToJson(this UnitUnmergeData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes a UnitUnmergeData into the caller's builder.
        /// </summary>
        public static void ToJson(this UnitUnmergeData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills a UnitUnmergeData in place from a valid node.
        /// </summary>
        public static void FromJsonNode(this UnitUnmergeData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUnitUnmergeData(data, node);
            }
        }

        /// <summary>
        /// Serializes a UnitCaptureData.
        /// </summary>
        public static string ToJson(this UnitCaptureData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes a UnitCaptureData into text.
        /// </summary>
        public static void ToJson(this UnitCaptureData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills each "captures" element for the loader, which keys it by Id in data.Captures.
        /// </summary>
        public static void FromJsonNode(this UnitCaptureData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUnitCaptureData(data, node);
            }
        }

        /// <summary>
        /// Returns UnitBattleData JSON.
        /// </summary>
        public static string ToJson(this UnitBattleData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Writes UnitBattleData into the caller's builder.
        /// </summary>
        public static void ToJson(this UnitBattleData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills each "battles" element before the loader adds it to data.Battles.
        /// </summary>
        public static void FromJsonNode(this UnitBattleData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUnitBattleData(data, node);
            }
        }

        /// <summary>
        /// Serializes a UnitGroupData, the element type of the UnitManagerData "groups" array.
        /// </summary>
        public static string ToJson(this UnitGroupData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Writes a UnitGroupData into text.
        /// </summary>
        public static void ToJson(this UnitGroupData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// UnitManagerData's loader fills each group through this overload before calling AddGroup.
        /// </summary>
        public static void FromJsonNode(this UnitGroupData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUnitGroupData(data, node);
            }
        }

        /// <summary>
        /// Returns the JSON of a HeroItemData.
        /// </summary>
        public static string ToJson(this HeroItemData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes a HeroItemData into the caller's builder.
        /// </summary>
        public static void ToJson(this HeroItemData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// An invalid node leaves the HeroItemData unchanged.
        /// </summary>
        public static void FromJsonNode(this HeroItemData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeHeroItemData(data, node);
            }
        }

        /// <summary>
        /// Serializes a HeroInfoData, the element type of the "heroes" array.
        /// </summary>
        public static string ToJson(this HeroInfoData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes a HeroInfoData into text.
        /// </summary>
        public static void ToJson(this HeroInfoData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// UnitManagerData's loader fills each hero through this overload before AddHero.
        /// </summary>
        public static void FromJsonNode(this HeroInfoData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeHeroInfoData(data, node);
            }
        }

        /// <summary>
        /// Returns HeroStoreItemData JSON.
        /// </summary>
        public static string ToJson(this HeroStoreItemData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Writes HeroStoreItemData into the caller's builder.
        /// </summary>
        public static void ToJson(this HeroStoreItemData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills a HeroStoreItemData only from a node that passes IsValidNode.
        /// </summary>
        public static void FromJsonNode(this HeroStoreItemData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeHeroStoreItemData(data, node);
            }
        }

        /// <summary>
        /// Serializes GlobalGameRulesData into a fresh string.
        /// </summary>
        public static string ToJson(this GlobalGameRulesData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes GlobalGameRulesData into text.
        /// </summary>
        public static void ToJson(this GlobalGameRulesData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// A rejected node leaves GlobalGameRulesData unchanged.
        /// </summary>
        public static void FromJsonNode(this GlobalGameRulesData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeGlobalGameRulesData(data, node);
            }
        }

        /// <summary>
        /// Serializes GameRulesData, a separate type from GlobalGameRulesData with its own
        /// overload.
        /// </summary>
        public static string ToJson(this GameRulesData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes GameRulesData into the caller's builder.
        /// </summary>
        public static void ToJson(this GameRulesData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills GameRulesData in place from a valid node.
        /// </summary>
        public static void FromJsonNode(this GameRulesData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeGameRulesData(data, node);
            }
        }

        /// <summary>
        /// Returns the JSON of a RequiredBuildingData.
        /// </summary>
        public static string ToJson(this RequiredBuildingData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }

        /// <summary>
        /// Writes RequiredBuildingData into text.
        /// </summary>
        public static void ToJson(this RequiredBuildingData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// An invalid node leaves RequiredBuildingData as it was.
        /// </summary>
        public static void FromJsonNode(this RequiredBuildingData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeRequiredBuildingData(data, node);
            }
        }

        /// <summary>
        /// Serializes SqrEstimations into a string.
        /// </summary>
        public static string ToJson(this SqrEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes SqrEstimations into the caller's builder.
        /// </summary>
        public static void ToJson(this SqrEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills SqrEstimations in place when the node is valid.
        /// </summary>
        public static void FromJsonNode(this SqrEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeSqrEstimations(data, node);
            }
        }

        /// <summary>
        /// Returns UserXpEstimations JSON.
        /// </summary>
        public static string ToJson(this UserXpEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes UserXpEstimations into text.
        /// </summary>
        public static void ToJson(this UserXpEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// A rejected node keeps the previous UserXpEstimations values.
        /// </summary>
        public static void FromJsonNode(this UserXpEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUserXpEstimations(data, node);
            }
        }

        /// <summary>
        /// Serializes RatingEstimations.
        /// </summary>
        public static string ToJson(this RatingEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes RatingEstimations into the caller's builder.
        /// </summary>
        public static void ToJson(this RatingEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills RatingEstimations only from a valid node.
        /// </summary>
        public static void FromJsonNode(this RatingEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeRatingEstimations(data, node);
            }
        }

        /// <summary>
        /// Returns the JSON of UserShieldEstimations.
        /// </summary>
        public static string ToJson(this UserShieldEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes UserShieldEstimations into text.
        /// </summary>
        public static void ToJson(this UserShieldEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// An invalid node leaves UserShieldEstimations unchanged.
        /// </summary>
        public static void FromJsonNode(this UserShieldEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUserShieldEstimations(data, node);
            }
        }

        /// <summary>
        /// Serializes UserEstimations; how its nested parts are written is up to JsonHelpers.
        /// </summary>
        public static string ToJson(this UserEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes UserEstimations into the caller's builder.
        /// </summary>
        public static void ToJson(this UserEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills UserEstimations in place when IsValidNode accepts the node.
        /// </summary>
        public static void FromJsonNode(this UserEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUserEstimations(data, node);
            }
        }

        /// <summary>
        /// Returns TileEstimations JSON.
        /// </summary>
        public static string ToJson(this TileEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes TileEstimations into text.
        /// </summary>
        public static void ToJson(this TileEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// A rejected node leaves TileEstimations as it was.
        /// </summary>
        public static void FromJsonNode(this TileEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeTileEstimations(data, node);
            }
        }

        /// <summary>
        /// Serializes TileTypeEstimations.
        /// </summary>
        public static string ToJson(this TileTypeEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes TileTypeEstimations into the caller's builder.
        /// </summary>
        public static void ToJson(this TileTypeEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills TileTypeEstimations only from a valid node.
        /// </summary>
        public static void FromJsonNode(this TileTypeEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeTileTypeEstimations(data, node);
            }
        }

        /// <summary>
        /// Returns the JSON of TileRoadEstimations.
        /// </summary>
        public static string ToJson(this TileRoadEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes TileRoadEstimations into text.
        /// </summary>
        public static void ToJson(this TileRoadEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// An invalid node leaves TileRoadEstimations unchanged.
        /// </summary>
        public static void FromJsonNode(this TileRoadEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeTileRoadEstimations(data, node);
            }
        }

        /// <summary>
        /// Serializes TileRoadLevelEstimations.
        /// </summary>
        public static string ToJson(this TileRoadLevelEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes TileRoadLevelEstimations into the caller's builder.
        /// </summary>
        public static void ToJson(this TileRoadLevelEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills TileRoadLevelEstimations in place from a valid node.
        /// </summary>
        public static void FromJsonNode(this TileRoadLevelEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeTileRoadLevelEstimations(data, node);
            }
        }

        /// <summary>
        /// Returns RealmUpgradeEstimations JSON.
        /// </summary>
        public static string ToJson(this RealmUpgradeEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes RealmUpgradeEstimations into text.
        /// </summary>
        public static void ToJson(this RealmUpgradeEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// A rejected node keeps RealmUpgradeEstimations as it was.
        /// </summary>
        public static void FromJsonNode(this RealmUpgradeEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeRealmUpgradeEstimations(data, node);
            }
        }

        /// <summary>
        /// Serializes RealmUpgradeTypeEstimations.
        /// </summary>
        public static string ToJson(this RealmUpgradeTypeEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes RealmUpgradeTypeEstimations into the caller's builder.
        /// </summary>
        public static void ToJson(this RealmUpgradeTypeEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills RealmUpgradeTypeEstimations only when the node is valid.
        /// </summary>
        public static void FromJsonNode(this RealmUpgradeTypeEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeRealmUpgradeTypeEstimations(data, node);
            }
        }

        /// <summary>
        /// Returns the JSON of RealmUpgradeLevelEstimations.
        /// </summary>
        public static string ToJson(this RealmUpgradeLevelEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes RealmUpgradeLevelEstimations into text.
        /// </summary>
        public static void ToJson(this RealmUpgradeLevelEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// An invalid node leaves RealmUpgradeLevelEstimations unchanged.
        /// </summary>
        public static void FromJsonNode(this RealmUpgradeLevelEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeRealmUpgradeLevelEstimations(data, node);
            }
        }

        /// <summary>
        /// Serializes MarketEstimations into a string.
        /// </summary>
        public static string ToJson(this MarketEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes MarketEstimations into the caller's builder.
        /// </summary>
        public static void ToJson(this MarketEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills MarketEstimations in place from a valid node.
        /// </summary>
        public static void FromJsonNode(this MarketEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeMarketEstimations(data, node);
            }
        }

        /// <summary>
        /// Returns a MarketResourceExchangeRate as JSON.
        /// </summary>
        public static string ToJson(this MarketResourceExchangeRate data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes a MarketResourceExchangeRate into text.
        /// </summary>
        public static void ToJson(this MarketResourceExchangeRate data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// A rejected node leaves the exchange rate object unchanged.
        /// </summary>
        public static void FromJsonNode(this MarketResourceExchangeRate data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeMarketResourceExchangeRate(data, node);
            }
        }

        /// <summary>
        /// Serializes MarketResourceEstimations.
        /// </summary>
        public static string ToJson(this MarketResourceEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes MarketResourceEstimations into the caller's builder.
        /// </summary>
        public static void ToJson(this MarketResourceEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills MarketResourceEstimations only from a valid node.
        /// </summary>
        public static void FromJsonNode(this MarketResourceEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeMarketResourceEstimations(data, node);
            }
        }

        /// <summary>
        /// Returns the JSON of an InternalStoreWorkerInfo.
        /// </summary>
        public static string ToJson(this InternalStoreWorkerInfo data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes InternalStoreWorkerInfo into text.
        /// </summary>
        public static void ToJson(this InternalStoreWorkerInfo data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// An invalid node leaves InternalStoreWorkerInfo as it was.
        /// </summary>
        public static void FromJsonNode(this InternalStoreWorkerInfo data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeInternalStoreWorkerInfo(data, node);
            }
        }

        /// <summary>
        /// Serializes InternalStoreWorkerEstimations.
        /// </summary>
        public static string ToJson(this InternalStoreWorkerEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes InternalStoreWorkerEstimations into the caller's builder.
        /// </summary>
        public static void ToJson(this InternalStoreWorkerEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills InternalStoreWorkerEstimations in place when the node is valid.
        /// </summary>
        public static void FromJsonNode(this InternalStoreWorkerEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeInternalStoreWorkerEstimations(data, node);
            }
        }

        /// <summary>
        /// Returns TileBuildingEstimations JSON.
        /// </summary>
        public static string ToJson(this TileBuildingEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes TileBuildingEstimations into text.
        /// </summary>
        public static void ToJson(this TileBuildingEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// A rejected node keeps TileBuildingEstimations unchanged.
        /// </summary>
        public static void FromJsonNode(this TileBuildingEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeTileBuildingEstimations(data, node);
            }
        }

        /// <summary>
        /// Serializes TileBuildingTypeEstimations.
        /// </summary>
        public static string ToJson(this TileBuildingTypeEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes TileBuildingTypeEstimations into the caller's builder.
        /// </summary>
        public static void ToJson(this TileBuildingTypeEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills TileBuildingTypeEstimations only from a valid node.
        /// </summary>
        public static void FromJsonNode(this TileBuildingTypeEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeTileBuildingTypeEstimations(data, node);
            }
        }

        /// <summary>
        /// Returns the JSON of TileBuildingLevelEstimations.
        /// </summary>
        public static string ToJson(this TileBuildingLevelEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes TileBuildingLevelEstimations into text.
        /// </summary>
        public static void ToJson(this TileBuildingLevelEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// An invalid node leaves TileBuildingLevelEstimations as it was.
        /// </summary>
        public static void FromJsonNode(this TileBuildingLevelEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeTileBuildingLevelEstimations(data, node);
            }
        }

        /// <summary>
        /// Serializes UnitEstimations into a string.
        /// </summary>
        public static string ToJson(this UnitEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes UnitEstimations into the caller's builder.
        /// </summary>
        public static void ToJson(this UnitEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills UnitEstimations in place from a valid node.
        /// </summary>
        public static void FromJsonNode(this UnitEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUnitEstimations(data, node);
            }
        }

        /// <summary>
        /// Returns UnitTypeEstimations JSON.
        /// </summary>
        public static string ToJson(this UnitTypeEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes UnitTypeEstimations into text.
        /// </summary>
        public static void ToJson(this UnitTypeEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// A rejected node leaves UnitTypeEstimations unchanged.
        /// </summary>
        public static void FromJsonNode(this UnitTypeEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUnitTypeEstimations(data, node);
            }
        }

        /// <summary>
        /// Serializes UnitLevelEstimations.
        /// </summary>
        public static string ToJson(this UnitLevelEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes UnitLevelEstimations into the caller's builder.
        /// </summary>
        public static void ToJson(this UnitLevelEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills UnitLevelEstimations only when IsValidNode accepts the node.
        /// </summary>
        public static void FromJsonNode(this UnitLevelEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUnitLevelEstimations(data, node);
            }
        }

        /// <summary>
        /// Returns the JSON of UnitUpgradeEstimations.
        /// </summary>
        public static string ToJson(this UnitUpgradeEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes UnitUpgradeEstimations into text.
        /// </summary>
        public static void ToJson(this UnitUpgradeEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// An invalid node keeps UnitUpgradeEstimations as it was.
        /// </summary>
        public static void FromJsonNode(this UnitUpgradeEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeUnitUpgradeEstimations(data, node);
            }
        }

        /// <summary>
        /// Serializes HeroEstimations into a string.
        /// </summary>
        public static string ToJson(this HeroEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes HeroEstimations into the caller's builder.
        /// </summary>
        public static void ToJson(this HeroEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills HeroEstimations in place from a valid node.
        /// </summary>
        public static void FromJsonNode(this HeroEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeHeroEstimations(data, node);
            }
        }

        /// <summary>
        /// Returns HeroXpEstimations JSON.
        /// </summary>
        public static string ToJson(this HeroXpEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes HeroXpEstimations into text.
        /// </summary>
        public static void ToJson(this HeroXpEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// A rejected node leaves HeroXpEstimations unchanged.
        /// </summary>
        public static void FromJsonNode(this HeroXpEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeHeroXpEstimations(data, node);
            }
        }

        /// <summary>
        /// Serializes a HeroCatalogItem.
        /// </summary>
        public static string ToJson(this HeroCatalogItem data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes a HeroCatalogItem into the caller's builder, which suits writing a whole catalog
        /// into one buffer.
        /// </summary>
        public static void ToJson(this HeroCatalogItem data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills a HeroCatalogItem only from a valid node.
        /// </summary>
        public static void FromJsonNode(this HeroCatalogItem data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeHeroCatalogItem(data, node);
            }
        }

        /// <summary>
        /// Returns the JSON of HeroTypeEstimations.
        /// </summary>
        public static string ToJson(this HeroTypeEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes HeroTypeEstimations into text.
        /// </summary>
        public static void ToJson(this HeroTypeEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// An invalid node leaves HeroTypeEstimations as it was.
        /// </summary>
        public static void FromJsonNode(this HeroTypeEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeHeroTypeEstimations(data, node);
            }
        }

        /// <summary>
        /// Serializes BattleEstimations into a string.
        /// </summary>
        public static string ToJson(this BattleEstimations data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes BattleEstimations into the caller's builder.
        /// </summary>
        public static void ToJson(this BattleEstimations data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// Fills BattleEstimations in place when the node is valid.
        /// </summary>
        public static void FromJsonNode(this BattleEstimations data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeBattleEstimations(data, node);
            }
        }

        /// <summary>
        /// Returns a MarketOfferData as JSON, with a new builder and string per call.
        /// </summary>
        public static string ToJson(this MarketOfferData data)
        {
            var sb = new System.Text.StringBuilder(64);
            JsonHelpers.Serialize(sb, data);

            return sb.ToString();
        }
        
        /// <summary>
        /// Writes a MarketOfferData into text, so a list of offers needs no per-offer string.
        /// </summary>
        public static void ToJson(this MarketOfferData data, System.Text.StringBuilder text)
        {
            JsonHelpers.Serialize(text, data);
        }

        /// <summary>
        /// A rejected node leaves the MarketOfferData unchanged, and nothing tells the caller that
        /// parsing was skipped.
        /// </summary>
        public static void FromJsonNode(this MarketOfferData data, SimpleJSON.JSONNode node)
        {
            if (JsonHelpers.IsValidNode(node))
            {
                JsonHelpers.DeserializeMarketOfferData(data, node);
            }
        }
    }
}
