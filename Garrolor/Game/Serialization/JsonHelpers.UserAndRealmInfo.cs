/*
 * Turns game data objects into JSON text appended to a shared StringBuilder, and rebuilds them
 * from SimpleJSON nodes. Most types have a matching set of methods: an object writer that emits
 * the braces and fields, a named writer that emits one "key":value pair, a named array writer, a
 * filler that copies keys from a node into an existing instance, a node reader that builds the
 * instance, and an array reader. Nested objects and arrays are written by calling the named writer
 * for the inner type, so one StringBuilder flows down through the whole tree. Commas are chosen by
 * the caller through addComa: the first field of each object passes false and every later field
 * passes true. Each reader looks up the same key strings its writer emits, so renaming a key means
 * changing both sides.
 */
using System;
using System.Text;
using SimpleJSON;

namespace Garrolor.Game.Serialization
{
    public static partial class JsonHelpers
    {
        #region [WorldInfo]

        /// <summary>
        /// Returns null when IsValidNode rejects the node. Otherwise it creates a new WorldInfo and
        /// passes it to the two-argument overload, which fills in the fields.
        /// </summary>
        public static WorldInfo DeserializeWorldInfo(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var data = new WorldInfo();
                // Filling is delegated to the overload that takes an existing instance, so the
                // validity check stays here and the field mapping lives in one place.
                DeserializeWorldInfo(data, node);
                return data;
            }
            return null;
        }

