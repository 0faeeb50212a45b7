/*
 * Converts the game's spawn-state and unit-task records to JSON text and back. Output goes to a
 * StringBuilder, and input comes from SimpleJSON nodes. Each record type gets the same set of
 * routines: an object writer that emits braces and fields in a fixed order, a named-field writer
 * that adds a key and an optional comma, a named-list writer, a fill-in reader, a reader that
 * creates the record, and an array reader. Writers nest through overloads chosen by argument type,
 * and readers nest through the matching Deserialize methods; the group routines at the end serve
 * both spawn states. The JSON key in each writer must match the key its reader looks up, because
 * fields are found by key and a key renamed on only one side stops round-tripping.
 */
namespace Garrolor.Game.Serialization {
	using System.Linq;
	using System.Text;

	using SimpleJSON;

	public static partial class JsonHelpers {

		/// <summary>
		/// Writes "name":[...] for spawn states. The key and brackets appear even when values is
		/// null, giving an empty list, and null entries are dropped, so the output can hold fewer
		/// objects than the array has slots.
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitSpawnState[] values)
		{
			// addComaLater stays true until the first element is written, so commas go only
			// between written elements; for example [a, null, b] becomes [A,B] with a single
			// comma.
			bool addComaLater = true;
			// addComa separates this member from whatever the caller already wrote; pass false
			// when this is the first member of an object.
			if (addComa)
				text.Append(',');
			text.Append('\"');
			// The name goes in unescaped, so it must not contain quotes or backslashes; every
			// caller in this file passes a plain camelCase literal.
			text.Append(name);
			text.Append("\":[");
			if (values != null) {
				foreach (var value in values) {
					// The skip comes before the flag check, so a leading null doesn't use up the
					// first-element slot and no stray comma is written.
					if (value == null)
						continue;
					if (addComaLater)
						addComaLater = false;
					else
						text.Append(',');
					// The type picks the object-writer overload that takes only text and value.
					Serialize(text, value);
				}
			}
			text.Append(']');
		}

		/// <summary>
		/// Fills an instance the caller already holds rather than creating one. It doesn't test the
		/// node itself, so callers pass a node that IsValidNode has accepted, as the wrapper below
		/// does. Each sub-array comes from its own array reader, which gives null for a node it
		/// rejects.
		/// </summary>
		public static void DeserializeUnitSpawnState(UnitSpawnState data, JSONNode node)
		{
			data.Tasks = JsonHelpers.DeserializeUnitSpawnDataArray(node["tasks"]);
			// nextTask is a single record, not a list, so it is read with the single-item reader.
			data.NextTask = JsonHelpers.DeserializeUnitSpawnData(node["nextTask"]);
			data.Groups = JsonHelpers.DeserializeUnitGroupDataArray(node["groups"]);
		}

		/// <summary>
		/// Returns null for a node IsValidNode rejects; otherwise it creates an instance and fills
		/// it through the overload above, which callers holding an existing instance can also call
		/// directly.
		/// </summary>
		public static UnitSpawnState DeserializeUnitSpawnState(JSONNode node)
		{
			if (JsonHelpers.IsValidNode(node)) {
				var data = new UnitSpawnState();
				DeserializeUnitSpawnState(data, node);
				return data;
			}
			return null;
		}

		/// <summary>
		/// Sizes the result from node.Count and converts the elements in order. An element the
		/// single reader rejects becomes a null slot, so the array keeps its length and positions.
		/// Example: three elements with the second invalid give {s0, null, s2}, which the list
		/// writer then emits as two objects.
		/// </summary>
		public static UnitSpawnState[] DeserializeUnitSpawnStateArray(JSONNode node)
		{
			if (JsonHelpers.IsValidNode(node)) {
				var array = new UnitSpawnState[node.Count];
				for (int i = 0; i < array.Length; ++i)
					array[i] = DeserializeUnitSpawnState(node[i]);
				return array;
			}
			return null;
		}

		/// <summary>
		/// Writes task first with no leading comma, then heroes and groups, each with one; groups
		/// uses the UnitGroupData list writer at the end of this file.
		/// </summary>
		public static void Serialize(StringBuilder text, HeroSpawnState data)
		{
			text.Append('{');
			Serialize(text, "task", false, data.Task);
			Serialize(text, "heroes", true, data.Heroes);
			Serialize(text, "groups", true, data.Groups);
			text.Append('}');
		}

