/*
 * Converts game data to and from JSON. The Serialize overloads append hand-built JSON text to a
 * shared StringBuilder, and the Deserialize methods read SimpleJSON nodes back into objects and
 * arrays. Each named Serialize overload writes an optional leading comma, the quoted key and a
 * colon, then passes the value to a bare value writer, so object writers chain fields by passing
 * false for the first field and true for the rest. Overloads that take a default drop the whole
 * field, comma included, when the value equals that default, and the matching reader uses the same
 * default so an absent key reads back as that value. Warning 168 (a variable declared but never
 * used) is disabled for the file.
 */
#pragma warning disable 168

using System;
using System.Text;

namespace Garrolor.Game.Serialization
{
public static partial class JsonHelpers
{
	/// <summary>
	/// Fills an existing SyncData in place; if IsValidNode rejects the node, data is left
	/// unchanged. A call replaces TileData, UnitData and TaskData with fresh instances, so earlier
	/// contents of those containers are dropped rather than merged.
	/// </summary>
	public static void DeserializeSyncData(SyncData data, SimpleJSON.JSONNode node)
	{
		if (IsValidNode(node))
		{
			data.ViewRect = DeserializeTileIdRect(node["viewRect"]);
			data.TileData = new TileMapData();
			// Tile map, unit and task data are all read from the same root node rather than from
			// sub-objects, so their keys ("tiles", "buildings" and whatever the unit and task
			// readers look up) share one flat level of the incoming JSON.
			DeserializeTileMapData(data.TileData, node);
			data.UnitData = new UnitManagerData();
			JsonExtensions.FromJsonNode(data.UnitData, node);
			data.TaskData = new TaskManagerData();
			JsonExtensions.FromJsonNode(data.TaskData, node);
		}
	}

	/// <summary>
	/// Reads four optional array sections and appends each element to data; a missing or invalid
	/// section adds nothing. This method never clears data first, so running it twice on the same
	/// object hands every item over twice. Each element is a new object filled by
	/// JsonExtensions.FromJsonNode before it is added.
	/// </summary>
	public static void DeserializeTileMapData(TileMapData data, SimpleJSON.JSONNode node)
	{
		// tiles
		{
			SimpleJSON.JSONNode v = node["tiles"];

			if(IsValidNode(v))
			{
				for (int i = 0;i < v.Count; i++)
				{
					TileInfoData item = new TileInfoData();
					JsonExtensions.FromJsonNode(item, v[i]);
					data.AddTile(item);
				}
			}
		}

		// buildings
		{
			SimpleJSON.JSONNode v = node["buildings"];

			if(IsValidNode(v))
			{
				for (int i = 0;i < v.Count; i++)
				{
					TileBuildingInfoData item = new TileBuildingInfoData();
					JsonExtensions.FromJsonNode(item, v[i]);
					data.AddBuilding(item);
				}
			}
		}

		// mapSigns
		{
			SimpleJSON.JSONNode v = node["mapSigns"];

			if(IsValidNode(v))
			{
				for (int i = 0;i < v.Count; i++)
				{
					MapSignData item = new MapSignData();
					JsonExtensions.FromJsonNode(item, v[i]);
					// mapSigns and bonusChests both go through an Add overload, picked by the
					// element type, MapSignData here and BonusChestData below.
					data.Add(item);
				}
			}
		}

		// bonusChests
		{
			SimpleJSON.JSONNode v = node["bonusChests"];

			if(IsValidNode(v))
			{
				for (int i = 0;i < v.Count; i++)
				{
					BonusChestData item = new BonusChestData();
					JsonExtensions.FromJsonNode(item, v[i]);
					data.Add(item);
				}
			}
		}
	}


	/// <summary>
	/// Writes ,"name":value with the comma only when addComa is true; the caller tracks whether
	/// this is the first field in the enclosing object.
	/// </summary>
	public static void Serialize(StringBuilder text, String name, bool addComa, bool value)
	{
		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":");
		SerializeBool(text, value);
	}

	/// <summary>
	/// The comma is skipped together with the field, so the first field of an object must not use
	/// this overload, or a later field's leading comma could land right after the opening brace.
	/// Every object writer in this file writes its first field unconditionally.
	/// </summary>
	public static void Serialize(StringBuilder text, String name, bool addComa, bool value, bool defaultValue)
	{
		if(value != defaultValue)
		{
			Serialize(text, name, addComa, value);
		}
	}

	/// <summary>
	/// Writes "name":[v0,v1,...] with a comma before every element after index 0; an empty array
	/// gives []. values.Length is read without a null check, so the array must be non-null.
	/// </summary>
	public static void Serialize(StringBuilder text, String name, bool addComa, bool[] values)
	{
		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":[");

