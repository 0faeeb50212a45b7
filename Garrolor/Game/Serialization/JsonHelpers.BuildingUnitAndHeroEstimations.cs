/*
 * Converts the estimation objects for tile buildings, units, heroes and battles to and from JSON.
 * Writing builds JSON text by hand in a StringBuilder, and reading walks SimpleJSON nodes. Each
 * type follows the same writer layout: an unnamed Serialize writes the object body, a named
 * overload adds a key and an optional leading comma, an array overload writes a JSON list, and
 * enum-indexed arrays are written as JSON objects keyed by enum names. On the reading side, a fill
 * method assigns every field of an existing instance, a factory creates an instance only when
 * IsValidNode accepts the node, and list and map readers call that factory once per element.
 * Nested types call each other's methods, so one call on a top-level object such as
 * HeroEstimations also reads or writes its type maps, catalog items and XP data.
 */
using SimpleJSON;
using System;
using System.Linq;
using System.Text;

namespace Garrolor.Game.Serialization
{
	public static partial class JsonHelpers
	{
		#region TileBuildingEstimations

		/// <summary>
		/// Assigns every field of an existing instance, passing 0 as the fallback for each
		/// multiplier. The type map is keyed by TileBuildingId names, so the index of each entry is
		/// the position of its name in Enum.GetNames(typeof(TileBuildingId)).
		/// </summary>
		public static void DeserializeTileBuildingEstimations(TileBuildingEstimations data, JSONNode node)
		{
			data.TypeEstimations = DeserializeTileBuildingTypeEstimationsMap<TileBuildingId>(node["typeEstimations"]);
			data.DestroyMultiplier = DeserializeFloat(node["destroyMultiplier"], 0f);
			data.CancelMultiplier = DeserializeFloat(node["cancelMultiplier"], 0f);
			data.CaptureMultiplier = DeserializeFloat(node["captureMultiplier"], 0f);
		}

		/// <summary>
		/// Returns null instead of an empty object when IsValidNode rejects the node, so a null
		/// field means the data was absent or unusable; the fill overload above does the reading.
		/// </summary>
		public static TileBuildingEstimations DeserializeTileBuildingEstimations(JSONNode node)
		{
			if (IsValidNode(node))
			{
				TileBuildingEstimations result = new TileBuildingEstimations();
				DeserializeTileBuildingEstimations(result, node);
				return result;
			}
			return null;
		}

		public static TileBuildingEstimations[] DeserializeTileBuildingEstimationsArray(JSONNode node)
		{
			if (IsValidNode(node))
			{
				// The length comes from node.Count, and list position i becomes index i. An
				// element that the factory rejects stays as a null slot, so the array does not get
				// shorter.
				TileBuildingEstimations[] result = new TileBuildingEstimations[node.Count];
				for (int i = 0; i < result.Length; ++i)
				{
					result[i] = DeserializeTileBuildingEstimations(node[i]);
				}
				return result;
			}
			return null;
		}
		#endregion

		#region TileBuildingTypeEstimations

		/// <summary>
		/// data must not be null, because its fields are read directly and a null data throws
		/// NullReferenceException. The first field passes false for the comma flag and every later
		/// field passes true, which puts a separator between fields and none before the first.
		/// </summary>
		public static void Serialize(StringBuilder text, TileBuildingTypeEstimations data)
		{
			text.Append('{');
			Serialize(text, "levelEstimations", false, data.LevelEstimations);
			Serialize(text, "maxCountTable", true, data.MaxCountTable);
			text.Append('}');
		}
		
		/// <summary>
		/// A null value writes nothing, neither the key nor the comma. Otherwise the output is the
		/// optional comma, the quoted name, a colon and the object; for example, name "x" with
		/// addComa true starts with ,"x":. The name is appended verbatim, so it must not hold
		/// characters that need JSON escaping.
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, TileBuildingTypeEstimations value)
		{
			if (value == null)
				return;

			if (addComa)
				text.Append(',');
			
			text.Append('"');
			text.Append(name);
			text.Append("\":");
			Serialize(text, value);
		}
		