        /// <summary>
        /// The result has node.Count slots, and each slot is read by the single-item reader. An
        /// element that IsValidNode rejects becomes a null slot, so a three-element node whose
        /// middle entry is rejected yields [w0, null, w2]. If the outer node itself is rejected,
        /// the result is null, not an empty array.
        /// </summary>
        public static WorldInfo[] DeserializeWorldInfoArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var array = new WorldInfo[node.Count];
                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = DeserializeWorldInfo(node[i]);
                }
                return array;
            }
            return null;
        }
        #endregion

        #region [TileBuildingStorageInfo]

        /// <summary>
        /// Writes {"position":...,"resources":...}. The value must not be null, because its
        /// properties are read straight away.
        /// </summary>
        public static void Serialize(StringBuilder text, TileBuildingStorageInfo data)
        {
            text.Append('{');
            // Position comes first, so it passes addComa false. Any field moved in front of it
            // would need false instead, and position would then need true.
            Serialize(text, "position", false, data.Position);
            Serialize(text, "resources", true, data.Resources);
            text.Append('}');
        }

        /// <summary>
        /// Writes "name":{...}. This writer has no null guard and passes the value straight to the
        /// object writer, so callers must pass an instance. For example, with name "x" and addComa
        /// true, it appends ,"x":{...}.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, TileBuildingStorageInfo value)
        {
            // The comma goes in front of the key, not after it, so each field only needs to know
            // whether something came before it inside the same object or array.
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            // The key is appended exactly as given, with no escaping. A name with a quote or
            // backslash would produce invalid JSON, so callers pass plain literal keys.
            text.Append(name);
            text.Append('"');
            text.Append(":");
            Serialize(text, value);
        }

        /// <summary>
        /// Always writes the key and the brackets. A null array becomes "name":[] rather than being
        /// left out. Elements are written without a null filter, and each one is dereferenced by
        /// the object writer, so every element must be non-null.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, TileBuildingStorageInfo[] values)
        {
            // The first flag makes sure a comma goes between elements but not before the first
            // one, so three elements give [A,B,C].
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            text.Append(name);
            text.Append('"');
            text.Append(":[");
            if (values != null)
            {
                foreach (var value in values)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        text.Append(',');
                    }
                    Serialize(text, value);
                }
            }
            text.Append(']');
        }

        /// <summary>
        /// Unlike most readers in this file, this one never returns null. For a rejected node it
        /// returns a fresh instance with the fields as the constructor left them, and only a valid
        /// node causes position and resources to be read.
        /// </summary>
        public static TileBuildingStorageInfo DeserializeTileBuildingStorageInfo(JSONNode node)
        {
            var data = new TileBuildingStorageInfo();
            if (IsValidNode(node))
            {
                data.Position = DeserializeTileId(node["position"]);
                data.Resources = DeserializeResourceArray(node["resources"]);
            }
            return data;
        }

        /// <summary>
        /// Because the element reader always returns an instance, no slot in the result is null. A
        /// rejected element becomes a default instance rather than a hole. The whole array is still
        /// null when the outer node is rejected.
        /// </summary>
        public static TileBuildingStorageInfo[] DeserializeTileBuildingStorageInfoArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var array = new TileBuildingStorageInfo[node.Count];
                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = DeserializeTileBuildingStorageInfo(node[i]);
                }
                return array;
            }
            return null;
        }
        #endregion

        #region [RealmLimits]
        /// <summary>
        /// Writes the four limit fields in a fixed order, each through the LimitedValue writer. The
        /// keys match the ones DeserializeRealmLimits reads.
        /// </summary>
        public static void Serialize(StringBuilder text, RealmLimits data)
        {
            text.Append('{');
            Serialize(text, "unitLimits", false, data.UnitLimits);
            Serialize(text, "builderLimits", true, data.BuilderLimits);
            Serialize(text, "storageLimits", true, data.StorageLimits);
            Serialize(text, "mapSignLimits", true, data.MapSignLimits);
            text.Append('}');
        }

        /// <summary>
        /// A null value writes nothing at all, not even the leading comma, so the key is simply
        /// missing from the parent object. The matching reader then gets a node that IsValidNode
        /// checks and turns into null.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, RealmLimits value)
        {
            if (value == null)
            {
                return;
            }
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            text.Append(name);
            text.Append('"');
            text.Append(":");
            Serialize(text, value);
        }

        /// <summary>
        /// A null array gives "name":[]. Null elements are skipped, and the first flag tracks
        /// emitted elements rather than positions, so the input [a, null, b] produces [A,B] with
        /// exactly one comma.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, RealmLimits[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            text.Append(name);
            text.Append('"');
            text.Append(":[");
            if (values != null)
            {
                foreach (var value in values)
                {
                    // Skipping nulls here matters because the object writer reads properties of
                    // its argument. A null element would otherwise reach that writer.
                    if (value != null)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            text.Append(',');
                        }
                        Serialize(text, value);
                    }
                }
            }
            text.Append(']');
        }

        /// <summary>
        /// Does not check the node itself. The single-node reader runs IsValidNode before calling
        /// it, so a direct caller must pass a node it has already checked. Each field is read
        /// through DeserializeLimitedValue using the same key the writer emits.
        /// </summary>
        public static void DeserializeRealmLimits(RealmLimits data, JSONNode node)
        {
            data.UnitLimits = DeserializeLimitedValue(node["unitLimits"]);
            data.BuilderLimits = DeserializeLimitedValue(node["builderLimits"]);
            data.StorageLimits = DeserializeLimitedValue(node["storageLimits"]);
            data.MapSignLimits = DeserializeLimitedValue(node["mapSignLimits"]);
        }

        /// <summary>
        /// Returns null for a rejected node, and otherwise returns a new RealmLimits filled by the
        /// overload above.
        /// </summary>
        public static RealmLimits DeserializeRealmLimits(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var data = new RealmLimits();
                DeserializeRealmLimits(data, node);
                return data;
            }
            return null;
        }

        /// <summary>
        /// Has node.Count slots. Rejected elements become null slots, and a rejected outer node
        /// gives null.
        /// </summary>
        public static RealmLimits[] DeserializeRealmLimitsArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var array = new RealmLimits[node.Count];
                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = DeserializeRealmLimits(node[i]);
                }
                return array;
            }
            return null;
        }
        #endregion

        #region [RealmInfoData]
        public static void Serialize(StringBuilder text, RealmInfoData data)
        {
            text.Append('{');
            text.Append('}');
        }

        /// <summary>
        /// A null value leaves the key out entirely. Otherwise it writes "name": followed by
        /// whatever the object writer produces for this type.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, RealmInfoData value)
        {
            if (value == null)
            {
                return;
            }
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            text.Append(name);
            text.Append('"');
            text.Append(":");
            Serialize(text, value);
        }

        /// <summary>
        /// Skips null elements and separates only the emitted ones with commas. A null array is
        /// written as an empty JSON array.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, RealmInfoData[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            text.Append(name);
            text.Append('"');
            text.Append(":[");
            if (values != null)
            {
                foreach (var value in values)
                {
                    if (value != null)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            text.Append(',');
                        }
                        Serialize(text, value);
                    }
                }
            }
            text.Append(']');
        }

        public static void DeserializeRealmInfoData(RealmInfoData data, JSONNode node)
        {

        }

        /// <summary>
        /// For any node that IsValidNode accepts, returns a new RealmInfoData after passing it
        /// through the filler. Otherwise it returns null.
        /// </summary>
        public static RealmInfoData DeserializeRealmInfoData(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var data = new RealmInfoData();
                DeserializeRealmInfoData(data, node);
                return data;
            }
            return null;
        }

        /// <summary>
        /// Builds one slot per child node. Rejected children give null slots, and a rejected outer
        /// node gives null.
        /// </summary>
        public static RealmInfoData[] DeserializeRealmInfoDataArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var array = new RealmInfoData[node.Count];
                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = DeserializeRealmInfoData(node[i]);
                }
                return array;
            }
            return null;
        }
        #endregion

        #region [RealmStatisticsData]
        /// <summary>
        /// Writes resources, limits and storage in that order. A null Limits drops the "limits" key
        /// through the named writer's guard. A null Storage is still written as "storage":[], and
        /// every non-null Storage element must itself be non-null, because that array writer does
        /// not filter.
        /// </summary>
        public static void Serialize(StringBuilder text, RealmStatisticsData data)
        {
            text.Append('{');
            Serialize(text, "resources", false, data.Resources);
            Serialize(text, "limits", true, data.Limits);
            Serialize(text, "storage", true, data.Storage);
            text.Append('}');
        }

        /// <summary>
        /// Returns early on null, so a parent object that holds no statistics simply has no key for
        /// them.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, RealmStatisticsData value)
        {
            if (value == null)
            {
                return;
            }
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            text.Append(name);
            text.Append('"');
            text.Append(":");
            Serialize(text, value);
        }

        /// <summary>
        /// Skips null entries and comma-separates only those that are written. A null array is
        /// written as [].
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, RealmStatisticsData[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            text.Append(name);
            text.Append('"');
            text.Append(":[");
            if (values != null)
            {
                foreach (var value in values)
                {
                    if (value != null)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            text.Append(',');
                        }
                        Serialize(text, value);
                    }
                }
            }
            text.Append(']');
        }

        /// <summary>
        /// Limits becomes null when the "limits" node is rejected. Storage becomes null when the
        /// "storage" node is rejected, but its slots are never null, because the storage element
        /// reader always returns an instance.
        /// </summary>
        public static void DeserializeRealmStatisticsData(RealmStatisticsData data, JSONNode node)
        {
            data.Resources = DeserializeResourceArray(node["resources"]);
            data.Limits = DeserializeRealmLimits(node["limits"]);
            data.Storage = DeserializeTileBuildingStorageInfoArray(node["storage"]);
        }

        /// <summary>
        /// Guards the filler with IsValidNode. A rejected node returns null, not an empty
        /// statistics object.
        /// </summary>
        public static RealmStatisticsData DeserializeRealmStatisticsData(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var data = new RealmStatisticsData();
                DeserializeRealmStatisticsData(data, node);
                return data;
            }
            return null;
        }

        /// <summary>
        /// Gives one slot per child. Children that IsValidNode rejects become null.
        /// </summary>
        public static RealmStatisticsData[] DeserializeRealmStatisticsDataArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var array = new RealmStatisticsData[node.Count];
                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = DeserializeRealmStatisticsData(node[i]);
                }
                return array;
            }
            return null;
        }
        #endregion

        #region [DailyQuestData]

        /// <summary>
        /// The fields with a trailing argument (removed, description, arg1, arg2) pass the same
        /// value that DeserializeDailyQuestData uses as its fallback for that key. Id, version,
        /// name, type and reward are written without one.
        /// </summary>
        public static void Serialize(StringBuilder text, DailyQuestData data)
        {
            text.Append('{');
            Serialize(text, "id", false, data.Id);
            Serialize(text, "version", true, data.Version);
            Serialize(text, "removed", true, data.Removed, false);
            Serialize(text, "name", true, data.Name);
            // The type is stored as the enum's name text. For example, DailyQuestTypeId.NotSet is
            // written as "NotSet", and DeserializeEnum with the NotSet fallback reads it back.
            Serialize(text, "type", true, data.Type.ToString());
            Serialize(text, "description", true, data.Description, string.Empty);
            Serialize(text, "arg1", true, data.Arg1, 0);
            Serialize(text, "arg2", true, data.Arg2, string.Empty);
            Serialize(text, "reward", true, data.Reward);
            text.Append('}');
        }

        /// <summary>
        /// Leaves the key out when the quest is null. Otherwise it writes the key, a colon and the
        /// full quest object.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, DailyQuestData value)
        {
            if (value == null)
            {
                return;
            }
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            text.Append(name);
            text.Append('"');
            text.Append(":");
            Serialize(text, value);
        }

        /// <summary>
        /// Null quests are skipped without leaving an extra comma. A null list still gives
        /// "name":[].
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, DailyQuestData[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            text.Append(name);
            text.Append('"');
            text.Append(":[");
            if (values != null)
            {
                foreach (var value in values)
                {
                    if (value != null)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            text.Append(',');
                        }
                        Serialize(text, value);
                    }
                }
            }
            text.Append(']');
        }

        /// <summary>
        /// Reads every key the writer emits, with a fallback for each scalar: 0 for id and arg1,
        /// false for removed, an empty string for the texts, and NotSet for type. Version is read
        /// as a long, matching the long value the writer is given.
        /// </summary>
        public static void DeserializeDailyQuestData(DailyQuestData data, JSONNode node)
        {
            data.Id = DeserializeInt(node["id"], 0);
            data.Version = DeserializeLong(node["version"], 0);
            data.Removed = DeserializeBool(node["removed"], false);
            data.Name = DeserializeString(node["name"], string.Empty);
            data.Type = DeserializeEnum<DailyQuestTypeId>(node["type"], DailyQuestTypeId.NotSet);
            data.Description = DeserializeString(node["description"], string.Empty);
            data.Arg1 = DeserializeInt(node["arg1"], 0);
            data.Arg2 = DeserializeString(node["arg2"], string.Empty);
            data.Reward = DeserializeResourceArray(node["reward"]);
        }

        /// <summary>
        /// Returns null for a rejected node, and otherwise returns a newly filled DailyQuestData.
        /// </summary>
        public static DailyQuestData DeserializeDailyQuestData(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var data = new DailyQuestData();
                DeserializeDailyQuestData(data, node);
                return data;
            }
            return null;
        }

        /// <summary>
        /// Gives one slot per child. Rejected children become null slots, and the whole result is
        /// null when the outer node is rejected.
        /// </summary>
        public static DailyQuestData[] DeserializeDailyQuestDataArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var array = new DailyQuestData[node.Count];
                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = DeserializeDailyQuestData(node[i]);
                }
                return array;
            }
            return null;
        }
        #endregion

        #region [DailyQuestInstanceData]

        /// <summary>
        /// Writes the same nine keys, in the same order, as the DailyQuestData writer, then adds
        /// progressArg1, progressArg2 and completed. The extra fields keep addComa true because
        /// they always follow reward.
        /// </summary>
        public static void Serialize(StringBuilder text, DailyQuestInstanceData data)
        {
            text.Append('{');
            Serialize(text, "id", false, data.Id);
            Serialize(text, "version", true, data.Version);
            Serialize(text, "removed", true, data.Removed, false);
            Serialize(text, "name", true, data.Name);
            Serialize(text, "type", true, data.Type.ToString());
            Serialize(text, "description", true, data.Description, string.Empty);
            Serialize(text, "arg1", true, data.Arg1, 0);
            Serialize(text, "arg2", true, data.Arg2, string.Empty);
            Serialize(text, "reward", true, data.Reward);
            // These defaults (0, an empty string and false) are the same fallbacks the instance
            // reader passes for these keys.
            Serialize(text, "progressArg1", true, data.ProgressArg1, 0);
            Serialize(text, "progressArg2", true, data.ProgressArg2, string.Empty);
            Serialize(text, "completed", true, data.Completed, false);
            text.Append('}');
        }

        /// <summary>
        /// A null instance writes nothing, so the parent object leaves out this key.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, DailyQuestInstanceData value)
        {
            if (value == null)
            {
                return;
            }
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            text.Append(name);
            text.Append('"');
            text.Append(":");
            Serialize(text, value);
        }

        /// <summary>
        /// Used for the quests list of DailyQuestsInfo. Null instances are dropped and commas
        /// appear only between written ones.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, DailyQuestInstanceData[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            text.Append(name);
            text.Append('"');
            text.Append(":[");
            if (values != null)
            {
                foreach (var value in values)
                {
                    if (value != null)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            text.Append(',');
                        }
                        Serialize(text, value);
                    }
                }
            }
            text.Append(']');
        }

        /// <summary>
        /// The first nine reads match DeserializeDailyQuestData key for key. If a shared field
        /// changes, both fillers and both writers have to change together.
        /// </summary>
        public static void DeserializeDailyQuestInstanceData(DailyQuestInstanceData data, JSONNode node)
        {
            data.Id = DeserializeInt(node["id"], 0);
            data.Version = DeserializeLong(node["version"], 0);
            data.Removed = DeserializeBool(node["removed"], false);
            data.Name = DeserializeString(node["name"], string.Empty);
            data.Type = DeserializeEnum<DailyQuestTypeId>(node["type"], DailyQuestTypeId.NotSet);
            data.Description = DeserializeString(node["description"], string.Empty);
            data.Arg1 = DeserializeInt(node["arg1"], 0);
            data.Arg2 = DeserializeString(node["arg2"], string.Empty);
            data.Reward = DeserializeResourceArray(node["reward"]);
            // Progress fields fall back to 0, an empty string and false, which is the same as a
            // quest with no recorded progress.
            data.ProgressArg1 = DeserializeInt(node["progressArg1"], 0);
            data.ProgressArg2 = DeserializeString(node["progressArg2"], string.Empty);
            data.Completed = DeserializeBool(node["completed"], false);
        }

        /// <summary>
        /// Returns null for a rejected node. Otherwise it creates and fills a new instance.
        /// </summary>
        public static DailyQuestInstanceData DeserializeDailyQuestInstanceData(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var data = new DailyQuestInstanceData();
                DeserializeDailyQuestInstanceData(data, node);
                return data;
            }
            return null;
        }

        /// <summary>
        /// Gives one slot per child node. A child rejected by IsValidNode gives a null slot in the
        /// result.
        /// </summary>
        public static DailyQuestInstanceData[] DeserializeDailyQuestInstanceDataArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var array = new DailyQuestInstanceData[node.Count];
                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = DeserializeDailyQuestInstanceData(node[i]);
                }
                return array;
            }
            return null;
        }
        #endregion

        #region [DailyQuestsInfo]

        /// <summary>
        /// Quests are written through the DailyQuestInstanceData array writer, so null quests
        /// disappear and a null list gives "quests":[]. Reward follows with a leading comma.
        /// </summary>
        public static void Serialize(StringBuilder text, DailyQuestsInfo data)
        {
            text.Append('{');
            Serialize(text, "quests", false, data.Quests);
            Serialize(text, "reward", true, data.Reward);
            text.Append('}');
        }

        /// <summary>
        /// Returns early for null, so the key is left out rather than written as null.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, DailyQuestsInfo value)
        {
            if (value == null)
            {
                return;
            }
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            text.Append(name);
            text.Append('"');
            text.Append(":");
            Serialize(text, value);
        }

        /// <summary>
        /// Writes only the non-null entries, comma-separated. A null array still yields the
        /// brackets.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, DailyQuestsInfo[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            text.Append(name);
            text.Append('"');
            text.Append(":[");
            if (values != null)
            {
                foreach (var value in values)
                {
                    if (value != null)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            text.Append(',');
                        }
                        Serialize(text, value);
                    }
                }
            }
            text.Append(']');
        }

        /// <summary>
        /// Quests becomes null when the "quests" node is rejected, and a valid list can contain
        /// null slots for rejected entries. Reward is read by the shared resource array reader.
        /// </summary>
        public static void DeserializeDailyQuestsInfo(DailyQuestsInfo data, JSONNode node)
        {
            data.Quests = DeserializeDailyQuestInstanceDataArray(node["quests"]);
            data.Reward = DeserializeResourceArray(node["reward"]);
        }

        /// <summary>
        /// Returns null if IsValidNode rejects the node. Otherwise it returns a fresh instance
        /// filled from it.
        /// </summary>
        public static DailyQuestsInfo DeserializeDailyQuestsInfo(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var data = new DailyQuestsInfo();
                DeserializeDailyQuestsInfo(data, node);
                return data;
            }
            return null;
        }

        /// <summary>
        /// Has node.Count slots. Rejected elements are null, and a rejected outer node gives null.
        /// </summary>
        public static DailyQuestsInfo[] DeserializeDailyQuestsInfoArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var array = new DailyQuestsInfo[node.Count];
                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = DeserializeDailyQuestsInfo(node[i]);
                }
                return array;
            }
            return null;
        }
        #endregion

        #region [UserOnlineStatusInfo]

        /// <summary>
        /// Writes userId, status and muteState with no default arguments. Status is written as the
        /// enum name text, so the reader can match it by name.
        /// </summary>
        public static void Serialize(StringBuilder text, UserOnlineStatusInfo data)
        {
            text.Append('{');
            Serialize(text, "userId", false, data.UserId);
            Serialize(text, "status", true, data.Status.ToString());
            Serialize(text, "muteState", true, data.MuteState);
            text.Append('}');
        }

        /// <summary>
        /// A null status info is left out of the parent object entirely.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, UserOnlineStatusInfo value)
        {
            if (value == null)
            {
                return;
            }
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            text.Append(name);
            text.Append('"');
            text.Append(":");
            Serialize(text, value);
        }

        /// <summary>
        /// Null entries are skipped. The first flag places commas only between the entries that are
        /// written.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, UserOnlineStatusInfo[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            text.Append(name);
            text.Append('"');
            text.Append(":[");
            if (values != null)
            {
                foreach (var value in values)
                {
                    if (value != null)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            text.Append(',');
                        }
                        Serialize(text, value);
                    }
                }
            }
            text.Append(']');
        }

        /// <summary>
        /// A missing or unreadable status falls back to UserOnlineStatusId.NotSet. The user id
        /// falls back to 0 and the mute state to false.
        /// </summary>
        public static void DeserializeUserOnlineStatusInfo(UserOnlineStatusInfo data, JSONNode node)
        {
            data.UserId = DeserializeInt(node["userId"], 0);
            data.Status = DeserializeEnum<UserOnlineStatusId>(node["status"], UserOnlineStatusId.NotSet);
            data.MuteState = DeserializeBool(node["muteState"], false);
        }

        /// <summary>
        /// Returns null for a rejected node. Otherwise it returns a new, filled instance.
        /// </summary>
        public static UserOnlineStatusInfo DeserializeUserOnlineStatusInfo(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var data = new UserOnlineStatusInfo();
                DeserializeUserOnlineStatusInfo(data, node);
                return data;
            }
            return null;
        }

        /// <summary>
        /// Gives one slot per child node, and rejected children become null.
        /// </summary>
        public static UserOnlineStatusInfo[] DeserializeUserOnlineStatusInfoArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var array = new UserOnlineStatusInfo[node.Count];
                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = DeserializeUserOnlineStatusInfo(node[i]);
                }
                return array;
            }
            return null;
        }
        #endregion

        #region [UserRealmInfo]

        /// <summary>
        /// Writes the realm snapshot fields in a fixed order. The three level and upgrade maps pass
        /// the enum Type of their keys, and the reader uses the same enum per key through
        /// DeserializeIntMap, so the key type given on each side must match.
        /// </summary>
        public static void Serialize(StringBuilder text, UserRealmInfo data)
        {
            text.Append('{');
            Serialize(text, "userId", false, data.UserId);
            // UnitTypeId here pairs with DeserializeIntMap<UnitTypeId> in the filler.
            // BuildingLevels and Upgrades follow the same pairing with their own enums.
            Serialize(text, "unitLevels", true, typeof(UnitTypeId), data.UnitLevels);
            Serialize(text, "buildingLevels", true, typeof(TileBuildingId), data.BuildingLevels);
            Serialize(text, "upgrades", true, typeof(RealmUpgradeId), data.Upgrades);
            Serialize(text, "rating", true, data.Rating, 0);
            Serialize(text, "rank", true, data.Rank, 0);
            // Capital, neutralCapitals and buffs are delegated to the writers for their own types.
            // The readers on the other side are DeserializeTileId and the two array readers used
            // in the filler.
            Serialize(text, "capital", true, data.Capital);
            Serialize(text, "neutralCapitals", true, data.NeutralCapitals);
            Serialize(text, "buffs", true, data.Buffs);
            Serialize(text, "enemyPlayerName", true, data.EnemyPlayerName, string.Empty);
            Serialize(text, "worldUrl", true, data.WorldUrl, string.Empty);
            // The daily bonus array is an array of resource arrays, and
            // DeserializeResourceArrayArray reads it back.
            Serialize(text, "dailyBonusArray", true, data.DailyBonusArray);
            Serialize(text, "dailyBonusMultiplier", true, data.DailyBonusMultiplier);
            // The closing brace is appended on the same line, after the last field. Any new field
            // has to be written before it.
            Serialize(text, "dailyBonusAvailable", true, data.DailyBonusAvailable, false); text.Append('}');
        }

        /// <summary>
        /// Leaves out the key for a null realm info, which is how UserInfoData ends up without a
        /// "realmInfo" key.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, UserRealmInfo value)
        {
            if (value == null)
            {
                return;
            }
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            text.Append(name);
            text.Append('"');
            text.Append(":");
            Serialize(text, value);
        }

        /// <summary>
        /// Drops null entries and comma-separates the rest. A null array is written as [].
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, UserRealmInfo[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            text.Append(name);
            text.Append('"');
            text.Append(":[");
            if (values != null)
            {
                foreach (var value in values)
                {
                    if (value != null)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            text.Append(',');
                        }
                        Serialize(text, value);
                    }
                }
            }
            text.Append(']');
        }

        /// <summary>
        /// Every scalar falls back to 0, false or an empty string. The maps, capital, neutral
        /// capitals, buffs and daily bonus array are left to their own readers, which decide what a
        /// missing key gives.
        /// </summary>
        public static void DeserializeUserRealmInfo(UserRealmInfo data, JSONNode node)
        {
            data.UserId = DeserializeInt(node["userId"], 0);
            data.UnitLevels = DeserializeIntMap<UnitTypeId>(node["unitLevels"]);
            data.BuildingLevels = DeserializeIntMap<TileBuildingId>(node["buildingLevels"]);
            data.Upgrades = DeserializeIntMap<RealmUpgradeId>(node["upgrades"]);
            data.Rating = DeserializeInt(node["rating"], 0);
            data.Rank = DeserializeInt(node["rank"], 0);
            data.Capital = DeserializeTileId(node["capital"]);
            // Neutral capitals and buffs use array readers. When IsValidNode rejects those nodes,
            // the readers in this file return null rather than an empty array.
            data.NeutralCapitals = DeserializeNeutralCapitalInfoArray(node["neutralCapitals"]);
            data.Buffs = DeserializeRealmBuffInfoArray(node["buffs"]);
            data.EnemyPlayerName = DeserializeString(node["enemyPlayerName"], string.Empty);
            data.WorldUrl = DeserializeString(node["worldUrl"], string.Empty);
            data.DailyBonusArray = DeserializeResourceArrayArray(node["dailyBonusArray"]);
            // The daily bonus multiplier is read as a plain int with a fallback of 0.
            data.DailyBonusMultiplier = DeserializeInt(node["dailyBonusMultiplier"], 0);
            data.DailyBonusAvailable = DeserializeBool(node["dailyBonusAvailable"], false);
        }

        /// <summary>
        /// Returns null for a rejected node. DeserializeUserInfoData relies on this, so a user
        /// without realm data gets a null RealmInfo.
        /// </summary>
        public static UserRealmInfo DeserializeUserRealmInfo(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var data = new UserRealmInfo();
                DeserializeUserRealmInfo(data, node);
                return data;
            }
            return null;
        }

        /// <summary>
        /// Gives one slot per child, with null slots for rejected children.
        /// </summary>
        public static UserRealmInfo[] DeserializeUserRealmInfoArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var array = new UserRealmInfo[node.Count];
                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = DeserializeUserRealmInfo(node[i]);
                }
                return array;
            }
            return null;
        }
        #endregion

        #region [UserBankInfo]
        /// <summary>
        /// Writes the resources and heroes lists, with resources first so that it takes addComa
        /// false.
        /// </summary>
        public static void Serialize(StringBuilder text, UserBankInfo data)
        {
            text.Append('{');
            Serialize(text, "resources", false, data.Resources);
            Serialize(text, "heroes", true, data.Heroes);
            text.Append('}');
        }

        /// <summary>
        /// A null bank writes nothing, so the key is absent in the parent object.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, UserBankInfo value)
        {
            if (value == null)
            {
                return;
            }
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            text.Append(name);
            text.Append('"');
            text.Append(":");
            Serialize(text, value);
        }

        /// <summary>
        /// Skips null banks and puts commas only between the ones that are written.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, UserBankInfo[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            text.Append(name);
            text.Append('"');
            text.Append(":[");
            if (values != null)
            {
                foreach (var value in values)
                {
                    if (value != null)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            text.Append(',');
                        }
                        Serialize(text, value);
                    }
                }
            }
            text.Append(']');
        }

        /// <summary>
        /// Like the other fillers, it reads the node without checking it. The check is done by the
        /// single-node reader below.
        /// </summary>
        public static void DeserializeUserBankInfo(UserBankInfo data, JSONNode node)
        {
            data.Resources = DeserializeResourceArray(node["resources"]);
            data.Heroes = DeserializeHeroInfoDataArray(node["heroes"]);
        }

        /// <summary>
        /// Returns null when the node is rejected, and otherwise returns a new bank filled from it.
        /// </summary>
        public static UserBankInfo DeserializeUserBankInfo(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var data = new UserBankInfo();
                DeserializeUserBankInfo(data, node);
                return data;
            }
            return null;
        }

        /// <summary>
        /// Gives one slot per child node. Rejected children are stored as null.
        /// </summary>
        public static UserBankInfo[] DeserializeUserBankInfoArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var array = new UserBankInfo[node.Count];
                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = DeserializeUserBankInfo(node[i]);
                }
                return array;
            }
            return null;
        }
        #endregion

        #region [UserRankInfo]

        /// <summary>
        /// Writes the fields used for a ranking entry. Level is written with no default argument
        /// and is read back as a plain int, whereas UserInfoData reads its level as a level-info
        /// object.
        /// </summary>
        public static void Serialize(StringBuilder text, UserRankInfo data)
        {
            text.Append('{');
            Serialize(text, "userId", false, data.UserId);
            Serialize(text, "name", true, data.Name);
            Serialize(text, "level", true, data.Level);
            Serialize(text, "avatarId", true, data.AvatarId, 0);
            Serialize(text, "rating", true, data.Rating, 0);
            Serialize(text, "pvpRating", true, data.PvpRating, 0);
            Serialize(text, "rank", true, data.Rank, 0);
            text.Append('}');
        }

        /// <summary>
        /// Returns without writing anything when the entry is null.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, UserRankInfo value)
        {
            if (value == null)
            {
                return;
            }
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            text.Append(name);
            text.Append('"');
            text.Append(":");
            Serialize(text, value);
        }

        /// <summary>
        /// Null rank entries are dropped. For example, [a, null, b] is written as [A,B].
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, UserRankInfo[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            text.Append(name);
            text.Append('"');
            text.Append(":[");
            if (values != null)
            {
                foreach (var value in values)
                {
                    if (value != null)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            text.Append(',');
                        }
                        Serialize(text, value);
                    }
                }
            }
            text.Append(']');
        }

        /// <summary>
        /// Each field falls back to 0, or to an empty string for the name, when its key is missing
        /// or unreadable.
        /// </summary>
        public static void DeserializeUserRankInfo(UserRankInfo data, JSONNode node)
        {
            data.UserId = DeserializeInt(node["userId"], 0);
            data.Name = DeserializeString(node["name"], string.Empty);
            data.Level = DeserializeInt(node["level"], 0);
            data.AvatarId = DeserializeInt(node["avatarId"], 0);
            data.Rating = DeserializeInt(node["rating"], 0);
            data.PvpRating = DeserializeInt(node["pvpRating"], 0);
            data.Rank = DeserializeInt(node["rank"], 0);
        }

        /// <summary>
        /// Returns null for a rejected node. Otherwise it creates and fills a UserRankInfo.
        /// </summary>
        public static UserRankInfo DeserializeUserRankInfo(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var data = new UserRankInfo();
                DeserializeUserRankInfo(data, node);
                return data;
            }
            return null;
        }

        /// <summary>
        /// Has node.Count slots. A rejected child gives a null slot, and a rejected outer node
        /// gives a null result.
        /// </summary>
        public static UserRankInfo[] DeserializeUserRankInfoArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var array = new UserRankInfo[node.Count];
                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = DeserializeUserRankInfo(node[i]);
                }
                return array;
            }
            return null;
        }
        #endregion

        #region [UserInfoData]
        /// <summary>
        /// Writes the full user record. Id, version, name and level have no default argument, while
        /// the other scalars pass the same fallback that DeserializeUserInfoData uses for that key.
        /// </summary>
        public static void Serialize(StringBuilder text, UserInfoData data)
        {
            text.Append('{');
            Serialize(text, "id", false, data.Id);
            Serialize(text, "version", true, data.Version);
            Serialize(text, "removed", true, data.Removed, false);
            Serialize(text, "name", true, data.Name);
            Serialize(text, "email", true, data.Email, string.Empty);
            Serialize(text, "language", true, data.Language, string.Empty);
            Serialize(text, "facebookId", true, data.FacebookId, string.Empty);
            Serialize(text, "testGroupId", true, data.TestGroupId, 0);
            // Relation and state are compared as name strings. The default argument is the text of
            // NotSet, so a NotSet value gives the writer two equal strings.
            Serialize(text, "relation", true, data.Relation.ToString(), UserRelationTypeId.NotSet.ToString());
            // Level is an object here, read back by DeserializeLevelInfo, unlike the int level in
            // UserRankInfo.
            Serialize(text, "level", true, data.Level);
            Serialize(text, "avatarId", true, data.AvatarId, 0);
            Serialize(text, "emblemId", true, data.EmblemId, 0);
            Serialize(text, "state", true, data.State.ToString(), UserStateId.NotSet.ToString());
            Serialize(text, "rating", true, data.Rating, 0);
            Serialize(text, "rank", true, data.Rank, 0);
            Serialize(text, "pvpRating", true, data.PvpRating, 0);
            // Notifications go through the generic enum array writer with UserNotificationId.
            // DeserializeEnumArray reads them back using NotSet as the fallback.
            Serialize<UserNotificationId>(text, "notifications", true, data.Notifications);
            // The named realm-info writer returns early on null, so a user without realm data has
            // no "realmInfo" key.
            Serialize(text, "realmInfo", true, data.RealmInfo);
            Serialize(text, "tutorialProgress", true, data.TutorialProgress, 0);

            text.Append('}');
        }

        /// <summary>
        /// A null user is left out entirely, and no comma is written for it.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, UserInfoData value)
        {
            if (value == null)
            {
                return;
            }
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            text.Append(name);
            text.Append('"');
            text.Append(":");
            Serialize(text, value);
        }

        /// <summary>
        /// Skips null users and comma-separates the ones that are written. A null array gives [].
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, UserInfoData[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }
            text.Append('"');
            text.Append(name);
            text.Append('"');
            text.Append(":[");
            if (values != null)
            {
                foreach (var value in values)
                {
                    if (value != null)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            text.Append(',');
                        }
                        Serialize(text, value);
                    }
                }
            }
            text.Append(']');
        }

        /// <summary>
        /// Like the other fillers, it does not check the node itself. Scalars fall back to 0,
        /// false, an empty string or NotSet, and version is read as a long.
        /// </summary>
        public static void DeserializeUserInfoData(UserInfoData data, JSONNode node)
        {
            data.Id = DeserializeInt(node["id"], 0);
            data.Version = DeserializeLong(node["version"], 0);
            data.Removed = DeserializeBool(node["removed"], false);
            data.Name = DeserializeString(node["name"], string.Empty);
            data.Email = DeserializeString(node["email"], string.Empty);
            data.Language = DeserializeString(node["language"], string.Empty);
            data.FacebookId = DeserializeString(node["facebookId"], string.Empty);
            data.TestGroupId = DeserializeInt(node["testGroupId"], 0);
            data.Relation = DeserializeEnum<UserRelationTypeId>(node["relation"], UserRelationTypeId.NotSet);
            // Level goes through DeserializeLevelInfo, which matches the object written under the
            // same key.
            data.Level = DeserializeLevelInfo(node["level"]);
            data.AvatarId = DeserializeInt(node["avatarId"], 0);
            data.EmblemId = DeserializeInt(node["emblemId"], 0);
            data.State = DeserializeEnum<UserStateId>(node["state"], UserStateId.NotSet);
            data.Rating = DeserializeInt(node["rating"], 0);
            data.Rank = DeserializeInt(node["rank"], 0);
            data.PvpRating = DeserializeInt(node["pvpRating"], 0);
            // NotSet is passed to DeserializeEnumArray as the fallback, the same enum member that
            // the relation and state reads use.
            data.Notifications = DeserializeEnumArray(node["notifications"], UserNotificationId.NotSet);
            // The nested realm info is null whenever IsValidNode rejects the "realmInfo" node,
            // which includes the case where the writer left the key out.
            data.RealmInfo = DeserializeUserRealmInfo(node["realmInfo"]);
            data.TutorialProgress = DeserializeInt(node["tutorialProgress"], 0);
        }
        #endregion
    }
}
