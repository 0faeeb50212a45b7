/*
 * Converts the game's version, level, store and world records to JSON text and back. Writing
 * appends straight into one shared StringBuilder, and each record type has three writers. A body
 * writer emits the braces and fields. A named wrapper adds an optional leading comma and a quoted
 * key, then calls the body writer. An array writer emits brackets and separates the elements. Body
 * writers call the named wrappers for nested records, so nested objects come out by recursion.
 * Reading walks a SimpleJSON node tree: value-type readers return a zeroed record for an invalid
 * node, class readers return null, and array readers size the result from the node's child count.
 */
namespace Garrolor.Game.Serialization
{
    using System;
    using System.Text;

    using SimpleJSON;

    public static partial class JsonHelpers
    {
        #region Serialization

        /// <summary>
        /// Writes the prefix `,"name":` and then the VersionInfo body. The reader assigns fields
        /// onto default(VersionInfo), so VersionInfo is a value type and there is no null to check
        /// for here, unlike the class-typed wrappers further down. For name "version" with addComa
        /// true, the prefix is `,"version":`.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, VersionInfo value)
        {
            // The caller chooses the comma: pass false for the first key of an object and true for
            // every later key. Getting this wrong leaves a leading comma or joins two keys with no
            // separator.
            if (addComa)
            {
                text.Append(',');
            }

            text.Append('"');
            // The key is appended exactly as given, with no escaping, so names passed here must be
            // plain keys without quotes or backslashes.
            text.Append(name);
            text.Append("\":");

            Serialize(text, value);
        }

        /// <summary>
        /// Writes `"name":[...]` with the elements separated by commas. A null array is still
        /// written, as `[]`, so the key appears in the output either way.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, VersionInfo[] values)
        {
            // `first` stays true until an element has been written, so a comma goes between
            // elements and never before the first one. For three versions the output is
            // `[{..},{..},{..}]`.
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }

            text.Append('"');
            text.Append(name);
            text.Append("\":[");

            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        text.Append(',');
                    }