		/// <summary>
		/// A null value writes nothing, neither key nor comma, so the surrounding object simply
		/// lacks this member.
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, HeroSpawnState value)
		{
			if (value == null)
				return;
			if (addComa)
				text.Append(',');
			text.Append('\"');
			text.Append(name);
			text.Append("\":");
			Serialize(text, value);
		}

		/// <summary>
		/// Same layout as the spawn-state list writer: the key and brackets are always written,
		/// null entries are skipped, and commas go only between written entries.
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, HeroSpawnState[] values)
		{
			bool addComaLater = true;
			if (addComa)
				text.Append(',');
			text.Append('\"');
			text.Append(name);
			text.Append("\":[");
			if (values != null) {
				foreach (var value in values) {
					if (value == null)
						continue;
					if (addComaLater)
						addComaLater = false;
					else
						text.Append(',');
					Serialize(text, value);
				}
			}
			text.Append(']');
		}

		/// <summary>
		/// Mirrors the hero spawn writer key for key. heroes is read by the hero-info array reader,
		/// and groups by the same group reader that unit spawn states use.
		/// </summary>
		public static void DeserializeHeroSpawnState(HeroSpawnState data, JSONNode node)
		{
			data.Task = JsonHelpers.DeserializeHeroSpawnData(node["task"]);
			data.Heroes = JsonHelpers.DeserializeHeroInfoDataArray(node["heroes"]);
			data.Groups = JsonHelpers.DeserializeUnitGroupDataArray(node["groups"]);
		}

		/// <summary>
		/// Returns null for a rejected node; otherwise it returns a new instance filled by the
		/// overload above.
		/// </summary>
		public static HeroSpawnState DeserializeHeroSpawnState(JSONNode node)
		{
			if (JsonHelpers.IsValidNode(node)) {
				var data = new HeroSpawnState();
				DeserializeHeroSpawnState(data, node);
				return data;
			}
			return null;
		}

		/// <summary>
		/// Keeps one slot per JSON element, and rejected elements stay null.
		/// </summary>
		public static HeroSpawnState[] DeserializeHeroSpawnStateArray(JSONNode node)
		{
			if (JsonHelpers.IsValidNode(node)) {
				var array = new HeroSpawnState[node.Count];
				for (int i = 0; i < array.Length; ++i)
					array[i] = DeserializeHeroSpawnState(node[i]);
				return array;
			}
			return null;
		}

		/// <summary>
		/// Writes position, timeToNextTile and estimateTime in that order; none of the three passes
		/// a fallback argument.
		/// </summary>
		public static void Serialize(StringBuilder text, UnitRouteWaypoint data)
		{
			text.Append('{');
			Serialize(text, "position", false, data.Position);
			Serialize(text, "timeToNextTile", true, data.TimeToNextTile);
			Serialize(text, "estimateTime", true, data.EstimateTime);
			text.Append('}');
		}

		/// <summary>
		/// Unlike the other named-field writers, this one has no null check, so the key is always
		/// written.
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitRouteWaypoint value)
		{
			if (addComa)
				text.Append(',');
			text.Append('\"');
			text.Append(name);
			text.Append("\":");
			Serialize(text, value);
		}

		/// <summary>
		/// There is no null skip here. Every element is written, so the output holds exactly
		/// values.Length objects, or [] when values is null.
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitRouteWaypoint[] values)
		{
			bool addComaLater = true;
			if (addComa)
				text.Append(',');
			text.Append('\"');
			text.Append(name);
			text.Append("\":[");
			if (values != null) {
				foreach (var value in values) {
					if (addComaLater)
						addComaLater = false;
					else
						text.Append(',');
					Serialize(text, value);
				}
			}
			text.Append(']');
		}

		/// <summary>
		/// Never returns null. The waypoint is created before the validity check, so a rejected
		/// node yields a waypoint whose fields keep their constructed values. For a valid node,
		/// each time field is read with 0 as the fallback handed to the helper.
		/// </summary>
		public static UnitRouteWaypoint DeserializeUnitRouteWaypoint(JSONNode node)
		{
			var value = new UnitRouteWaypoint();
			if (JsonHelpers.IsValidNode(node)) {
				value.Position = JsonHelpers.DeserializeTileId(node["position"]);
				value.TimeToNextTile = JsonHelpers.DeserializeInt(node["timeToNextTile"], 0);
				value.EstimateTime = JsonHelpers.DeserializeInt(node["estimateTime"], 0);
			}
			return value;
		}

		/// <summary>
		/// Returns null only when the list node itself is rejected; individual entries are never
		/// null, because the element reader always returns a waypoint.
		/// </summary>
		public static UnitRouteWaypoint[] DeserializeUnitRouteWaypointArray(JSONNode node)
		{
			if (JsonHelpers.IsValidNode(node)) {
				var array = new UnitRouteWaypoint[node.Count];
				for (int i = 0; i < array.Length; ++i)
					array[i] = DeserializeUnitRouteWaypoint(node[i]);
				return array;
			}
			return null;
		}

		/// <summary>
		/// Key order is id, version and removed, then the shared task fields, ending with
		/// stopReason and the route list; only id skips the leading comma.
		/// </summary>
		public static void Serialize(StringBuilder text, UnitRouteData data)
		{
			text.Append('{');
			Serialize(text, "id", false, data.Id);
			Serialize(text, "version", true, data.Version);
			// Each trailing argument equals the fallback the reader uses for the same key: false
			// here, 0 for the times and targetGroupId, and the name of None for stopReason. A
			// value equal to it therefore reads back unchanged.
			Serialize(text, "removed", true, data.Removed, false);
			Serialize(text, "position", true, data.Position);
			// status is written as the enum member's name, and the reader parses it back with
			// NotStarted as fallback, so renaming an enum member changes the stored text.
			Serialize(text, "status", true, data.Status.ToString());
			Serialize(text, "totalTime", true, data.TotalTime, 0);
			Serialize(text, "timeLeft", true, data.TimeLeft, 0);
			Serialize(text, "initialPosition", true, data.InitialPosition);
			Serialize(text, "targetPosition", true, data.TargetPosition);
			Serialize(text, "groupId", true, data.GroupId);
			Serialize(text, "targetGroupId", true, data.TargetGroupId, 0);
			// stopReason is also written as a name, and its trailing argument is the name of None,
			// matching the None fallback the reader applies.
			Serialize(text, "stopReason", true, data.StopReason.ToString(), UnitRouteStopReasonId.None.ToString());
			// Nested waypoints go through the waypoint list writer, which keeps every entry.
			Serialize(text, "route", true, data.Route);
			text.Append('}');
		}

		/// <summary>
		/// Writes nothing for a null route, so callers must not expect the key to be present.
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitRouteData value)
		{
			if (value == null)
				return;
			if (addComa)
				text.Append(',');
			text.Append('\"');
			text.Append(name);
			text.Append("\":");
			Serialize(text, value);
		}

		/// <summary>
		/// Null routes are dropped from the list, and a null array is written as [].
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitRouteData[] values)
		{
			bool addComaLater = true;
			if (addComa)
				text.Append(',');
			text.Append('\"');
			text.Append(name);
			text.Append("\":[");
			if (values != null) {
				foreach (var value in values) {
					if (value == null)
						continue;
					if (addComaLater)
						addComaLater = false;
					else
						text.Append(',');
					Serialize(text, value);
				}
			}
			text.Append(']');
		}

		/// <summary>
		/// Reads each key with the same fallback the writer pairs it with: 0 for the integers, 0L
		/// for version, false for removed, NotStarted for status and None for stopReason. route is
		/// null when its node is rejected.
		/// </summary>
		public static void DeserializeUnitRouteData(UnitRouteData data, JSONNode node)
		{
			data.Id = JsonHelpers.DeserializeInt(node["id"], 0);
			data.Version = JsonHelpers.DeserializeLong(node["version"], 0L);
			data.Removed = JsonHelpers.DeserializeBool(node["removed"], false);
			data.Position = JsonHelpers.DeserializeTileId(node["position"]);
			data.Status = JsonHelpers.DeserializeEnum<TaskStatusId>(node["status"], TaskStatusId.NotStarted);
			data.TotalTime = JsonHelpers.DeserializeInt(node["totalTime"], 0);
			data.TimeLeft = JsonHelpers.DeserializeInt(node["timeLeft"], 0);
			data.InitialPosition = JsonHelpers.DeserializeTileId(node["initialPosition"]);
			data.TargetPosition = JsonHelpers.DeserializeTileId(node["targetPosition"]);
			data.GroupId = JsonHelpers.DeserializeInt(node["groupId"], 0);
			data.TargetGroupId = JsonHelpers.DeserializeInt(node["targetGroupId"], 0);
			data.StopReason = JsonHelpers.DeserializeEnum<UnitRouteStopReasonId>(node["stopReason"], UnitRouteStopReasonId.None);
			data.Route = JsonHelpers.DeserializeUnitRouteWaypointArray(node["route"]);
		}

		/// <summary>
		/// Returns null for a rejected node; otherwise it returns a new filled instance.
		/// </summary>
		public static UnitRouteData DeserializeUnitRouteData(JSONNode node)
		{
			if (JsonHelpers.IsValidNode(node)) {
				var data = new UnitRouteData();
				DeserializeUnitRouteData(data, node);
				return data;
			}
			return null;
		}

		/// <summary>
		/// Keeps one slot per element. Rejected elements remain null, and the list writer drops
		/// them when the array is written again.
		/// </summary>
		public static UnitRouteData[] DeserializeUnitRouteDataArray(JSONNode node)
		{
			if (JsonHelpers.IsValidNode(node)) {
				var array = new UnitRouteData[node.Count];
				for (int i = 0; i < array.Length; ++i)
					array[i] = DeserializeUnitRouteData(node[i]);
				return array;
			}
			return null;
		}

		/// <summary>
		/// Writes the same eleven members as the route writer, without stopReason and route. The
		/// merge, unmerge and capture writers below repeat this layout, so a change to the shared
		/// fields has to be made in each of them.
		/// </summary>
		public static void Serialize(StringBuilder text, UnitNpcRouteData data)
		{
			text.Append('{');
			Serialize(text, "id", false, data.Id);
			Serialize(text, "version", true, data.Version);
			Serialize(text, "removed", true, data.Removed, false);
			Serialize(text, "position", true, data.Position);
			Serialize(text, "status", true, data.Status.ToString());
			Serialize(text, "totalTime", true, data.TotalTime, 0);
			Serialize(text, "timeLeft", true, data.TimeLeft, 0);
			Serialize(text, "initialPosition", true, data.InitialPosition);
			Serialize(text, "targetPosition", true, data.TargetPosition);
			// groupId uses the overload with no fallback argument, while targetGroupId passes 0;
			// the reader uses 0 for both.
			Serialize(text, "groupId", true, data.GroupId);
			Serialize(text, "targetGroupId", true, data.TargetGroupId, 0);
			text.Append('}');
		}

		/// <summary>
		/// Writes neither key nor comma for a null value.
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitNpcRouteData value)
		{
			if (value == null)
				return;
			if (addComa)
				text.Append(',');
			text.Append('\"');
			text.Append(name);
			text.Append("\":");
			Serialize(text, value);
		}

		/// <summary>
		/// The key is always written, null entries are skipped, and commas go only between written
		/// entries.
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitNpcRouteData[] values)
		{
			bool addComaLater = true;
			if (addComa)
				text.Append(',');
			text.Append('\"');
			text.Append(name);
			text.Append("\":[");
			if (values != null) {
				foreach (var value in values) {
					if (value == null)
						continue;
					if (addComaLater)
						addComaLater = false;
					else
						text.Append(',');
					Serialize(text, value);
				}
			}
			text.Append(']');
		}

		/// <summary>
		/// Reads the eleven shared keys with the same fallbacks as the route reader, minus
		/// stopReason and route.
		/// </summary>
		public static void DeserializeUnitNpcRouteData(UnitNpcRouteData data, JSONNode node)
		{
			data.Id = JsonHelpers.DeserializeInt(node["id"], 0);
			data.Version = JsonHelpers.DeserializeLong(node["version"], 0L);
			data.Removed = JsonHelpers.DeserializeBool(node["removed"], false);
			data.Position = JsonHelpers.DeserializeTileId(node["position"]);
			data.Status = JsonHelpers.DeserializeEnum<TaskStatusId>(node["status"], TaskStatusId.NotStarted);
			data.TotalTime = JsonHelpers.DeserializeInt(node["totalTime"], 0);
			data.TimeLeft = JsonHelpers.DeserializeInt(node["timeLeft"], 0);
			data.InitialPosition = JsonHelpers.DeserializeTileId(node["initialPosition"]);
			data.TargetPosition = JsonHelpers.DeserializeTileId(node["targetPosition"]);
			data.GroupId = JsonHelpers.DeserializeInt(node["groupId"], 0);
			data.TargetGroupId = JsonHelpers.DeserializeInt(node["targetGroupId"], 0);
		}

		/// <summary>
		/// Returns null for a rejected node; otherwise it returns a filled new instance.
		/// </summary>
		public static UnitNpcRouteData DeserializeUnitNpcRouteData(JSONNode node)
		{
			if (JsonHelpers.IsValidNode(node)) {
				var data = new UnitNpcRouteData();
				DeserializeUnitNpcRouteData(data, node);
				return data;
			}
			return null;
		}

		/// <summary>
		/// One slot per element; rejected elements stay null.
		/// </summary>
		public static UnitNpcRouteData[] DeserializeUnitNpcRouteDataArray(JSONNode node)
		{
			if (JsonHelpers.IsValidNode(node)) {
				var array = new UnitNpcRouteData[node.Count];
				for (int i = 0; i < array.Length; ++i)
					array[i] = DeserializeUnitNpcRouteData(node[i]);
				return array;
			}
			return null;
		}

		/// <summary>
		/// Uses the same eleven-member layout as the NPC route writer.
		/// </summary>
		public static void Serialize(StringBuilder text, UnitMergeData data)
		{
			text.Append('{');
			Serialize(text, "id", false, data.Id);
			Serialize(text, "version", true, data.Version);
			Serialize(text, "removed", true, data.Removed, false);
			Serialize(text, "position", true, data.Position);
			Serialize(text, "status", true, data.Status.ToString());
			Serialize(text, "totalTime", true, data.TotalTime, 0);
			Serialize(text, "timeLeft", true, data.TimeLeft, 0);
			Serialize(text, "initialPosition", true, data.InitialPosition);
			Serialize(text, "targetPosition", true, data.TargetPosition);
			Serialize(text, "groupId", true, data.GroupId);
			Serialize(text, "targetGroupId", true, data.TargetGroupId, 0);
			text.Append('}');
		}

		/// <summary>
		/// A null merge record writes nothing.
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitMergeData value)
		{
			if (value == null)
				return;
			if (addComa)
				text.Append(',');
			text.Append('\"');
			text.Append(name);
			text.Append("\":");
			Serialize(text, value);
		}

		/// <summary>
		/// Null entries are dropped, and a null array is written as [].
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitMergeData[] values)
		{
			bool addComaLater = true;
			if (addComa)
				text.Append(',');
			text.Append('\"');
			text.Append(name);
			text.Append("\":[");
			if (values != null) {
				foreach (var value in values) {
					if (value == null)
						continue;
					if (addComaLater)
						addComaLater = false;
					else
						text.Append(',');
					Serialize(text, value);
				}
			}
			text.Append(']');
		}

		/// <summary>
		/// Mirrors the merge writer's keys with the shared fallbacks.
		/// </summary>
		public static void DeserializeUnitMergeData(UnitMergeData data, JSONNode node)
		{
			data.Id = JsonHelpers.DeserializeInt(node["id"], 0);
			data.Version = JsonHelpers.DeserializeLong(node["version"], 0L);
			data.Removed = JsonHelpers.DeserializeBool(node["removed"], false);
			data.Position = JsonHelpers.DeserializeTileId(node["position"]);
			data.Status = JsonHelpers.DeserializeEnum<TaskStatusId>(node["status"], TaskStatusId.NotStarted);
			data.TotalTime = JsonHelpers.DeserializeInt(node["totalTime"], 0);
			data.TimeLeft = JsonHelpers.DeserializeInt(node["timeLeft"], 0);
			data.InitialPosition = JsonHelpers.DeserializeTileId(node["initialPosition"]);
			data.TargetPosition = JsonHelpers.DeserializeTileId(node["targetPosition"]);
			data.GroupId = JsonHelpers.DeserializeInt(node["groupId"], 0);
			data.TargetGroupId = JsonHelpers.DeserializeInt(node["targetGroupId"], 0);
		}

		/// <summary>
		/// Returns null for a rejected node; otherwise it returns a filled new instance.
		/// </summary>
		public static UnitMergeData DeserializeUnitMergeData(JSONNode node)
		{
			if (JsonHelpers.IsValidNode(node)) {
				var data = new UnitMergeData();
				DeserializeUnitMergeData(data, node);
				return data;
			}
			return null;
		}

		/// <summary>
		/// One slot per element; rejected elements stay null.
		/// </summary>
		public static UnitMergeData[] DeserializeUnitMergeDataArray(JSONNode node)
		{
			if (JsonHelpers.IsValidNode(node)) {
				var array = new UnitMergeData[node.Count];
				for (int i = 0; i < array.Length; ++i)
					array[i] = DeserializeUnitMergeData(node[i]);
				return array;
			}
			return null;
		}

		/// <summary>
		/// Uses the eleven-member layout again, with keys and order identical to the merge writer.
		/// </summary>
		public static void Serialize(StringBuilder text, UnitUnmergeData data)
		{
			text.Append('{');
			Serialize(text, "id", false, data.Id);
			Serialize(text, "version", true, data.Version);
			Serialize(text, "removed", true, data.Removed, false);
			Serialize(text, "position", true, data.Position);
			Serialize(text, "status", true, data.Status.ToString());
			Serialize(text, "totalTime", true, data.TotalTime, 0);
			Serialize(text, "timeLeft", true, data.TimeLeft, 0);
			Serialize(text, "initialPosition", true, data.InitialPosition);
			Serialize(text, "targetPosition", true, data.TargetPosition);
			Serialize(text, "groupId", true, data.GroupId);
			Serialize(text, "targetGroupId", true, data.TargetGroupId, 0);
			text.Append('}');
		}

		/// <summary>
		/// A null unmerge record writes nothing.
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitUnmergeData value)
		{
			if (value == null)
				return;
			if (addComa)
				text.Append(',');
			text.Append('\"');
			text.Append(name);
			text.Append("\":");
			Serialize(text, value);
		}

		/// <summary>
		/// Null entries are dropped, and a null array is written as [].
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitUnmergeData[] values)
		{
			bool addComaLater = true;
			if (addComa)
				text.Append(',');
			text.Append('\"');
			text.Append(name);
			text.Append("\":[");
			if (values != null) {
				foreach (var value in values) {
					if (value == null)
						continue;
					if (addComaLater)
						addComaLater = false;
					else
						text.Append(',');
					Serialize(text, value);
				}
			}
			text.Append(']');
		}

		/// <summary>
		/// Mirrors the unmerge writer's keys with the shared fallbacks.
		/// </summary>
		public static void DeserializeUnitUnmergeData(UnitUnmergeData data, JSONNode node)
		{
			data.Id = JsonHelpers.DeserializeInt(node["id"], 0);
			data.Version = JsonHelpers.DeserializeLong(node["version"], 0L);
			data.Removed = JsonHelpers.DeserializeBool(node["removed"], false);
			data.Position = JsonHelpers.DeserializeTileId(node["position"]);
			data.Status = JsonHelpers.DeserializeEnum<TaskStatusId>(node["status"], TaskStatusId.NotStarted);
			data.TotalTime = JsonHelpers.DeserializeInt(node["totalTime"], 0);
			data.TimeLeft = JsonHelpers.DeserializeInt(node["timeLeft"], 0);
			data.InitialPosition = JsonHelpers.DeserializeTileId(node["initialPosition"]);
			data.TargetPosition = JsonHelpers.DeserializeTileId(node["targetPosition"]);
			data.GroupId = JsonHelpers.DeserializeInt(node["groupId"], 0);
			data.TargetGroupId = JsonHelpers.DeserializeInt(node["targetGroupId"], 0);
		}

		/// <summary>
		/// Returns null for a rejected node; otherwise it returns a filled new instance.
		/// </summary>
		public static UnitUnmergeData DeserializeUnitUnmergeData(JSONNode node)
		{
			if (JsonHelpers.IsValidNode(node)) {
				var data = new UnitUnmergeData();
				DeserializeUnitUnmergeData(data, node);
				return data;
			}
			return null;
		}

		/// <summary>
		/// One slot per element; rejected elements stay null.
		/// </summary>
		public static UnitUnmergeData[] DeserializeUnitUnmergeDataArray(JSONNode node)
		{
			if (JsonHelpers.IsValidNode(node)) {
				var array = new UnitUnmergeData[node.Count];
				for (int i = 0; i < array.Length; ++i)
					array[i] = DeserializeUnitUnmergeData(node[i]);
				return array;
			}
			return null;
		}

		/// <summary>
		/// Uses the same layout as the merge and unmerge writers.
		/// </summary>
		public static void Serialize(StringBuilder text, UnitCaptureData data)
		{
			text.Append('{');
			Serialize(text, "id", false, data.Id);
			Serialize(text, "version", true, data.Version);
			Serialize(text, "removed", true, data.Removed, false);
			Serialize(text, "position", true, data.Position);
			Serialize(text, "status", true, data.Status.ToString());
			Serialize(text, "totalTime", true, data.TotalTime, 0);
			Serialize(text, "timeLeft", true, data.TimeLeft, 0);
			Serialize(text, "initialPosition", true, data.InitialPosition);
			Serialize(text, "targetPosition", true, data.TargetPosition);
			Serialize(text, "groupId", true, data.GroupId);
			Serialize(text, "targetGroupId", true, data.TargetGroupId, 0);
			text.Append('}');
		}

		/// <summary>
		/// A null capture record writes nothing.
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitCaptureData value)
		{
			if (value == null)
				return;
			if (addComa)
				text.Append(',');
			text.Append('\"');
			text.Append(name);
			text.Append("\":");
			Serialize(text, value);
		}

		/// <summary>
		/// Null entries are dropped, and a null array is written as [].
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitCaptureData[] values)
		{
			bool addComaLater = true;
			if (addComa)
				text.Append(',');
			text.Append('\"');
			text.Append(name);
			text.Append("\":[");
			if (values != null) {
				foreach (var value in values) {
					if (value == null)
						continue;
					if (addComaLater)
						addComaLater = false;
					else
						text.Append(',');
					Serialize(text, value);
				}
			}
			text.Append(']');
		}

		/// <summary>
		/// Mirrors the capture writer's keys with the shared fallbacks.
		/// </summary>
		public static void DeserializeUnitCaptureData(UnitCaptureData data, JSONNode node)
		{
			data.Id = JsonHelpers.DeserializeInt(node["id"], 0);
			data.Version = JsonHelpers.DeserializeLong(node["version"], 0L);
			data.Removed = JsonHelpers.DeserializeBool(node["removed"], false);
			data.Position = JsonHelpers.DeserializeTileId(node["position"]);
			data.Status = JsonHelpers.DeserializeEnum<TaskStatusId>(node["status"], TaskStatusId.NotStarted);
			data.TotalTime = JsonHelpers.DeserializeInt(node["totalTime"], 0);
			data.TimeLeft = JsonHelpers.DeserializeInt(node["timeLeft"], 0);
			data.InitialPosition = JsonHelpers.DeserializeTileId(node["initialPosition"]);
			data.TargetPosition = JsonHelpers.DeserializeTileId(node["targetPosition"]);
			data.GroupId = JsonHelpers.DeserializeInt(node["groupId"], 0);
			data.TargetGroupId = JsonHelpers.DeserializeInt(node["targetGroupId"], 0);
		}

		/// <summary>
		/// Returns null for a rejected node; otherwise it returns a filled new instance.
		/// </summary>
		public static UnitCaptureData DeserializeUnitCaptureData(JSONNode node)
		{
			if (JsonHelpers.IsValidNode(node)) {
				var data = new UnitCaptureData();
				DeserializeUnitCaptureData(data, node);
				return data;
			}
			return null;
		}

		/// <summary>
		/// One slot per element; rejected elements stay null.
		/// </summary>
		public static UnitCaptureData[] DeserializeUnitCaptureDataArray(JSONNode node)
		{
			if (JsonHelpers.IsValidNode(node)) {
				var array = new UnitCaptureData[node.Count];
				for (int i = 0; i < array.Length; ++i)
					array[i] = DeserializeUnitCaptureData(node[i]);
				return array;
			}
			return null;
		}

		/// <summary>
		/// Adds seven members to the eleven shared ones: the two user ids, preparationTime, the
		/// nested state and result objects, and two integer id lists. userId passes no fallback
		/// argument, while targetUserId passes 0.
		/// </summary>
		public static void Serialize(StringBuilder text, UnitBattleData data)
		{
			text.Append('{');
			Serialize(text, "id", false, data.Id);
			Serialize(text, "version", true, data.Version);
			Serialize(text, "removed", true, data.Removed, false);
			Serialize(text, "position", true, data.Position);
			Serialize(text, "status", true, data.Status.ToString());
			Serialize(text, "totalTime", true, data.TotalTime, 0);
			Serialize(text, "timeLeft", true, data.TimeLeft, 0);
			Serialize(text, "initialPosition", true, data.InitialPosition);
			Serialize(text, "targetPosition", true, data.TargetPosition);
			Serialize(text, "groupId", true, data.GroupId);
			Serialize(text, "targetGroupId", true, data.TargetGroupId, 0);
			Serialize(text, "userId", true, data.UserId);
			Serialize(text, "targetUserId", true, data.TargetUserId, 0);
			Serialize(text, "preparationTime", true, data.PreparationTime);
			// state and result are written by their own overloads and read back by
			// DeserializeBattleState and DeserializeBattleResult.
			Serialize(text, "state", true, data.State);
			Serialize(text, "result", true, data.Result);
			// The id lists go through an integer-list overload and are read back by
			// DeserializeIntArray.
			Serialize(text, "otherGroupIds", true, data.OtherGroupIds);
			Serialize(text, "otherBuildingIds", true, data.OtherBuildingIds);
			text.Append('}');
		}

		/// <summary>
		/// A null battle record writes nothing.
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitBattleData value)
		{
			if (value == null)
				return;
			if (addComa)
				text.Append(',');
			text.Append('\"');
			text.Append(name);
			text.Append("\":");
			Serialize(text, value);
		}

		/// <summary>
		/// Null entries are dropped, and a null array is written as [].
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitBattleData[] values)
		{
			bool addComaLater = true;
			if (addComa)
				text.Append(',');
			text.Append('\"');
			text.Append(name);
			text.Append("\":[");
			if (values != null) {
				foreach (var value in values) {
					if (value == null)
						continue;
					if (addComaLater)
						addComaLater = false;
					else
						text.Append(',');
					Serialize(text, value);
				}
			}
			text.Append(']');
		}

		/// <summary>
		/// Reads the shared members first, then the battle-only ones, with 0 as the fallback for
		/// the user ids and preparationTime; state, result and the id lists come from their own
		/// readers.
		/// </summary>
		public static void DeserializeUnitBattleData(UnitBattleData data, JSONNode node)
		{
			data.Id = JsonHelpers.DeserializeInt(node["id"], 0);
			data.Version = JsonHelpers.DeserializeLong(node["version"], 0L);
			data.Removed = JsonHelpers.DeserializeBool(node["removed"], false);
			data.Position = JsonHelpers.DeserializeTileId(node["position"]);
			data.Status = JsonHelpers.DeserializeEnum<TaskStatusId>(node["status"], TaskStatusId.NotStarted);
			data.TotalTime = JsonHelpers.DeserializeInt(node["totalTime"], 0);
			data.TimeLeft = JsonHelpers.DeserializeInt(node["timeLeft"], 0);
			data.InitialPosition = JsonHelpers.DeserializeTileId(node["initialPosition"]);
			data.TargetPosition = JsonHelpers.DeserializeTileId(node["targetPosition"]);
			data.GroupId = JsonHelpers.DeserializeInt(node["groupId"], 0);
			data.TargetGroupId = JsonHelpers.DeserializeInt(node["targetGroupId"], 0);
			data.UserId = JsonHelpers.DeserializeInt(node["userId"], 0);
			data.TargetUserId = JsonHelpers.DeserializeInt(node["targetUserId"], 0);
			data.PreparationTime = JsonHelpers.DeserializeInt(node["preparationTime"], 0);
			data.State = JsonHelpers.DeserializeBattleState(node["state"]);
			data.Result = JsonHelpers.DeserializeBattleResult(node["result"]);
			data.OtherGroupIds = JsonHelpers.DeserializeIntArray(node["otherGroupIds"]);
			data.OtherBuildingIds = JsonHelpers.DeserializeIntArray(node["otherBuildingIds"]);
		}

		/// <summary>
		/// Returns null for a rejected node; otherwise it returns a filled new instance.
		/// </summary>
		public static UnitBattleData DeserializeUnitBattleData(JSONNode node)
		{
			if (JsonHelpers.IsValidNode(node)) {
				var data = new UnitBattleData();
				DeserializeUnitBattleData(data, node);
				return data;
			}
			return null;
		}

		/// <summary>
		/// One slot per element; rejected elements stay null.
		/// </summary>
		public static UnitBattleData[] DeserializeUnitBattleDataArray(JSONNode node)
		{
			if (JsonHelpers.IsValidNode(node)) {
				var array = new UnitBattleData[node.Count];
				for (int i = 0; i < array.Length; ++i)
					array[i] = DeserializeUnitBattleData(node[i]);
				return array;
			}
			return null;
		}

		/// <summary>
		/// The group layout differs from the task records. userId comes right after removed, status
		/// is a UnitStatusId name, level passes 0 as its fallback, and units is a nested list.
		/// </summary>
		public static void Serialize(StringBuilder text, UnitGroupData data)
		{
			text.Append('{');
			Serialize(text, "id", false, data.Id);
			Serialize(text, "version", true, data.Version);
			Serialize(text, "removed", true, data.Removed, false);
			Serialize(text, "userId", true, data.UserId);
			Serialize(text, "position", true, data.Position);
			Serialize(text, "status", true, data.Status.ToString());
			Serialize(text, "level", true, data.Level, 0);
			Serialize(text, "units", true, data.Units);
			text.Append('}');
		}

		/// <summary>
		/// A null group writes nothing.
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitGroupData value)
		{
			if (value == null)
				return;
			if (addComa)
				text.Append(',');
			text.Append('\"');
			text.Append(name);
			text.Append("\":");
			Serialize(text, value);
		}

		/// <summary>
		/// Both spawn-state writers use this for their groups key. Null groups are dropped, and a
		/// null array is written as [].
		/// </summary>
		public static void Serialize(StringBuilder text, string name, bool addComa, UnitGroupData[] values)
		{
			bool addComaLater = true;
			if (addComa)
				text.Append(',');
			text.Append('\"');
			text.Append(name);
			text.Append("\":[");
			if (values != null) {
				foreach (var value in values) {
					if (value == null)
						continue;
					if (addComaLater)
						addComaLater = false;
					else
						text.Append(',');
					Serialize(text, value);
				}
			}
			text.Append(']');
		}

		/// <summary>
		/// status falls back to UnitStatusId.Free, not NotStarted, because it is a different enum;
		/// units comes from the unit array reader.
		/// </summary>
		public static void DeserializeUnitGroupData(UnitGroupData data, JSONNode node)
		{
			data.Id = JsonHelpers.DeserializeInt(node["id"], 0);
			data.Version = JsonHelpers.DeserializeLong(node["version"], 0L);
			data.Removed = JsonHelpers.DeserializeBool(node["removed"], false);
			data.UserId = JsonHelpers.DeserializeInt(node["userId"], 0);
			data.Position = JsonHelpers.DeserializeTileId(node["position"]);
			data.Status = JsonHelpers.DeserializeEnum<UnitStatusId>(node["status"], UnitStatusId.Free);
			data.Level = JsonHelpers.DeserializeInt(node["level"], 0);
			data.Units = JsonHelpers.DeserializeUnitArray(node["units"]);
		}

		/// <summary>
		/// Returns null for a rejected node; otherwise it returns a filled new instance.
		/// </summary>
		public static UnitGroupData DeserializeUnitGroupData(JSONNode node)
		{
			if (JsonHelpers.IsValidNode(node)) {
				var data = new UnitGroupData();
				DeserializeUnitGroupData(data, node);
				return data;
			}
			return null;
		}

		/// <summary>
		/// Both spawn-state readers use this. Each element keeps its position, and rejected
		/// elements become null slots.
		/// </summary>
		public static UnitGroupData[] DeserializeUnitGroupDataArray(JSONNode node)
		{
			if (JsonHelpers.IsValidNode(node)) {
				var array = new UnitGroupData[node.Count];
				for (int i = 0; i < array.Length; ++i)
					array[i] = DeserializeUnitGroupData(node[i]);
				return array;
			}
			return null;
		}
		
	}
}
