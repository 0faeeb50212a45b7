/*
 * Converts the map, building, spawn and battle records of the game to and from JSON text, writing
 * by hand into a StringBuilder and reading from SimpleJSON nodes. Each record type gets the same
 * set of helpers. Serialize(text, data) writes one object between braces. A named overload adds an
 * optional leading comma and a quoted key before that object. An array overload writes a bracketed
 * list. On the read side, DeserializeX(data, node) fills an existing instance, DeserializeX(node)
 * allocates one or returns null, and DeserializeXArray maps every element of a JSON array. Battle
 * wall and battle state are value types, so their helpers never check for null.
 */
namespace Garrolor.Game.Serialization 
{
	public static partial class JsonHelpers 
	{
		/// <summary>
		/// Copies every field from the node into the caller's instance and overwrites all of them,
		/// so nothing set earlier survives. Each key that is missing falls back to the second
		/// argument.
		/// </summary>
		public static void DeserializeUnitSpawnData(UnitSpawnData data, SimpleJSON.JSONNode node)
		{
			data.Id = DeserializeInt(node["id"], 0);
			data.Version = DeserializeLong(node["version"], 0);
			data.Removed = DeserializeBool(node["removed"], false);
			data.Position = DeserializeTileId(node["position"]);
			data.Status = DeserializeEnum(node["status"], TaskStatusId.None);
			data.TotalTime = DeserializeInt(node["totalTime"], 0);
			data.TimeLeft = DeserializeInt(node["timeLeft"], 0);
			data.BuildingId = DeserializeInt(node["buildingId"], 0);
			// Count is the only field here whose fallback is 1, not 0. A record with no "count"
			// key therefore reads back as one unit, not zero.
			data.Count = DeserializeInt(node["count"], 1);
			data.Type = DeserializeEnum(node["type"], UnitTypeId.None);
		}


		/// <summary>
		/// Returns null when IsValidNode rejects the node, so a caller reading a nested field gets
		/// null instead of an empty record. Otherwise it allocates the instance and delegates to
		/// the filling overload above.
		/// </summary>
		public static UnitSpawnData DeserializeUnitSpawnData(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var data = new UnitSpawnData();
				DeserializeUnitSpawnData(data, node);
				return data;
			}
			
			return null;
		}


		/// <summary>
		/// The result has node.Count slots. A slot whose element fails IsValidNode stays null, so
		/// callers must null-check each entry. The whole method returns null only when the array
		/// node itself is not valid.
		/// </summary>
		public static UnitSpawnData[] DeserializeUnitSpawnDataArray(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var dataArray = new UnitSpawnData[node.Count];
				
				for (int i = 0; i < dataArray.Length; i++)
				{
					// Goes through the allocating overload, not the filling one, so an invalid
					// element becomes a null entry instead of being filled from a bad node.
					dataArray[i] = DeserializeUnitSpawnData(node[i]);
				}
				
				return dataArray;
			}
			
