/*
 * Converts hero, store, rule and estimation records to and from JSON text. The writers append
 * straight into a caller-supplied StringBuilder, and the readers pull fields out of SimpleJSON
 * nodes. Each record type gets a body writer that emits the braces and fields, a keyed writer that
 * adds the property name and optional leading comma, an array writer, a fill reader that
 * overwrites an existing instance, and factory readers for one instance or an array. Composite
 * records such as GameRulesData nest by calling their members' keyed writers and factory readers,
 * so key strings on both sides must stay identical. Enum-indexed arrays are written as JSON
 * objects keyed by Enum.GetNames order and read back in that same order.
 */
using System;
using System.Text;
using SimpleJSON;

namespace Garrolor.Game.Serialization {
    public static partial class JsonHelpers {

        #region HeroItemData

        /// <summary>
        /// Writes one item as a bare JSON object with no key in front. Only the first field passes
        /// false for the comma flag, so the output starts {"id": with no stray comma and every
        /// later field is preceded by one. Enum fields go out as their member names through
        /// ToString, which is the form the matching DeserializeEnum calls read back.
        /// </summary>
        public static void Serialize(StringBuilder text, HeroItemData data) {
            text.Append('{');
            Serialize(text,     "id",               false,  data.Id);
            Serialize(text,     "version",          true,   data.Version);
            // The removed flag is passed with an extra false, the same value that DeserializeBool
            // falls back to below when the key is absent.
            Serialize(text,     "removed",          true,   data.Removed, false);
            Serialize(text,     "catalogId",        true,   data.CatalogId);
            Serialize(text,     "userId",           true,   data.UserId);
            // Stats use the enum-keyed overload with BattleStatId as the key type, and the reader
            // uses DeserializeIntMap<BattleStatId> for the same key enum.
            Serialize(text,     "stats",            true,   typeof(BattleStatId), data.Stats);
            Serialize(text,     "price",            true,   data.Price);
            // Slot and quality are written as member names, not numbers, so renaming an enum
            // member changes the JSON. The reader passes Unknown as the fallback for each of them.
            Serialize(text,     "slot",             true,   data.Slot.ToString());
            Serialize(text,     "quality",          true,   data.Quality.ToString());
            text.Append('}');
        }
        /// <summary>
        /// Writes a keyed property for use inside another object. A null value writes nothing at
        /// all, not even the comma, so the surrounding object simply lacks the key.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, HeroItemData value) {
            if (value == null) { return; }
            if (addComa) { text.Append(','); }
            // Key text is appended as-is between quotes, so callers pass plain literal names. The
            // enum-keyed writer further down routes its keys through SerializeString instead.
            text.Append('"'); text.Append(name); text.Append("\":");
            Serialize(text, value);
        }
        /// <summary>
        /// Writes a keyed JSON array. Unlike the single-value form, the key and brackets are always
        /// written, so a null array becomes "name":[] and the caller's comma is always used. Null
        /// elements are skipped, and the first flag puts commas only between written elements. For
        /// example, {a, null, b} comes out as [{...},{...}] with two entries, so reading it back
        /// gives length 2 and b moves from index 2 to index 1.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, HeroItemData[] values) {
            bool first = true;
            if (addComa) { text.Append(','); }
            text.Append('"'); text.Append(name); text.Append("\":[");
            if (values != null) {
                foreach (var value in values) {
                    if (value == null) { continue; }
                    if (first) { first = false; } else { text.Append(','); }
                    Serialize(text, value);
                }
            }
            text.Append(']');
        }
        /// <summary>
        /// Overwrites every field listed here from the node, and a missing key gets the listed
        /// default, so a refilled instance keeps none of its earlier values for these fields. The
        /// node is indexed without a check, so callers should pass one that IsValidNode has already
        /// accepted, as the factory overload does.
        /// </summary>
        public static void DeserializeHeroItemData(HeroItemData data, JSONNode node) {
            data.Id =                   DeserializeInt(node[   "id"],     0);
            // Version is read as a long with a 0 fallback, not as an int like the other ids.
            data.Version =              DeserializeLong(node[   "version"], 0);
            data.Removed =              DeserializeBool(node[   "removed"],   false);
            data.CatalogId =            DeserializeInt(node[   "catalogId"], 0);
            data.UserId =               DeserializeInt(node[   "userId"], 0);
            data.Stats =                DeserializeIntMap<BattleStatId>(node["stats"]);
            // Price is read with DeserializeResourceArray, which takes no fallback argument here.
            data.Price =                DeserializeResourceArray(node[   "price"]);
            data.Slot =                 DeserializeEnum<HeroItemSlotId>(node["slot"],                 HeroItemSlotId.Unknown);
            data.Quality =              DeserializeEnum<HeroItemQualityId>(node[   "quality"],              HeroItemQualityId.Unknown);
        }
        /// <summary>
        /// Returns null instead of an empty object when IsValidNode rejects the node, so a nested
        /// field read this way ends up null rather than filled with defaults.
        /// </summary>
        public static HeroItemData DeserializeHeroItemData(JSONNode node) {
            if (IsValidNode(node)) {
                var data = new HeroItemData();
                DeserializeHeroItemData(data, node);
                return data;
            }
            return null;
        }
        /// <summary>
        /// Sizes the result from node.Count and fills each slot through the single-item factory. An
        /// element that IsValidNode rejects stays null in its slot, so indices still line up with
        /// the JSON array. A rejected top node returns null, not an empty array.
        /// </summary>
        public static HeroItemData[] DeserializeHeroItemDataArray(JSONNode node) {
            if (IsValidNode(node)) {
                var data = new HeroItemData[node.Count];
                for (int i = 0; i < data.Length; i++) {
                    data[i] = DeserializeHeroItemData(node[i]);
                }
                return data;
            }
            return null;
        }
        #endregion

        #region HeroInfoData

        /// <summary>
        /// Uses the same layout as the item writer, with groupId, catalogId, level and type after
        /// the shared id, version and removed fields.
        /// </summary>
        public static void Serialize(StringBuilder text, HeroInfoData data) {
            text.Append('{');
            Serialize(text,     "id",               false,  data.Id);
            Serialize(text,     "version",          true,   data.Version);
            Serialize(text,     "removed",          true,   data.Removed, false);
            Serialize(text,     "groupId",          true,   data.GroupId);
            Serialize(text,     "catalogId",        true,   data.CatalogId);
            Serialize(text,     "level",            true,   data.Level);
            Serialize(text,     "stats",            true,   typeof(BattleStatId), data.Stats);
            // Type is written by name, and the reader uses HeroTypeId.Unknown as its fallback.
            Serialize(text,     "type",             true,   data.Type.ToString());
            text.Append('}');
        }
        /// <summary>
        /// This is the hero-info form of the keyed writer: a null hero writes neither the comma nor
        /// the key.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, HeroInfoData value) {
            if (value == null) { return; }
            if (addComa) { text.Append(','); }
            text.Append('"'); text.Append(name); text.Append("\":");
            Serialize(text, value);
        }
        /// <summary>
        /// Always emits the key and brackets; each null hero is dropped together with its comma.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, HeroInfoData[] values) {
            bool first = true;
            if (addComa) { text.Append(','); }
            text.Append('"'); text.Append(name); text.Append("\":[");
            if (values != null) {
                foreach (var value in values) {
                    if (value == null) { continue; }
                    if (first) { first = false; } else { text.Append(','); }
                    Serialize(text, value);
                }
            }
            text.Append(']');
        }
        /// <summary>
        /// Reads the same eight keys that the writer emits. groupId and catalogId fall back to 0
        /// when absent.
        /// </summary>
        public static void DeserializeHeroInfoData(HeroInfoData data, JSONNode node) {
            data.Id =                   DeserializeInt(node[   "id"],     0);
            data.Version =              DeserializeLong(node[   "version"], 0);
            data.Removed =              DeserializeBool(node[   "removed"],   false);
            data.GroupId =              DeserializeInt(node[   "groupId"], 0);
            data.CatalogId =            DeserializeInt(node[   "catalogId"], 0);
            data.Level =                DeserializeLevelInfo(node[     "level"]);
            data.Stats =                DeserializeIntMap<BattleStatId>(node["stats"]);
            data.Type =                 DeserializeEnum<HeroTypeId>(node["type"],                 HeroTypeId.Unknown);
        }
        /// <summary>
        /// Returns null for a rejected node; otherwise it returns a fresh instance filled by the
        /// overload above.
        /// </summary>
        public static HeroInfoData DeserializeHeroInfoData(JSONNode node) {
            if (IsValidNode(node)) {
                var data = new HeroInfoData();
                DeserializeHeroInfoData(data, node);
                return data;
            }
            return null;
        }
        /// <summary>
        /// Produces one slot per JSON element, and any rejected element stays null.
        /// </summary>
        public static HeroInfoData[] DeserializeHeroInfoDataArray(JSONNode node) {
            if (IsValidNode(node)) {
                var data = new HeroInfoData[node.Count];
                for (int i = 0; i < data.Length; i++) {
                    data[i] = DeserializeHeroInfoData(node[i]);
                }
                return data;
            }
            return null;
        }
        #endregion

        #region HeroStoreItemData

        /// <summary>
        /// Passes a second argument for heroId (0), enabled (true), status (Unknown's name) and
        /// createTime (0). Each one equals the fallback the reader below uses for the same key, so
        /// both sides agree on what an absent value means.
        /// </summary>
        public static void Serialize(StringBuilder text, HeroStoreItemData data) {
            text.Append('{');
            Serialize(text,     "id",               false,  data.Id);
            Serialize(text,     "version",          true,   data.Version);
            Serialize(text,     "removed",          true,   data.Removed, false);
            Serialize(text,     "heroId",           true,   data.HeroId, 0);
            Serialize(text,     "enabled",          true,   data.Enabled, true);
            // Both the status and its companion argument go through ToString, so both are member
            // names rather than enum values.
            Serialize(text,     "status",           true,   data.Status.ToString(), HeroStoreItemStatusId.Unknown.ToString());
            Serialize(text,     "level",            true,   data.Level);
            Serialize(text,     "stats",            true,   typeof(BattleStatId), data.Stats);
            Serialize(text,     "type",             true,   data.Type.ToString());
            Serialize(text,     "price",            true,   data.Price);
            // createTime is an int with a 0 fallback on both sides, and the reader uses
            // DeserializeInt for it.
            Serialize(text,     "createTime",       true,   data.CreateTime, 0);
            text.Append('}');
        }
        /// <summary>
        /// A null store item writes nothing, including its leading comma.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, HeroStoreItemData value) {
            if (value == null) { return; }
            if (addComa) { text.Append(','); }
            text.Append('"'); text.Append(name); text.Append("\":");
            Serialize(text, value);
        }
        /// <summary>
        /// A null array still yields "name":[], and null entries are left out without their commas.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, HeroStoreItemData[] values) {
            bool first = true;
            if (addComa) { text.Append(','); }
            text.Append('"'); text.Append(name); text.Append("\":[");
            if (values != null) {
                foreach (var value in values) {
                    if (value == null) { continue; }
                    if (first) { first = false; } else { text.Append(','); }
                    Serialize(text, value);
                }
            }
            text.Append(']');
        }
        /// <summary>
        /// enabled is the only flag here whose fallback is true, so a store item without the key
        /// reads as enabled, while removed falls back to false.
        /// </summary>
        public static void DeserializeHeroStoreItemData(HeroStoreItemData data, JSONNode node) {
            data.Id =                   DeserializeInt(node[   "id"],     0);
            data.Version =              DeserializeLong(node[   "version"], 0);
            data.Removed =              DeserializeBool(node[   "removed"],   false);
            data.HeroId =               DeserializeInt(node[   "heroId"], 0);
            data.Enabled =              DeserializeBool(node[   "enabled"],   true);
            data.Status =               DeserializeEnum<HeroStoreItemStatusId>(node[   "status"], HeroStoreItemStatusId.Unknown);
            // Level and stats use the same readers as hero info.
            data.Level =                DeserializeLevelInfo(node[     "level"]);
            data.Stats =                DeserializeIntMap<BattleStatId>(node["stats"]);
            data.Type =                 DeserializeEnum<HeroTypeId>(node["type"],                 HeroTypeId.Unknown);
            data.Price =                DeserializeResourceArray(node[   "price"]);
            data.CreateTime =           DeserializeInt(node[   "createTime"], 0);
        }
        /// <summary>
        /// Returns null when IsValidNode rejects the node.
        /// </summary>
        public static HeroStoreItemData DeserializeHeroStoreItemData(JSONNode node) {
            if (IsValidNode(node)) {
                var data = new HeroStoreItemData();
                DeserializeHeroStoreItemData(data, node);
                return data;
            }
            return null;
        }
        /// <summary>
        /// Slots whose element is rejected are left null in place.
        /// </summary>
        public static HeroStoreItemData[] DeserializeHeroStoreItemDataArray(JSONNode node) {
            if (IsValidNode(node)) {
                var data = new HeroStoreItemData[node.Count];
                for (int i = 0; i < data.Length; i++) {
                    data[i] = DeserializeHeroStoreItemData(node[i]);
                }
                return data;
            }
            return null;
        }
        #endregion

        #region GlobalGameRulesData

        /// <summary>
        /// The global rules object has only one field, so that property passes false for the comma
        /// and the output is {"fbLoginBonus":...}.
        /// </summary>
        public static void Serialize(StringBuilder text, GlobalGameRulesData data) {
            text.Append('{');
            Serialize(text,     "fbLoginBonus",     false,  data.FbLoginBonus);
            text.Append('}');
        }
        public static void Serialize(StringBuilder text, string name, bool addComa, GlobalGameRulesData value) {
            if (value == null) { return; }
            if (addComa) { text.Append(','); }
            text.Append('"'); text.Append(name); text.Append("\":");
            Serialize(text, value);
        }
        /// <summary>
        /// Same array form as the other types: brackets always, and null entries skipped.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, GlobalGameRulesData[] values) {
            bool first = true;
            if (addComa) { text.Append(','); }
            text.Append('"'); text.Append(name); text.Append("\":[");
            if (values != null) {
                foreach (var value in values) {
                    if (value == null) { continue; }
                    if (first) { first = false; } else { text.Append(','); }
                    Serialize(text, value);
                }
            }
            text.Append(']');
        }
        /// <summary>
        /// Reads only the bonus resource list; any other key in the node is ignored.
        /// </summary>
        public static void DeserializeGlobalGameRulesData(GlobalGameRulesData data, JSONNode node) {
            data.FbLoginBonus =         DeserializeResourceArray(node[   "fbLoginBonus"]);
        }
        public static GlobalGameRulesData DeserializeGlobalGameRulesData(JSONNode node) {
            if (IsValidNode(node)) {
                var data = new GlobalGameRulesData();
                DeserializeGlobalGameRulesData(data, node);
                return data;
            }
            return null;
        }
        /// <summary>
        /// One slot per element, with null wherever the element is rejected.
        /// </summary>
        public static GlobalGameRulesData[] DeserializeGlobalGameRulesDataArray(JSONNode node) {
            if (IsValidNode(node)) {
                var data = new GlobalGameRulesData[node.Count];
                for (int i = 0; i < data.Length; i++) {
                    data[i] = DeserializeGlobalGameRulesData(node[i]);
                }
                return data;
            }
            return null;
        }
        #endregion

        #region GameRulesData

        /// <summary>
        /// Writes eleven estimation sections through the keyed writer for each section's type, and
        /// only the first passes false for the comma. The reader below looks each section up by
        /// key, so only the key strings, not the order, need to match.
        /// </summary>
        public static void Serialize(StringBuilder text, GameRulesData data) {
            text.Append('{');
            Serialize(text,     "userEstimations",     false,  data.UserEstimations);
            Serialize(text,     "ratingEstimations",   true,   data.RatingEstimations);
            Serialize(text,     "tileEstimations",     true,   data.TileEstimations);
            Serialize(text,     "buildingEstimations", true,   data.BuildingEstimations);
            Serialize(text,     "roadEstimations",     true,   data.RoadEstimations);
            Serialize(text, "realmUpgradeEstimations", true,   data.RealmUpgradeEstimations);
            Serialize(text,     "marketEstimations",   true,   data.MarketEstimations);
            Serialize(text,  "internalStoreEstimations",true,   data.InternalStoreEstimations);
            Serialize(text,     "unitEstimations",     true,   data.UnitEstimations);
            Serialize(text,     "heroEstimations",     true,   data.HeroEstimations);
            Serialize(text,     "battleEstimations",   true,   data.BattleEstimations);
            text.Append('}');
        }
        public static void Serialize(StringBuilder text, string name, bool addComa, GameRulesData value) {
            if (value == null) { return; }
            if (addComa) { text.Append(','); }
            text.Append('"'); text.Append(name); text.Append("\":");
            Serialize(text, value);
        }
        public static void Serialize(StringBuilder text, string name, bool addComa, GameRulesData[] values) {
            bool first = true;
            if (addComa) { text.Append(','); }
            text.Append('"'); text.Append(name); text.Append("\":[");
            if (values != null) {
                foreach (var value in values) {
                    if (value == null) { continue; }
                    if (first) { first = false; } else { text.Append(','); }
                    Serialize(text, value);
                }
            }
            text.Append(']');
        }
        /// <summary>
        /// Reads each section by key through its own factory reader. The factory readers in this
        /// file return null when IsValidNode rejects the node, so a section missing from the JSON
        /// leaves that field null rather than default-filled.
        /// </summary>
        public static void DeserializeGameRulesData(GameRulesData data, JSONNode node) {
            data.UserEstimations =      DeserializeUserEstimations(node[     "userEstimations"]);
            data.RatingEstimations =    DeserializeRatingEstimations(node[   "ratingEstimations"]);
            data.TileEstimations =      DeserializeTileEstimations(node[            "tileEstimations"]);
            // buildingEstimations and internalStoreEstimations are read by methods whose names
            // differ from their JSON keys. The key string is what ties each one to the writer
            // above.
            data.BuildingEstimations =  DeserializeTileBuildingEstimations(node["buildingEstimations"]);
            data.RoadEstimations =      DeserializeTileRoadEstimations(node[    "roadEstimations"]);
            data.RealmUpgradeEstimations =DeserializeRealmUpgradeEstimations(node["realmUpgradeEstimations"]);
            data.MarketEstimations =    DeserializeMarketEstimations(node[  "marketEstimations"]);
            data.InternalStoreEstimations = DeserializeInternalStoreWorkerEstimations(node["internalStoreEstimations"]);
            data.UnitEstimations =      DeserializeUnitEstimations(node[    "unitEstimations"]);
            data.HeroEstimations =      DeserializeHeroEstimations(node[    "heroEstimations"]);
            data.BattleEstimations =    DeserializeBattleEstimations(node[  "battleEstimations"]);
        }
        /// <summary>
        /// Returns null for a rejected node; otherwise it fills all eleven sections.
        /// </summary>
        public static GameRulesData DeserializeGameRulesData(JSONNode node) {
            if (IsValidNode(node)) {
                var data = new GameRulesData();
                DeserializeGameRulesData(data, node);
                return data;
            }
            return null;
        }
        public static GameRulesData[] DeserializeGameRulesDataArray(JSONNode node) {
            if (IsValidNode(node)) {
                var data = new GameRulesData[node.Count];
                for (int i = 0; i < data.Length; i++) {
                    data[i] = DeserializeGameRulesData(node[i]);
                }
                return data;
            }
            return null;
        }
        #endregion

        #region RequiredBuildingData

        /// <summary>
        /// The building type goes out first as its TileBuildingId name with no comma, followed by
        /// the level.
        /// </summary>
        public static void Serialize(StringBuilder text, RequiredBuildingData data) {
            text.Append('{');
            Serialize(text,     "type",             false,  data.Type.ToString());
            Serialize(text,     "level",            true,   data.Level);
            text.Append('}');
        }
        public static void Serialize(StringBuilder text, string name, bool addComa, RequiredBuildingData value) {
            if (value == null) { return; }
            if (addComa) { text.Append(','); }
            text.Append('"'); text.Append(name); text.Append("\":");
            Serialize(text, value);
        }
        public static void Serialize(StringBuilder text, string name, bool addComa, RequiredBuildingData[] values) {
            bool first = true;
            if (addComa) { text.Append(','); }
            text.Append('"'); text.Append(name); text.Append("\":[");
            if (values != null) {
                foreach (var value in values) {
                    if (value == null) { continue; }
                    if (first) { first = false; } else { text.Append(','); }
                    Serialize(text, value);
                }
            }
            text.Append(']');
        }
        /// <summary>
        /// Type falls back to TileBuildingId.Unknown and level falls back to 0 when absent.
        /// </summary>
        public static void DeserializeRequiredBuildingData(RequiredBuildingData data, JSONNode node) {
            data.Type =                 DeserializeEnum<TileBuildingId>(node["type"],                 TileBuildingId.Unknown);
            data.Level =                DeserializeInt(node[   "level"], 0);
        }
        public static RequiredBuildingData DeserializeRequiredBuildingData(JSONNode node) {
            if (IsValidNode(node)) {
                var data = new RequiredBuildingData();
                DeserializeRequiredBuildingData(data, node);
                return data;
            }
            return null;
        }
        public static RequiredBuildingData[] DeserializeRequiredBuildingDataArray(JSONNode node) {
            if (IsValidNode(node)) {
                var data = new RequiredBuildingData[node.Count];
                for (int i = 0; i < data.Length; i++) {
                    data[i] = DeserializeRequiredBuildingData(node[i]);
                }
                return data;
            }
            return null;
        }
        #endregion

        #region SqrEstimations

        /// <summary>
        /// Writes the three coefficients under "a", "b" and "c", and the reader uses the same keys
        /// with a 0 fallback.
        /// </summary>
        public static void Serialize(StringBuilder text, SqrEstimations data) {
            text.Append('{');
            Serialize(text,     "a",                false,  data.A);
            Serialize(text,     "b",                true,   data.B);
            Serialize(text,     "c",                true,   data.C);
            text.Append('}');
        }
        public static void Serialize(StringBuilder text, string name, bool addComa, SqrEstimations value) {
            if (value == null) { return; }
            if (addComa) { text.Append(','); }
            text.Append('"'); text.Append(name); text.Append("\":");
            Serialize(text, value);
        }
        public static void Serialize(StringBuilder text, string name, bool addComa, SqrEstimations[] values) {
            bool first = true;
            if (addComa) { text.Append(','); }
            text.Append('"'); text.Append(name); text.Append("\":[");
            if (values != null) {
                foreach (var value in values) {
                    if (value == null) { continue; }
                    if (first) { first = false; } else { text.Append(','); }
                    Serialize(text, value);
                }
            }
            text.Append(']');
        }
        /// <summary>
        /// Writes an enum-indexed array as a JSON object rather than an array, where slot i gets
        /// the key keys[i]. If the key enum's names are X, Y and Z and the values are {p, null, r},
        /// the output is {"X":{...},"Z":{...}}, and the null slot is dropped along with its comma.
        /// values must not be longer than the name list, because keys[i] is read for each non-null
        /// slot. A null array still writes the key and {}.
        /// </summary>
        internal static void Serialize(StringBuilder text, string name, bool addComa, Type keyType, SqrEstimations[] values) {
            bool first = true;
            // Enum.GetNames orders names by their underlying values, so index i means the i-th
            // name in value order. The map reader below uses the same call, which keeps the two
            // sides in step.
            var keys = Enum.GetNames(keyType);
            if (addComa) { text.Append(','); }
            text.Append('"'); text.Append(name); text.Append("\":{");
            if (values != null) {
                for (int i = 0; i < values.Length; i++) {
                    if (values[i] == null) { continue; }
                    if (first) { first = false; } else { text.Append(','); }
                    // Enum names are written through SerializeString rather than appended raw, and
                    // the colon and the entry's object follow.
                    SerializeString(text, keys[i]);
                    text.Append(':');
                    Serialize(text, values[i]);
                }
            }
            text.Append('}');
        }
        /// <summary>
        /// Any coefficient missing from the node becomes 0.
        /// </summary>
        public static void DeserializeSqrEstimations(SqrEstimations data, JSONNode node) {
            data.A =                    DeserializeInt(node[   "a"], 0);
            data.B =                    DeserializeInt(node[   "b"], 0);
            data.C =                    DeserializeInt(node[   "c"], 0);
        }
        public static SqrEstimations DeserializeSqrEstimations(JSONNode node) {
            if (IsValidNode(node)) {
                var data = new SqrEstimations();
                DeserializeSqrEstimations(data, node);
                return data;
            }
            return null;
        }
        /// <summary>
        /// Reads a plain JSON array of coefficient sets, which is the counterpart of the bracketed
        /// writer, not of the name-keyed one.
        /// </summary>
        public static SqrEstimations[] DeserializeSqrEstimationsArray(JSONNode node) {
            if (IsValidNode(node)) {
                var data = new SqrEstimations[node.Count];
                for (int i = 0; i < data.Length; i++) {
                    data[i] = DeserializeSqrEstimations(node[i]);
                }
                return data;
            }
            return null;
        }
        /// <summary>
        /// Reads a name-keyed object back into an array with one slot per name of T, so its length
        /// always equals the name count, however many properties the JSON has. Slot i holds
        /// whatever DeserializeSqrEstimations returns for the property named keys[i], which is null
        /// when IsValidNode rejects it. Properties whose names are not in T are never looked up.
        /// For example, {"X":..,"Z":..} with names X, Y and Z gives three slots, where slot 1 is
        /// whatever the reader yields for the absent Y.
        /// </summary>
        internal static SqrEstimations[] DeserializeSqrEstimationsMap<T>(JSONNode node) where T : struct {
            if (IsValidNode(node)) {
                var keys = Enum.GetNames(typeof(T));
                var data = new SqrEstimations[keys.Length];
                for (int i = 0; i < keys.Length; i++) {
                    data[i] = DeserializeSqrEstimations(node[keys[i]]);
                }
                return data;
            }
            return null;
        }
        #endregion

        #region UserXpEstimations

        /// <summary>
        /// Mixes single coefficient sets with per-unit and per-building tables. The table fields
        /// pass their key enum type, so they are written as name-keyed objects by the enum-keyed
        /// overload.
        /// </summary>
        public static void Serialize(StringBuilder text, UserXpEstimations data) {
            text.Append('{');
            // CaptureTileXp is a plain integer, not a coefficient set.
            Serialize(text,     "captureTileXp",     false,  data.CaptureTileXp);
            Serialize(text,     "realmUpgradeXp",    true,   data.RealmUpgradeXp);
            Serialize(text,     "unitKillXp",        true,   typeof(UnitTypeId),      data.UnitKillXp);
            Serialize(text,     "unitUpgradeXp",     true,   typeof(UnitTypeId),      data.UnitUpgradeXp);
            Serialize(text,     "unitCreateXp",      true,   typeof(UnitTypeId),      data.UnitCreateXp);
            Serialize(text,     "buildingUpgradeXp", true,   typeof(TileBuildingId),  data.BuildingUpgradeXp);
            Serialize(text,     "levelXp",           true,   data.LevelXp);
            Serialize(text,     "battleWinXp",       true,   data.BattleWinXp);
            Serialize(text,     "battleLostXp",      true,   data.BattleLostXp);
            text.Append('}');
        }
        public static void Serialize(StringBuilder text, string name, bool addComa, UserXpEstimations value) {
            if (value == null) { return; }
            if (addComa) { text.Append(','); }
            text.Append('"'); text.Append(name); text.Append("\":");
            Serialize(text, value);
        }
        public static void Serialize(StringBuilder text, string name, bool addComa, UserXpEstimations[] values) {
            bool first = true;
            if (addComa) { text.Append(','); }
            text.Append('"'); text.Append(name); text.Append("\":[");
            if (values != null) {
                foreach (var value in values) {
                    if (value == null) { continue; }
                    if (first) { first = false; } else { text.Append(','); }
                    Serialize(text, value);
                }
            }
            text.Append(']');
        }
        /// <summary>
        /// Each table's reader must use the same enum type as its writer. Pairing UnitTypeId on one
        /// side with TileBuildingId on the other would read values under the wrong names.
        /// </summary>
        public static void DeserializeUserXpEstimations(UserXpEstimations data, JSONNode node) {
            data.CaptureTileXp =        DeserializeInt(node[   "captureTileXp"], 0);
            data.RealmUpgradeXp =       DeserializeSqrEstimations(node[    "realmUpgradeXp"]);
            // The three unit tables share UnitTypeId, so their slot i always refers to the same
            // unit name.
            data.UnitKillXp =           DeserializeSqrEstimationsMap<UnitTypeId>(    node[        "unitKillXp"]);
            data.UnitUpgradeXp =        DeserializeSqrEstimationsMap<UnitTypeId>(    node[        "unitUpgradeXp"]);
            data.UnitCreateXp =         DeserializeSqrEstimationsMap<UnitTypeId>(    node[         "unitCreateXp"]);
            data.BuildingUpgradeXp =    DeserializeSqrEstimationsMap<TileBuildingId>(node[         "buildingUpgradeXp"]);
            data.LevelXp =              DeserializeSqrEstimations(node[    "levelXp"]);
            data.BattleWinXp =          DeserializeSqrEstimations(node[    "battleWinXp"]);
            data.BattleLostXp =         DeserializeSqrEstimations(node[    "battleLostXp"]);
        }
        /// <summary>
        /// Returns null for a rejected node.
        /// </summary>
        public static UserXpEstimations DeserializeUserXpEstimations(JSONNode node) {
            if (IsValidNode(node)) {
                var data = new UserXpEstimations();
                DeserializeUserXpEstimations(data, node);
                return data;
            }
            return null;
        }
        public static UserXpEstimations[] DeserializeUserXpEstimationsArray(JSONNode node) {
            if (IsValidNode(node)) {
                var data = new UserXpEstimations[node.Count];
                for (int i = 0; i < data.Length; i++) {
                    data[i] = DeserializeUserXpEstimations(node[i]);
                }
                return data;
            }
            return null;
        }
        #endregion

        #region RatingEstimations

        /// <summary>
        /// Two flat integer ratings come first, then a road coefficient set and four enum-keyed
        /// tables; realm upgrade ratings are keyed by RealmUpgradeId names.
        /// </summary>
        public static void Serialize(StringBuilder text, RatingEstimations data) {
            text.Append('{');
            Serialize(text,     "captureTileRating",   false,  data.CaptureTileRating);
            Serialize(text,     "createHeroRating",    true,   data.CreateHeroRating);
            Serialize(text,     "roadUpgradeRating",   true,   data.RoadUpgradeRating);
            Serialize(text,     "realmUpgradeRating",  true,   typeof(RealmUpgradeId),  data.RealmUpgradeRating);
            Serialize(text,     "unitCreateRating",    true,   typeof(UnitTypeId),      data.UnitCreateRating);
            Serialize(text,     "unitUpgradeRating",   true,   typeof(UnitTypeId),      data.UnitUpgradeRating);
            Serialize(text,     "buildingUpgradeRating",true,  typeof(TileBuildingId),  data.BuildingUpgradeRating);
            text.Append('}');
        }
        public static void Serialize(StringBuilder text, string name, bool addComa, RatingEstimations value) {
            if (value == null) { return; }
            if (addComa) { text.Append(','); }
            text.Append('"'); text.Append(name); text.Append("\":");
            Serialize(text, value);
        }
        public static void Serialize(StringBuilder text, string name, bool addComa, RatingEstimations[] values) {
            bool first = true;
            if (addComa) { text.Append(','); }
            text.Append('"'); text.Append(name); text.Append("\":[");
            if (values != null) {
                foreach (var value in values) {
                    if (value == null) { continue; }
                    if (first) { first = false; } else { text.Append(','); }
                    Serialize(text, value);
                }
            }
            text.Append(']');
        }
        /// <summary>
        /// Mirrors the writer key for key, and the two integer ratings fall back to 0.
        /// </summary>
        public static void DeserializeRatingEstimations(RatingEstimations data, JSONNode node) {
            data.CaptureTileRating =    DeserializeInt(node[   "captureTileRating"], 0);
            data.CreateHeroRating =     DeserializeInt(node[   "createHeroRating"], 0);
            data.RoadUpgradeRating =    DeserializeSqrEstimations(node[    "roadUpgradeRating"]);
            // Uses RealmUpgradeId, the same key enum the writer passes for this table.
            data.RealmUpgradeRating =   DeserializeSqrEstimationsMap<RealmUpgradeId>(node[    "realmUpgradeRating"]);
            data.UnitCreateRating =     DeserializeSqrEstimationsMap<UnitTypeId>(    node[         "unitCreateRating"]);
            data.UnitUpgradeRating =    DeserializeSqrEstimationsMap<UnitTypeId>(    node[        "unitUpgradeRating"]);
            data.BuildingUpgradeRating =DeserializeSqrEstimationsMap<TileBuildingId>(node[         "buildingUpgradeRating"]);
        }
        public static RatingEstimations DeserializeRatingEstimations(JSONNode node) {
            if (IsValidNode(node)) {
                var data = new RatingEstimations();
                DeserializeRatingEstimations(data, node);
                return data;
            }
            return null;
        }
        /// <summary>
        /// Rejected elements leave null slots, and a rejected top node returns null.
        /// </summary>
        public static RatingEstimations[] DeserializeRatingEstimationsArray(JSONNode node) {
            if (IsValidNode(node)) {
                var data = new RatingEstimations[node.Count];
                for (int i = 0; i < data.Length; i++) {
                    data[i] = DeserializeRatingEstimations(node[i]);
                }
                return data;
            }
            return null;
        }
        #endregion

        #region UserShieldEstimations

        /// <summary>
        /// Writes the two times as plain numbers, with the first-login time placed first without a
        /// comma.
        /// </summary>
        public static void Serialize(StringBuilder text, UserShieldEstimations data) {
            text.Append('{');
            Serialize(text,     "firstLoginTime",    false,  data.FirstLoginTime);
            Serialize(text,     "resetTime",         true,   data.ResetTime);
            text.Append('}');
        }
        public static void Serialize(StringBuilder text, string name, bool addComa, UserShieldEstimations value) {
            if (value == null) { return; }
            if (addComa) { text.Append(','); }
            text.Append('"'); text.Append(name); text.Append("\":");
            Serialize(text, value);
        }
        public static void Serialize(StringBuilder text, string name, bool addComa, UserShieldEstimations[] values) {
            bool first = true;
            if (addComa) { text.Append(','); }
            text.Append('"'); text.Append(name); text.Append("\":[");
            if (values != null) {
                foreach (var value in values) {
                    if (value == null) { continue; }
                    if (first) { first = false; } else { text.Append(','); }
                    Serialize(text, value);
                }
            }
            text.Append(']');
        }
        /// <summary>
        /// Both times fall back to 0 when absent.
        /// </summary>
        public static void DeserializeUserShieldEstimations(UserShieldEstimations data, JSONNode node) {
            data.FirstLoginTime =       DeserializeInt(node[   "firstLoginTime"], 0);
            data.ResetTime =            DeserializeInt(node[   "resetTime"], 0);
        }
        public static UserShieldEstimations DeserializeUserShieldEstimations(JSONNode node) {
            if (IsValidNode(node)) {
                var data = new UserShieldEstimations();
                DeserializeUserShieldEstimations(data, node);
                return data;
            }
            return null;
        }
        public static UserShieldEstimations[] DeserializeUserShieldEstimationsArray(JSONNode node) {
            if (IsValidNode(node)) {
                var data = new UserShieldEstimations[node.Count];
                for (int i = 0; i < data.Length; i++) {
                    data[i] = DeserializeUserShieldEstimations(node[i]);
                }
                return data;
            }
            return null;
        }
        #endregion

        #region UserEstimations

        /// <summary>
        /// Start buildings use the generic Serialize&lt;TileBuildingId&gt; writer, and the reader
        /// pairs it with DeserializeEnumArray rather than a name-keyed table. The xp, realm size
        /// and shield sections nest through their keyed writers.
        /// </summary>
        public static void Serialize(StringBuilder text, UserEstimations data) {
            text.Append('{');
            Serialize(text,     "startResources",         false,  data.StartResources);
            Serialize(text,     "fbLoginResources",       true,   data.FbLoginResources);
            Serialize<TileBuildingId>(text, "startBuildings", true, data.StartBuildings);
            Serialize(text,     "xpEstimations",          true,   data.XpEstimations);
            Serialize(text,     "realmSizeEstimations",   true,   data.RealmSizeEstimations);
            Serialize(text,     "shieldSettings",         true,   data.ShieldSettings);
            text.Append('}');
        }
        public static void Serialize(StringBuilder text, string name, bool addComa, UserEstimations value) {
            if (value == null) { return; }
            if (addComa) { text.Append(','); }
            text.Append('"'); text.Append(name); text.Append("\":");
            Serialize(text, value);
        }
        public static void Serialize(StringBuilder text, string name, bool addComa, UserEstimations[] values) {
            bool first = true;
            if (addComa) { text.Append(','); }
            text.Append('"'); text.Append(name); text.Append("\":[");
            if (values != null) {
                foreach (var value in values) {
                    if (value == null) { continue; }
                    if (first) { first = false; } else { text.Append(','); }
                    Serialize(text, value);
                }
            }
            text.Append(']');
        }
        /// <summary>
        /// Each nested section comes back through its factory reader, so a rejected node leaves
        /// that section null.
        /// </summary>
        public static void DeserializeUserEstimations(UserEstimations data, JSONNode node) {
            data.StartResources =       DeserializeResourceArray(node[                        "startResources"]);
            data.FbLoginResources =     DeserializeResourceArray(node[                        "fbLoginResources"]);
            // TileBuildingId.Unknown is the fallback handed to the enum array reader.
            data.StartBuildings =       DeserializeEnumArray<TileBuildingId>(node[            "startBuildings"],  TileBuildingId.Unknown);
            // XP estimations nest further, since they contain both single coefficient sets and
            // enum-keyed tables.
            data.XpEstimations =        DeserializeUserXpEstimations(node[        "xpEstimations"]);
            data.RealmSizeEstimations = DeserializeSqrEstimations(node[        "realmSizeEstimations"]);
            data.ShieldSettings =       DeserializeUserShieldEstimations(node["shieldSettings"]);
        }
        public static UserEstimations DeserializeUserEstimations(JSONNode node) {
            if (IsValidNode(node)) {
                var data = new UserEstimations();
                DeserializeUserEstimations(data, node);
                return data;
            }
            return null;
        }
        public static UserEstimations[] DeserializeUserEstimationsArray(JSONNode node) {
            if (IsValidNode(node)) {
                var data = new UserEstimations[node.Count];
                for (int i = 0; i < data.Length; i++) {
                    data[i] = DeserializeUserEstimations(node[i]);
                }
                return data;
            }
            return null;
        }
        #endregion

        #region TileEstimations

        /// <summary>
        /// Writes the per-tile-type table as a name-keyed object using TileTypeId names. It is the
        /// only field in this object, so it passes false for the comma.
        /// </summary>
        public static void Serialize(StringBuilder text, TileEstimations data) {
            text.Append('{');
            Serialize(text,     "typeEstimations",               false,  typeof(TileTypeId),                 data.TypeEstimations);
            text.Append('}');
        }
        /// <summary>
        /// A null value writes nothing, not even the comma.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, TileEstimations value) {
            if (value == null) { return; }
            if (addComa) { text.Append(','); }
            text.Append('"'); text.Append(name); text.Append("\":");
            Serialize(text, value);
        }
        #endregion
    }
}