                    // VersionInfo elements are values, so none are skipped. The class-typed array
                    // writers below do drop null entries.
                    Serialize(text, values[i]);
                }
            }

            text.Append(']');
        }

        /// <summary>
        /// Emits `{"level":..,"xp":..,"levelXp":..}`. Only the first call passes addComa false, so
        /// if these calls are reordered, the false flag must move to whichever field comes first.
        /// </summary>
        public static void Serialize(StringBuilder text, LevelInfo data)
        {
            text.Append('{');

            Serialize(text, "level", false, data.Level);
            Serialize(text, "xp", true, data.Xp);
            Serialize(text, "levelXp", true, data.LevelXp);
            
            text.Append('}');
        }

        /// <summary>
        /// Same prefix logic as the VersionInfo wrapper. LevelInfo is also read by assigning fields
        /// onto a default value, so its body is written without a null check.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, LevelInfo value)
        {
            if (addComa)
            {
                text.Append(',');
            }

            text.Append('"');
            text.Append(name);
            text.Append("\":");

            Serialize(text, value);
        }

        /// <summary>
        /// The output has the form `"levels":[{...},{...}]`, with the key as passed. The loop has
        /// no skip branch, so the number of objects written equals values.Length.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, LevelInfo[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }

            text.Append('"');
            text.Append(name);
            text.Append("\":[");

            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        text.Append(',');
                    }

                    // Each element goes through the LevelInfo body writer directly rather than the
                    // named wrapper, because array elements carry no key.
                    Serialize(text, values[i]);
                }
            }

            text.Append(']');
        }

        /// <summary>
        /// Emits `{"value":..,"maxValue":..}`. Neither field gets a default argument here, and the
        /// reader falls back to 0 for each one.
        /// </summary>
        public static void Serialize(StringBuilder text, LimitedValue data)
        {
            text.Append('{');

            Serialize(text, "value", false, data.Value);
            Serialize(text, "maxValue", true, data.MaxValue);
            
            text.Append('}');
        }

        /// <summary>
        /// Key-and-colon prefix for a single LimitedValue. There is no null test, because the value
        /// is a struct the reader builds from default(LimitedValue).
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, LimitedValue value)
        {
            if (addComa)
            {
                text.Append(',');
            }

            text.Append('"');
            text.Append(name);
            text.Append("\":");

            Serialize(text, value);
        }

        /// <summary>
        /// LimitedValue arrays keep every element. An empty array and a null array both produce
        /// `[]`.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, LimitedValue[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }

            text.Append('"');
            text.Append(name);
            text.Append("\":[");

            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        text.Append(',');
                    }

                    Serialize(text, values[i]);
                }
            }

            text.Append(']');
        }

        /// <summary>
        /// Wraps the item list as `{"items":[...]}`. A null Items still yields `{"items":[]}`,
        /// because the array writer emits empty brackets for null.
        /// </summary>
        public static void Serialize(StringBuilder text, StoreInfo data)
        {
            text.Append('{');

            Serialize(text, "items", false, data.Items);
            
            text.Append('}');
        }

        /// <summary>
        /// Class-typed wrapper: a null value writes nothing at all, neither the comma nor the key,
        /// so the field is simply absent from the enclosing object.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, StoreInfo value)
        {
            // The null check runs before the comma is appended. Checking it later would leave a
            // dangling comma, or a key with no value after it.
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
            text.Append("\":");

            Serialize(text, value);
        }

        /// <summary>
        /// Null StoreInfo entries are dropped rather than written as JSON null. The input [a, null,
        /// b] produces `[{..},{..}]` and reads back as a two-element array.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, StoreInfo[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }

            text.Append('"');
            text.Append(name);
            text.Append("\":[");

            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    StoreInfo value = values[i];
                    
                    // The skip happens before the `first` check, so a leading null does not use up
                    // the no-comma slot. For [null, a] the output is `[{..}]` with no stray comma.
                    if (value == null)
                    {
                        continue;
                    }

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
        /// Enum fields are written by their ToString names, and each default argument is given as a
        /// name too. DeserializeEnum reads these same fields back with matching enum fallbacks.
        /// productId and resourceAmount have no default argument; the other six fields do.
        /// </summary>
        public static void Serialize(StringBuilder text, StoreItem data)
        {
            text.Append('{');

            Serialize(text, "productId", false, data.ProductId);
            // The default is default(StoreItemId), the enum's zero value, which is also the
            // fallback DeserializeStoreItem passes for purchaseItem.
            Serialize(text, "purchaseItem", true, data.PurchaseItem.ToString(), default(StoreItemId).ToString());
            // resourceType uses GOLD as its default on both the write and the read side, not the
            // enum's zero value, so the two must change together.
            Serialize(text, "resourceType", true, data.ResourceType.ToString(), ResourceTypeId.GOLD.ToString());
            Serialize(text, "resourceAmount", true, data.ResourceAmount);
            Serialize(text, "resourceBonusAmount", true, data.ResourceBonusAmount, 0);
            Serialize(text, "tag", true, data.Tag.ToString(), default(StoreItemTagId).ToString());
            Serialize(text, "salePercents", true, data.SalePercents, 0);
            Serialize(text, "saleTimeout", true, data.SaleTimeout, 0);
            
            text.Append('}');
        }

        /// <summary>
        /// Omits the whole `"name":{...}` entry when the item is null, including the comma that
        /// addComa would otherwise add.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, StoreItem value)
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
            text.Append("\":");

            Serialize(text, value);
        }

        /// <summary>
        /// Writes the key and brackets even when the array is null or every entry is null. An array
        /// of only nulls produces `"name":[]`.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, StoreItem[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }

            text.Append('"');
            text.Append(name);
            text.Append("\":[");

            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    StoreItem value = values[i];
                    
                    // Null items are skipped, so the written count can be lower than
                    // values.Length. Readers of this JSON see only the non-null items.
                    if (value == null)
                    {
                        continue;
                    }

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
        /// enabled defaults to true and sale to false, both here and in DeserializeWorkerStoreItem.
        /// The pairs must stay equal so that a missing key means the same thing on both sides.
        /// </summary>
        public static void Serialize(StringBuilder text, WorkerStoreItem data)
        {
            text.Append('{');

            Serialize(text, "id", false, data.Id);
            // Status is written by name, with the enum's zero value as its default; the reader
            // uses that same zero value as its fallback.
            Serialize(text, "status", true, data.Status.ToString(), default(WorkerStoreItemStatusId).ToString());
            Serialize(text, "enabled", true, data.Enabled, true);
            Serialize(text, "sale", true, data.Sale, false);
            Serialize(text, "timeout", true, data.Timeout, 0);
            
            text.Append('}');
        }

        /// <summary>
        /// A null WorkerStoreItem leaves no trace in the output; a non-null one is written as
        /// `"name":{...}` with the optional leading comma.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, WorkerStoreItem value)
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
            text.Append("\":");

            Serialize(text, value);
        }

        /// <summary>
        /// Same skip-null array pattern as the StoreItem array: brackets always written, null
        /// elements dropped, commas only between written elements.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, WorkerStoreItem[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }

            text.Append('"');
            text.Append(name);
            text.Append("\":[");

            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    WorkerStoreItem value = values[i];
                    
                    if (value == null)
                    {
                        continue;
                    }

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
        /// Emits `{"items":[...]}` through the WorkerStoreItem array writer. A null Items therefore
        /// appears as an empty array rather than being left out.
        /// </summary>
        public static void Serialize(StringBuilder text, WorkerStoreInfo data)
        {
            text.Append('{');

            Serialize(text, "items", false, data.Items);
            
            text.Append('}');
        }

        /// <summary>
        /// Wrapper for a whole worker store. When the value is null the caller's object simply
        /// lacks this key.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, WorkerStoreInfo value)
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
            text.Append("\":");

            Serialize(text, value);
        }

        /// <summary>
        /// Arrays of worker stores, with null stores dropped. [s1, null] is written as
        /// `[{"items":[...]}]`.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, WorkerStoreInfo[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }

            text.Append('"');
            text.Append(name);
            text.Append("\":[");

            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    WorkerStoreInfo value = values[i];
                    
                    if (value == null)
                    {
                        continue;
                    }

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
        /// The single result enum is written by name with no default argument. The reader falls
        /// back to default(StoreErrorId) when the key is absent.
        /// </summary>
        public static void Serialize(StringBuilder text, StoreResult data)
        {
            text.Append('{');

            Serialize(text, "result", false, data.Result.ToString());
            
            text.Append('}');
        }

        /// <summary>
        /// Writes nothing for a null StoreResult. Otherwise the prefix and body follow, for example
        /// `,"storeResult":{"result":...}` with addComa true.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, StoreResult value)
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
            text.Append("\":");

            Serialize(text, value);
        }

        /// <summary>
        /// Null results are skipped before the comma decision, so the output array contains only
        /// real results.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, StoreResult[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }

            text.Append('"');
            text.Append(name);
            text.Append("\":[");

            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    StoreResult value = values[i];
                    
                    if (value == null)
                    {
                        continue;
                    }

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
        /// Here `result` holds a plain string, while in StoreResult the same key holds an enum
        /// name. A payload of one shape cannot be read as the other without changing meaning.
        /// </summary>
        public static void Serialize(StringBuilder text, StoreOrderId data)
        {
            text.Append('{');

            Serialize(text, "result", false, data.Result);
            
            text.Append('}');
        }

        /// <summary>
        /// Null StoreOrderId values are omitted entirely, so the surrounding object has no key for
        /// them.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, StoreOrderId value)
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
            text.Append("\":");

            Serialize(text, value);
        }

        /// <summary>
        /// Array of order ids with nulls dropped; [null, null] produces `[]`.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, StoreOrderId[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }

            text.Append('"');
            text.Append(name);
            text.Append("\":[");

            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    StoreOrderId value = values[i];
                    
                    if (value == null)
                    {
                        continue;
                    }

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
        /// Writes the condition type by name and then five limits. The nested controlPoints and
        /// resourcesLimit arrays have no default argument and are read back by
        /// DeserializeTileIdArray and DeserializeResourceArray.
        /// </summary>
        public static void Serialize(StringBuilder text, WorldWinCondition data)
        {
            text.Append('{');

            // type is the first field, so it alone passes addComa false. It is written by name
            // with no default argument.
            Serialize(text, "type", false, data.Type.ToString());
            Serialize(text, "powerLimit", true, data.PowerLimit, 0);
            Serialize(text, "controlPoints", true, data.ControlPoints);
            Serialize(text, "controlPointsLimit", true, data.ControlPointsLimit, 0);
            Serialize(text, "resourcesLimit", true, data.ResourcesLimit);
            Serialize(text, "tilesLimit", true, data.TilesLimit, 0);
            
            text.Append('}');
        }

        /// <summary>
        /// Null conditions leave no key in the output; non-null ones are written as a nested object
        /// after the key.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, WorldWinCondition value)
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
            text.Append("\":");

            Serialize(text, value);
        }

        /// <summary>
        /// Null conditions in the array are dropped, and the `first` flag keeps the commas correct
        /// around any gaps.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, WorldWinCondition[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }

            text.Append('"');
            text.Append(name);
            text.Append("\":[");

            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    WorldWinCondition value = values[i];
                    
                    if (value == null)
                    {
                        continue;
                    }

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
        /// conditionsAnd defaults to true and canWinBeforWorldTimer to false, both here and in the
        /// reader. The key strings must stay spelled identically on both sides, or the flag falls
        /// back to its default after a round trip.
        /// </summary>
        public static void Serialize(StringBuilder text, WorldWinConditionSet data)
        {
            text.Append('{');

            // The conditions array is written even when Conditions is null, as `"conditions":[]`.
            Serialize(text, "conditions", false, data.Conditions);
            Serialize(text, "conditionsAnd", true, data.ConditionsAnd, true);
            Serialize(text, "canWinBeforWorldTimer", true, data.CanWinBeforWorldTimer, false);
            
            text.Append('}');
        }

        /// <summary>
        /// A null condition set is omitted, which is how WorldInfo leaves out winConditions when
        /// none are set.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, WorldWinConditionSet value)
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
            text.Append("\":");

            Serialize(text, value);
        }

        /// <summary>
        /// Array of condition sets, nulls skipped before the comma check.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, WorldWinConditionSet[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }

            text.Append('"');
            text.Append(name);
            text.Append("\":[");

            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    WorldWinConditionSet value = values[i];
                    
                    if (value == null)
                    {
                        continue;
                    }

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
        /// Writes the name, then the nested rewards, then maxPlace. maxPlace has no default
        /// argument here but reads back as 0 when absent.
        /// </summary>
        public static void Serialize(StringBuilder text, WorldReward data)
        {
            text.Append('{');

            Serialize(text, "name", false, data.Name);
            Serialize(text, "rewards", true, data.Rewards);
            Serialize(text, "maxPlace", true, data.MaxPlace);
            
            text.Append('}');
        }

        /// <summary>
        /// Writes nothing for a null WorldReward. WorldInfo's rewards array goes through the array
        /// writer below, which drops null rewards.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, WorldReward value)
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
            text.Append("\":");

            Serialize(text, value);
        }

        /// <summary>
        /// Null rewards are dropped. A WorldInfo whose Rewards is [r1, null, r2] serializes two
        /// reward objects.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, WorldReward[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }

            text.Append('"');
            text.Append(name);
            text.Append("\":[");

            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    WorldReward value = values[i];
                    
                    if (value == null)
                    {
                        continue;
                    }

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
        /// The rewards, player and winner fields are nested records. The reader fills player and
        /// winner with DeserializeUserInfoData, so both keys carry the same record shape.
        /// </summary>
        public static void Serialize(StringBuilder text, WorldFinishInfo data)
        {
            text.Append('{');

            Serialize(text, "rewards", false, data.Rewards);
            Serialize(text, "player", true, data.Player);
            Serialize(text, "winner", true, data.Winner);
            
            text.Append('}');
        }

        /// <summary>
        /// A null finish record is omitted from the enclosing object altogether.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, WorldFinishInfo value)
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
            text.Append("\":");

            Serialize(text, value);
        }

        /// <summary>
        /// Finish records in an array, with null entries skipped.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, WorldFinishInfo[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }

            text.Append('"');
            text.Append(name);
            text.Append("\":[");

            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    WorldFinishInfo value = values[i];
                    
                    if (value == null)
                    {
                        continue;
                    }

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
        /// Writes `{}`. DeserializeWorldRules reads no keys either, so the pair round-trips an
        /// empty object.
        /// </summary>
        public static void Serialize(StringBuilder text, WorldRules data)
        {
            text.Append('{');
            
            text.Append('}');
        }

        /// <summary>
        /// A null WorldRules is omitted; a non-null one appears as `"name":{}`.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, WorldRules value)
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
            text.Append("\":");

            Serialize(text, value);
        }

        /// <summary>
        /// Each non-null WorldRules becomes `{}`, so [a, null, b] is written as `[{},{}]`.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, WorldRules[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }

            text.Append('"');
            text.Append(name);
            text.Append("\":[");

            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    WorldRules value = values[i];
                    
                    if (value == null)
                    {
                        continue;
                    }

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
        /// Writes twenty fields, and only id passes addComa false. The nested records go through
        /// their named writers. winConditions and rules disappear from the object when null, while
        /// a null rewards array is still written as `[]`.
        /// </summary>
        public static void Serialize(StringBuilder text, WorldInfo data)
        {
            text.Append('{');

            Serialize(text, "id", false, data.Id);
            Serialize(text, "iconId", true, data.IconId, 0);
            Serialize(text, "name", true, data.Name);
            Serialize(text, "description", true, data.Description);
            Serialize(text, "enabled", true, data.Enabled, true);
            Serialize(text, "url", true, data.Url);
            // The world type is written by name with the enum's zero value as its default,
            // matching the reader's fallback.
            Serialize(text, "type", true, data.Type.ToString(), default(WorldTypeId).ToString());
            // playersCount is a LimitedValue value, so it is always present. When both numbers are
            // zero it appears as `{"value":0,"maxValue":0}`.
            Serialize(text, "playersCount", true, data.PlayersCount);
            Serialize(text, "winConditions", true, data.WinConditions);
            Serialize(text, "rules", true, data.Rules);
            Serialize(text, "size", true, data.Size);
            Serialize(text, "winConditionsDescription", true, data.WinConditionsDescription);
            Serialize(text, "rewards", true, data.Rewards);
            Serialize(text, "durationTime", true, data.DurationTime);
            // startTime passes the long default 0L, while durationTime passes none. The reader
            // uses 0L as the fallback for both.
            Serialize(text, "startTime", true, data.StartTime, 0L);
            Serialize(text, "minPlayerLevel", true, data.MinPlayerLevel, 0);
            // 1000 is also the reader's fallback for maxPlayerLevel, so an object without this key
            // reads back as 1000, not 0.
            Serialize(text, "maxPlayerLevel", true, data.MaxPlayerLevel, 1000);
            Serialize(text, "isAutogenerated", true, data.IsAutogenerated);
            Serialize(text, "isClosed", true, data.IsClosed, false);
            Serialize(text, "isFinished", true, data.IsFinished, false);
            
            text.Append('}');
        }

        /// <summary>
        /// Null worlds are omitted from the enclosing object.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, WorldInfo value)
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
            text.Append("\":");

            Serialize(text, value);
        }

        /// <summary>
        /// World lists drop null entries. A list of ten worlds with two nulls serializes eight
        /// objects.
        /// </summary>
        public static void Serialize(StringBuilder text, string name, bool addComa, WorldInfo[] values)
        {
            bool first = true;
            if (addComa)
            {
                text.Append(',');
            }

            text.Append('"');
            text.Append(name);
            text.Append("\":[");

            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    WorldInfo value = values[i];
                    
                    if (value == null)
                    {
                        continue;
                    }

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

        #endregion // Serialization




        #region Deserialization

        /// <summary>
        /// Starts from default(VersionInfo), so an invalid node yields 0.0.0 rather than null. Each
        /// part falls back to 0 on its own, so {"major":2} reads as Major 2, Minor 0, BuildNumber
        /// 0.
        /// </summary>
        public static VersionInfo DeserializeVersionInfo(JSONNode node)
        {
            VersionInfo result = default(VersionInfo);

            if (IsValidNode(node))
            {
                result.Major = DeserializeInt(node["major"], 0);
                result.Minor = DeserializeInt(node["minor"], 0);
                result.BuildNumber = DeserializeInt(node["buildNumber"], 0);
            }

            return result;
        }

        /// <summary>
        /// Allocates node.Count slots and reads each child by index. An invalid node returns null
        /// rather than an empty array, so callers must check the result for null.
        /// </summary>
        public static VersionInfo[] DeserializeVersionInfoArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                VersionInfo[] result = new VersionInfo[node.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    // A child that is not a valid node becomes a zeroed VersionInfo, so the array
                    // length stays equal to node.Count.
                    result[i] = DeserializeVersionInfo(node[i]);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Value-type reader: invalid input gives level 0 with 0 xp and 0 levelXp instead of null,
        /// and each missing key becomes 0 on its own.
        /// </summary>
        public static LevelInfo DeserializeLevelInfo(JSONNode node)
        {
            LevelInfo result = default(LevelInfo);

            if (IsValidNode(node))
            {
                result.Level = DeserializeInt(node["level"], 0);
                result.Xp = DeserializeInt(node["xp"], 0);
                result.LevelXp = DeserializeInt(node["levelXp"], 0);
            }

            return result;
        }

        /// <summary>
        /// Produces one LevelInfo per child node. An invalid child becomes a zeroed LevelInfo, not
        /// a gap.
        /// </summary>
        public static LevelInfo[] DeserializeLevelInfoArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                LevelInfo[] result = new LevelInfo[node.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = DeserializeLevelInfo(node[i]);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Each key falls back to 0 on its own, so {"value":3} reads as Value 3 and MaxValue 0.
        /// </summary>
        public static LimitedValue DeserializeLimitedValue(JSONNode node)
        {
            LimitedValue result = default(LimitedValue);

            if (IsValidNode(node))
            {
                result.Value = DeserializeInt(node["value"], 0);
                result.MaxValue = DeserializeInt(node["maxValue"], 0);
            }

            return result;
        }

        /// <summary>
        /// Returns null for an invalid node; otherwise returns an array with node.Count entries.
        /// </summary>
        public static LimitedValue[] DeserializeLimitedValueArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                LimitedValue[] result = new LimitedValue[node.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = DeserializeLimitedValue(node[i]);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Fill overload: it writes into an existing instance and does not validate node itself.
        /// The node-only overload below checks IsValidNode first and then delegates here.
        /// </summary>
        public static void DeserializeStoreInfo(StoreInfo data, JSONNode node)
        {
            // Items is replaced outright. An items value that is not a valid node sets it to null
            // rather than to an empty array.
            data.Items = DeserializeStoreItemArray(node["items"]);
        }

        /// <summary>
        /// Returns null for an invalid node. Otherwise it creates a new StoreInfo and fills it
        /// through the overload above.
        /// </summary>
        public static StoreInfo DeserializeStoreInfo(JSONNode node)
        {
            if (IsValidNode(node))
            {
                StoreInfo result = new StoreInfo();
                DeserializeStoreInfo(result, node);
                return result;
            }

            return null;
        }

        /// <summary>
        /// Unlike the writer, which drops null elements, this keeps the count: an invalid child
        /// becomes a null slot at its index.
        /// </summary>
        public static StoreInfo[] DeserializeStoreInfoArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                StoreInfo[] result = new StoreInfo[node.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = DeserializeStoreInfo(node[i]);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Every field is assigned whether its key is present or not, so reusing an instance resets
        /// each absent key to the fallback shown. resourceType falls back to GOLD, matching the
        /// writer's default.
        /// </summary>
        public static void DeserializeStoreItem(StoreItem data, JSONNode node)
        {
            data.ProductId = DeserializeString(node["productId"], string.Empty);
            // A missing purchaseItem key gives default(StoreItemId), the same zero value the
            // writer uses as its default.
            data.PurchaseItem = DeserializeEnum<StoreItemId>(node["purchaseItem"], default(StoreItemId));
            data.ResourceType = DeserializeEnum<ResourceTypeId>(node["resourceType"], ResourceTypeId.GOLD);
            data.ResourceAmount = DeserializeInt(node["resourceAmount"], 0);
            data.ResourceBonusAmount = DeserializeInt(node["resourceBonusAmount"], 0);
            data.Tag = DeserializeEnum<StoreItemTagId>(node["tag"], default(StoreItemTagId));
            data.SalePercents = DeserializeInt(node["salePercents"], 0);
            data.SaleTimeout = DeserializeInt(node["saleTimeout"], 0);
        }

        /// <summary>
        /// Builds a new StoreItem only for a valid node, and returns null otherwise.
        /// </summary>
        public static StoreItem DeserializeStoreItem(JSONNode node)
        {
            if (IsValidNode(node))
            {
                StoreItem result = new StoreItem();
                DeserializeStoreItem(result, node);
                return result;
            }

            return null;
        }

        /// <summary>
        /// An item array whose invalid children come back as null entries, so code walking it must
        /// check each element for null.
        /// </summary>
        public static StoreItem[] DeserializeStoreItemArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                StoreItem[] result = new StoreItem[node.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = DeserializeStoreItem(node[i]);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// enabled falls back to true, so an item whose JSON has no enabled key is treated as
        /// enabled. sale falls back to false and timeout to 0.
        /// </summary>
        public static void DeserializeWorkerStoreItem(WorkerStoreItem data, JSONNode node)
        {
            data.Id = DeserializeString(node["id"], string.Empty);
            data.Status = DeserializeEnum<WorkerStoreItemStatusId>(node["status"], default(WorkerStoreItemStatusId));
            data.Enabled = DeserializeBool(node["enabled"], true);
            data.Sale = DeserializeBool(node["sale"], false);
            data.Timeout = DeserializeInt(node["timeout"], 0);
        }

        /// <summary>
        /// Null for an invalid node; otherwise a new WorkerStoreItem filled by the overload above.
        /// </summary>
        public static WorkerStoreItem DeserializeWorkerStoreItem(JSONNode node)
        {
            if (IsValidNode(node))
            {
                WorkerStoreItem result = new WorkerStoreItem();
                DeserializeWorkerStoreItem(result, node);
                return result;
            }

            return null;
        }

        /// <summary>
        /// Reads node.Count worker items by index, and returns null when the node itself is
        /// invalid.
        /// </summary>
        public static WorkerStoreItem[] DeserializeWorkerStoreItemArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                WorkerStoreItem[] result = new WorkerStoreItem[node.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = DeserializeWorkerStoreItem(node[i]);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Replaces Items with the parsed array, which is null when the items key is not a valid
        /// node.
        /// </summary>
        public static void DeserializeWorkerStoreInfo(WorkerStoreInfo data, JSONNode node)
        {
            data.Items = DeserializeWorkerStoreItemArray(node["items"]);
        }

        /// <summary>
        /// Creates and fills a WorkerStoreInfo only when the node is valid.
        /// </summary>
        public static WorkerStoreInfo DeserializeWorkerStoreInfo(JSONNode node)
        {
            if (IsValidNode(node))
            {
                WorkerStoreInfo result = new WorkerStoreInfo();
                DeserializeWorkerStoreInfo(result, node);
                return result;
            }

            return null;
        }

        /// <summary>
        /// One WorkerStoreInfo per child, with a null slot for each invalid child.
        /// </summary>
        public static WorkerStoreInfo[] DeserializeWorkerStoreInfoArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                WorkerStoreInfo[] result = new WorkerStoreInfo[node.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = DeserializeWorkerStoreInfo(node[i]);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// A missing result key gives default(StoreErrorId), the enum's zero value.
        /// </summary>
        public static void DeserializeStoreResult(StoreResult data, JSONNode node)
        {
            data.Result = DeserializeEnum<StoreErrorId>(node["result"], default(StoreErrorId));
        }

        /// <summary>
        /// Null for an invalid node, otherwise a new StoreResult with its result enum filled in.
        /// </summary>
        public static StoreResult DeserializeStoreResult(JSONNode node)
        {
            if (IsValidNode(node))
            {
                StoreResult result = new StoreResult();
                DeserializeStoreResult(result, node);
                return result;
            }

            return null;
        }

        /// <summary>
        /// Reads node.Count results by index; invalid children become null entries.
        /// </summary>
        public static StoreResult[] DeserializeStoreResultArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                StoreResult[] result = new StoreResult[node.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = DeserializeStoreResult(node[i]);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// A missing result key gives the empty string, not null.
        /// </summary>
        public static void DeserializeStoreOrderId(StoreOrderId data, JSONNode node)
        {
            data.Result = DeserializeString(node["result"], string.Empty);
        }

        /// <summary>
        /// Wraps the fill overload with the usual validity check, returning null for an invalid
        /// node.
        /// </summary>
        public static StoreOrderId DeserializeStoreOrderId(JSONNode node)
        {
            if (IsValidNode(node))
            {
                StoreOrderId result = new StoreOrderId();
                DeserializeStoreOrderId(result, node);
                return result;
            }

            return null;
        }

        /// <summary>
        /// Order id array sized by node.Count, with null entries for invalid children.
        /// </summary>
        public static StoreOrderId[] DeserializeStoreOrderIdArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                StoreOrderId[] result = new StoreOrderId[node.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = DeserializeStoreOrderId(node[i]);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// The type falls back to the enum's zero value and the three scalar limits fall back to 0.
        /// The two array fields are parsed by DeserializeTileIdArray and DeserializeResourceArray.
        /// </summary>
        public static void DeserializeWorldWinCondition(WorldWinCondition data, JSONNode node)
        {
            data.Type = DeserializeEnum<WorldWinConditionId>(node["type"], default(WorldWinConditionId));
            data.PowerLimit = DeserializeInt(node["powerLimit"], 0);
            data.ControlPoints = DeserializeTileIdArray(node["controlPoints"]);
            data.ControlPointsLimit = DeserializeInt(node["controlPointsLimit"], 0);
            data.ResourcesLimit = DeserializeResourceArray(node["resourcesLimit"]);
            data.TilesLimit = DeserializeInt(node["tilesLimit"], 0);
        }

        /// <summary>
        /// Creates and fills a condition only for a valid node.
        /// </summary>
        public static WorldWinCondition DeserializeWorldWinCondition(JSONNode node)
        {
            if (IsValidNode(node))
            {
                WorldWinCondition result = new WorldWinCondition();
                DeserializeWorldWinCondition(result, node);
                return result;
            }

            return null;
        }

        /// <summary>
        /// Conditions are kept in input order, one per child node.
        /// </summary>
        public static WorldWinCondition[] DeserializeWorldWinConditionArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                WorldWinCondition[] result = new WorldWinCondition[node.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = DeserializeWorldWinCondition(node[i]);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// conditionsAnd falls back to true and canWinBeforWorldTimer to false, matching the
        /// writer's defaults, so a set with no such keys reads the same as it was written.
        /// </summary>
        public static void DeserializeWorldWinConditionSet(WorldWinConditionSet data, JSONNode node)
        {
            data.Conditions = DeserializeWorldWinConditionArray(node["conditions"]);
            data.ConditionsAnd = DeserializeBool(node["conditionsAnd"], true);
            data.CanWinBeforWorldTimer = DeserializeBool(node["canWinBeforWorldTimer"], false);
        }

        /// <summary>
        /// Null for an invalid node, otherwise a new set filled from its keys.
        /// </summary>
        public static WorldWinConditionSet DeserializeWorldWinConditionSet(JSONNode node)
        {
            if (IsValidNode(node))
            {
                WorldWinConditionSet result = new WorldWinConditionSet();
                DeserializeWorldWinConditionSet(result, node);
                return result;
            }

            return null;
        }

        /// <summary>
        /// Condition sets read by index, with null for each invalid child.
        /// </summary>
        public static WorldWinConditionSet[] DeserializeWorldWinConditionSetArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                WorldWinConditionSet[] result = new WorldWinConditionSet[node.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = DeserializeWorldWinConditionSet(node[i]);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// name falls back to the empty string and maxPlace to 0. The nested rewards record is
        /// parsed by DeserializeRewardInfo.
        /// </summary>
        public static void DeserializeWorldReward(WorldReward data, JSONNode node)
        {
            data.Name = DeserializeString(node["name"], string.Empty);
            data.Rewards = DeserializeRewardInfo(node["rewards"]);
            data.MaxPlace = DeserializeInt(node["maxPlace"], 0);
        }

        /// <summary>
        /// Creates a WorldReward only when the node is valid.
        /// </summary>
        public static WorldReward DeserializeWorldReward(JSONNode node)
        {
            if (IsValidNode(node))
            {
                WorldReward result = new WorldReward();
                DeserializeWorldReward(result, node);
                return result;
            }

            return null;
        }

        /// <summary>
        /// Rewards array read by index. It can contain null slots, which the writer would drop on
        /// the next save.
        /// </summary>
        public static WorldReward[] DeserializeWorldRewardArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                WorldReward[] result = new WorldReward[node.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = DeserializeWorldReward(node[i]);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// player and winner are parsed by the same DeserializeUserInfoData reader, so both keys
        /// hold the same record shape.
        /// </summary>
        public static void DeserializeWorldFinishInfo(WorldFinishInfo data, JSONNode node)
        {
            data.Rewards = DeserializeRewardInfo(node["rewards"]);
            data.Player = DeserializeUserInfoData(node["player"]);
            data.Winner = DeserializeUserInfoData(node["winner"]);
        }

        /// <summary>
        /// Returns null for an invalid node, otherwise a filled WorldFinishInfo.
        /// </summary>
        public static WorldFinishInfo DeserializeWorldFinishInfo(JSONNode node)
        {
            if (IsValidNode(node))
            {
                WorldFinishInfo result = new WorldFinishInfo();
                DeserializeWorldFinishInfo(result, node);
                return result;
            }

            return null;
        }

        /// <summary>
        /// Finish records in child order; invalid children become null.
        /// </summary>
        public static WorldFinishInfo[] DeserializeWorldFinishInfoArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                WorldFinishInfo[] result = new WorldFinishInfo[node.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = DeserializeWorldFinishInfo(node[i]);
                }

                return result;
            }

            return null;
        }

        public static void DeserializeWorldRules(WorldRules data, JSONNode node)
        {
            
        }

        /// <summary>
        /// DeserializeWorldRules reads no keys, so any valid node produces a fresh WorldRules, and
        /// an invalid one produces null.
        /// </summary>
        public static WorldRules DeserializeWorldRules(JSONNode node)
        {
            if (IsValidNode(node))
            {
                WorldRules result = new WorldRules();
                DeserializeWorldRules(result, node);
                return result;
            }

            return null;
        }

        /// <summary>
        /// One WorldRules per child node, with null slots for invalid children.
        /// </summary>
        public static WorldRules[] DeserializeWorldRulesArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                WorldRules[] result = new WorldRules[node.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = DeserializeWorldRules(node[i]);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Reads the same twenty keys the writer emits, in the same order. A key renamed on only
        /// one side falls back to the default shown here without any error.
        /// </summary>
        public static void DeserializeWorldInfo(WorldInfo data, JSONNode node)
        {
            data.Id = DeserializeInt(node["id"], 0);
            data.IconId = DeserializeInt(node["iconId"], 0);
            data.Name = DeserializeString(node["name"], string.Empty);
            data.Description = DeserializeString(node["description"], string.Empty);
            data.Enabled = DeserializeBool(node["enabled"], true);
            data.Url = DeserializeString(node["url"], string.Empty);
            data.Type = DeserializeEnum<WorldTypeId>(node["type"], default(WorldTypeId));
            // playersCount is read as a LimitedValue value, so a missing key gives Value 0 and
            // MaxValue 0 rather than null.
            data.PlayersCount = DeserializeLimitedValue(node["playersCount"]);
            // winConditions and rules are class records and come back null for an invalid node.
            // The writer then omits them from the output.
            data.WinConditions = DeserializeWorldWinConditionSet(node["winConditions"]);
            data.Rules = DeserializeWorldRules(node["rules"]);
            data.Size = DeserializeTileIdRect(node["size"]);
            data.WinConditionsDescription = DeserializeString(node["winConditionsDescription"], string.Empty);
            data.Rewards = DeserializeWorldRewardArray(node["rewards"]);
            // durationTime and startTime are read as longs with fallback 0L.
            data.DurationTime = DeserializeLong(node["durationTime"], 0L);
            data.StartTime = DeserializeLong(node["startTime"], 0L);
            // With both level keys missing, the range reads as minimum 0 and maximum 1000.
            data.MinPlayerLevel = DeserializeInt(node["minPlayerLevel"], 0);
            data.MaxPlayerLevel = DeserializeInt(node["maxPlayerLevel"], 1000);
            // isAutogenerated falls back to false here, while the writer passes it with no default
            // argument.
            data.IsAutogenerated = DeserializeBool(node["isAutogenerated"], false);
            data.IsClosed = DeserializeBool(node["isClosed"], false);
            data.IsFinished = DeserializeBool(node["isFinished"], false);
        }
        #endregion // Deserialization
    }
}
