/*
 * Converts game data to and from JSON in two ways: by appending JSON text to a StringBuilder, and
 * by reading SimpleJSON nodes back into objects. Named field writers emit the key and colon, plus
 * a leading comma when addComa is set, so each caller writes the first field with addComa false
 * and the rest with true. Readers first check nodes with IsValidNode and fall back to a default
 * value or null when a node is missing or unparsable. Numbers use invariant formatting in both
 * directions. The last two methods unwrap raw server replies and pushed events into their data
 * node and metadata.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Garrolor.Common;
using Garrolor.Game.RemoteObjects;
using SimpleJSON;

namespace Garrolor.Game.Serialization
{
    public static partial class JsonHelpers
    {
        /// <summary>
        /// A null value writes nothing at all, not even the comma or key, so the caller's field
        /// sequence stays valid without a dangling separator.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, BattleEstimations value)
        {
            if (value == null)
            {
                return;
            }

            if (addComa)
            {
                text.Append(',');
            }

            text.Append('\"');
            text.Append(name);
            text.Append("\":");

            Serialize(text, value);
        }

        /// <summary>
        /// Unlike the single-value overload, this always writes the key; a null array becomes an
        /// empty list "[]".
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, BattleEstimations[] values)
        {
            var first = true;

            if (addComa)
            {
                text.Append(',');
            }

            text.Append('\"');
            text.Append(name);
            text.Append("\":[");

            if (values != null)
            {
                foreach (var value in values)
                {
                    // Null elements are skipped without a separator, so an array of three with a
                    // null in the middle serializes as two entries and reads back with length two.
                    if (value != null)
                    {
                        // The first flag tracks written elements rather than the loop index, so
                        // skipped nulls never leave a leading or doubled comma.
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
        /// Every field falls back to 0 when missing or unparsable, so a partial node still fills
        /// the whole object.
        /// </summary>
        public static void DeserializeBattleEstimations(BattleEstimations data, JSONNode node)
        {
            data.XpA = DeserializeFloat(node["xpA"], 0.0f);
            data.XpC = DeserializeFloat(node["xpC"], 0.0f);
            data.HexacoinsA = DeserializeFloat(node["hexacoinsA"], 0.0f);
            data.HexacoinsC = DeserializeFloat(node["hexacoinsC"], 0.0f);
            data.ResourceN = DeserializeFloat(node["resourceN"], 0.0f);
            data.DestroyResourceN = DeserializeFloat(node["destroyResourceN"], 0.0f);
            data.DestroyAllResourceN = DeserializeFloat(node["destroyAllResourceN"], 0.0f);
            data.HexaniteProbability = DeserializeFloatArray(node["hexaniteProbability"]);
        }

        public static BattleEstimations DeserializeBattleEstimations(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var result = new BattleEstimations();
                DeserializeBattleEstimations(result, node);
                return result;
            }
            return null;
        }

        public static BattleEstimations[] DeserializeBattleEstimationsArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                // The result keeps the node's element count; an invalid element becomes a null
                // slot rather than being removed.
                var result = new BattleEstimations[node.Count];
                for (int i = 0; i < result.Length; ++i)
                {
                    result[i] = DeserializeBattleEstimations(node[i]);
                }
                return result;
            }
            return null;
        }

        public static void Serialize(StringBuilder text, MarketOfferData data)
        {
            text.Append('{');
            // Id is the first field, so it is written with addComa false; every later field passes
            // true.
            Serialize(text, JsonConstants.Id, false, data.Id);
            Serialize(text, JsonConstants.Version, true, data.Version);
            Serialize(text, JsonConstants.Removed, true, data.Removed, false);
            // The enum is written by name, which DeserializeEnum parses back on read.
            Serialize(text, JsonConstants.SellResourceType, true, data.SellResourceType.ToString());
            Serialize(text, JsonConstants.SellResourceAmount, true, data.SellResourceAmount);
            Serialize(text, JsonConstants.PurchaseResourceType, true, data.PurchaseResourceType.ToString());
            Serialize(text, JsonConstants.PurchaseResourceAmount, true, data.PurchaseResourceAmount);
            Serialize(text, JsonConstants.IsUsed, true, data.IsUsed);
            text.Append('}');
        }

        public static void Serialize(StringBuilder text, string name, bool addComa, MarketOfferData value)
        {
            if (value == null)
            {
                return;
            }

            if (addComa)
            {
                text.Append(',');
            }

            text.Append('\"');
            text.Append(name);
            text.Append("\":");

            Serialize(text, value);
        }

        public static void Serialize(StringBuilder text, string name, bool addComa, MarketOfferData[] values)
        {
            var first = true;

            if (addComa)
            {
                text.Append(',');
            }

            text.Append('\"');
            text.Append(name);
            text.Append("\":[");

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

        public static void DeserializeMarketOfferData(MarketOfferData data, JSONNode node)
        {
            data.Id = DeserializeInt(node[JsonConstants.Id]);
            data.Version = DeserializeLong(node[JsonConstants.Version]);
            data.Removed = DeserializeBool(node[JsonConstants.Removed]);
            // An unknown or missing resource name leaves the enum's default value instead of
            // throwing.
            data.SellResourceType = DeserializeEnum<ResourceTypeId>(node[JsonConstants.SellResourceType]);
            data.SellResourceAmount = DeserializeInt(node[JsonConstants.SellResourceAmount], 0);
            data.PurchaseResourceType = DeserializeEnum<ResourceTypeId>(node[JsonConstants.PurchaseResourceType]);
            data.PurchaseResourceAmount = DeserializeInt(node[JsonConstants.PurchaseResourceAmount], 0);
            data.IsUsed = DeserializeBool(node[JsonConstants.IsUsed]);
        }

        public static MarketOfferData DeserializeMarketOfferData(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var result = new MarketOfferData();
                DeserializeMarketOfferData(result, node);
                return result;
            }
            return null;
        }

        public static MarketOfferData[] DeserializeMarketOfferDataArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var result = new MarketOfferData[node.Count];
                for (int i = 0; i < result.Length; ++i)
                {
                    result[i] = DeserializeMarketOfferData(node[i]);
                }
                return result;
            }
            return null;
        }

        public static bool IsValidNode(JSONNode node)
        {
            // A node whose text equals the JSON null literal counts as absent, so an explicit null
            // and a missing key behave the same for every reader here.
            return node != null && node.Value != JsonConstants.Null;
        }

        /// <summary>
        /// Escapes quote, backslash, slash and five control characters; for example a"b/c becomes
        /// a\"b\/c. Other characters, including other control characters, are copied unchanged. s
        /// must not be null because its Length is read first.
        /// </summary>
        public static string ToJsonString(string s)
        {
            var builder = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; ++i)
            {
                switch (s[i])
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '/': builder.Append("\\/"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\t': builder.Append("\\t"); break;
                    case '\f': builder.Append("\\f"); break;
                    case '\r': builder.Append("\\r"); break;
                    default: builder.Append(s[i]); break;
                }
            }

            return builder.ToString();
        }

        public static string FromJsonString(string s)
        {
            var builder = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; ++i)
            {
                // A backslash in the last position has nothing after it to escape, so it falls to
                // the else branch and is kept literally.
                if (s[i] == '\\' && i < s.Length - 1)
                {
                    ++i;
                    // Only the eight escapes produced by ToJsonString are mapped back; for any
                    // other escape letter both the backslash and that letter are dropped.
                    switch (s[i])
                    {
                        case '"': builder.Append('\"'); break;
                        case '\\': builder.Append('\\'); break;
                        case '/': builder.Append('/'); break;
                        case 'n': builder.Append('\n'); break;
                        case 'b': builder.Append('\b'); break;
                        case 't': builder.Append('\t'); break;
                        case 'f': builder.Append('\f'); break;
                        case 'r': builder.Append('\r'); break;
                    }
                }
                else
                {
                    builder.Append(s[i]);
                }
            }

            return builder.ToString();
        }

        public static void SerializeString(StringBuilder text, string value)
        {
            text.Append('\"');
            text.Append(ToJsonString(value));
            text.Append('\"');
        }

        public static void SerializeInt(StringBuilder text, int value)
        {
            // Invariant formatting keeps the output free of culture-specific group or sign symbols
            // whatever the machine's locale.
            text.Append(value.ToString(NumberFormatInfo.InvariantInfo));
        }

        public static void SerializeShort(StringBuilder text, short value)
        {
            text.Append(value.ToString(NumberFormatInfo.InvariantInfo));
        }

        public static void SerializeLong(StringBuilder text, long value)
        {
            text.Append(value.ToString(NumberFormatInfo.InvariantInfo));
        }

        public static void SerializeFloat(StringBuilder text, float value)
        {
            // The invariant format always uses '.' as the decimal point, which JSON requires; a
            // comma-decimal locale would otherwise write 1,5.
            text.Append(value.ToString(NumberFormatInfo.InvariantInfo));
        }

        public static void SerializeBool(StringBuilder text, bool value)
        {
            if (value)
            {
                text.Append(JsonConstants.True);
            }
            else
            {
                text.Append(JsonConstants.False);
            }
        }

        /// <summary>
        /// Each element is written as a quoted string through ToString, so enums appear by name and
        /// numbers are also quoted. Null values give "[]".
        /// </summary>
        public static void Serialize<T>(StringBuilder text, string name, bool addComa, T[] values) where T: struct
        {
            if (addComa) text.Append(',');

            text.Append('\"');
            text.Append(name);
            text.Append("\":[");

            if (values != null)
            {
                for (int i = 0; i < values.Length; ++i)
                {
                    if (i > 0) text.Append(',');
                    SerializeString(text, values[i].ToString());
                }
            }

            text.Append(']');
        }

        public static string DeserializeString(JSONNode node, string defaultValue = null)
        {
            return IsValidNode(node) ? FromJsonString(node.Value) : defaultValue;
        }

        public static int DeserializeInt(JSONNode node, int defaultValue = 0)
        {
            int value;
            // NumberStyles.Integer accepts surrounding whitespace and a leading sign but no
            // decimal point, so "12.0" yields defaultValue.
            return IsValidNode(node) && int.TryParse(node.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)
                ? value
                : defaultValue;
        }

        public static uint DeserializeUint(JSONNode node, uint defaultValue = 0)
        {
            uint value;
            // A negative value such as "-1" fails to parse as uint and returns defaultValue.
            return IsValidNode(node) && uint.TryParse(node.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)
                ? value
                : defaultValue;
        }

        public static short DeserializeShort(JSONNode node, short defaultValue = 0)
        {
            short value;
            return IsValidNode(node) && short.TryParse(node.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)
                ? value
                : defaultValue;
        }

        public static long DeserializeLong(JSONNode node, long defaultValue = 0)
        {
            long value;
            return IsValidNode(node) && long.TryParse(node.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)
                ? value
                : defaultValue;
        }

        public static bool DeserializeBool(JSONNode node, bool defaultValue = false)
        {
            if (IsValidNode(node))
            {
                bool value;
                // Text "true" or "false" parses in any letter case; any other non-empty text
                // yields true, and empty text yields false.
                if (bool.TryParse(node.Value, out value))
                {
                    return value;
                }
                else
                {
                    return !String.IsNullOrEmpty(node.Value);
                }
            }

            return defaultValue;
        }

        public static float DeserializeFloat(JSONNode node, float defaultValue = 0.0f)
        {
            float value;
            // AllowThousands together with the invariant culture reads "1,234.5" as 1234.5.
            return IsValidNode(node) && float.TryParse(node.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value)
                ? value
                : defaultValue;
        }

        public static T DeserializeEnum<T>(JSONNode node, T defaultValue = default(T)) where T: struct
        {
            if (IsValidNode(node))
            {
                try
                {
                    // Enum.Parse is case-sensitive here and also accepts numeric text; any failure
                    // is caught, so callers get defaultValue instead of an exception.
                    return (T)Enum.Parse(typeof(T), node.Value);
                }
                catch
                {
                }
            }

            return defaultValue;
        }

        public static T[] DeserializeEnumArray<T>(JSONNode node, T defaultValue = default(T)) where T: struct
        {
            if (IsValidNode(node))
            {
                // Each element is parsed on its own, so an unrecognized name becomes defaultValue
                // in its slot and the array length matches the node.
                var result = new T[node.Count];
                for (int i = 0; i < result.Length; ++i)
                {
                    result[i] = DeserializeEnum(node[i], defaultValue);
                }
                return result;
            }

            return null;
        }

        /// <summary>
        /// Looks up one key for each enum member by its name, so keys that match no member are
        /// ignored and the output follows enum order. The caller must already have checked the
        /// node.
        /// </summary>
        private static ResourceArray DeserializeResourceArrayNoArgCheck(JSONNode node)
        {
            var values = new List<ResourceValue>(node.Count);
            foreach (ResourceTypeId type in Enum.GetValues(typeof(ResourceTypeId)))
            {
                var child = node[type.ToString()];
                if (child != null)
                {
                    values.Add(new ResourceValue(type, child.AsInt));
                }
            }
            return new ResourceArray(values.ToArray());
        }

        public static ResourceArray DeserializeResourceArray(JSONNode node)
        {
            // An invalid node gives an empty ResourceArray rather than null, so callers can use
            // the result without a null check.
            return (IsValidNode(node)) ? DeserializeResourceArrayNoArgCheck(node) : new ResourceArray();
        }

        /// <summary>
        /// Mirrors the resource reader: one lookup for each UnitTypeId name, with unmatched keys
        /// ignored.
        /// </summary>
        private static UnitArray DeserializeUnitArrayNoArgCheck(JSONNode node)
        {
            var values = new List<UnitTypeCountPair>(node.Count);
            foreach (UnitTypeId type in Enum.GetValues(typeof(UnitTypeId)))
            {
                var child = node[type.ToString()];
                if (child != null)
                {
                    values.Add(new UnitTypeCountPair(type, child.AsInt));
                }
            }
            return new UnitArray(values.ToArray());
        }

        public static UnitArray DeserializeUnitArray(JSONNode node)
        {
            return (IsValidNode(node)) ? DeserializeUnitArrayNoArgCheck(node) : new UnitArray();
        }

        public static JSONNode Serialize(BattleStats value)
        {
            var node = new JSONClass();

            foreach (BattleStatId type in Enum.GetValues(typeof(BattleStatId)))
            {
                var typeValue = value[type];
                // Only stats above zero are stored, so zero and negative stats are left out of the
                // node.
                if (typeValue > 0)
                {
                    node[type.ToString()] = new JSONData(typeValue);
                }
            }

            return node;
        }

        public static void Serialize(StringBuilder text, ResourceArray r)
        {
            bool first = true;
            text.Append('{');
            for (int i = 0; i < r.Count; ++i)
            {
                var resource = r[i];
                // Entries with a zero or negative value are left out; reading the text back with
                // DeserializeResourceArray then yields pairs only for the positive ones.
                if (resource.Value > 0)
                {
                    if (!first) text.Append(',');
                    first = false;
                    text.Append('\"');
                    text.Append(resource.Type.ToString());
                    text.Append('\"');
                    text.Append(':');
                    text.Append(resource.Value);
                }
            }
            text.Append('}');
        }

        public static void Serialize(StringBuilder text, UnitArray r)
        {
            // Here the flag means "an entry has already been written": it starts false, so the
            // first entry gets no comma, and it is set true after each written entry.
            bool first = false;
            text.Append('{');
            foreach (var pair in r)
            {
                if (pair.Count > 0)
                {
                    if (first) text.Append(',');
                    text.Append('\"');
                    text.Append(pair.Type.ToString());
                    text.Append('\"');
                    text.Append(':');
                    text.Append(pair.Count);
                    if (!first) first = true;
                }
            }
            text.Append('}');
        }

        public static TileIdRect DeserializeTileIdRect(JSONNode node)
        {
            // An invalid node returns the default rectangle, with both corners left at their
            // default values.
            TileIdRect result = default(TileIdRect);

            if (IsValidNode(node))
            {
                result.Min = DeserializeTileId(node[JsonConstants.TileRectMin]);
                result.Max = DeserializeTileId(node[JsonConstants.TileRectMax]);
            }

            return result;
        }

        public static void Serialize(StringBuilder text, TileIdRect data)
        {
            text.Append('{');
            Serialize(text, JsonConstants.TileRectMin, false, data.Min);
            Serialize(text, JsonConstants.TileRectMax, true, data.Max);
            text.Append('}');
        }

        /// <summary>
        /// Always returns an array, empty when the manifest or its bundle list is invalid. A bundle
        /// missing a field gets a null name or hash, or a CRC of 0.
        /// </summary>
        public static IAssetBundleInfo[] DeserializeAssetsManifest(string manifest)
        {
            JSONNode node = JSON.Parse(manifest);
            List<IAssetBundleInfo> assetBundles = new List<IAssetBundleInfo>();

            if (IsValidNode(node))
            {
                JSONNode assets = node[JsonConstants.AssetBundles];

                if (IsValidNode(assets))
                {
                    for (int i = 0; i < assets.Count; ++i)
                    {
                        JSONNode asset = assets[i];
                        string name = DeserializeString(asset[JsonConstants.AssetBundleName]);
                        string hash = DeserializeString(asset[JsonConstants.Hash]);
                        uint crc = DeserializeUint(asset[JsonConstants.CRC]);
                        assetBundles.Add(new AssetBundleInfo(name, hash, crc));
                    }
                }
            }

            return assetBundles.ToArray();
        }

        public static JSONNode DeserializeServerResponse(string s, out ServerDataContext dataContext)
        {
            // The out parameter must be assigned on every path; each branch below sets Error,
            // Timestamp and IsSuccess before returning.
            var node = JSONNode.Parse(s);

            if (node != null)
            {
                JSONNode timestamp = node[JsonConstants.Timestamp];
                JSONNode success = node[JsonConstants.Success];

                if (timestamp != null)
                {
                    // On a parse failure TryParse sets Timestamp to 0.
                    Int64.TryParse(timestamp.Value, out dataContext.Timestamp);
                }
                else
                {
                    dataContext.Timestamp = 0;
                }

                if (success != null)
                {
                    // IsSuccess is set from the flag before the exact text comparison below, which
                    // decides whether the data node is returned.
                    dataContext.IsSuccess = Convert.ToBoolean(success.Value);

                    if (success.Value == JsonConstants.True)
                    {
                        dataContext.Error = String.Empty;
                        // Only this path returns a node; every other outcome returns null and
                        // describes the problem in Error.
                        return node[JsonConstants.Data];
                    }

                    JSONNode message = node[JsonConstants.Message];

                    if (message != null)
                    {
                        dataContext.Error = message.Value;
                    }
                    else
                    {
                        dataContext.Error = String.Empty;
                    }
                }
                else
                {
                    dataContext.IsSuccess = false;
                    dataContext.Error = "No error status present in response";
                }
                
            }
            else
            {
                dataContext.Error = "Failed to parse JSON string";
                dataContext.Timestamp = 0;
                dataContext.IsSuccess = false;
            }

            return null;
        }

        public static JSONNode DeserializeServerEvent(string s, out string eventName, out long timestamp)
        {
            var node = JSONNode.Parse(s);

            if (node != null)
            {
                JSONNode eventNode = node[JsonConstants.Event];
                JSONNode dataNode = node[JsonConstants.Data];
                JSONNode timestampNode = node[JsonConstants.Timestamp];

                if (timestampNode != null)
                {
                    // This parse uses the invariant culture, and an unparsable value leaves
                    // timestamp at 0.
                    long.TryParse(timestampNode.Value, NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out timestamp);
                }
                else
                {
                    timestamp = 0;
                }

                // Both the event name and the data must be present; if either is missing, control
                // falls through and the timestamp is reset to 0 even if it was parsed.
                if (eventNode != null && dataNode != null)
                {
                    eventName = DeserializeString(eventNode);
                    return dataNode;
                }
            }

            timestamp = 0;
            eventName = String.Empty;
            return null;
        }

    }
}