		/// <summary>
		/// Unlike the single-value overload, this one writes the key and the brackets even when
		/// values is null, which gives "name":[]. Null elements are dropped, so a list read back
		/// can be shorter, with later elements moved down. For example, {a, null, b} is written as
		/// [a,b] and reads back with b at index 1.
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, TileBuildingTypeEstimations[] values)
		{
			// comma stays true until the first element is written, so only later elements get a
			// leading separator. Skipped nulls never clear it.
			bool comma = true;
			if (addComa)
				text.Append(',');
			
			text.Append('"');
			text.Append(name);
			text.Append("\":[");
			
			if (values != null)
			{
				foreach (var value in values)
				{
					if (value == null)
						continue;
					
					if (comma)
						comma = false;
					else
						text.Append(',');
					
					Serialize(text, value);
				}
			}
			
			text.Append(']');
		}
		
		/// <summary>
		/// Writes an array that is indexed by the order of Enum.GetNames(keyType) as a JSON object,
		/// with element i stored under the i-th name. Enum.GetNames orders names by underlying
		/// value, so the array must be laid out in that order. It must also be no longer than the
		/// name list, or keys[i] throws IndexOutOfRangeException.
		/// </summary>
		internal static void Serialize(StringBuilder text, string name, bool addComa, Type keyType, TileBuildingTypeEstimations[] values)
		{
			bool comma = true;
			var keys = Enum.GetNames(keyType);
			
			if (addComa)
				text.Append(',');
			
			text.Append('"');
			text.Append(name);
			text.Append("\":{");
			
			if (values != null)
			{
				for (int i = 0; i < values.Length; i++)
				{
					// A null entry is skipped without moving the others, because each key comes
					// from the entry's own index. For example, with names N0, N1, N2 and values
					// {p, null, q}, the output is {"N0":p,"N2":q}.
					if (values[i] == null)
						continue;
					
					if (comma)
						comma = false;
					else
						text.Append(',');

					// No quotes are added around the key here, unlike the named field keys, so
					// valid output depends on SerializeString writing a complete JSON string.
					SerializeString(text, keys[i]);
					text.Append(':');
					Serialize(text, values[i]);
				}
			}
			
			text.Append('}');
		}

		/// <summary>
		/// Both fields are assigned even when their keys are missing, so an instance that is read
		/// twice keeps nothing from the earlier read.
		/// </summary>
		public static void DeserializeTileBuildingTypeEstimations(TileBuildingTypeEstimations data, JSONNode node)
		{
			data.LevelEstimations = DeserializeTileBuildingLevelEstimationsArray(node["levelEstimations"]);
			data.MaxCountTable = DeserializeIntArray(node["maxCountTable"]);
		}

		public static TileBuildingTypeEstimations DeserializeTileBuildingTypeEstimations(JSONNode node)
		{
			if (IsValidNode(node))
			{
				TileBuildingTypeEstimations result = new TileBuildingTypeEstimations();
				DeserializeTileBuildingTypeEstimations(result, node);
				return result;
			}
			return null;
		}

		public static TileBuildingTypeEstimations[] DeserializeTileBuildingTypeEstimationsArray(JSONNode node)
		{
			if (IsValidNode(node))
			{
				TileBuildingTypeEstimations[] result = new TileBuildingTypeEstimations[node.Count];
				for (int i = 0; i < result.Length; ++i)
				{
					result[i] = DeserializeTileBuildingTypeEstimations(node[i]);
				}
				return result;
			}
			return null;
		}
		
		/// <summary>
		/// Reverses the keyed Serialize overload. It allocates one slot per enum name and looks
		/// each name up in the JSON object, so the result length is the enum's name count, whatever
		/// number of keys the JSON holds. JSON keys that are not names of T are ignored.
		/// </summary>
		internal static TileBuildingTypeEstimations[] DeserializeTileBuildingTypeEstimationsMap<T>(JSONNode node) where T : struct
		{
			if (IsValidNode(node))
			{
				// T must be an enum. The struct constraint also admits structs that are not enums,
				// and for those Enum.GetNames throws ArgumentException.
				var keys = Enum.GetNames(typeof(T));
				TileBuildingTypeEstimations[] result = new TileBuildingTypeEstimations[keys.Length];
				for (int i = 0; i < result.Length; ++i)
				{
					result[i] = DeserializeTileBuildingTypeEstimations(node[keys[i]]);
				}
				return result;
			}
			return null;
		}
		#endregion

		#region TileBuildingLevelEstimations

		/// <summary>
		/// Each field written with a trailing 0 passes the same value that the matching reader uses
		/// as its fallback. unitBonusStats and battleStats are arrays indexed by BattleStatId and
		/// are written in the enum-name object form.
		/// </summary>
		public static void Serialize(StringBuilder text, TileBuildingLevelEstimations data)
		{
			text.Append('{');
			Serialize(text, "level", false, data.Level);
			Serialize(text, "price", true, data.Price);
			Serialize(text, "upgradeTime", true, data.UpgradeTime);
			Serialize(text, "income", true, data.Income);
			Serialize(text, "limit", true, data.Limit, 0);
			Serialize(text, "storageCapacity", true, data.StorageCapacity, 0);
			Serialize(text, "unitCapacity", true, data.UnitCapacity, 0);
			// The array index for each stat must follow the order of
			// Enum.GetNames(typeof(BattleStatId)), since that is how the keyed writer picks each
			// name.
			Serialize(text, "unitBonusStats", true, typeof(BattleStatId), data.UnitBonusStats);
			Serialize(text, "battleStats", true, typeof(BattleStatId), data.BattleStats);
			Serialize(text, "battleRadius", true, data.BattleRadius, 0);
			Serialize(text, "captureBoosterProbability", true, data.CaptureBoosterProbability, 0f);
			text.Append('}');
		}
		
		public static void Serialize(StringBuilder text, string name, bool addComa, TileBuildingLevelEstimations value)
		{
			if (value == null)
				return;

			if (addComa)
				text.Append(',');
			
			text.Append('"');
			text.Append(name);
			text.Append("\":");
			Serialize(text, value);
		}
		
		/// <summary>
		/// Used for LevelEstimations in TileBuildingTypeEstimations. Null levels are dropped, so a
		/// level's array index can change after a round trip. Its Level field is written inside the
		/// object and is kept.
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, TileBuildingLevelEstimations[] values)
		{
			bool comma = true;
			if (addComa)
				text.Append(',');
			
			text.Append('"');
			text.Append(name);
			text.Append("\":[");
			
			if (values != null)
			{
				foreach (var value in values)
				{
					if (value == null)
						continue;
					
					if (comma)
						comma = false;
					else
						text.Append(',');
					
					Serialize(text, value);
				}
			}
			
			text.Append(']');
		}

		/// <summary>
		/// Assigns every field; the ints and the float get 0 as their fallback. Price and Income go
		/// through their own readers, and the two stat maps are sized by the BattleStatId name
		/// count, not by the JSON.
		/// </summary>
		public static void DeserializeTileBuildingLevelEstimations(TileBuildingLevelEstimations data, JSONNode node)
		{
			data.Level = DeserializeInt(node["level"], 0);
			data.Price = DeserializePriceInfo(node["price"]);
			data.UpgradeTime = DeserializeInt(node["upgradeTime"], 0);
			data.Income = DeserializeResourceArrayArray(node["income"]);
			data.Limit = DeserializeInt(node["limit"], 0);
			data.StorageCapacity = DeserializeInt(node["storageCapacity"], 0);
			data.UnitCapacity = DeserializeInt(node["unitCapacity"], 0);
			data.UnitBonusStats = DeserializeIntMap<BattleStatId>(node["unitBonusStats"]);
			data.BattleStats = DeserializeIntMap<BattleStatId>(node["battleStats"]);
			data.BattleRadius = DeserializeInt(node["battleRadius"], 0);
			data.CaptureBoosterProbability = DeserializeFloat(node["captureBoosterProbability"], 0f);
		}

		public static TileBuildingLevelEstimations DeserializeTileBuildingLevelEstimations(JSONNode node)
		{
			if (IsValidNode(node))
			{
				TileBuildingLevelEstimations result = new TileBuildingLevelEstimations();
				DeserializeTileBuildingLevelEstimations(result, node);
				return result;
			}
			return null;
		}

		/// <summary>
		/// An element that IsValidNode rejects becomes a null slot at its position. It is not
		/// removed, so index i still matches list position i.
		/// </summary>
		public static TileBuildingLevelEstimations[] DeserializeTileBuildingLevelEstimationsArray(JSONNode node)
		{
			if (IsValidNode(node))
			{
				TileBuildingLevelEstimations[] result = new TileBuildingLevelEstimations[node.Count];
				for (int i = 0; i < result.Length; ++i)
				{
					result[i] = DeserializeTileBuildingLevelEstimations(node[i]);
				}
				return result;
			}
			return null;
		}
		#endregion

		#region UnitEstimations

		/// <summary>
		/// TypeEstimations is written as an object keyed by UnitTypeId names, which is the same
		/// enum the reader uses to rebuild the array. On reading, the two multipliers come back as
		/// floats and BasicMoveSpeed as an int.
		/// </summary>
		public static void Serialize(StringBuilder text, UnitEstimations data)
		{
			text.Append('{');
			Serialize(text, "typeEstimations", false, typeof(UnitTypeId), data.TypeEstimations);
			Serialize(text, "dismissMultiplier", true, data.DismissMultiplier);
			Serialize(text, "cancelMultiplier", true, data.CancelMultiplier);
			Serialize(text, "basicMoveSpeed", true, data.BasicMoveSpeed);
			text.Append('}');
		}
		
		/// <summary>
		/// Writes nothing when the value is null, and otherwise wraps the object body under a
		/// quoted name.
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitEstimations value)
		{
			if (value == null)
				return;

			if (addComa)
				text.Append(',');
			
			text.Append('"');
			text.Append(name);
			text.Append("\":");
			Serialize(text, value);
		}
		
		/// <summary>
		/// Null elements are dropped from the list, so indices after a round trip can differ from
		/// the original array.
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitEstimations[] values)
		{
			bool comma = true;
			if (addComa)
				text.Append(',');
			
			text.Append('"');
			text.Append(name);
			text.Append("\":[");
			
			if (values != null)
			{
				foreach (var value in values)
				{
					if (value == null)
						continue;
					
					if (comma)
						comma = false;
					else
						text.Append(',');
					
					Serialize(text, value);
				}
			}
			
			text.Append(']');
		}

		/// <summary>
		/// The index of each UnitTypeEstimations equals the position of its name in
		/// Enum.GetNames(typeof(UnitTypeId)), the same order the keyed writer uses.
		/// </summary>
		public static void DeserializeUnitEstimations(UnitEstimations data, JSONNode node)
		{
			data.TypeEstimations = DeserializeUnitTypeEstimationsMap<UnitTypeId>(node["typeEstimations"]);
			data.DismissMultiplier = DeserializeFloat(node["dismissMultiplier"], 0f);
			data.CancelMultiplier = DeserializeFloat(node["cancelMultiplier"], 0f);
			data.BasicMoveSpeed = DeserializeInt(node["basicMoveSpeed"], 0);
		}

		public static UnitEstimations DeserializeUnitEstimations(JSONNode node)
		{
			if (IsValidNode(node))
			{
				UnitEstimations result = new UnitEstimations();
				DeserializeUnitEstimations(result, node);
				return result;
			}
			return null;
		}

		public static UnitEstimations[] DeserializeUnitEstimationsArray(JSONNode node)
		{
			if (IsValidNode(node))
			{
				UnitEstimations[] result = new UnitEstimations[node.Count];
				for (int i = 0; i < result.Length; ++i)
				{
					result[i] = DeserializeUnitEstimations(node[i]);
				}
				return result;
			}
			return null;
		}
		#endregion

		#region UnitTypeEstimations

		/// <summary>
		/// enabledForPlayer passes true, the same value DeserializeUnitTypeEstimations uses when
		/// the key is missing. limit and moveSpeedMultiplier pass no such value, while the reader's
		/// fallback for both is 0.
		/// </summary>
		public static void Serialize(StringBuilder text, UnitTypeEstimations data)
		{
			text.Append('{');
			Serialize(text, "levelEstimations", false, data.LevelEstimations);
			Serialize(text, "upgradeEstimations", true, data.UpgradeEstimations);
			Serialize(text, "moveSpeedMultiplier", true, data.MoveSpeedMultiplier);
			Serialize(text, "requiredBuildings", true, data.RequiredBuildings);
			Serialize(text, "enabledForPlayer", true, data.EnabledForPlayer, true);
			Serialize(text, "limit", true, data.Limit);
			text.Append('}');
		}
		
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitTypeEstimations value)
		{
			if (value == null)
				return;

			if (addComa)
				text.Append(',');
			
			text.Append('"');
			text.Append(name);
			text.Append("\":");
			Serialize(text, value);
		}
		
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitTypeEstimations[] values)
		{
			bool comma = true;
			if (addComa)
				text.Append(',');
			
			text.Append('"');
			text.Append(name);
			text.Append("\":[");
			
			if (values != null)
			{
				foreach (var value in values)
				{
					if (value == null)
						continue;
					
					if (comma)
						comma = false;
					else
						text.Append(',');
					
					Serialize(text, value);
				}
			}
			
			text.Append(']');
		}
		
		/// <summary>
		/// The same enum-name object writer as for tile building types, used here with UnitTypeId
		/// for UnitEstimations.TypeEstimations. The pairing of array index and name works the same
		/// way.
		/// </summary>
		internal static void Serialize(StringBuilder text, string name, bool addComa, Type keyType, UnitTypeEstimations[] values)
		{
			bool comma = true;
			var keys = Enum.GetNames(keyType);
			
			if (addComa)
				text.Append(',');
			
			text.Append('"');
			text.Append(name);
			text.Append("\":{");
			
			if (values != null)
			{
				for (int i = 0; i < values.Length; i++)
				{
					if (values[i] == null)
						continue;
					
					if (comma)
						comma = false;
					else
						text.Append(',');

					SerializeString(text, keys[i]);
					text.Append(':');
					Serialize(text, values[i]);
				}
			}
			
			text.Append('}');
		}

		/// <summary>
		/// MoveSpeedMultiplier is read as an int, unlike the float dismiss and cancel multipliers.
		/// A missing enabledForPlayer key gives true, because that is the fallback passed.
		/// </summary>
		public static void DeserializeUnitTypeEstimations(UnitTypeEstimations data, JSONNode node)
		{
			data.LevelEstimations = DeserializeUnitLevelEstimationsArray(node["levelEstimations"]);
			data.UpgradeEstimations = DeserializeUnitUpgradeEstimationsArray(node["upgradeEstimations"]);
			data.MoveSpeedMultiplier = DeserializeInt(node["moveSpeedMultiplier"], 0);
			data.RequiredBuildings = DeserializeRequiredBuildingDataArray(node["requiredBuildings"]);
			data.EnabledForPlayer = DeserializeBool(node["enabledForPlayer"], true);
			data.Limit = DeserializeInt(node["limit"], 0);
		}

		public static UnitTypeEstimations DeserializeUnitTypeEstimations(JSONNode node)
		{
			if (IsValidNode(node))
			{
				UnitTypeEstimations result = new UnitTypeEstimations();
				DeserializeUnitTypeEstimations(result, node);
				return result;
			}
			return null;
		}

		public static UnitTypeEstimations[] DeserializeUnitTypeEstimationsArray(JSONNode node)
		{
			if (IsValidNode(node))
			{
				UnitTypeEstimations[] result = new UnitTypeEstimations[node.Count];
				for (int i = 0; i < result.Length; ++i)
				{
					result[i] = DeserializeUnitTypeEstimations(node[i]);
				}
				return result;
			}
			return null;
		}
		
		/// <summary>
		/// The array is sized by the UnitTypeId name count. Adding a name to that enum makes every
		/// result one slot longer and shifts the index of each name whose underlying value sorts
		/// after the new one.
		/// </summary>
		internal static UnitTypeEstimations[] DeserializeUnitTypeEstimationsMap<T>(JSONNode node) where T : struct
		{
			if (IsValidNode(node))
			{
				var keys = Enum.GetNames(typeof(T));
				UnitTypeEstimations[] result = new UnitTypeEstimations[keys.Length];
				for (int i = 0; i < result.Length; ++i)
				{
					result[i] = DeserializeUnitTypeEstimations(node[keys[i]]);
				}
				return result;
			}
			return null;
		}
		#endregion

		#region UnitLevelEstimations

		/// <summary>
		/// stats uses the BattleStatId object form, and minBlacksmithLevel passes 0, which matches
		/// its reader fallback.
		/// </summary>
		public static void Serialize(StringBuilder text, UnitLevelEstimations data)
		{
			text.Append('{');
			Serialize(text, "level", false, data.Level);
			Serialize(text, "price", true, data.Price);
			Serialize(text, "upgradeTime", true, data.UpgradeTime);
			Serialize(text, "stats", true, typeof(BattleStatId), data.Stats);
			Serialize(text, "minBlacksmithLevel", true, data.MinBlacksmithLevel, 0);
			text.Append('}');
		}
		
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitLevelEstimations value)
		{
			if (value == null)
				return;

			if (addComa)
				text.Append(',');
			
			text.Append('"');
			text.Append(name);
			text.Append("\":");
			Serialize(text, value);
		}
		
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitLevelEstimations[] values)
		{
			bool comma = true;
			if (addComa)
				text.Append(',');
			
			text.Append('"');
			text.Append(name);
			text.Append("\":[");
			
			if (values != null)
			{
				foreach (var value in values)
				{
					if (value == null)
						continue;
					
					if (comma)
						comma = false;
					else
						text.Append(',');
					
					Serialize(text, value);
				}
			}
			
			text.Append(']');
		}

		/// <summary>
		/// Stats comes back with one slot per BattleStatId name, each filled from the JSON key of
		/// the same name.
		/// </summary>
		public static void DeserializeUnitLevelEstimations(UnitLevelEstimations data, JSONNode node)
		{
			data.Level = DeserializeInt(node["level"], 0);
			data.Price = DeserializePriceInfo(node["price"]);
			data.UpgradeTime = DeserializeInt(node["upgradeTime"], 0);
			data.Stats = DeserializeIntMap<BattleStatId>(node["stats"]);
			data.MinBlacksmithLevel = DeserializeInt(node["minBlacksmithLevel"], 0);
		}

		public static UnitLevelEstimations DeserializeUnitLevelEstimations(JSONNode node)
		{
			if (IsValidNode(node))
			{
				UnitLevelEstimations result = new UnitLevelEstimations();
				DeserializeUnitLevelEstimations(result, node);
				return result;
			}
			return null;
		}

		public static UnitLevelEstimations[] DeserializeUnitLevelEstimationsArray(JSONNode node)
		{
			if (IsValidNode(node))
			{
				UnitLevelEstimations[] result = new UnitLevelEstimations[node.Count];
				for (int i = 0; i < result.Length; ++i)
				{
					result[i] = DeserializeUnitLevelEstimations(node[i]);
				}
				return result;
			}
			return null;
		}
		#endregion

		#region UnitUpgradeEstimations

		/// <summary>
		/// Writes the same level, price and upgrade-time trio as a unit level, but without stats.
		/// The reader below uses 0 as the fallback for both ints.
		/// </summary>
		public static void Serialize(StringBuilder text, UnitUpgradeEstimations data)
		{
			text.Append('{');
			Serialize(text, "level", false, data.Level);
			Serialize(text, "price", true, data.Price);
			Serialize(text, "upgradeTime", true, data.UpgradeTime);
			text.Append('}');
		}
		
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitUpgradeEstimations value)
		{
			if (value == null)
				return;

			if (addComa)
				text.Append(',');
			
			text.Append('"');
			text.Append(name);
			text.Append("\":");
			Serialize(text, value);
		}
		
		/// <summary>
		/// Writes UnitTypeEstimations.UpgradeEstimations. Null upgrades drop out of the list, but
		/// each entry's Level is written inside the entry and is kept even when positions shift.
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitUpgradeEstimations[] values)
		{
			bool comma = true;
			if (addComa)
				text.Append(',');
			
			text.Append('"');
			text.Append(name);
			text.Append("\":[");
			
			if (values != null)
			{
				foreach (var value in values)
				{
					if (value == null)
						continue;
					
					if (comma)
						comma = false;
					else
						text.Append(',');
					
					Serialize(text, value);
				}
			}
			
			text.Append(']');
		}

		/// <summary>
		/// Price is taken from whatever DeserializePriceInfo returns for the node, and it is
		/// assigned even when the key is missing.
		/// </summary>
		public static void DeserializeUnitUpgradeEstimations(UnitUpgradeEstimations data, JSONNode node)
		{
			data.Level = DeserializeInt(node["level"], 0);
			data.Price = DeserializePriceInfo(node["price"]);
			data.UpgradeTime = DeserializeInt(node["upgradeTime"], 0);
		}

		public static UnitUpgradeEstimations DeserializeUnitUpgradeEstimations(JSONNode node)
		{
			if (IsValidNode(node))
			{
				UnitUpgradeEstimations result = new UnitUpgradeEstimations();
				DeserializeUnitUpgradeEstimations(result, node);
				return result;
			}
			return null;
		}

		/// <summary>
		/// Each element is read by its position in the list, and one that IsValidNode rejects
		/// leaves a null slot.
		/// </summary>
		public static UnitUpgradeEstimations[] DeserializeUnitUpgradeEstimationsArray(JSONNode node)
		{
			if (IsValidNode(node))
			{
				UnitUpgradeEstimations[] result = new UnitUpgradeEstimations[node.Count];
				for (int i = 0; i < result.Length; ++i)
				{
					result[i] = DeserializeUnitUpgradeEstimations(node[i]);
				}
				return result;
			}
			return null;
		}
		#endregion

		#region HeroEstimations

		/// <summary>
		/// typeEstimations is keyed by HeroTypeId names, catalogEstimations is a plain list, and
		/// xpEstimations is a single nested object, which the named overload leaves out entirely
		/// when it is null.
		/// </summary>
		public static void Serialize(StringBuilder text, HeroEstimations data)
		{
			text.Append('{');
			Serialize(text, "typeEstimations", false, typeof(HeroTypeId), data.TypeEstimations);
			Serialize(text, "catalogEstimations", true, data.CatalogEstimations);
			Serialize(text, "xpEstimations", true, data.XpEstimations);
			Serialize(text, "dismissMultiplier", true, data.DismissMultiplier);
			Serialize(text, "cancelMultiplier", true, data.CancelMultiplier);
			Serialize(text, "basicMoveSpeed", true, data.BasicMoveSpeed);
			text.Append('}');
		}
		
		public static void Serialize(StringBuilder text, string name, bool addComa, HeroEstimations value)
		{
			if (value == null)
				return;

			if (addComa)
				text.Append(',');
			
			text.Append('"');
			text.Append(name);
			text.Append("\":");
			Serialize(text, value);
		}
		
		/// <summary>
		/// A null element is skipped, and the comma flag stays set until an element is actually
		/// written.
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, HeroEstimations[] values)
		{
			bool comma = true;
			if (addComa)
				text.Append(',');
			
			text.Append('"');
			text.Append(name);
			text.Append("\":[");
			
			if (values != null)
			{
				foreach (var value in values)
				{
					if (value == null)
						continue;
					
					if (comma)
						comma = false;
					else
						text.Append(',');
					
					Serialize(text, value);
				}
			}
			
			text.Append(']');
		}

		/// <summary>
		/// Nested parts are read through their factories, so a node that IsValidNode rejects leaves
		/// XpEstimations null. The hero type map is sized by the HeroTypeId name count.
		/// </summary>
		public static void DeserializeHeroEstimations(HeroEstimations data, JSONNode node)
		{
			data.TypeEstimations = DeserializeHeroTypeEstimationsMap<HeroTypeId>(node["typeEstimations"]);
			data.CatalogEstimations = DeserializeHeroCatalogItemArray(node["catalogEstimations"]);
			data.XpEstimations = DeserializeHeroXpEstimations(node["xpEstimations"]);
			data.DismissMultiplier = DeserializeFloat(node["dismissMultiplier"], 0f);
			data.CancelMultiplier = DeserializeFloat(node["cancelMultiplier"], 0f);
			data.BasicMoveSpeed = DeserializeInt(node["basicMoveSpeed"], 0);
		}

		public static HeroEstimations DeserializeHeroEstimations(JSONNode node)
		{
			if (IsValidNode(node))
			{
				HeroEstimations result = new HeroEstimations();
				DeserializeHeroEstimations(result, node);
				return result;
			}
			return null;
		}

		public static HeroEstimations[] DeserializeHeroEstimationsArray(JSONNode node)
		{
			if (IsValidNode(node))
			{
				HeroEstimations[] result = new HeroEstimations[node.Count];
				for (int i = 0; i < result.Length; ++i)
				{
					result[i] = DeserializeHeroEstimations(node[i]);
				}
				return result;
			}
			return null;
		}
		#endregion

		#region HeroXpEstimations

		/// <summary>
		/// captureTileXp is a single value, while levelXp and battleXp are nested SqrEstimations
		/// objects written through their own overloads.
		/// </summary>
		public static void Serialize(StringBuilder text, HeroXpEstimations data)
		{
			text.Append('{');
			Serialize(text, "captureTileXp", false, data.CaptureTileXp);
			Serialize(text, "levelXp", true, data.LevelXp);
			Serialize(text, "battleXp", true, data.BattleXp);
			text.Append('}');
		}
		
		public static void Serialize(StringBuilder text, string name, bool addComa, HeroXpEstimations value)
		{
			if (value == null)
				return;

			if (addComa)
				text.Append(',');
			
			text.Append('"');
			text.Append(name);
			text.Append("\":");
			Serialize(text, value);
		}
		
		public static void Serialize(StringBuilder text, string name, bool addComa, HeroXpEstimations[] values)
		{
			bool comma = true;
			if (addComa)
				text.Append(',');
			
			text.Append('"');
			text.Append(name);
			text.Append("\":[");
			
			if (values != null)
			{
				foreach (var value in values)
				{
					if (value == null)
						continue;
					
					if (comma)
						comma = false;
					else
						text.Append(',');
					
					Serialize(text, value);
				}
			}
			
			text.Append(']');
		}

		/// <summary>
		/// CaptureTileXp falls back to 0, and each SqrEstimations field is whatever
		/// DeserializeSqrEstimations returns for its node.
		/// </summary>
		public static void DeserializeHeroXpEstimations(HeroXpEstimations data, JSONNode node)
		{
			data.CaptureTileXp = DeserializeInt(node["captureTileXp"], 0);
			data.LevelXp = DeserializeSqrEstimations(node["levelXp"]);
			data.BattleXp = DeserializeSqrEstimations(node["battleXp"]);
		}

		public static HeroXpEstimations DeserializeHeroXpEstimations(JSONNode node)
		{
			if (IsValidNode(node))
			{
				HeroXpEstimations result = new HeroXpEstimations();
				DeserializeHeroXpEstimations(result, node);
				return result;
			}
			return null;
		}

		public static HeroXpEstimations[] DeserializeHeroXpEstimationsArray(JSONNode node)
		{
			if (IsValidNode(node))
			{
				HeroXpEstimations[] result = new HeroXpEstimations[node.Count];
				for (int i = 0; i < result.Length; ++i)
				{
					result[i] = DeserializeHeroXpEstimations(node[i]);
				}
				return result;
			}
			return null;
		}
		#endregion

		#region HeroCatalogItem

		/// <summary>
		/// id and the time and altar fields pass 0, level passes 1 and enabled passes true. These
		/// are the same fallbacks used by DeserializeHeroCatalogItem.
		/// </summary>
		public static void Serialize(StringBuilder text, HeroCatalogItem data)
		{
			text.Append('{');
			Serialize(text, "id", false, data.Id, 0);
			Serialize(text, "enabled", true, data.Enabled, true);
			Serialize(text, "level", true, data.Level, 1);
			Serialize(text, "stats", true, typeof(BattleStatId), data.Stats);
			// ToString writes the member name, which the reader passes to DeserializeEnum with
			// HeroTypeId.None as the fallback. Renaming a HeroTypeId member changes the stored
			// text, and text written before the rename no longer names a member.
			Serialize(text, "type", true, data.Type.ToString());
			Serialize(text, "price", true, data.Price);
			Serialize(text, "createTime", true, data.CreateTime, 0);
			Serialize(text, "minAltarLevel", true, data.MinAltarLevel, 0);
			text.Append('}');
		}
		
		public static void Serialize(StringBuilder text, string name, bool addComa, HeroCatalogItem value)
		{
			if (value == null)
				return;

			if (addComa)
				text.Append(',');
			
			text.Append('"');
			text.Append(name);
			text.Append("\":");
			Serialize(text, value);
		}
		
		/// <summary>
		/// Writes HeroEstimations.CatalogEstimations. Items are identified by their own id field,
		/// which is kept when null items are dropped and positions shift.
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, HeroCatalogItem[] values)
		{
			bool comma = true;
			if (addComa)
				text.Append(',');
			
			text.Append('"');
			text.Append(name);
			text.Append("\":[");
			
			if (values != null)
			{
				foreach (var value in values)
				{
					if (value == null)
						continue;
					
					if (comma)
						comma = false;
					else
						text.Append(',');
					
					Serialize(text, value);
				}
			}
			
			text.Append(']');
		}

		public static void DeserializeHeroCatalogItem(HeroCatalogItem data, JSONNode node)
		{
			data.Id = DeserializeInt(node["id"], 0);
			data.Enabled = DeserializeBool(node["enabled"], true);
			// Level falls back to 1 rather than 0, the same 1 the writer passes.
			data.Level = DeserializeInt(node["level"], 1);
			data.Stats = DeserializeIntMap<BattleStatId>(node["stats"]);
			data.Type = DeserializeEnum(node["type"], HeroTypeId.None);
			data.Price = DeserializePriceInfo(node["price"]);
			data.CreateTime = DeserializeInt(node["createTime"], 0);
			data.MinAltarLevel = DeserializeInt(node["minAltarLevel"], 0);
		}

		public static HeroCatalogItem DeserializeHeroCatalogItem(JSONNode node)
		{
			if (IsValidNode(node))
			{
				HeroCatalogItem result = new HeroCatalogItem();
				DeserializeHeroCatalogItem(result, node);
				return result;
			}
			return null;
		}

		public static HeroCatalogItem[] DeserializeHeroCatalogItemArray(JSONNode node)
		{
			if (IsValidNode(node))
			{
				HeroCatalogItem[] result = new HeroCatalogItem[node.Count];
				for (int i = 0; i < result.Length; ++i)
				{
					result[i] = DeserializeHeroCatalogItem(node[i]);
				}
				return result;
			}
			return null;
		}
		#endregion

		#region HeroTypeEstimations

		/// <summary>
		/// statEstimations is an array of SqrEstimations indexed by BattleStatId and written as an
		/// object keyed by those names. The other three fields pass no fallback value.
		/// </summary>
		public static void Serialize(StringBuilder text, HeroTypeEstimations data)
		{
			text.Append('{');
			Serialize(text, "statEstimations", false, typeof(BattleStatId), data.StatEstimations);
			Serialize(text, "moveSpeedMultiplier", true, data.MoveSpeedMultiplier);
			Serialize(text, "captureTime", true, data.CaptureTime);
			Serialize(text, "limit", true, data.Limit);
			text.Append('}');
		}
		
		public static void Serialize(StringBuilder text, string name, bool addComa, HeroTypeEstimations value)
		{
			if (value == null)
				return;

			if (addComa)
				text.Append(',');
			
			text.Append('"');
			text.Append(name);
			text.Append("\":");
			Serialize(text, value);
		}
		
		public static void Serialize(StringBuilder text, string name, bool addComa, HeroTypeEstimations[] values)
		{
			bool comma = true;
			if (addComa)
				text.Append(',');
			
			text.Append('"');
			text.Append(name);
			text.Append("\":[");
			
			if (values != null)
			{
				foreach (var value in values)
				{
					if (value == null)
						continue;
					
					if (comma)
						comma = false;
					else
						text.Append(',');
					
					Serialize(text, value);
				}
			}
			
			text.Append(']');
		}
		
		/// <summary>
		/// Writes HeroEstimations.TypeEstimations with HeroTypeId names as keys, under the same
		/// index-to-name rules as the other keyed writers.
		/// </summary>
		internal static void Serialize(StringBuilder text, string name, bool addComa, Type keyType, HeroTypeEstimations[] values)
		{
			bool comma = true;
			var keys = Enum.GetNames(keyType);
			
			if (addComa)
				text.Append(',');
			
			text.Append('"');
			text.Append(name);
			text.Append("\":{");
			
			if (values != null)
			{
				for (int i = 0; i < values.Length; i++)
				{
					if (values[i] == null)
						continue;
					
					if (comma)
						comma = false;
					else
						text.Append(',');

					SerializeString(text, keys[i]);
					text.Append(':');
					Serialize(text, values[i]);
				}
			}
			
			text.Append('}');
		}

		/// <summary>
		/// StatEstimations is rebuilt with one slot per BattleStatId name, and the three ints fall
		/// back to 0.
		/// </summary>
		public static void DeserializeHeroTypeEstimations(HeroTypeEstimations data, JSONNode node)
		{
			data.StatEstimations = DeserializeSqrEstimationsMap<BattleStatId>(node["statEstimations"]);
			data.MoveSpeedMultiplier = DeserializeInt(node["moveSpeedMultiplier"], 0);
			data.CaptureTime = DeserializeInt(node["captureTime"], 0);
			data.Limit = DeserializeInt(node["limit"], 0);
		}

		public static HeroTypeEstimations DeserializeHeroTypeEstimations(JSONNode node)
		{
			if (IsValidNode(node))
			{
				HeroTypeEstimations result = new HeroTypeEstimations();
				DeserializeHeroTypeEstimations(result, node);
				return result;
			}
			return null;
		}

		public static HeroTypeEstimations[] DeserializeHeroTypeEstimationsArray(JSONNode node)
		{
			if (IsValidNode(node))
			{
				HeroTypeEstimations[] result = new HeroTypeEstimations[node.Count];
				for (int i = 0; i < result.Length; ++i)
				{
					result[i] = DeserializeHeroTypeEstimations(node[i]);
				}
				return result;
			}
			return null;
		}
		
		/// <summary>
		/// The list reader above sizes its result by node.Count, while this one sizes it by the
		/// HeroTypeId name count and ignores keys outside that enum.
		/// </summary>
		internal static HeroTypeEstimations[] DeserializeHeroTypeEstimationsMap<T>(JSONNode node) where T : struct
		{
			if (IsValidNode(node))
			{
				var keys = Enum.GetNames(typeof(T));
				HeroTypeEstimations[] result = new HeroTypeEstimations[keys.Length];
				for (int i = 0; i < result.Length; ++i)
				{
					result[i] = DeserializeHeroTypeEstimations(node[keys[i]]);
				}
				return result;
			}
			return null;
		}
		#endregion

		#region BattleEstimations

		/// <summary>
		/// Writes the eight BattleEstimations values in a fixed order under the keys shown, and
		/// only the first has no leading comma. None of them is passed a fallback value, unlike
		/// several fields in the other writers.
		/// </summary>
		public static void Serialize(StringBuilder text, BattleEstimations data)
		{
			text.Append('{');
			Serialize(text, "xpA", false, data.XpA);
			Serialize(text, "xpC", true, data.XpC);
			Serialize(text, "hexacoinsA", true, data.HexacoinsA);
			Serialize(text, "hexacoinsC", true, data.HexacoinsC);
			// The three resource fields follow the hexacoin pair in the output; the order of
			// fields in the text comes only from the order of these calls.
			Serialize(text, "resourceN", true, data.ResourceN);
			Serialize(text, "destroyResourceN", true, data.DestroyResourceN);
			Serialize(text, "destroyAllResourceN", true, data.DestroyAllResourceN);
			Serialize(text, "hexaniteProbability", true, data.HexaniteProbability);
			text.Append('}');
		}
		#endregion
	}
}