		for(int i = 0; i < values.Length; ++i)
		{
			if (i > 0)
			{
				text.Append(',');
			}

			SerializeBool(text, values[i]);
		}

		text.Append(']');
	}

	/// <summary>
	/// Returns an array sized to node.Count with each element read using the default false, or null
	/// when the node is not valid. Example: [true,false] gives {true,false}.
	/// </summary>
	public static bool[] DeserializeBoolArray(SimpleJSON.JSONNode node)
	{
		if(IsValidNode(node))
		{
			bool[] result = new bool[node.Count];

			for(int i = 0; i < result.Length; ++i)
			{
				result[i] = DeserializeBool(node[i], false);
			}

			return result;
		}

		return null;
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, int value)
	{
		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":");
		SerializeInt(text, value);
	}

	/// <summary>
	/// The readers in this file pass 0 as their int default, so pairs such as xp and rating survive
	/// a round trip when they are omitted here.
	/// </summary>
	public static void Serialize(StringBuilder text, String name, bool addComa, int value, int defaultValue)
	{
		if(value != defaultValue)
		{
			Serialize(text, name, addComa, value);
		}
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, int[] values)
	{
		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":[");

		for(int i = 0; i < values.Length; ++i)
		{
			if (i > 0)
			{
				text.Append(',');
			}

			SerializeInt(text, values[i]);
		}

		text.Append(']');
	}

	/// <summary>
	/// Writes an int array as a JSON object keyed by enum names, pairing position i of values with
	/// the i-th name from Enum.GetNames. Example: for an enum with names A and B and values {3,5},
	/// the output is "name":{"A":3,"B":5}. A null values array writes {}. A values array longer
	/// than the name list throws at names[i]. The addMap flag marks the first entry so only later
	/// entries get a leading comma.
	/// </summary>
	internal static void Serialize(StringBuilder text, String name, bool addComa, Type keyType, int[] values)
	{
		bool addMap = true;
		string[] names = Enum.GetNames(keyType);
		
		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":{");

		if(values != null)
		{
			for(int i = 0; i < values.Length; ++i)
			{
				if (addMap)
				{
					addMap = false;
				}
				else
				{
					text.Append(',');
				}

				SerializeString(text, names[i]);
				text.Append(':');
				SerializeInt(text, values[i]);
			}
		}

		text.Append('}');
	}

	/// <summary>
	/// Same shape as the bool reader, with 0 as the per-element default.
	/// </summary>
	public static int[] DeserializeIntArray(SimpleJSON.JSONNode node)
	{
		if(IsValidNode(node))
		{
			int[] result = new int[node.Count];

			for(int i = 0; i < result.Length; ++i)
			{
				result[i] = DeserializeInt(node[i], 0);
			}

			return result;
		}

		return null;
	}

	/// <summary>
	/// Inverse of the enum-keyed writer. It allocates one slot per enum name and looks each name up
	/// in the node, with 0 as the fallback for every slot. The result always has as many elements
	/// as the enum has names, even if the map was written from a shorter array; an invalid node
	/// gives null. The struct constraint does not limit T to enums, and Enum.GetNames throws for a
	/// non-enum type.
	/// </summary>
	internal static int[] DeserializeIntMap<T>(SimpleJSON.JSONNode node) where T : struct
	{
		if(IsValidNode(node))
		{
			string[] names = Enum.GetNames(typeof(T));
			int[] result = new int[names.Length];

			for(int i = 0; i < names.Length; ++i)
			{
				result[i] = DeserializeInt(node[names[i]], 0);
			}

			return result;
		}

		return null;
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, short value)
	{
		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":");
		SerializeShort(text, value);
	}

	/// <summary>
	/// The readers below pass 0 for shorts, for example the x and y of a TileId.
	/// </summary>
	public static void Serialize(StringBuilder text, String name, bool addComa, short value, short defaultValue)
	{
		if(value != defaultValue)
		{
			Serialize(text, name, addComa, value);
		}
	}

	/// <summary>
	/// Same format and non-null requirement as the bool and int array writers.
	/// </summary>
	public static void Serialize(StringBuilder text, String name, bool addComa, short[] values)
	{
		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":[");

		for(int i = 0; i < values.Length; ++i)
		{
			if (i > 0)
			{
				text.Append(',');
			}

			SerializeShort(text, values[i]);
		}

		text.Append(']');
	}

	/// <summary>
	/// Elements read with default 0; null when the node is not valid.
	/// </summary>
	public static short[] DeserializeShortArray(SimpleJSON.JSONNode node)
	{
		if(IsValidNode(node))
		{
			short[] result = new short[node.Count];

			for(int i = 0; i < result.Length; ++i)
			{
				result[i] = DeserializeShort(node[i], 0);
			}

			return result;
		}

		return null;
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, long value)
	{
		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":");
		SerializeLong(text, value);
	}

	/// <summary>
	/// Used for createTime and timeout below, whose readers default to 0L, so an omitted field
	/// reads back as 0.
	/// </summary>
	public static void Serialize(StringBuilder text, String name, bool addComa, long value, long defaultValue)
	{
		if(value != defaultValue)
		{
			Serialize(text, name, addComa, value);
		}
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, long[] values)
	{
		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":[");

		for(int i = 0; i < values.Length; ++i)
		{
			if (i > 0)
			{
				text.Append(',');
			}

			SerializeLong(text, values[i]);
		}

		text.Append(']');
	}

	/// <summary>
	/// Elements read with default 0L; null when the node is not valid.
	/// </summary>
	public static long[] DeserializeLongArray(SimpleJSON.JSONNode node)
	{
		if(IsValidNode(node))
		{
			long[] result = new long[node.Count];

			for(int i = 0; i < result.Length; ++i)
			{
				result[i] = DeserializeLong(node[i], 0L);
			}

			return result;
		}

		return null;
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, float value)
	{
		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":");
		SerializeFloat(text, value);
	}

	/// <summary>
	/// The comparison is exact: 1e-7f against a 0.0f default is written. NaN is never equal to
	/// anything, so a NaN value is always written.
	/// </summary>
	public static void Serialize(StringBuilder text, String name, bool addComa, float value, float defaultValue)
	{
		if(value != defaultValue)
		{
			Serialize(text, name, addComa, value);
		}
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, float[] values)
	{
		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":[");

		for(int i = 0; i < values.Length; ++i)
		{
			if (i > 0)
			{
				text.Append(',');
			}

			SerializeFloat(text, values[i]);
		}

		text.Append(']');
	}

	/// <summary>
	/// Elements read with default 0.0f; null when the node is not valid.
	/// </summary>
	public static float[] DeserializeFloatArray(SimpleJSON.JSONNode node)
	{
		if(IsValidNode(node))
		{
			float[] result = new float[node.Count];

			for(int i = 0; i < result.Length; ++i)
			{
				result[i] = DeserializeFloat(node[i], 0.0f);
			}

			return result;
		}

		return null;
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, String value)
	{
		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":");
		SerializeString(text, value);
	}

	/// <summary>
	/// String != compares by value in C#, so an equal but separate string instance is still
	/// skipped. A null value differs from a non-null default and is written.
	/// </summary>
	public static void Serialize(StringBuilder text, String name, bool addComa, String value, String defaultValue)
	{
		if(value != defaultValue)
		{
			Serialize(text, name, addComa, value);
		}
	}

	/// <summary>
	/// Each element goes through SerializeString; the array itself must be non-null because
	/// values.Length is read directly.
	/// </summary>
	public static void Serialize(StringBuilder text, String name, bool addComa, String[] values)
	{
		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":[");

		for(int i = 0; i < values.Length; ++i)
		{
			if (i > 0)
			{
				text.Append(',');
			}

			SerializeString(text, values[i]);
		}

		text.Append(']');
	}

	/// <summary>
	/// Elements read with a null default, so an unreadable entry can leave a null slot in the
	/// result.
	/// </summary>
	public static string[] DeserializeStringArray(SimpleJSON.JSONNode node)
	{
		if(IsValidNode(node))
		{
			string[] result = new string[node.Count];

			for(int i = 0; i < result.Length; ++i)
			{
				result[i] = DeserializeString(node[i], null);
			}

			return result;
		}

		return null;
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, ResourceArray value)
	{
		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":");
		Serialize(text, value);
	}

	/// <summary>
	/// Unlike the primitive array writers, a null array is written as "name":[]. Every element,
	/// null or not, is passed to the bare ResourceArray writer.
	/// </summary>
	public static void Serialize(StringBuilder text, String name, bool addComa, ResourceArray[] values)
	{
		bool addArray = true;

		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":[");

		if(values != null)
		{
			foreach(var v in values)
			{
				if (addArray)
				{
					addArray = false;
				}
				else
				{
					text.Append(',');
				}

				Serialize(text, v);
			}
		}

		text.Append(']');
	}

	/// <summary>
	/// Each element comes from DeserializeResourceArray; the whole result is null when the node is
	/// not valid.
	/// </summary>
	public static ResourceArray[] DeserializeResourceArrayArray(SimpleJSON.JSONNode node)
	{
		if(IsValidNode(node))
		{
			var result = new ResourceArray[node.Count];

			for(int i = 0; i < result.Length; ++i)
			{
				result[i] = DeserializeResourceArray(node[i]);
			}

			return result;
		}

		return null;
	}

	/// <summary>
	/// url is written first through the unconditional overload, so the object never opens with a
	/// comma. hash is omitted when it equals String.Empty.
	/// </summary>
	public static void Serialize(StringBuilder text, RemoteResourceInfo data)
	{
		text.Append('{');
		Serialize(text, "url", false, data.Url);
		Serialize(text, "hash", true, data.Hash, String.Empty);
		text.Append('}');
	}

	/// <summary>
	/// A null value writes nothing at all, not even the key or the comma, so the object stays well
	/// formed as long as later fields add their own comma.
	/// </summary>
	public static void Serialize(StringBuilder text, String name, bool addComa, RemoteResourceInfo value)
	{
		if(value == null) return;

		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":");
		Serialize(text, value);
	}

	/// <summary>
	/// Null elements are skipped. The addArray flag is used instead of i &gt; 0 so that skipped
	/// entries leave no stray comma: {null, a, b} gives [a,b], not [,a,b].
	/// </summary>
	public static void Serialize(StringBuilder text, String name, bool addComa, RemoteResourceInfo[] values)
	{
		bool addArray = true;

		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":[");

		if(values != null)
		{
			foreach(var v in values)
			{
				if(v != null)
				{
					if (addArray)
					{
						addArray = false;
					}
					else
					{
						text.Append(',');
					}

					Serialize(text, v);
				}
			}
		}

		text.Append(']');
	}

	/// <summary>
	/// Fills data without checking the node; the one-argument overload below checks it first. Both
	/// fields fall back to String.Empty, which matches the writer's empty-hash default, so an
	/// omitted hash reads back as "".
	/// </summary>
	public static void DeserializeRemoteResourceInfo(RemoteResourceInfo data, SimpleJSON.JSONNode node)
	{
		data.Url = DeserializeString(node["url"], String.Empty);
		data.Hash = DeserializeString(node["hash"], String.Empty);
	}

	/// <summary>
	/// Returns null, not an empty object, when IsValidNode rejects the node.
	/// </summary>
	public static RemoteResourceInfo DeserializeRemoteResourceInfo(SimpleJSON.JSONNode node)
	{
		if(IsValidNode(node))
		{
			RemoteResourceInfo data = new RemoteResourceInfo();
			DeserializeRemoteResourceInfo(data, node);
			return data;
		}

		return null;
	}

	/// <summary>
	/// An element whose node is not valid becomes a null slot, because the element reader returns
	/// null.
	/// </summary>
	public static RemoteResourceInfo[] DeserializeRemoteResourceInfoArray(SimpleJSON.JSONNode node)
	{
		if(IsValidNode(node))
		{
			var result = new RemoteResourceInfo[node.Count];

			for(int i = 0; i < result.Length; ++i)
			{
				result[i] = DeserializeRemoteResourceInfo(node[i]);
			}

			return result;
		}

		return null;
	}

	/// <summary>
	/// value is passed to the bare UnitArray writer without a null check.
	/// </summary>
	public static void Serialize(StringBuilder text, String name, bool addComa, UnitArray value)
	{
		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":");
		Serialize(text, value);
	}

	/// <summary>
	/// A null array writes []; elements are not filtered for null.
	/// </summary>
	public static void Serialize(StringBuilder text, String name, bool addComa, UnitArray[] values)
	{
		bool addArray = true;

		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":[");

		if(values != null)
		{
			foreach(var v in values)
			{
				if (addArray)
				{
					addArray = false;
				}
				else
				{
					text.Append(',');
				}

				Serialize(text, v);
			}
		}

		text.Append(']');
	}

	public static UnitArray[] DeserializeUnitArrayArray(SimpleJSON.JSONNode node)
	{
		if(IsValidNode(node))
		{
			var result = new UnitArray[node.Count];

			for(int i = 0; i < result.Length; ++i)
			{
				result[i] = DeserializeUnitArray(node[i]);
			}

			return result;
		}

		return null;
	}

	/// <summary>
	/// Both prices are always written, with no defaults.
	/// </summary>
	public static void Serialize(StringBuilder text, PriceInfo data)
	{
		text.Append('{');
		Serialize(text, "basePrice", false, data.BasePrice);
		Serialize(text, "boostPrice", true, data.BoostPrice);
		text.Append('}');
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, PriceInfo value)
	{
		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":");
		Serialize(text, value);
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, PriceInfo[] values)
	{
		bool addArray = true;

		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":[");

		if(values != null)
		{
			foreach(var v in values)
			{
				if (addArray)
				{
					addArray = false;
				}
				else
				{
					text.Append(',');
				}

				Serialize(text, v);
			}
		}

		text.Append(']');
	}

	/// <summary>
	/// Always returns a new PriceInfo. On an invalid node its fields keep whatever values the
	/// object starts with, where the RemoteResourceInfo reader would return null instead.
	/// </summary>
	public static PriceInfo DeserializePriceInfo(SimpleJSON.JSONNode node)
	{
		PriceInfo data = new PriceInfo();

		if(IsValidNode(node))
		{
			data.BasePrice = DeserializeResourceArray(node["basePrice"]);
			data.BoostPrice = DeserializeResourceArray(node["boostPrice"]);
		}

		return data;
	}

	/// <summary>
	/// Elements are never null here, because DeserializePriceInfo always returns an object.
	/// </summary>
	public static PriceInfo[] DeserializePriceInfoArray(SimpleJSON.JSONNode node)
	{
		if(IsValidNode(node))
		{
			var result = new PriceInfo[node.Count];

			for(int i = 0; i < result.Length; ++i)
			{
				result[i] = DeserializePriceInfo(node[i]);
			}

			return result;
		}

		return null;
	}

	/// <summary>
	/// type is stored as its enum name through ToString and is always written. createTime and
	/// timeout are omitted when they are 0.
	/// </summary>
	public static void Serialize(StringBuilder text, RealmBuffInfo data)
	{
		text.Append('{');
		Serialize(text, "type", false, data.Type.ToString());
		Serialize(text, "createTime", true, data.CreateTime, 0L);
		Serialize(text, "timeout", true, data.Timeout, 0L);
		text.Append('}');
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, RealmBuffInfo value)
	{
		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":");
		Serialize(text, value);
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, RealmBuffInfo[] values)
	{
		bool addArray = true;

		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":[");

		if(values != null)
		{
			foreach(var v in values)
			{
				if (addArray)
				{
					addArray = false;
				}
				else
				{
					text.Append(',');
				}

				Serialize(text, v);
			}
		}

		text.Append(']');
	}

	public static RealmBuffInfo DeserializeRealmBuffInfo(SimpleJSON.JSONNode node)
	{
		RealmBuffInfo data = new RealmBuffInfo();

		if(IsValidNode(node))
		{
			// Reads the name back into RealmBuffId, with default(RealmBuffId) as the fallback.
			data.Type = DeserializeEnum<RealmBuffId>(node["type"], default(RealmBuffId));
			data.CreateTime = DeserializeLong(node["createTime"], 0L);
			data.Timeout = DeserializeLong(node["timeout"], 0L);
		}

		return data;
	}

	public static RealmBuffInfo[] DeserializeRealmBuffInfoArray(SimpleJSON.JSONNode node)
	{
		if(IsValidNode(node))
		{
			var result = new RealmBuffInfo[node.Count];

			for(int i = 0; i < result.Length; ++i)
			{
				result[i] = DeserializeRealmBuffInfo(node[i]);
			}

			return result;
		}

		return null;
	}

	/// <summary>
	/// resources is always written. xp and rating are omitted when 0, and their readers default to
	/// 0.
	/// </summary>
	public static void Serialize(StringBuilder text, RewardInfo data)
	{
		text.Append('{');
		Serialize(text, "resources", false, data.Resources);
		Serialize(text, "xp", true, data.Xp, 0);
		Serialize(text, "rating", true, data.Rating, 0);
		text.Append('}');
	}

	/// <summary>
	/// A null reward writes neither key nor comma. BattleResult relies on this for its optional
	/// rewards field.
	/// </summary>
	public static void Serialize(StringBuilder text, String name, bool addComa, RewardInfo value)
	{
		if(value == null) return;

		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":");
		Serialize(text, value);
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, RewardInfo[] values)
	{
		bool addArray = true;

		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":[");

		if(values != null)
		{
			foreach(var v in values)
			{
				if(v != null)
				{
					if (addArray)
					{
						addArray = false;
					}
					else
					{
						text.Append(',');
					}

					Serialize(text, v);
				}
			}
		}

		text.Append(']');
	}

	/// <summary>
	/// Does not check the node; use the one-argument overload when the node may be invalid.
	/// </summary>
	public static void DeserializeRewardInfo(RewardInfo data, SimpleJSON.JSONNode node)
	{
		data.Resources = DeserializeResourceArray(node["resources"]);
		data.Xp = DeserializeInt(node["xp"], 0);
		data.Rating = DeserializeInt(node["rating"], 0);
	}

	public static RewardInfo DeserializeRewardInfo(SimpleJSON.JSONNode node)
	{
		if(IsValidNode(node))
		{
			RewardInfo data = new RewardInfo();
			DeserializeRewardInfo(data, node);
			return data;
		}

		return null;
	}

	public static RewardInfo[] DeserializeRewardInfoArray(SimpleJSON.JSONNode node)
	{
		if(IsValidNode(node))
		{
			var result = new RewardInfo[node.Count];

			for(int i = 0; i < result.Length; ++i)
			{
				result[i] = DeserializeRewardInfo(node[i]);
			}

			return result;
		}

		return null;
	}

	/// <summary>
	/// wallsLevel uses the overload without a default, so it is written even when it is 0.
	/// </summary>
	public static void Serialize(StringBuilder text, NeutralCapitalInfo data)
	{
		text.Append('{');
		Serialize(text, "position", false, data.Position);
		Serialize(text, "wallsLevel", true, data.WallsLevel);
		text.Append('}');
	}

	/// <summary>
	/// A null value is dropped entirely, key and comma included.
	/// </summary>
	public static void Serialize(StringBuilder text, String name, bool addComa, NeutralCapitalInfo value)
	{
		if(value == null) return;

		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":");
		Serialize(text, value);
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, NeutralCapitalInfo[] values)
	{
		bool addArray = true;

		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":[");

		if(values != null)
		{
			foreach(var v in values)
			{
				if(v != null)
				{
					if (addArray)
					{
						addArray = false;
					}
					else
					{
						text.Append(',');
					}

					Serialize(text, v);
				}
			}
		}

		text.Append(']');
	}

	/// <summary>
	/// position is read through DeserializeTileId, which returns a value even when the position
	/// node is not valid.
	/// </summary>
	public static void DeserializeNeutralCapitalInfo(NeutralCapitalInfo data, SimpleJSON.JSONNode node)
	{
		data.Position = DeserializeTileId(node["position"]);
		data.WallsLevel = DeserializeInt(node["wallsLevel"], 0);
	}

	public static NeutralCapitalInfo DeserializeNeutralCapitalInfo(SimpleJSON.JSONNode node)
	{
		if(IsValidNode(node))
		{
			NeutralCapitalInfo data = new NeutralCapitalInfo();
			DeserializeNeutralCapitalInfo(data, node);
			return data;
		}

		return null;
	}

	public static NeutralCapitalInfo[] DeserializeNeutralCapitalInfoArray(SimpleJSON.JSONNode node)
	{
		if(IsValidNode(node))
		{
			var result = new NeutralCapitalInfo[node.Count];

			for(int i = 0; i < result.Length; ++i)
			{
				result[i] = DeserializeNeutralCapitalInfo(node[i]);
			}

			return result;
		}

		return null;
	}

	/// <summary>
	/// Written as {"x":..,"y":..}, with both coordinates always present.
	/// </summary>
	public static void Serialize(StringBuilder text, TileId data)
	{
		text.Append('{');
		Serialize(text, "x", false, data.X);
		Serialize(text, "y", true, data.Y);
		text.Append('}');
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, TileId value)
	{
		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":");
		Serialize(text, value);
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, TileId[] values)
	{
		bool addArray = true;

		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":[");

		if(values != null)
		{
			foreach(var v in values)
			{
				if (addArray)
				{
					addArray = false;
				}
				else
				{
					text.Append(',');
				}

				Serialize(text, v);
			}
		}

		text.Append(']');
	}

	/// <summary>
	/// Returns a new TileId; X and Y are read as shorts with default 0. When the node is not valid,
	/// the instance is returned as constructed.
	/// </summary>
	public static TileId DeserializeTileId(SimpleJSON.JSONNode node)
	{
		TileId data = new TileId();

		if(IsValidNode(node))
		{
			data.X = DeserializeShort(node["x"], (short)0);
			data.Y = DeserializeShort(node["y"], (short)0);
		}

		return data;
	}

	public static TileId[] DeserializeTileIdArray(SimpleJSON.JSONNode node)
	{
		if(IsValidNode(node))
		{
			var result = new TileId[node.Count];

			for(int i = 0; i < result.Length; ++i)
			{
				result[i] = DeserializeTileId(node[i]);
			}

			return result;
		}

		return null;
	}

	/// <summary>
	/// value is passed straight to the bare TileIdRect writer.
	/// </summary>
	public static void Serialize(StringBuilder text, String name, bool addComa, TileIdRect value)
	{
		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":");
		Serialize(text, value);
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, TileIdRect[] values)
	{
		bool addArray = true;

		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":[");

		if(values != null)
		{
			foreach(var v in values)
			{
				if (addArray)
				{
					addArray = false;
				}
				else
				{
					text.Append(',');
				}

				Serialize(text, v);
			}
		}

		text.Append(']');
	}

	/// <summary>
	/// Elements come from DeserializeTileIdRect, the same reader SyncData uses for viewRect.
	/// </summary>
	public static TileIdRect[] DeserializeTileIdRectArray(SimpleJSON.JSONNode node)
	{
		if(IsValidNode(node))
		{
			var result = new TileIdRect[node.Count];

			for(int i = 0; i < result.Length; ++i)
			{
				result[i] = DeserializeTileIdRect(node[i]);
			}

			return result;
		}

		return null;
	}

	/// <summary>
	/// Both fields are always written: position as a TileId object and resources through the
	/// ResourceArray writer.
	/// </summary>
	public static void Serialize(StringBuilder text, BuildingResources data)
	{
		text.Append('{');
		Serialize(text, "position", false, data.Position);
		Serialize(text, "resources", true, data.Resources);
		text.Append('}');
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, BuildingResources value)
	{
		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":");
		Serialize(text, value);
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, BuildingResources[] values)
	{
		bool addArray = true;

		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":[");

		if(values != null)
		{
			foreach(var v in values)
			{
				if (addArray)
				{
					addArray = false;
				}
				else
				{
					text.Append(',');
				}

				Serialize(text, v);
			}
		}

		text.Append(']');
	}

	/// <summary>
	/// Always returns an object; on an invalid node, position and resources keep their constructed
	/// values.
	/// </summary>
	public static BuildingResources DeserializeBuildingResources(SimpleJSON.JSONNode node)
	{
		BuildingResources data = new BuildingResources();

		if(IsValidNode(node))
		{
			data.Position = DeserializeTileId(node["position"]);
			data.Resources = DeserializeResourceArray(node["resources"]);
		}

		return data;
	}

	public static BuildingResources[] DeserializeBuildingResourcesArray(SimpleJSON.JSONNode node)
	{
		if(IsValidNode(node))
		{
			var result = new BuildingResources[node.Count];

			for(int i = 0; i < result.Length; ++i)
			{
				result[i] = DeserializeBuildingResources(node[i]);
			}

			return result;
		}

		return null;
	}

	/// <summary>
	/// Ten count arrays are written as objects keyed by enum names: unit arrays by UnitTypeId names
	/// and hero arrays by HeroTypeId names. status is omitted when it is Unknown, and rewards is
	/// omitted when it is null.
	/// </summary>
	public static void Serialize(StringBuilder text, BattleResult data)
	{
		text.Append('{');
		Serialize(text, "initialUnits", false, typeof(UnitTypeId), data.InitialUnits);
		Serialize(text, "initialHeroes", true, typeof(HeroTypeId), data.InitialHeroes);
		Serialize(text, "unitsLost", true, typeof(UnitTypeId), data.UnitsLost);
		Serialize(text, "heroesLost", true, typeof(HeroTypeId), data.HeroesLost);
		Serialize(text, "targetUnitsLost", true, typeof(UnitTypeId), data.TargetUnitsLost);
		Serialize(text, "targetHeroesLost", true, typeof(HeroTypeId), data.TargetHeroesLost);
		Serialize(text, "unitLevels", true, typeof(UnitTypeId), data.UnitLevels);
		Serialize(text, "targetUnitLevels", true, typeof(UnitTypeId), data.TargetUnitLevels);
		Serialize(text, "targetInitialUnits", true, typeof(UnitTypeId), data.TargetInitialUnits);
		Serialize(text, "targetInitialHeroes", true, typeof(HeroTypeId), data.TargetInitialHeroes);
		// Both sides are converted with ToString, so the default test compares enum names rather
		// than numeric values.
		Serialize(text, "status", true, data.Status.ToString(), BattleResultStatusId.Unknown.ToString());
		Serialize(text, "rewards", true, data.Rewards);
		text.Append('}');
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, BattleResult value)
	{
		if(value == null) return;

		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":");
		Serialize(text, value);
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, BattleResult[] values)
	{
		bool addArray = true;

		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":[");

		if(values != null)
		{
			foreach(var v in values)
			{
				if(v != null)
				{
					if (addArray)
					{
						addArray = false;
					}
					else
					{
						text.Append(',');
					}

					Serialize(text, v);
				}
			}
		}

		text.Append(']');
	}

	/// <summary>
	/// Each map comes back as an array with one slot per enum name. The status default of Unknown
	/// mirrors its omission on the writer side. rewards uses the null-returning reader, so it is
	/// null whenever IsValidNode rejects the rewards node.
	/// </summary>
	public static void DeserializeBattleResult(BattleResult data, SimpleJSON.JSONNode node)
	{
		data.InitialUnits = DeserializeIntMap<UnitTypeId>(node["initialUnits"]);
		data.InitialHeroes = DeserializeIntMap<HeroTypeId>(node["initialHeroes"]);
		data.UnitsLost = DeserializeIntMap<UnitTypeId>(node["unitsLost"]);
		data.HeroesLost = DeserializeIntMap<HeroTypeId>(node["heroesLost"]);
		data.TargetUnitsLost = DeserializeIntMap<UnitTypeId>(node["targetUnitsLost"]);
		data.TargetHeroesLost = DeserializeIntMap<HeroTypeId>(node["targetHeroesLost"]);
		data.UnitLevels = DeserializeIntMap<UnitTypeId>(node["unitLevels"]);
		data.TargetUnitLevels = DeserializeIntMap<UnitTypeId>(node["targetUnitLevels"]);
		data.TargetInitialUnits = DeserializeIntMap<UnitTypeId>(node["targetInitialUnits"]);
		data.TargetInitialHeroes = DeserializeIntMap<HeroTypeId>(node["targetInitialHeroes"]);
		data.Status = DeserializeEnum<BattleResultStatusId>(node["status"], BattleResultStatusId.Unknown);
		data.Rewards = DeserializeRewardInfo(node["rewards"]);
	}

	public static BattleResult DeserializeBattleResult(SimpleJSON.JSONNode node)
	{
		if(IsValidNode(node))
		{
			BattleResult data = new BattleResult();
			DeserializeBattleResult(data, node);
			return data;
		}

		return null;
	}

	/// <summary>
	/// An element whose node is not valid becomes a null slot.
	/// </summary>
	public static BattleResult[] DeserializeBattleResultArray(SimpleJSON.JSONNode node)
	{
		if(IsValidNode(node))
		{
			var result = new BattleResult[node.Count];

			for(int i = 0; i < result.Length; ++i)
			{
				result[i] = DeserializeBattleResult(node[i]);
			}

			return result;
		}

		return null;
	}

	/// <summary>
	/// wsAddress is always written; wsPort and wsDisconnectTimeout are omitted when they are 0.
	/// </summary>
	public static void Serialize(StringBuilder text, WsInfo data)
	{
		text.Append('{');
		Serialize(text, "wsAddress", false, data.WsAddress);
		Serialize(text, "wsPort", true, data.WsPort, 0);
		Serialize(text, "wsDisconnectTimeout", true, data.WsDisconnectTimeout, 0);
		text.Append('}');
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, WsInfo value)
	{
		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":");
		Serialize(text, value);
	}

	public static void Serialize(StringBuilder text, String name, bool addComa, WsInfo[] values)
	{
		bool addArray = true;

		if(addComa)
		{
			text.Append(',');
		}

		text.Append('"');
		text.Append(name);
		text.Append("\":[");

		if(values != null)
		{
			foreach(var v in values)
			{
				if (addArray)
				{
					addArray = false;
				}
				else
				{
					text.Append(',');
				}

				Serialize(text, v);
			}
		}

		text.Append(']');
	}

	/// <summary>
	/// Always returns an object. The address defaults to String.Empty and both numbers default to
	/// 0, matching what the writer leaves out.
	/// </summary>
	public static WsInfo DeserializeWsInfo(SimpleJSON.JSONNode node)
	{
		WsInfo data = new WsInfo();

		if(IsValidNode(node))
		{
			data.WsAddress = DeserializeString(node["wsAddress"], String.Empty);
			data.WsPort = DeserializeInt(node["wsPort"], 0);
			data.WsDisconnectTimeout = DeserializeInt(node["wsDisconnectTimeout"], 0);
		}

		return data;
	}

	public static WsInfo[] DeserializeWsInfoArray(SimpleJSON.JSONNode node)
	{
		if(IsValidNode(node))
		{
			var result = new WsInfo[node.Count];

			for(int i = 0; i < result.Length; ++i)
			{
				result[i] = DeserializeWsInfo(node[i]);
			}

			return result;
		}

		return null;
	}

	/// <summary>
	/// major, minor and buildNumber are all written unconditionally, with no default-skipping
	/// overloads.
	/// </summary>
	public static void Serialize(StringBuilder text, VersionInfo data)
	{
		text.Append('{');
		Serialize(text, "major", false, data.Major);
		Serialize(text, "minor", true, data.Minor);
		Serialize(text, "buildNumber", true, data.BuildNumber);
		text.Append('}');
	}
}
}