			return null;
		}



		/// <summary>
		/// Writes the fields in a fixed order. The first call passes addComa false because it
		/// directly follows the opening brace, and every later call passes true to put a comma
		/// before its key.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, HeroSpawnData data)
		{
			text.Append('{');
			Serialize(text, "id", false, data.Id);
			Serialize(text, "version", true, data.Version);
			// The trailing argument matches the fallback DeserializeHeroSpawnData uses for the
			// same key, so the writer and the reader agree on the default value.
			Serialize(text, "removed", true, data.Removed, false);
			Serialize(text, "position", true, data.Position);
			// Enums are written as their ToString names, and DeserializeEnum parses them back by
			// name. Renaming an enum member changes the JSON this produces.
			Serialize(text, "status", true, data.Status.ToString());
			Serialize(text, "totalTime", true, data.TotalTime, 0);
			Serialize(text, "timeLeft", true, data.TimeLeft, 0);
			Serialize(text, "buildingId", true, data.BuildingId);
			Serialize(text, "catalogId", true, data.CatalogId);
			Serialize(text, "type", true, data.Type.ToString());
			text.Append('}');
		}


		/// <summary>
		/// A null value writes nothing at all: no comma, no key. The caller's own addComa flags for
		/// later fields are not adjusted to account for the skipped field.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, HeroSpawnData value)
		{
			if (value == null)
			{
				return;
			}
			
			// The caller decides whether a separator is needed, because only it knows whether a
			// field has already been written inside the enclosing object.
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
		/// Unlike the single-value overload, this always writes the key and brackets. A null array
		/// becomes "name":[] and is not left out.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, HeroSpawnData[] values)
		{
			// True until the first non-null element has been written. It keeps a comma from
			// appearing after the opening bracket while still separating every later element.
			bool addComa_ = true;

			if (addComa)
			{
				text.Append(',');
			}
			
			text.Append('"');
			text.Append(name);
			text.Append("\":[");
			
			// With null values the loop is skipped and only the empty brackets are written.
			if (values != null)
			{
				for (int i = 0; i < values.Length; i++)
				{
					var value = values[i];
					
					// Null elements are dropped silently. For example, [a, null, b] is written as
					// [{a},{b}] and reads back as an array of length 2, so element positions are
					// not kept across a round trip.
					if (value != null)
					{
						// The first element written clears the flag without a comma. Each
						// following element writes a comma before itself.
						if (addComa_)
						{
							addComa_ = false;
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
		/// Fills the same fields that Serialize(text, HeroSpawnData) writes, under the same keys. A
		/// key added on one side needs the matching change on the other.
		/// </summary>
		public static void DeserializeHeroSpawnData(HeroSpawnData data, SimpleJSON.JSONNode node)
		{
			data.Id = DeserializeInt(node["id"], 0);
			data.Version = DeserializeLong(node["version"], 0);
			data.Removed = DeserializeBool(node["removed"], false);
			data.Position = DeserializeTileId(node["position"]);
			data.Status = DeserializeEnum(node["status"], TaskStatusId.None);
			data.TotalTime = DeserializeInt(node["totalTime"], 0);
			data.TimeLeft = DeserializeInt(node["timeLeft"], 0);
			data.BuildingId = DeserializeInt(node["buildingId"], 0);
			data.CatalogId = DeserializeInt(node["catalogId"], 0);
			data.Type = DeserializeEnum(node["type"], HeroTypeId.None);
		}


		/// <summary>
		/// Gives null for a node that fails IsValidNode. For a valid node it allocates and fills
		/// the record.
		/// </summary>
		public static HeroSpawnData DeserializeHeroSpawnData(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var data = new HeroSpawnData();
				DeserializeHeroSpawnData(data, node);
				return data;
			}
			
			return null;
		}


		/// <summary>
		/// Returns an array whose length is node.Count, with null wherever the element node fails
		/// IsValidNode. Returns null when the array node itself is invalid.
		/// </summary>
		public static HeroSpawnData[] DeserializeHeroSpawnDataArray(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var dataArray = new HeroSpawnData[node.Count];
				
				for (int i = 0; i < dataArray.Length; i++)
				{
					dataArray[i] = DeserializeHeroSpawnData(node[i]);
				}
				
				return dataArray;
			}
			
			return null;
		}



		/// <summary>
		/// Writes tile records, and the order of keys here is the order they appear in the output.
		/// The type and decoration enums carry explicit defaults, Road and None, which match the
		/// fallbacks DeserializeTileInfoData uses.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, TileInfoData data)
		{
			text.Append('{');
			Serialize(text, "id", false, data.Id);
			Serialize(text, "version", true, data.Version);
			Serialize(text, "removed", true, data.Removed, false);
			Serialize(text, "position", true, data.Position);
			// The default is passed as a string because the enum value has already been turned
			// into its name before the call.
			Serialize(text, "type", true, data.Type.ToString(), TileTypeId.Road.ToString());
			Serialize(text, "decoration", true, data.Decoration.ToString(), TileDecorationTypeId.None.ToString());
			Serialize(text, "userId", true, data.UserId, 0);
			Serialize(text, "seed", true, data.Seed);
			Serialize(text, "level", true, data.Level, 0);
			Serialize(text, "roadLevel", true, data.RoadLevel, 0);
			Serialize(text, "isCapital", true, data.IsCapital, false);
			Serialize(text, "ridgeId", true, data.RidgeId, 0);
			Serialize(text, "ridgePivot", true, data.RidgePivot);
			Serialize(text, "parentTileId", true, data.ParentTileId);
			text.Append('}');
		}


		/// <summary>
		/// Skips null tiles entirely, as the other named overloads for reference types do.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, TileInfoData value)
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
		/// Also serves as the writer for lists of tiles nested inside other records. Null entries
		/// are left out and a null array gives empty brackets.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, TileInfoData[] values)
		{
			bool addComa_ = true;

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
					var value = values[i];
					
					if (value != null)
					{
						if (addComa_)
						{
							addComa_ = false;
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
		/// Position and ridgePivot go through DeserializeTileId, while tile and parent ids are
		/// plain ints. Key names must match the writer exactly, including case.
		/// </summary>
		public static void DeserializeTileInfoData(TileInfoData data, SimpleJSON.JSONNode node)
		{
			data.Id = DeserializeInt(node["id"], 0);
			data.Version = DeserializeLong(node["version"], 0);
			data.Removed = DeserializeBool(node["removed"], false);
			data.Position = DeserializeTileId(node["position"]);
			// A tile with no "type" key reads as Road, not as a None value.
			data.Type = DeserializeEnum(node["type"], TileTypeId.Road);
			data.Decoration = DeserializeEnum(node["decoration"], TileDecorationTypeId.None);
			data.UserId = DeserializeInt(node["userId"], 0);
			data.Seed = DeserializeInt(node["seed"], 0);
			data.Level = DeserializeInt(node["level"], 0);
			data.RoadLevel = DeserializeInt(node["roadLevel"], 0);
			data.IsCapital = DeserializeBool(node["isCapital"], false);
			data.RidgeId = DeserializeInt(node["ridgeId"], 0);
			data.RidgePivot = DeserializeTileId(node["ridgePivot"]);
			data.ParentTileId = DeserializeInt(node["parentTileId"], 0);
		}


		/// <summary>
		/// Also used by DeserializeTileRoadsState for its nested "tile" field, so a missing or
		/// invalid "tile" leaves that field null.
		/// </summary>
		public static TileInfoData DeserializeTileInfoData(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var data = new TileInfoData();
				DeserializeTileInfoData(data, node);
				return data;
			}
			
			return null;
		}


		/// <summary>
		/// Invalid elements become null slots, and the array length always equals node.Count.
		/// </summary>
		public static TileInfoData[] DeserializeTileInfoDataArray(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var dataArray = new TileInfoData[node.Count];
				
				for (int i = 0; i < dataArray.Length; i++)
				{
					dataArray[i] = DeserializeTileInfoData(node[i]);
				}
				
				return dataArray;
			}
			
			return null;
		}



		/// <summary>
		/// Writes a building placed on a tile. tileId links it to a tile by number, not by nesting
		/// the tile object.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, TileBuildingInfoData data)
		{
			text.Append('{');
			Serialize(text, "id", false, data.Id);
			Serialize(text, "version", true, data.Version);
			Serialize(text, "removed", true, data.Removed, false);
			Serialize(text, "tileId", true, data.TileId);
			Serialize(text, "type", true, data.Type.ToString());
			Serialize(text, "level", true, data.Level, 0);
			// The building state falls back to Default on both sides, so the write and read
			// defaults agree.
			Serialize(text, "state", true, data.State.ToString(), TileBuildingStateId.Default.ToString());
			Serialize(text, "incomeSchemaIndex", true, data.IncomeSchemaIndex, 0);
			text.Append('}');
		}


		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, TileBuildingInfoData value)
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
		/// Used for lists of tile buildings. Null entries are skipped and the first written entry
		/// gets no comma.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, TileBuildingInfoData[] values)
		{
			bool addComa_ = true;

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
					var value = values[i];
					
					if (value != null)
					{
						if (addComa_)
						{
							addComa_ = false;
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
		/// The enum fallbacks here are None for the building type and Default for the state, which
		/// match what the writer passes for state.
		/// </summary>
		public static void DeserializeTileBuildingInfoData(TileBuildingInfoData data, SimpleJSON.JSONNode node)
		{
			data.Id = DeserializeInt(node["id"], 0);
			data.Version = DeserializeLong(node["version"], 0);
			data.Removed = DeserializeBool(node["removed"], false);
			data.TileId = DeserializeInt(node["tileId"], 0);
			data.Type = DeserializeEnum(node["type"], TileBuildingId.None);
			data.Level = DeserializeInt(node["level"], 0);
			data.State = DeserializeEnum(node["state"], TileBuildingStateId.Default);
			data.IncomeSchemaIndex = DeserializeInt(node["incomeSchemaIndex"], 0);
		}


		/// <summary>
		/// Also used for the nested "building" field of TileBuildingState, where an invalid node
		/// gives a null Building.
		/// </summary>
		public static TileBuildingInfoData DeserializeTileBuildingInfoData(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var data = new TileBuildingInfoData();
				DeserializeTileBuildingInfoData(data, node);
				return data;
			}
			
			return null;
		}


		/// <summary>
		/// Returns null only for an invalid array node. Individual invalid elements become null
		/// entries.
		/// </summary>
		public static TileBuildingInfoData[] DeserializeTileBuildingInfoDataArray(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var dataArray = new TileBuildingInfoData[node.Count];
				
				for (int i = 0; i < dataArray.Length; i++)
				{
					dataArray[i] = DeserializeTileBuildingInfoData(node[i]);
				}
				
				return dataArray;
			}
			
			return null;
		}



		/// <summary>
		/// Combines a building with its construction task. Both go through named overloads that
		/// write nothing when the value is null.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, TileBuildingState data)
		{
			text.Append('{');
			// Being first, this passes addComa false. The "task" call after it always asks for a
			// leading comma.
			Serialize(text, "building", false, data.Building);
			Serialize(text, "task", true, data.Task);
			text.Append('}');
		}


		/// <summary>
		/// A null state writes nothing, so the enclosing object simply has no such key.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, TileBuildingState value)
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
		/// Writes tile building states as a list, dropping null entries.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, TileBuildingState[] values)
		{
			bool addComa_ = true;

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
					var value = values[i];
					
					if (value != null)
					{
						if (addComa_)
						{
							addComa_ = false;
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
		/// Each nested part is read through its own allocating deserializer, so a missing
		/// sub-object leaves that field null instead of an empty record.
		/// </summary>
		public static void DeserializeTileBuildingState(TileBuildingState data, SimpleJSON.JSONNode node)
		{
			// The building is read with the same helper used for standalone tile building records,
			// so the nested JSON has exactly the same shape.
			data.Building = DeserializeTileBuildingInfoData(node["building"]);
			data.Task = DeserializeTileBuildingConstructionData(node["task"]);
		}


		/// <summary>
		/// Allocates and fills only for a node that IsValidNode accepts, and returns null
		/// otherwise.
		/// </summary>
		public static TileBuildingState DeserializeTileBuildingState(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var data = new TileBuildingState();
				DeserializeTileBuildingState(data, node);
				return data;
			}
			
			return null;
		}


		/// <summary>
		/// The length comes from node.Count. An invalid element leaves a null slot.
		/// </summary>
		public static TileBuildingState[] DeserializeTileBuildingStateArray(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var dataArray = new TileBuildingState[node.Count];
				
				for (int i = 0; i < dataArray.Length; i++)
				{
					dataArray[i] = DeserializeTileBuildingState(node[i]);
				}
				
				return dataArray;
			}
			
			return null;
		}



		/// <summary>
		/// Pairs a tile record with its road construction task. The tile is written as a full
		/// nested object, not as an id.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, TileRoadsState data)
		{
			text.Append('{');
			Serialize(text, "tile", false, data.Tile);
			Serialize(text, "task", true, data.Task);
			text.Append('}');
		}


		/// <summary>
		/// Does nothing for a null value. Otherwise it writes an optional comma, the key and the
		/// nested object.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, TileRoadsState value)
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
		/// Null road states inside the array are omitted, and a null array is written as empty
		/// brackets.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, TileRoadsState[] values)
		{
			bool addComa_ = true;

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
					var value = values[i];
					
					if (value != null)
					{
						if (addComa_)
						{
							addComa_ = false;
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
		/// Reads the tile through DeserializeTileInfoData and the task through
		/// DeserializeTileRoadsConstructionData. Either field can be null when its key is missing
		/// or invalid.
		/// </summary>
		public static void DeserializeTileRoadsState(TileRoadsState data, SimpleJSON.JSONNode node)
		{
			data.Tile = DeserializeTileInfoData(node["tile"]);
			data.Task = DeserializeTileRoadsConstructionData(node["task"]);
		}


		/// <summary>
		/// Returns null for an invalid node, so callers get either a filled state or null.
		/// </summary>
		public static TileRoadsState DeserializeTileRoadsState(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var data = new TileRoadsState();
				DeserializeTileRoadsState(data, node);
				return data;
			}
			
			return null;
		}


		/// <summary>
		/// Converts each array element independently, and an invalid element becomes null.
		/// </summary>
		public static TileRoadsState[] DeserializeTileRoadsStateArray(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var dataArray = new TileRoadsState[node.Count];
				
				for (int i = 0; i < dataArray.Length; i++)
				{
					dataArray[i] = DeserializeTileRoadsState(node[i]);
				}
				
				return dataArray;
			}
			
			return null;
		}



		/// <summary>
		/// Writes a map sign. The text key falls back to string.Empty on both sides, so a sign with
		/// no "text" key reads back with empty text, not null.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, MapSignData data)
		{
			text.Append('{');
			Serialize(text, "id", false, data.Id);
			Serialize(text, "version", true, data.Version);
			Serialize(text, "removed", true, data.Removed, false);
			Serialize(text, "createTimestamp", true, data.CreateTimestamp);
			Serialize(text, "text", true, data.Text, string.Empty);
			Serialize(text, "ownerUserId", true, data.OwnerUserId, 0);
			// The recipient group is written by name, with None as the default that matches the
			// reader's fallback.
			Serialize(text, "recipient", true, data.Recipient.ToString(), UserGroupId.None.ToString());
			Serialize(text, "tileId", true, data.TileId);
			text.Append('}');
		}


		/// <summary>
		/// A null sign adds nothing to the output, not even the separator.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, MapSignData value)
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
		/// Signs are written in array order, skipping nulls.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, MapSignData[] values)
		{
			bool addComa_ = true;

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
					var value = values[i];
					
					if (value != null)
					{
						if (addComa_)
						{
							addComa_ = false;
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
		/// The creation timestamp is read as a long, as version is. The ids and owner are ints.
		/// </summary>
		public static void DeserializeMapSignData(MapSignData data, SimpleJSON.JSONNode node)
		{
			data.Id = DeserializeInt(node["id"], 0);
			data.Version = DeserializeLong(node["version"], 0);
			data.Removed = DeserializeBool(node["removed"], false);
			data.CreateTimestamp = DeserializeLong(node["createTimestamp"], 0);
			data.Text = DeserializeString(node["text"], string.Empty);
			data.OwnerUserId = DeserializeInt(node["ownerUserId"], 0);
			data.Recipient = DeserializeEnum(node["recipient"], UserGroupId.None);
			data.TileId = DeserializeInt(node["tileId"], 0);
		}


		/// <summary>
		/// Returns null unless IsValidNode accepts the node.
		/// </summary>
		public static MapSignData DeserializeMapSignData(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var data = new MapSignData();
				DeserializeMapSignData(data, node);
				return data;
			}
			
			return null;
		}


		/// <summary>
		/// Returns an array of node.Count signs, with nulls for invalid entries.
		/// </summary>
		public static MapSignData[] DeserializeMapSignDataArray(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var dataArray = new MapSignData[node.Count];
				
				for (int i = 0; i < dataArray.Length; i++)
				{
					dataArray[i] = DeserializeMapSignData(node[i]);
				}
				
				return dataArray;
			}
			
			return null;
		}



		/// <summary>
		/// Writes a bonus chest. Its reward is nested through the named Serialize overload for that
		/// type and read back with DeserializeRewardInfo.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, BonusChestData data)
		{
			text.Append('{');
			Serialize(text, "id", false, data.Id);
			Serialize(text, "version", true, data.Version);
			Serialize(text, "removed", true, data.Removed, false);
			Serialize(text, "tileId", true, data.TileId);
			Serialize(text, "reward", true, data.Reward);
			text.Append('}');
		}


		/// <summary>
		/// Leaves out a null chest completely.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, BonusChestData value)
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
		/// Null chests are skipped. The first written chest has no leading comma.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, BonusChestData[] values)
		{
			bool addComa_ = true;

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
					var value = values[i];
					
					if (value != null)
					{
						if (addComa_)
						{
							addComa_ = false;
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
		/// The reward comes from DeserializeRewardInfo, so its shape has to match whatever the
		/// reward writer emits under the "reward" key.
		/// </summary>
		public static void DeserializeBonusChestData(BonusChestData data, SimpleJSON.JSONNode node)
		{
			data.Id = DeserializeInt(node["id"], 0);
			data.Version = DeserializeLong(node["version"], 0);
			data.Removed = DeserializeBool(node["removed"], false);
			data.TileId = DeserializeInt(node["tileId"], 0);
			data.Reward = DeserializeRewardInfo(node["reward"]);
		}


		/// <summary>
		/// Allocates a chest only for a valid node, and returns null otherwise.
		/// </summary>
		public static BonusChestData DeserializeBonusChestData(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var data = new BonusChestData();
				DeserializeBonusChestData(data, node);
				return data;
			}
			
			return null;
		}


		/// <summary>
		/// Returns one slot per element of the node, null where the element is invalid.
		/// </summary>
		public static BonusChestData[] DeserializeBonusChestDataArray(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var dataArray = new BonusChestData[node.Count];
				
				for (int i = 0; i < dataArray.Length; i++)
				{
					dataArray[i] = DeserializeBonusChestData(node[i]);
				}
				
				return dataArray;
			}
			
			return null;
		}



		/// <summary>
		/// Writes army counts as maps. The typeof argument passed with each map names its key enum,
		/// and it has to match the type argument given to DeserializeIntMap on read: UnitTypeId for
		/// units, HeroTypeId for heroes and TileBuildingId for buildings.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, BattleArmyState data)
		{
			text.Append('{');
			Serialize(text, "initialUnits", false, typeof(UnitTypeId), data.InitialUnits);
			Serialize(text, "initialHeroes", true, typeof(HeroTypeId), data.InitialHeroes);
			Serialize(text, "score", true, data.Score);
			Serialize(text, "units", true, typeof(UnitTypeId), data.Units);
			Serialize(text, "heroes", true, typeof(HeroTypeId), data.Heroes);
			Serialize(text, "buildings", true, typeof(TileBuildingId), data.Buildings);
			// Both tile building fields use 0 as the default, the same fallback
			// DeserializeBattleArmyState uses for these keys.
			Serialize(text, "tileBuildingId", true, data.TileBuildingId, 0);
			Serialize(text, "tileBuildingHealth", true, data.TileBuildingHealth, 0);
			text.Append('}');
		}


		/// <summary>
		/// A null army writes nothing. BattleState depends on this for its optional army fields.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, BattleArmyState value)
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
		/// Writes each non-null army in order inside brackets.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, BattleArmyState[] values)
		{
			bool addComa_ = true;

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
					var value = values[i];
					
					if (value != null)
					{
						if (addComa_)
						{
							addComa_ = false;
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
		/// Each map is read with its key enum as the type argument. Swapping UnitTypeId and
		/// HeroTypeId here would read unit counts under hero keys.
		/// </summary>
		public static void DeserializeBattleArmyState(BattleArmyState data, SimpleJSON.JSONNode node)
		{
			data.InitialUnits = DeserializeIntMap<UnitTypeId>(node["initialUnits"]);
			data.InitialHeroes = DeserializeIntMap<HeroTypeId>(node["initialHeroes"]);
			data.Score = DeserializeInt(node["score"], 0);
			data.Units = DeserializeIntMap<UnitTypeId>(node["units"]);
			data.Heroes = DeserializeIntMap<HeroTypeId>(node["heroes"]);
			data.Buildings = DeserializeIntMap<TileBuildingId>(node["buildings"]);
			data.TileBuildingId = DeserializeInt(node["tileBuildingId"], 0);
			data.TileBuildingHealth = DeserializeInt(node["tileBuildingHealth"], 0);
		}


		/// <summary>
		/// Returns null for an invalid node. BattleState therefore receives null armies when
		/// "armyState" or "targetArmyState" is absent.
		/// </summary>
		public static BattleArmyState DeserializeBattleArmyState(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var data = new BattleArmyState();
				DeserializeBattleArmyState(data, node);
				return data;
			}
			
			return null;
		}


		/// <summary>
		/// Returns an array with node.Count entries, where invalid elements are null.
		/// </summary>
		public static BattleArmyState[] DeserializeBattleArmyStateArray(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var dataArray = new BattleArmyState[node.Count];
				
				for (int i = 0; i < dataArray.Length; i++)
				{
					dataArray[i] = DeserializeBattleArmyState(node[i]);
				}
				
				return dataArray;
			}
			
			return null;
		}



		/// <summary>
		/// Wall state holds only health, written as the sole field, so it passes addComa false.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, BattleWallState data)
		{
			text.Append('{');
			Serialize(text, "health", false, data.Health);
			text.Append('}');
		}


		/// <summary>
		/// There is no null check, since the wall state is a value type. The key and object are
		/// always written.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, BattleWallState value)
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
		/// Because elements cannot be null, every element is written and the array keeps its length
		/// through a round trip.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, BattleWallState[] values)
		{
			bool addComa_ = true;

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
					var value = values[i];
					
					// The first element clears the flag, and each later element is preceded by a
					// comma.
					if (addComa_)
					{
						addComa_ = false;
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
		/// Never returns null. An invalid or missing node yields default(BattleWallState), whose
		/// Health is 0.
		/// </summary>
		public static BattleWallState DeserializeBattleWallState(SimpleJSON.JSONNode node)
		{
			// Starting from default means an invalid node still returns a usable value instead of
			// failing.
			var data = default(BattleWallState);
			
			if (IsValidNode(node))
			{
				// Runs only for a valid node. A valid node without a "health" key also gives 0.
				data.Health = DeserializeInt(node["health"], 0);
			}
			
			return data;
		}


		/// <summary>
		/// Invalid elements become default wall states with health 0, not null. Only an invalid
		/// array node makes the result null.
		/// </summary>
		public static BattleWallState[] DeserializeBattleWallStateArray(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var dataArray = new BattleWallState[node.Count];
				
				for (int i = 0; i < dataArray.Length; i++)
				{
					dataArray[i] = DeserializeBattleWallState(node[i]);
				}
				
				return dataArray;
			}
			
			return null;
		}



		/// <summary>
		/// Writes the battle seed first, then both armies, then the wall. The army fields disappear
		/// from the output when they are null, and the wall is always present.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, BattleState data)
		{
			text.Append('{');
			Serialize(text, "seed", false, data.Seed);
			// Goes through the named BattleArmyState overload, so a null army writes no key.
			Serialize(text, "armyState", true, data.ArmyState);
			Serialize(text, "targetArmyState", true, data.TargetArmyState);
			// Being a value type, the wall always produces a "wallState" key, even when its health
			// is 0.
			Serialize(text, "wallState", true, data.WallState);
			text.Append('}');
		}


		/// <summary>
		/// No null check is needed because BattleState is a value type, so every call writes the
		/// comma flag, key and object.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, BattleState value)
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
		/// Every element is written, because value types cannot be skipped as null.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, BattleState[] values)
		{
			bool addComa_ = true;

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
					var value = values[i];
					
					if (addComa_)
					{
						addComa_ = false;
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
		/// Like the wall reader, this returns default(BattleState) for an invalid node. Its armies
		/// are then null and its seed 0.
		/// </summary>
		public static BattleState DeserializeBattleState(SimpleJSON.JSONNode node)
		{
			// Fields stay at their defaults unless the node is valid.
			var data = default(BattleState);
			
			if (IsValidNode(node))
			{
				data.Seed = DeserializeInt(node["seed"], 0);
				data.ArmyState = DeserializeBattleArmyState(node["armyState"]);
				data.TargetArmyState = DeserializeBattleArmyState(node["targetArmyState"]);
				// The nested wall reader never returns null, so WallState always holds a value, at
				// worst one with health 0.
				data.WallState = DeserializeBattleWallState(node["wallState"]);
			}
			
			return data;
		}


		/// <summary>
		/// Each element is read into a value, where an invalid element gives a default battle
		/// state. Only an invalid array node gives null.
		/// </summary>
		public static BattleState[] DeserializeBattleStateArray(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var dataArray = new BattleState[node.Count];
				
				for (int i = 0; i < dataArray.Length; i++)
				{
					dataArray[i] = DeserializeBattleState(node[i]);
				}
				
				return dataArray;
			}
			
			return null;
		}



		/// <summary>
		/// Unit state holds only its groups, written as a nested array whose key is always present.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, UnitState data)
		{
			text.Append('{');
			Serialize(text, "groups", false, data.Groups);
			text.Append('}');
		}


		/// <summary>
		/// A null unit state writes nothing, matching the other reference-type overloads.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, UnitState value)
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
		/// Writes the non-null unit states in order, separated by commas.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, UnitState[] values)
		{
			bool addComa_ = true;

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
					var value = values[i];
					
					if (value != null)
					{
						if (addComa_)
						{
							addComa_ = false;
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
		/// Groups come from DeserializeUnitGroupDataArray, so a missing "groups" key leaves Groups
		/// null, not empty.
		/// </summary>
		public static void DeserializeUnitState(UnitState data, SimpleJSON.JSONNode node)
		{
			data.Groups = DeserializeUnitGroupDataArray(node["groups"]);
		}


		/// <summary>
		/// Allocates a unit state only for a valid node, and returns null otherwise.
		/// </summary>
		public static UnitState DeserializeUnitState(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var data = new UnitState();
				DeserializeUnitState(data, node);
				return data;
			}
			
			return null;
		}


		/// <summary>
		/// Returns node.Count entries, with nulls for invalid elements.
		/// </summary>
		public static UnitState[] DeserializeUnitStateArray(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var dataArray = new UnitState[node.Count];
				
				for (int i = 0; i < dataArray.Length; i++)
				{
					dataArray[i] = DeserializeUnitState(node[i]);
				}
				
				return dataArray;
			}
			
			return null;
		}



		/// <summary>
		/// Writes heroes and unit groups side by side. Both are arrays, so both keys appear even
		/// when the arrays are null.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, UnitHeroState data)
		{
			text.Append('{');
			// Heroes come first and pass addComa false, and groups then add their comma.
			Serialize(text, "heroes", false, data.Heroes);
			Serialize(text, "groups", true, data.Groups);
			text.Append('}');
		}


		/// <summary>
		/// A null value writes neither a comma nor a key.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, UnitHeroState value)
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
		/// Null entries are skipped, and the first entry written has no leading comma.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, UnitHeroState[] values)
		{
			bool addComa_ = true;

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
					var value = values[i];
					
					if (value != null)
					{
						if (addComa_)
						{
							addComa_ = false;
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
		/// Heroes and groups are read independently, and either can be null when its key is
		/// missing.
		/// </summary>
		public static void DeserializeUnitHeroState(UnitHeroState data, SimpleJSON.JSONNode node)
		{
			data.Heroes = DeserializeHeroInfoDataArray(node["heroes"]);
			data.Groups = DeserializeUnitGroupDataArray(node["groups"]);
		}


		/// <summary>
		/// Returns null for an invalid node, and otherwise a filled instance.
		/// </summary>
		public static UnitHeroState DeserializeUnitHeroState(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var data = new UnitHeroState();
				DeserializeUnitHeroState(data, node);
				return data;
			}
			
			return null;
		}


		/// <summary>
		/// The result length equals node.Count. An invalid element leaves a null slot.
		/// </summary>
		public static UnitHeroState[] DeserializeUnitHeroStateArray(SimpleJSON.JSONNode node)
		{
			if (IsValidNode(node))
			{
				var dataArray = new UnitHeroState[node.Count];
				
				for (int i = 0; i < dataArray.Length; i++)
				{
					dataArray[i] = DeserializeUnitHeroState(node[i]);
				}
				
				return dataArray;
			}
			
			return null;
		}



		/// <summary>
		/// Writes the spawn queue. The task list comes first without a comma, then the single next
		/// task and the groups. The next task is omitted when null, and the lists always appear.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, UnitSpawnState data)
		{
			text.Append('{');
			// The tasks key is always written, as empty brackets when the list is null, so the
			// "nextTask" comma that follows always has something before it.
			Serialize(text, "tasks", false, data.Tasks);
			Serialize(text, "nextTask", true, data.NextTask);
			Serialize(text, "groups", true, data.Groups);
			text.Append('}');
		}

		/// <summary>
		/// A null spawn state writes nothing. Otherwise it writes an optional comma, the quoted key
		/// and the object.
		/// </summary>
		public static void Serialize(System.Text.StringBuilder text, string name, bool addComa, UnitSpawnState value)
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
	}
}
