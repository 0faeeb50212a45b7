/*
 * Converts tile, road, realm-upgrade, market, internal-store worker and building estimation data
 * to and from JSON by hand. The Serialize overloads append to one shared StringBuilder, and each
 * field writer is told through addComa whether a comma must come before it. The Deserialize
 * methods walk SimpleJSON nodes. Each type has the same set of helpers: an object writer, a
 * named-field writer that writes nothing for null, a named array writer that drops null elements,
 * a fill method, a factory that returns null for a rejected node, and an array reader. Some types
 * also have a map writer and reader that key array slots by enum member names.
 */
using System.Text;
using SimpleJSON;

namespace Garrolor.Game.Serialization {
  public static partial class JsonHelpers {

    /// <summary>
    /// Writes "name":[...] with one object per non-null element. The key and brackets are written
    /// even when values is null, giving "name":[]. Null elements are dropped, so [a, null, b] is
    /// written as [a,b] and reads back as two elements, with b moved from index 2 to 1.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, TileEstimations[] values) {
      // Tracks whether an element has been written yet, not the loop index, so a skipped null at
      // the front does not leave a leading comma inside the brackets.
      bool firstItem = true;
      // The caller decides this: it passes false for the first field of an object and true for
      // every later one, so the writer never has to inspect the buffer.
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":[");
      // A null array is treated like an empty one, so the output stays well-formed.
      if (values != null) {
        foreach (TileEstimations value in values) {
          if (value != null) {
            if (firstItem) {
              firstItem = false;
            } else {
              text.Append(',');
            }
            // Delegates to the object writer for TileEstimations, which emits the braces and
            // fields of one element.
            Serialize(text, value);
          }
        }
      }
      // Closes the array whether or not any element was written.
      text.Append(']');
    }

    /// <summary>
    /// Fill form: writes into an instance the caller already owns and overwrites its
    /// TypeEstimations, so the factory below and any caller reusing an object share one field
    /// mapping.
    /// </summary>
    public static void DeserializeTileEstimations(TileEstimations data, JSONNode node) {
      // The map is keyed by TileTypeId member names, so the resulting array has one slot per
      // TileTypeId member, in Enum.GetNames order.
      data.TypeEstimations = DeserializeTileTypeEstimationsMap<TileTypeId>(node["typeEstimations"]);
    }

    /// <summary>
    /// Returns null instead of an empty object when IsValidNode rejects the node, so a missing key
    /// on the parent leaves the parent's field null.
    /// </summary>
    public static TileEstimations DeserializeTileEstimations(JSONNode node) {
      // This validity check is the only guard before construction; the fill method itself reads
      // keys without checking the node.
      if (IsValidNode(node)) {
        TileEstimations data = new TileEstimations();
        DeserializeTileEstimations(data, node);
        return data;
      }
      return null;
    }

    /// <summary>
    /// Reads a JSON array by position, and the result length is node.Count. An element rejected by
    /// IsValidNode becomes a null slot, so nulls can appear after reading even though the array
    /// writer never emits them.
    /// </summary>
    public static TileEstimations[] DeserializeTileEstimationsArray(JSONNode node) {
      if (IsValidNode(node)) {
        var changes = new TileEstimations[node.Count];
        for (int i = 0; i < changes.Length; i++) {
          // Index i here is the position within the JSON array, so it matches the original array
          // index only when the written array had no nulls removed.
          changes[i] = DeserializeTileEstimations(node[i]);
        }
        return changes;
      }
      return null;
    }

    #region TileTypeEstimations

    /// <summary>
    /// First field passes addComa false and the second passes true, which yields
    /// {"moveSpeedMultiplier":...,"resources":...}.
    /// </summary>
    public static void Serialize(StringBuilder text, TileTypeEstimations data) {
      text.Append('{');
      Serialize(text, "moveSpeedMultiplier", false, data.MoveSpeedMultiplier);
      // Resources goes through the generic overload for ResourceTypeId values; the reader pairs it
      // with DeserializeEnumArray<ResourceTypeId>, so both sides must keep the same enum type.
      Serialize<ResourceTypeId>(text, "resources", true, data.Resources);
      text.Append('}');
    }

    /// <summary>
    /// A null value emits nothing at all, neither comma, key nor value, so the key is simply absent
    /// from the object when read back.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, TileTypeEstimations value) {
      if (value == null) {
        return;
      }
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":");
      Serialize(text, value);
    }

    /// <summary>
    /// Same drop-nulls array layout as the TileEstimations array writer, applied to
    /// TileTypeEstimations.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, TileTypeEstimations[] values) {
      bool firstItem = true;
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":[");
      if (values != null) {
        foreach (TileTypeEstimations value in values) {
          if (value != null) {
            if (firstItem) {
              firstItem = false;
            } else {
              text.Append(',');
            }
            Serialize(text, value);
          }
        }
      }
      text.Append(']');
    }

    /// <summary>
    /// Writes the array as a JSON object, not a list: slot i gets the key names[i] from
    /// Enum.GetNames(keyType). For an enum with members A, B, C and values [x, null, z], the output
    /// is "name":{"A":{...},"C":{...}}.
    /// </summary>
    internal static void Serialize(StringBuilder text, string name, bool addComa, System.Type keyType, TileTypeEstimations[] values) {
      bool firstItem = true;
      // Enum.GetNames returns names ordered by underlying value, and that order ties array indices
      // to keys. values.Length must not exceed the member count, or names[i] throws
      // IndexOutOfRangeException.
      var names = System.Enum.GetNames(keyType);
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":{");
      if (values != null) {
        for (int i = 0; i < values.Length; i++) {
          // A null slot omits its key entirely rather than writing null, so the matching map
          // reader must cope with absent keys.
          if (values[i] != null) {
            if (firstItem) {
              firstItem = false;
            } else {
              text.Append(',');
            }
            // Keys go through SerializeString, unlike the field names in this file, which are
            // appended between literal quotes.
            SerializeString(text, names[i]);
            text.Append(':');
            // Each present slot is written with the object writer, so nested values keep their own
            // braces.
            Serialize(text, values[i]);
          }
        }
      }
      text.Append('}');
    }

    /// <summary>
    /// MoveSpeedMultiplier is read as an int, and Resources as an enum array keyed by
    /// ResourceTypeId names, mirroring the writer.
    /// </summary>
    public static void DeserializeTileTypeEstimations(TileTypeEstimations data, JSONNode node) {
      data.MoveSpeedMultiplier = DeserializeInt(node["moveSpeedMultiplier"]);
      data.Resources = DeserializeEnumArray<ResourceTypeId>(node["resources"]);
    }

    /// <summary>
    /// Returns null for a node IsValidNode rejects; otherwise it builds a fresh instance and fills
    /// it.
    /// </summary>
    public static TileTypeEstimations DeserializeTileTypeEstimations(JSONNode node) {
      if (IsValidNode(node)) {
        TileTypeEstimations data = new TileTypeEstimations();
        DeserializeTileTypeEstimations(data, node);
        return data;
      }
      return null;
    }

    /// <summary>
    /// Positional reader: slot i comes from the i-th JSON element.
    /// </summary>
    public static TileTypeEstimations[] DeserializeTileTypeEstimationsArray(JSONNode node) {
      if (IsValidNode(node)) {
        var changes = new TileTypeEstimations[node.Count];
        for (int i = 0; i < changes.Length; i++) {
          changes[i] = DeserializeTileTypeEstimations(node[i]);
        }
        return changes;
      }
      return null;
    }

    /// <summary>
    /// Inverse of the keyed map writer. The array length is the member count of T, and slot i is
    /// looked up by names[i], so a round trip restores each value to its original index. T must be
    /// an enum type, because Enum.GetNames throws ArgumentException for any other struct.
    /// </summary>
    internal static TileTypeEstimations[] DeserializeTileTypeEstimationsMap<T>(JSONNode node) where T : struct {
      if (IsValidNode(node)) {
        var names = System.Enum.GetNames(typeof(T));
        var changes = new TileTypeEstimations[names.Length];
        for (int i = 0; i < names.Length; i++) {
          // A key absent from the object yields whatever DeserializeTileTypeEstimations returns
          // for that lookup, which is null when IsValidNode rejects it, so removed null slots come
          // back as null in their original positions.
          changes[i] = DeserializeTileTypeEstimations(node[names[i]]);
        }
        return changes;
      }
      return null;
    }

    #endregion

    #region TileRoadEstimations

    /// <summary>
    /// levelEstimations is written first with addComa false; the four scalars after it each pass
    /// true. Both float and int fields go through their own scalar overloads.
    /// </summary>
    public static void Serialize(StringBuilder text, TileRoadEstimations data) {
      text.Append('{');
      Serialize(text, "levelEstimations", false, data.LevelEstimations);
      // The two multipliers are floats and the two move-speed fields are ints; the reader mirrors
      // these types exactly.
      Serialize(text, "destroyMultiplier", true, data.DestroyMultiplier);
      Serialize(text, "cancelMultiplier", true, data.CancelMultiplier);
      Serialize(text, "moveSpeedMultiplierB", true, data.MoveSpeedMultiplierB);
      Serialize(text, "moveSpeedMultiplierC", true, data.MoveSpeedMultiplierC);
      text.Append('}');
    }

    /// <summary>
    /// Named-field writer: a null value drops the field from the parent object.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, TileRoadEstimations value) {
      if (value == null) {
        return;
      }
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":");
      Serialize(text, value);
    }

    /// <summary>
    /// Drop-nulls array writer for road estimations.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, TileRoadEstimations[] values) {
      bool firstItem = true;
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":[");
      if (values != null) {
        foreach (TileRoadEstimations value in values) {
          if (value != null) {
            if (firstItem) {
              firstItem = false;
            } else {
              text.Append(',');
            }
            Serialize(text, value);
          }
        }
      }
      text.Append(']');
    }

    /// <summary>
    /// Keys must match the writer's spelling exactly, because a misspelled key here reads an absent
    /// node and yields the default of the scalar reader.
    /// </summary>
    public static void DeserializeTileRoadEstimations(TileRoadEstimations data, JSONNode node) {
      // The level list is read positionally, so its order in the JSON becomes the array order.
      data.LevelEstimations = DeserializeTileRoadLevelEstimationsArray(node["levelEstimations"]);
      data.DestroyMultiplier = DeserializeFloat(node["destroyMultiplier"]);
      data.CancelMultiplier = DeserializeFloat(node["cancelMultiplier"]);
      data.MoveSpeedMultiplierB = DeserializeInt(node["moveSpeedMultiplierB"]);
      data.MoveSpeedMultiplierC = DeserializeInt(node["moveSpeedMultiplierC"]);
    }

    /// <summary>
    /// Factory: null for a rejected node, otherwise a new filled instance.
    /// </summary>
    public static TileRoadEstimations DeserializeTileRoadEstimations(JSONNode node) {
      if (IsValidNode(node)) {
        TileRoadEstimations data = new TileRoadEstimations();
        DeserializeTileRoadEstimations(data, node);
        return data;
      }
      return null;
    }

    /// <summary>
    /// Positional array reader for road estimations.
    /// </summary>
    public static TileRoadEstimations[] DeserializeTileRoadEstimationsArray(JSONNode node) {
      if (IsValidNode(node)) {
        var changes = new TileRoadEstimations[node.Count];
        for (int i = 0; i < changes.Length; i++) {
          changes[i] = DeserializeTileRoadEstimations(node[i]);
        }
        return changes;
      }
      return null;
    }

    #endregion

    #region TileRoadLevelEstimations

    /// <summary>
    /// Level and upgradeTime are ints and price is a nested price object, written in the order
    /// level, price, upgradeTime.
    /// </summary>
    public static void Serialize(StringBuilder text, TileRoadLevelEstimations data) {
      text.Append('{');
      Serialize(text, "level", false, data.Level);
      Serialize(text, "price", true, data.Price);
      Serialize(text, "upgradeTime", true, data.UpgradeTime);
      text.Append('}');
    }

    /// <summary>
    /// Null value: the whole field is left out.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, TileRoadLevelEstimations value) {
      if (value == null) {
        return;
      }
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":");
      Serialize(text, value);
    }

    /// <summary>
    /// Drop-nulls array writer for road levels; this is the writer behind levelEstimations in the
    /// road object.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, TileRoadLevelEstimations[] values) {
      bool firstItem = true;
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":[");
      if (values != null) {
        foreach (TileRoadLevelEstimations value in values) {
          if (value != null) {
            if (firstItem) {
              firstItem = false;
            } else {
              text.Append(',');
            }
            Serialize(text, value);
          }
        }
      }
      text.Append(']');
    }

    /// <summary>
    /// Price is rebuilt with DeserializePriceInfo, the reader paired with the price overload used
    /// by the writer.
    /// </summary>
    public static void DeserializeTileRoadLevelEstimations(TileRoadLevelEstimations data, JSONNode node) {
      data.Level = DeserializeInt(node["level"]);
      data.Price = DeserializePriceInfo(node["price"]);
      data.UpgradeTime = DeserializeInt(node["upgradeTime"]);
    }

    /// <summary>
    /// Factory: null for a rejected node.
    /// </summary>
    public static TileRoadLevelEstimations DeserializeTileRoadLevelEstimations(JSONNode node) {
      if (IsValidNode(node)) {
        TileRoadLevelEstimations data = new TileRoadLevelEstimations();
        DeserializeTileRoadLevelEstimations(data, node);
        return data;
      }
      return null;
    }

    /// <summary>
    /// Positional array reader; road levels are stored in JSON order, not by their Level value.
    /// </summary>
    public static TileRoadLevelEstimations[] DeserializeTileRoadLevelEstimationsArray(JSONNode node) {
      if (IsValidNode(node)) {
        var changes = new TileRoadLevelEstimations[node.Count];
        for (int i = 0; i < changes.Length; i++) {
          changes[i] = DeserializeTileRoadLevelEstimations(node[i]);
        }
        return changes;
      }
      return null;
    }

    #endregion

    #region RealmUpgradeEstimations

    /// <summary>
    /// Upgrades is a plain JSON array of upgrade-type objects, followed by a float cancel
    /// multiplier.
    /// </summary>
    public static void Serialize(StringBuilder text, RealmUpgradeEstimations data) {
      text.Append('{');
      Serialize(text, "upgrades", false, data.Upgrades);
      Serialize(text, "cancelMultiplier", true, data.CancelMultiplier);
      text.Append('}');
    }

    /// <summary>
    /// Null value: the field is omitted.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, RealmUpgradeEstimations value) {
      if (value == null) {
        return;
      }
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":");
      Serialize(text, value);
    }

    /// <summary>
    /// Drop-nulls array writer for realm upgrade estimations.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, RealmUpgradeEstimations[] values) {
      bool firstItem = true;
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":[");
      if (values != null) {
        foreach (RealmUpgradeEstimations value in values) {
          if (value != null) {
            if (firstItem) {
              firstItem = false;
            } else {
              text.Append(',');
            }
            Serialize(text, value);
          }
        }
      }
      text.Append(']');
    }

    /// <summary>
    /// Mirrors the writer: upgrades as a positional array, then cancelMultiplier as a float.
    /// </summary>
    public static void DeserializeRealmUpgradeEstimations(RealmUpgradeEstimations data, JSONNode node) {
      data.Upgrades = DeserializeRealmUpgradeTypeEstimationsArray(node["upgrades"]);
      data.CancelMultiplier = DeserializeFloat(node["cancelMultiplier"]);
    }

    /// <summary>
    /// Factory: null for a rejected node.
    /// </summary>
    public static RealmUpgradeEstimations DeserializeRealmUpgradeEstimations(JSONNode node) {
      if (IsValidNode(node)) {
        RealmUpgradeEstimations data = new RealmUpgradeEstimations();
        DeserializeRealmUpgradeEstimations(data, node);
        return data;
      }
      return null;
    }

    /// <summary>
    /// Positional array reader for realm upgrade estimations.
    /// </summary>
    public static RealmUpgradeEstimations[] DeserializeRealmUpgradeEstimationsArray(JSONNode node) {
      if (IsValidNode(node)) {
        var changes = new RealmUpgradeEstimations[node.Count];
        for (int i = 0; i < changes.Length; i++) {
          changes[i] = DeserializeRealmUpgradeEstimations(node[i]);
        }
        return changes;
      }
      return null;
    }

    #endregion

    #region RealmUpgradeTypeEstimations

    /// <summary>
    /// Building and Type are enum values written as their member names via ToString, so renaming an
    /// enum member changes the stored text and breaks reading of text written earlier.
    /// </summary>
    public static void Serialize(StringBuilder text, RealmUpgradeTypeEstimations data) {
      text.Append('{');
      Serialize(text, "levelEstimations", false, data.LevelEstimations);
      // The enum name is passed to the string field overload, which makes it a quoted JSON string.
      Serialize(text, "building", true, data.Building.ToString());
      Serialize(text, "type", true, data.Type.ToString());
      text.Append('}');
    }

    /// <summary>
    /// Null value: the field is omitted.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, RealmUpgradeTypeEstimations value) {
      if (value == null) {
        return;
      }
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":");
      Serialize(text, value);
    }

    /// <summary>
    /// Drop-nulls array writer; this is the writer behind the upgrades field of the realm upgrade
    /// object.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, RealmUpgradeTypeEstimations[] values) {
      bool firstItem = true;
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":[");
      if (values != null) {
        foreach (RealmUpgradeTypeEstimations value in values) {
          if (value != null) {
            if (firstItem) {
              firstItem = false;
            } else {
              text.Append(',');
            }
            Serialize(text, value);
          }
        }
      }
      text.Append(']');
    }

    /// <summary>
    /// Building and Type are parsed back from their names with DeserializeEnum, using
    /// TileBuildingId and RealmUpgradeId; these must be the same enums the writer called ToString
    /// on.
    /// </summary>
    public static void DeserializeRealmUpgradeTypeEstimations(RealmUpgradeTypeEstimations data, JSONNode node) {
      data.LevelEstimations = DeserializeRealmUpgradeLevelEstimationsArray(node["levelEstimations"]);
      data.Building = DeserializeEnum<TileBuildingId>(node["building"]);
      data.Type = DeserializeEnum<RealmUpgradeId>(node["type"]);
    }

    /// <summary>
    /// Factory: null for a rejected node.
    /// </summary>
    public static RealmUpgradeTypeEstimations DeserializeRealmUpgradeTypeEstimations(JSONNode node) {
      if (IsValidNode(node)) {
        RealmUpgradeTypeEstimations data = new RealmUpgradeTypeEstimations();
        DeserializeRealmUpgradeTypeEstimations(data, node);
        return data;
      }
      return null;
    }

    /// <summary>
    /// Positional array reader for upgrade types.
    /// </summary>
    public static RealmUpgradeTypeEstimations[] DeserializeRealmUpgradeTypeEstimationsArray(JSONNode node) {
      if (IsValidNode(node)) {
        var changes = new RealmUpgradeTypeEstimations[node.Count];
        for (int i = 0; i < changes.Length; i++) {
          changes[i] = DeserializeRealmUpgradeTypeEstimations(node[i]);
        }
        return changes;
      }
      return null;
    }

    #endregion

    #region RealmUpgradeLevelEstimations

    /// <summary>
    /// The first three fields match the road level layout. The last three pass an extra value (0f,
    /// 0, 0) as a default argument to the scalar writers.
    /// </summary>
    public static void Serialize(StringBuilder text, RealmUpgradeLevelEstimations data) {
      text.Append('{');
      Serialize(text, "level", false, data.Level);
      Serialize(text, "price", true, data.Price);
      Serialize(text, "upgradeTime", true, data.UpgradeTime);
      // The reader for these three keys calls DeserializeFloat and DeserializeInt without a
      // default argument, so whatever those return for an absent key is what a missing field
      // becomes.
      Serialize(text, "bonusMultiplier", true, data.BonusMultiplier, 0f);
      Serialize(text, "buildingLevel", true, data.BuildingLevel, 0);
      Serialize(text, "health", true, data.Health, 0);
      text.Append('}');
    }

    /// <summary>
    /// Null value: the field is omitted.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, RealmUpgradeLevelEstimations value) {
      if (value == null) {
        return;
      }
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":");
      Serialize(text, value);
    }

    /// <summary>
    /// Drop-nulls array writer for realm upgrade levels.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, RealmUpgradeLevelEstimations[] values) {
      bool firstItem = true;
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":[");
      if (values != null) {
        foreach (RealmUpgradeLevelEstimations value in values) {
          if (value != null) {
            if (firstItem) {
              firstItem = false;
            } else {
              text.Append(',');
            }
            Serialize(text, value);
          }
        }
      }
      text.Append(']');
    }

    /// <summary>
    /// Reads six keys that mirror the writer: four ints, one price object and one float.
    /// </summary>
    public static void DeserializeRealmUpgradeLevelEstimations(RealmUpgradeLevelEstimations data, JSONNode node) {
      data.Level = DeserializeInt(node["level"]);
      data.Price = DeserializePriceInfo(node["price"]);
      data.UpgradeTime = DeserializeInt(node["upgradeTime"]);
      data.BonusMultiplier = DeserializeFloat(node["bonusMultiplier"]);
      data.BuildingLevel = DeserializeInt(node["buildingLevel"]);
      data.Health = DeserializeInt(node["health"]);
    }

    /// <summary>
    /// Factory: null for a rejected node.
    /// </summary>
    public static RealmUpgradeLevelEstimations DeserializeRealmUpgradeLevelEstimations(JSONNode node) {
      if (IsValidNode(node)) {
        RealmUpgradeLevelEstimations data = new RealmUpgradeLevelEstimations();
        DeserializeRealmUpgradeLevelEstimations(data, node);
        return data;
      }
      return null;
    }

    /// <summary>
    /// Positional array reader; levels keep their JSON order.
    /// </summary>
    public static RealmUpgradeLevelEstimations[] DeserializeRealmUpgradeLevelEstimationsArray(JSONNode node) {
      if (IsValidNode(node)) {
        var changes = new RealmUpgradeLevelEstimations[node.Count];
        for (int i = 0; i < changes.Length; i++) {
          changes[i] = DeserializeRealmUpgradeLevelEstimations(node[i]);
        }
        return changes;
      }
      return null;
    }

    #endregion

    #region MarketEstimations

    /// <summary>
    /// Resources is written as an object keyed by ResourceTypeId names through the keyed map
    /// writer. ResetOffersPrice follows as a price object.
    /// </summary>
    public static void Serialize(StringBuilder text, MarketEstimations data) {
      text.Append('{');
      // The key type passed here must be the same enum the reader uses, ResourceTypeId, or the
      // keys and slots fall out of step.
      Serialize(text, "resources", false, typeof(ResourceTypeId), data.Resources);
      Serialize(text, "resetOffersPrice", true, data.ResetOffersPrice);
      text.Append('}');
    }

    /// <summary>
    /// Null value: the field is omitted.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, MarketEstimations value) {
      if (value == null) {
        return;
      }
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":");
      Serialize(text, value);
    }

    /// <summary>
    /// Drop-nulls array writer for market estimations.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, MarketEstimations[] values) {
      bool firstItem = true;
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":[");
      if (values != null) {
        foreach (MarketEstimations value in values) {
          if (value != null) {
            if (firstItem) {
              firstItem = false;
            } else {
              text.Append(',');
            }
            Serialize(text, value);
          }
        }
      }
      text.Append(']');
    }

    /// <summary>
    /// Rebuilds Resources as an array with one slot per ResourceTypeId member, filled by looking up
    /// each member name.
    /// </summary>
    public static void DeserializeMarketEstimations(MarketEstimations data, JSONNode node) {
      data.Resources = DeserializeMarketResourceEstimationsMap<ResourceTypeId>(node["resources"]);
      data.ResetOffersPrice = DeserializePriceInfo(node["resetOffersPrice"]);
    }

    /// <summary>
    /// Factory: null for a rejected node.
    /// </summary>
    public static MarketEstimations DeserializeMarketEstimations(JSONNode node) {
      if (IsValidNode(node)) {
        MarketEstimations data = new MarketEstimations();
        DeserializeMarketEstimations(data, node);
        return data;
      }
      return null;
    }

    /// <summary>
    /// Positional array reader for market estimations.
    /// </summary>
    public static MarketEstimations[] DeserializeMarketEstimationsArray(JSONNode node) {
      if (IsValidNode(node)) {
        var changes = new MarketEstimations[node.Count];
        for (int i = 0; i < changes.Length; i++) {
          changes[i] = DeserializeMarketEstimations(node[i]);
        }
        return changes;
      }
      return null;
    }

    #endregion

    #region MarketResourceExchangeRate

    /// <summary>
    /// An exchange rate is a pair of ints written as value1 then value2.
    /// </summary>
    public static void Serialize(StringBuilder text, MarketResourceExchangeRate data) {
      text.Append('{');
      Serialize(text, "value1", false, data.Value1);
      Serialize(text, "value2", true, data.Value2);
      text.Append('}');
    }

    /// <summary>
    /// Null value: the field is omitted.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, MarketResourceExchangeRate value) {
      if (value == null) {
        return;
      }
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":");
      Serialize(text, value);
    }

    /// <summary>
    /// Drop-nulls list writer for exchange rates; the keyed form below is the one this file's
    /// market objects use.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, MarketResourceExchangeRate[] values) {
      bool firstItem = true;
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":[");
      if (values != null) {
        foreach (MarketResourceExchangeRate value in values) {
          if (value != null) {
            if (firstItem) {
              firstItem = false;
            } else {
              text.Append(',');
            }
            Serialize(text, value);
          }
        }
      }
      text.Append(']');
    }

    /// <summary>
    /// Keyed map writer for exchange rates. Slot i becomes key names[i] of keyType and null slots
    /// are skipped; values.Length must not exceed the enum's member count.
    /// </summary>
    internal static void Serialize(StringBuilder text, string name, bool addComa, System.Type keyType, MarketResourceExchangeRate[] values) {
      bool firstItem = true;
      // Names are taken in Enum.GetNames order, the same order
      // DeserializeMarketResourceExchangeRateMap uses to put each rate back into its slot.
      var names = System.Enum.GetNames(keyType);
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":{");
      if (values != null) {
        for (int i = 0; i < values.Length; i++) {
          if (values[i] != null) {
            if (firstItem) {
              firstItem = false;
            } else {
              text.Append(',');
            }
            SerializeString(text, names[i]);
            text.Append(':');
            Serialize(text, values[i]);
          }
        }
      }
      text.Append('}');
    }

    /// <summary>
    /// Both values are read as ints from keys value1 and value2.
    /// </summary>
    public static void DeserializeMarketResourceExchangeRate(MarketResourceExchangeRate data, JSONNode node) {
      data.Value1 = DeserializeInt(node["value1"]);
      data.Value2 = DeserializeInt(node["value2"]);
    }

    /// <summary>
    /// Factory: null for a rejected node.
    /// </summary>
    public static MarketResourceExchangeRate DeserializeMarketResourceExchangeRate(JSONNode node) {
      if (IsValidNode(node)) {
        MarketResourceExchangeRate data = new MarketResourceExchangeRate();
        DeserializeMarketResourceExchangeRate(data, node);
        return data;
      }
      return null;
    }

    /// <summary>
    /// Positional array reader for exchange rates.
    /// </summary>
    public static MarketResourceExchangeRate[] DeserializeMarketResourceExchangeRateArray(JSONNode node) {
      if (IsValidNode(node)) {
        var changes = new MarketResourceExchangeRate[node.Count];
        for (int i = 0; i < changes.Length; i++) {
          changes[i] = DeserializeMarketResourceExchangeRate(node[i]);
        }
        return changes;
      }
      return null;
    }

    /// <summary>
    /// Map reader for exchange rates: it sizes the result to T's member count and looks up each
    /// slot by member name, so omitted keys come back as the factory's result for that lookup.
    /// </summary>
    internal static MarketResourceExchangeRate[] DeserializeMarketResourceExchangeRateMap<T>(JSONNode node) where T : struct {
      if (IsValidNode(node)) {
        var names = System.Enum.GetNames(typeof(T));
        var changes = new MarketResourceExchangeRate[names.Length];
        for (int i = 0; i < names.Length; i++) {
          changes[i] = DeserializeMarketResourceExchangeRate(node[names[i]]);
        }
        return changes;
      }
      return null;
    }

    #endregion

    #region MarketResourceEstimations

    /// <summary>
    /// TradeValues is a second keyed map over ResourceTypeId nested inside each resource entry. A
    /// full market object therefore reads as
    /// {"resources":{"X":{"tradeValues":{"Y":{"value1":..,"value2":..}}}},"resetOffersPrice":...},
    /// where X and Y are resource member names.
    /// </summary>
    public static void Serialize(StringBuilder text, MarketResourceEstimations data) {
      text.Append('{');
      Serialize(text, "tradeValues", false, typeof(ResourceTypeId), data.TradeValues);
      text.Append('}');
    }

    /// <summary>
    /// Null value: the field is omitted.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, MarketResourceEstimations value) {
      if (value == null) {
        return;
      }
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":");
      Serialize(text, value);
    }

    /// <summary>
    /// Drop-nulls list writer for resource estimations.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, MarketResourceEstimations[] values) {
      bool firstItem = true;
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":[");
      if (values != null) {
        foreach (MarketResourceEstimations value in values) {
          if (value != null) {
            if (firstItem) {
              firstItem = false;
            } else {
              text.Append(',');
            }
            Serialize(text, value);
          }
        }
      }
      text.Append(']');
    }

    /// <summary>
    /// Keyed map writer used for the market's resources field; a null resource entry omits its key.
    /// </summary>
    internal static void Serialize(StringBuilder text, string name, bool addComa, System.Type keyType, MarketResourceEstimations[] values) {
      bool firstItem = true;
      var names = System.Enum.GetNames(keyType);
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":{");
      if (values != null) {
        for (int i = 0; i < values.Length; i++) {
          if (values[i] != null) {
            if (firstItem) {
              firstItem = false;
            } else {
              text.Append(',');
            }
            SerializeString(text, names[i]);
            text.Append(':');
            Serialize(text, values[i]);
          }
        }
      }
      text.Append('}');
    }

    /// <summary>
    /// Reads tradeValues back into an array indexed by ResourceTypeId order.
    /// </summary>
    public static void DeserializeMarketResourceEstimations(MarketResourceEstimations data, JSONNode node) {
      data.TradeValues = DeserializeMarketResourceExchangeRateMap<ResourceTypeId>(node["tradeValues"]);
    }

    /// <summary>
    /// Factory: null for a rejected node.
    /// </summary>
    public static MarketResourceEstimations DeserializeMarketResourceEstimations(JSONNode node) {
      if (IsValidNode(node)) {
        MarketResourceEstimations data = new MarketResourceEstimations();
        DeserializeMarketResourceEstimations(data, node);
        return data;
      }
      return null;
    }

    /// <summary>
    /// Positional array reader for resource estimations.
    /// </summary>
    public static MarketResourceEstimations[] DeserializeMarketResourceEstimationsArray(JSONNode node) {
      if (IsValidNode(node)) {
        var changes = new MarketResourceEstimations[node.Count];
        for (int i = 0; i < changes.Length; i++) {
          changes[i] = DeserializeMarketResourceEstimations(node[i]);
        }
        return changes;
      }
      return null;
    }

    /// <summary>
    /// Map reader used for the market's resources field. Each slot is filled from the key of the
    /// same index in Enum.GetNames, which keeps it aligned with the keyed writer.
    /// </summary>
    internal static MarketResourceEstimations[] DeserializeMarketResourceEstimationsMap<T>(JSONNode node) where T : struct {
      if (IsValidNode(node)) {
        var names = System.Enum.GetNames(typeof(T));
        var changes = new MarketResourceEstimations[names.Length];
        for (int i = 0; i < names.Length; i++) {
          changes[i] = DeserializeMarketResourceEstimations(node[names[i]]);
        }
        return changes;
      }
      return null;
    }

    #endregion

    #region InternalStoreWorkerInfo

    /// <summary>
    /// Id is a string and Type is an enum written by name. Price and SalePrice use the overload for
    /// their own type and are read back as resource arrays. Enabled is passed true as a default
    /// argument.
    /// </summary>
    public static void Serialize(StringBuilder text, InternalStoreWorkerInfo data) {
      text.Append('{');
      Serialize(text, "id", false, data.Id);
      Serialize(text, "type", true, data.Type.ToString());
      Serialize(text, "price", true, data.Price);
      Serialize(text, "salePrice", true, data.SalePrice);
      Serialize(text, "time", true, data.Time);
      // The true passed here matches the true passed to DeserializeBool in the reader, so the
      // writer and reader share the same default for this field.
      Serialize(text, "enabled", true, data.Enabled, true);
      text.Append('}');
    }

    /// <summary>
    /// Null value: the field is omitted.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, InternalStoreWorkerInfo value) {
      if (value == null) {
        return;
      }
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":");
      Serialize(text, value);
    }

    /// <summary>
    /// Drop-nulls array writer; this is the writer behind the workers field.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, InternalStoreWorkerInfo[] values) {
      bool firstItem = true;
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":[");
      if (values != null) {
        foreach (InternalStoreWorkerInfo value in values) {
          if (value != null) {
            if (firstItem) {
              firstItem = false;
            } else {
              text.Append(',');
            }
            Serialize(text, value);
          }
        }
      }
      text.Append(']');
    }

    /// <summary>
    /// Type is parsed by name as MarketWorkerTypeId, and both price fields go through
    /// DeserializeResourceArray.
    /// </summary>
    public static void DeserializeInternalStoreWorkerInfo(InternalStoreWorkerInfo data, JSONNode node) {
      data.Id = DeserializeString(node["id"]);
      data.Type = DeserializeEnum<MarketWorkerTypeId>(node["type"]);
      data.Price = DeserializeResourceArray(node["price"]);
      data.SalePrice = DeserializeResourceArray(node["salePrice"]);
      data.Time = DeserializeInt(node["time"]);
      // An absent enabled key yields the default true given here.
      data.Enabled = DeserializeBool(node["enabled"], true);
    }

    /// <summary>
    /// Factory: null for a rejected node.
    /// </summary>
    public static InternalStoreWorkerInfo DeserializeInternalStoreWorkerInfo(JSONNode node) {
      if (IsValidNode(node)) {
        InternalStoreWorkerInfo data = new InternalStoreWorkerInfo();
        DeserializeInternalStoreWorkerInfo(data, node);
        return data;
      }
      return null;
    }

    /// <summary>
    /// Positional array reader; a worker rejected by IsValidNode leaves a null slot.
    /// </summary>
    public static InternalStoreWorkerInfo[] DeserializeInternalStoreWorkerInfoArray(JSONNode node) {
      if (IsValidNode(node)) {
        var changes = new InternalStoreWorkerInfo[node.Count];
        for (int i = 0; i < changes.Length; i++) {
          changes[i] = DeserializeInternalStoreWorkerInfo(node[i]);
        }
        return changes;
      }
      return null;
    }

    #endregion

    #region InternalStoreWorkerEstimations

    /// <summary>
    /// Holds only a workers list, written as a plain JSON array of worker objects.
    /// </summary>
    public static void Serialize(StringBuilder text, InternalStoreWorkerEstimations data) {
      text.Append('{');
      Serialize(text, "workers", false, data.Workers);
      text.Append('}');
    }

    /// <summary>
    /// Null value: the field is omitted.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, InternalStoreWorkerEstimations value) {
      if (value == null) {
        return;
      }
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":");
      Serialize(text, value);
    }

    /// <summary>
    /// Drop-nulls array writer for worker estimations.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, InternalStoreWorkerEstimations[] values) {
      bool firstItem = true;
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":[");
      if (values != null) {
        foreach (InternalStoreWorkerEstimations value in values) {
          if (value != null) {
            if (firstItem) {
              firstItem = false;
            } else {
              text.Append(',');
            }
            Serialize(text, value);
          }
        }
      }
      text.Append(']');
    }

    /// <summary>
    /// Workers is read positionally, so list order in the JSON is the order in the array.
    /// </summary>
    public static void DeserializeInternalStoreWorkerEstimations(InternalStoreWorkerEstimations data, JSONNode node) {
      data.Workers = DeserializeInternalStoreWorkerInfoArray(node["workers"]);
    }

    /// <summary>
    /// Factory: null for a rejected node.
    /// </summary>
    public static InternalStoreWorkerEstimations DeserializeInternalStoreWorkerEstimations(JSONNode node) {
      if (IsValidNode(node)) {
        InternalStoreWorkerEstimations data = new InternalStoreWorkerEstimations();
        DeserializeInternalStoreWorkerEstimations(data, node);
        return data;
      }
      return null;
    }

    /// <summary>
    /// Positional array reader for worker estimations.
    /// </summary>
    public static InternalStoreWorkerEstimations[] DeserializeInternalStoreWorkerEstimationsArray(JSONNode node) {
      if (IsValidNode(node)) {
        var changes = new InternalStoreWorkerEstimations[node.Count];
        for (int i = 0; i < changes.Length; i++) {
          changes[i] = DeserializeInternalStoreWorkerEstimations(node[i]);
        }
        return changes;
      }
      return null;
    }

    #endregion

    #region TileBuildingEstimations

    /// <summary>
    /// TypeEstimations is written as an object keyed by TileBuildingId member names through a keyed
    /// map writer. The three multipliers follow as scalar fields.
    /// </summary>
    public static void Serialize(StringBuilder text, TileBuildingEstimations data) {
      text.Append('{');
      // Slot i of TypeEstimations is tied to the i-th TileBuildingId name, so reordering that
      // enum's values changes which key each entry is written under.
      Serialize(text, "typeEstimations", false, typeof(TileBuildingId), data.TypeEstimations);
      Serialize(text, "destroyMultiplier", true, data.DestroyMultiplier);
      Serialize(text, "cancelMultiplier", true, data.CancelMultiplier);
      Serialize(text, "captureMultiplier", true, data.CaptureMultiplier);
      text.Append('}');
    }

    /// <summary>
    /// Null value: the field is omitted.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, TileBuildingEstimations value) {
      if (value == null) {
        return;
      }
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":");
      Serialize(text, value);
    }

    /// <summary>
    /// Drop-nulls array writer for building estimations, with the same empty-array and missing-null
    /// behavior as the other list writers.
    /// </summary>
    public static void Serialize(StringBuilder text, string name, bool addComa, TileBuildingEstimations[] values) {
      bool firstItem = true;
      if (addComa) {
        text.Append(',');
      }
      text.Append('\"');
      text.Append(name);
      text.Append("\":[");
      if (values != null) {
        foreach (TileBuildingEstimations value in values) {
          if (value != null) {
            if (firstItem) {
              firstItem = false;
            } else {
              text.Append(',');
            }
            Serialize(text, value);
          }
        }
      }
      text.Append(']');
    }

    #endregion

  }
}
