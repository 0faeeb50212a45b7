using SimpleJSON;
using System;
using System.Text;

namespace Garrolor.Game.Serialization
{
    /// <summary>
    ///   <para>Provides helper methods for JSON serialization/deserialization.</para>
    /// </summary>
    public static partial class JsonHelpers
    {
        #region UserInfoData

        /// <summary>
        ///   <para>Deserializes <see cref="UserInfoData"/> from specified JSON node.</para>
        /// </summary>
        /// <param name="node">JSON node.</param>
        /// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="node"/> does not represent JSON object.</exception>
        public static UserInfoData DeserializeUserInfoData(JSONNode node)
        {
            // When IsValidNode rejects the node, the result is null rather than an empty object.
            // Callers such as DeserializeLoginInfo and DeserializeRealmStateInfo store that null
            // straight into their field.
            if (IsValidNode(node))
            {
                // A fresh instance is filled by the two-argument overload. The field-by-field
                // mapping lives in one place and can also refill an existing object.
                var result = new UserInfoData();
                DeserializeUserInfoData(result, node);
                return result;
            }
            return null;
        }

        /// <summary>
        ///   <para>Deserializes array of <see cref="UserInfoData"/> from specified JSON node.</para>
        /// </summary>
        /// <param name="node">JSON node.</param>
        /// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="node"/> is not a JSON array.</exception>
        /// <exception cref="ArgumentException">Array item does not represent JSON object.</exception>
        public static UserInfoData[] DeserializeUserInfoDataArray(JSONNode node)
        {
            // A rejected node gives a null array, not a zero-length one, matching the single-item
            // overload.
            if (IsValidNode(node))
            {
                // The array is sized from node.Count before any item is read, and each slot is
                // filled by index, so the result keeps the JSON positions. An item that the
                // single-item reader rejects stays as a null entry instead of being dropped. For a
                // three-item JSON array whose middle item is rejected, the result has length 3 and
                // result[1] is null.
                var result = new UserInfoData[node.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = DeserializeUserInfoData(node[i]);
                }
                return result;
            }
            return null;
        }

		#endregion

		#region LoginInfo

		/// <summary>
		///   <para>Serializes specified <see cref="LoginInfo"/> to JSON.</para>
		/// </summary>
		/// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
		/// <param name="data"><see cref="LoginInfo"/> to be serialized.</param>
		/// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
		public static void Serialize(StringBuilder text, LoginInfo data)
		{
			// Fields are written in call order. Readers look them up by key, so reordering changes
			// the text but not what DeserializeLoginInfo reads back. Only the first call passes
			// false for addComa, so every later field relies on something having been written
			// before its leading comma.
			text.Append('{');
			Serialize(text, "user", false, data.User);
			// The trailing argument is the default handed to the field writer.
			// DeserializeLoginInfo reads "token" with the same string.Empty default, so keep the
			// two in step when changing either one.
			Serialize(text, "token", true, data.Token, string.Empty);
			Serialize(text, "clientVersion", true, data.ClientVersion);
			// This int uses 0 here, and DeserializeInt(node["resourcesVersion"], 0) uses 0 when
			// reading. Both defaults must match for a round trip to return the same value.
			Serialize(text, "resourcesVersion", true, data.ResourcesVersion, 0);
			Serialize(text, "resourcesUrl", true, data.ResourcesUrl, string.Empty);
			Serialize(text, "worldMap", true, data.WorldMap);
			Serialize(text, "wsInfo", true, data.WsInfo);
			Serialize(text, "wsChatInfo", true, data.WsChatInfo);
			text.Append('}');
		}

		/// <summary>
		///   <para>Serializes specified <see cref="LoginInfo"/> field to JSON.</para>
		/// </summary>
		/// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
		/// <param name="name">Field name.</param>
		/// <param name="addComa">Whether coma should be added in front of a field.</param>
		/// <param name="value"><see cref="LoginInfo"/> to be serialized.</param>
		/// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
		public static void Serialize(StringBuilder text, string name, bool addComa, LoginInfo value)
		{
			// A null value writes nothing: no comma, no key and no value. The field is absent from
			// the output rather than written as a JSON null.
			if (value == null)
			{
				return;
			}
			// The comma is written before the key, so the caller decides from its own position in
			// the object whether a separator is needed.
			if (addComa)
			{
				text.Append(',');
			}
			text.Append('"');
			// The name is appended without escaping, so it must be a plain key with no quote,
			// backslash or control character. All the literal keys in this file meet that rule.
			text.Append(name);
			text.Append("\":");
			// The nested object is written inline straight after the colon, with no separator of
			// its own.
			Serialize(text, value);
		}

		/// <summary>
		///   <para>Serializes specified <see cref="LoginInfo"/> array field to JSON.</para>
		/// </summary>
		/// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
		/// <param name="name">Field name.</param>
		/// <param name="addComa">Whether coma should be added in front of a field.</param>
		/// <param name="values"><see cref="LoginInfo"/> array to be serialized.</param>
		/// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
		public static void Serialize(StringBuilder text, string name, bool addComa, LoginInfo[] values)
		{
			// This flag records whether any item has been written yet, rather than using the loop
			// position. Skipped null items would otherwise leave a leading or doubled comma.
			bool first = true;
			if (addComa)
			{
				text.Append(',');
			}
			text.Append('"');
			text.Append(name);
			text.Append("\":[");
			// Unlike the single-value overload, a null array still writes the key, so the output
			// is "name":[] rather than no field at all.
			if (values != null)
			{
				foreach (var dataItem in values)
				{
					// Null items are skipped. An array {a, null, b} is written as [a,b], so
					// reading it back gives two items, and b moves from index 2 to index 1.
					if (dataItem != null)
					{
						if (first)
						{
							first = false;
						}
						else
						{
							text.Append(',');
						}
						Serialize(text, dataItem);
					}
				}
			}
			text.Append(']');
		}

		/// <summary>
		///   <para>Deserializes <see cref="LoginInfo"/> from specified JSON node.</para>
		/// </summary>
		/// <param name="data">Target <see cref="LoginInfo"/>.</param>
		/// <param name="node">JSON node.</param>
		/// <exception cref="ArgumentNullException"><paramref name="data"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException"><paramref name="node"/> does not represent JSON object.</exception>
		public static void DeserializeLoginInfo(LoginInfo data, JSONNode node)
		{
			// Every field of data is assigned, including fields whose key is missing. A reused
			// target therefore keeps none of its earlier values. What a missing key turns into
			// depends on each DeserializeX helper and the default passed to it.
			data.User = DeserializeUserInfoData(node["user"]);
			data.Token = DeserializeString(node["token"], string.Empty);
			data.ClientVersion = DeserializeVersionInfo(node["clientVersion"]);
			data.ResourcesVersion = DeserializeInt(node["resourcesVersion"], 0);
			data.ResourcesUrl = DeserializeString(node["resourcesUrl"], string.Empty);
			data.WorldMap = DeserializeRemoteResourceInfo(node["worldMap"]);
			data.WsInfo = DeserializeWsInfo(node["wsInfo"]);
			data.WsChatInfo = DeserializeWsInfo(node["wsChatInfo"]);
		}

		/// <summary>
		///   <para>Deserializes <see cref="LoginInfo"/> from specified JSON node.</para>
		/// </summary>
		/// <param name="node">JSON node.</param>
		/// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException"><paramref name="node"/> does not represent JSON object.</exception>
		public static LoginInfo DeserializeLoginInfo(JSONNode node)
		{
			// A rejected node yields null, so the caller gets no LoginInfo rather than one filled
			// with defaults.
			if (IsValidNode(node))
			{
				var result = new LoginInfo();
				DeserializeLoginInfo(result, node);
				return result;
			}
			return null;
		}

		/// <summary>
		///   <para>Deserializes array of <see cref="LoginInfo"/> from specified JSON node.</para>
		/// </summary>
		/// <param name="node">JSON node.</param>
		/// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException"><paramref name="node"/> is not a JSON array.</exception>
		/// <exception cref="ArgumentException">Array item does not represent JSON object.</exception>
		public static LoginInfo[] DeserializeLoginInfoArray(JSONNode node)
		{
			if (IsValidNode(node))
			{
				// Each slot is filled by index, so a rejected item stays a null entry and the
				// length always equals node.Count.
				var result = new LoginInfo[node.Count];
				for (int i = 0; i < result.Length; i++)
				{
					result[i] = DeserializeLoginInfo(node[i]);
				}
				return result;
			}
			return null;
		}

		#endregion

		#region MessageInfoData

		/// <summary>
		///   <para>Serializes specified <see cref="MessageInfoData"/> to JSON.</para>
		/// </summary>
		/// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
		/// <param name="data"><see cref="MessageInfoData"/> to be serialized.</param>
		/// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
		public static void Serialize(StringBuilder text, MessageInfoData data)
		{
			// Base-class fields come first, then the notification fields. The order mirrors
			// DeserializeMessageInfoData, though reading is by key and does not depend on it.
			text.Append('{');
			// The casts pick the member declared on the base class. If a derived type declares a
			// member of the same name, the base member is still the one written.
			// DeserializeMessageInfoData uses the same casts when reading.
			Serialize(text, "id", false, ((RemoteObjectData)data).Id);
			Serialize(text, "version", true, ((RemoteObjectData)data).Version);
			// removed is written with false as its default and read with DeserializeBool(...,
			// false), so both sides use the same default.
			Serialize(text, "removed", true, ((RemoteObjectData)data).Removed, false);
			Serialize(text, "createTime", true, ((NotificationData)data).CreateTime);
			// Subject and text both default to string.Empty on the writing side and on the reading
			// side.
			Serialize(text, "subject", true, ((NotificationData)data).Subject, string.Empty);
			Serialize(text, "text", true, ((NotificationData)data).Text, string.Empty);
			// textArgs goes through the string array overload, which is passed no default. It is
			// read back with DeserializeStringArray.
			Serialize(text, "textArgs", true, ((NotificationData)data).TextArgs);
			// User ids default to 0 here. Keep this in step with
			// DeserializeInt(node["senderUserId"], 0) and the matching recipient read.
			Serialize(text, "senderUserId", true, ((NotificationData)data).SenderUserId, 0);
			Serialize(text, "recipientUserId", true, ((NotificationData)data).RecipientUserId, 0);
			text.Append('}');
        }

        /// <summary>
        ///   <para>Serializes specified <see cref="MessageInfoData"/> field to JSON.</para>
        /// </summary>
        /// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
        /// <param name="name">Field name.</param>
        /// <param name="addComa">Whether coma should be added in front of a field.</param>
        /// <param name="value"><see cref="MessageInfoData"/> to be serialized.</param>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
        public static void Serialize(StringBuilder text, string name, bool addComa, MessageInfoData value)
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
        ///   <para>Serializes specified <see cref="MessageInfoData"/> array field to JSON.</para>
        /// </summary>
        /// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
        /// <param name="name">Field name.</param>
        /// <param name="addComa">Whether coma should be added in front of a field.</param>
        /// <param name="values"><see cref="MessageInfoData"/> array to be serialized.</param>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
        public static void Serialize(StringBuilder text, string name, bool addComa, MessageInfoData[] values)
        {
            // The separator logic depends on items actually written, so nulls anywhere in the
            // array leave no stray comma.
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
                foreach (var dataItem in values)
                {
                    if (dataItem != null)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            text.Append(',');
                        }
                        Serialize(text, dataItem);
                    }
                }
            }
            text.Append(']');
        }

        /// <summary>
        ///   <para>Deserializes <see cref="MessageInfoData"/> from specified JSON node.</para>
        /// </summary>
        /// <param name="data">Target <see cref="MessageInfoData"/>.</param>
        /// <param name="node">JSON node.</param>
        /// <exception cref="ArgumentNullException"><paramref name="data"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="node"/> does not represent JSON object.</exception>
        public static void DeserializeMessageInfoData(MessageInfoData data, JSONNode node)
        {
            ((RemoteObjectData)data).Id = DeserializeInt(node["id"], 0);
            ((RemoteObjectData)data).Version = DeserializeLong(node["version"], 0L);
            ((RemoteObjectData)data).Removed = DeserializeBool(node["removed"], false);
            ((NotificationData)data).CreateTime = DeserializeLong(node["createTime"], 0L);
            ((NotificationData)data).Subject = DeserializeString(node["subject"], string.Empty);
            ((NotificationData)data).Text = DeserializeString(node["text"], string.Empty);
            ((NotificationData)data).TextArgs = DeserializeStringArray(node["textArgs"]);
            ((NotificationData)data).SenderUserId = DeserializeInt(node["senderUserId"], 0);
            ((NotificationData)data).RecipientUserId = DeserializeInt(node["recipientUserId"], 0);
        }

        /// <summary>
        ///   <para>Deserializes <see cref="MessageInfoData"/> from specified JSON node.</para>
        /// </summary>
        /// <param name="node">JSON node.</param>
        /// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="node"/> does not represent JSON object.</exception>
        public static MessageInfoData DeserializeMessageInfoData(JSONNode node)
        {
            // A rejected node yields null, not a message with default fields.
            if (IsValidNode(node))
            {
                var result = new MessageInfoData();
                DeserializeMessageInfoData(result, node);
                return result;
            }
            return null;
        }

        /// <summary>
        ///   <para>Deserializes array of <see cref="MessageInfoData"/> from specified JSON node.</para>
        /// </summary>
        /// <param name="node">JSON node.</param>
        /// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="node"/> is not a JSON array.</exception>
        /// <exception cref="ArgumentException">Array item does not represent JSON object.</exception>
        public static MessageInfoData[] DeserializeMessageInfoDataArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                // Each slot is filled by index, so a rejected item stays a null entry at its JSON
                // position.
                var result = new MessageInfoData[node.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = DeserializeMessageInfoData(node[i]);
                }
                return result;
            }
            return null;
        }

		#endregion

		#region DiplomacyOfferData

		/// <summary>
		///   <para>Serializes specified <see cref="DiplomacyOfferData"/> to JSON.</para>
		/// </summary>
		/// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
		/// <param name="data"><see cref="DiplomacyOfferData"/> to be serialized.</param>
		/// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
		public static void Serialize(StringBuilder text, DiplomacyOfferData data)
		{
			text.Append('{');
			Serialize(text, "id", false, ((RemoteObjectData)data).Id);
			Serialize(text, "version", true, ((RemoteObjectData)data).Version);
			Serialize(text, "removed", true, ((RemoteObjectData)data).Removed, false);
			Serialize(text, "createTime", true, ((NotificationData)data).CreateTime);
			Serialize(text, "subject", true, ((NotificationData)data).Subject, string.Empty);
			Serialize(text, "text", true, ((NotificationData)data).Text, string.Empty);
			Serialize(text, "textArgs", true, ((NotificationData)data).TextArgs);
			Serialize(text, "senderUserId", true, ((NotificationData)data).SenderUserId, 0);
			Serialize(text, "recipientUserId", true, ((NotificationData)data).RecipientUserId, 0);
			// Enums are written by name via ToString, so renaming an enum member changes the JSON
			// text and what the reader gets back. For a value that matches no named member,
			// ToString gives the number as text instead.
			Serialize(text, "status", true, data.Status.ToString());
			Serialize(text, "type", true, data.Type.ToString());
			// prevType has the same UserRelationTypeId type as type. Both are read back with
			// DeserializeEnum<UserRelationTypeId>, so the two keys accept the same set of names.
			Serialize(text, "prevType", true, data.PrevType.ToString());
			text.Append('}');
		}

		/// <summary>
		///   <para>Serializes specified <see cref="DiplomacyOfferData"/> field to JSON.</para>
		/// </summary>
		/// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
		/// <param name="name">Field name.</param>
		/// <param name="addComa">Whether coma should be added in front of a field.</param>
		/// <param name="value"><see cref="DiplomacyOfferData"/> to be serialized.</param>
		/// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
		public static void Serialize(StringBuilder text, string name, bool addComa, DiplomacyOfferData value)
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
		///   <para>Serializes specified <see cref="DiplomacyOfferData"/> array field to JSON.</para>
		/// </summary>
		/// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
		/// <param name="name">Field name.</param>
		/// <param name="addComa">Whether coma should be added in front of a field.</param>
		/// <param name="values"><see cref="DiplomacyOfferData"/> array to be serialized.</param>
		/// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
		public static void Serialize(StringBuilder text, string name, bool addComa, DiplomacyOfferData[] values)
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
				foreach (var dataItem in values)
				{
					if (dataItem != null)
					{
						if (first)
						{
							first = false;
						}
						else
						{
							text.Append(',');
						}
						Serialize(text, dataItem);
					}
				}
			}
			text.Append(']');
		}

		/// <summary>
		///   <para>Deserializes <see cref="DiplomacyOfferData"/> from specified JSON node.</para>
		/// </summary>
		/// <param name="data">Target <see cref="DiplomacyOfferData"/>.</param>
		/// <param name="node">JSON node.</param>
		/// <exception cref="ArgumentNullException"><paramref name="data"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException"><paramref name="node"/> does not represent JSON object.</exception>
		public static void DeserializeDiplomacyOfferData(DiplomacyOfferData data, JSONNode node)
		{
			((RemoteObjectData)data).Id = DeserializeInt(node["id"], 0);
			((RemoteObjectData)data).Version = DeserializeLong(node["version"], 0L);
			((RemoteObjectData)data).Removed = DeserializeBool(node["removed"], false);
			((NotificationData)data).CreateTime = DeserializeLong(node["createTime"], 0L);
			((NotificationData)data).Subject = DeserializeString(node["subject"], string.Empty);
			((NotificationData)data).Text = DeserializeString(node["text"], string.Empty);
			((NotificationData)data).TextArgs = DeserializeStringArray(node["textArgs"]);
			((NotificationData)data).SenderUserId = DeserializeInt(node["senderUserId"], 0);
			((NotificationData)data).RecipientUserId = DeserializeInt(node["recipientUserId"], 0);
			// The shared notification fields above use the same keys and defaults as in
			// DeserializeMessageInfoData. Only status, type and prevType are specific to offers.
			// Each enum is given the value cast from 0 as its default.
			data.Status = DeserializeEnum<OfferStatusId>(node["status"], (OfferStatusId)0);
			data.Type = DeserializeEnum<UserRelationTypeId>(node["type"], (UserRelationTypeId)0);
			data.PrevType = DeserializeEnum<UserRelationTypeId>(node["prevType"], (UserRelationTypeId)0);
		}

		/// <summary>
		///   <para>Deserializes <see cref="DiplomacyOfferData"/> from specified JSON node.</para>
		/// </summary>
		/// <param name="node">JSON node.</param>
		/// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException"><paramref name="node"/> does not represent JSON object.</exception>
		public static DiplomacyOfferData DeserializeDiplomacyOfferData(JSONNode node)
		{
			if (IsValidNode(node))
			{
				var result = new DiplomacyOfferData();
				DeserializeDiplomacyOfferData(result, node);
				return result;
			}
			return null;
		}

		/// <summary>
		///   <para>Deserializes array of <see cref="DiplomacyOfferData"/> from specified JSON node.</para>
		/// </summary>
		/// <param name="node">JSON node.</param>
		/// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException"><paramref name="node"/> is not a JSON array.</exception>
		/// <exception cref="ArgumentException">Array item does not represent JSON object.</exception>
		public static DiplomacyOfferData[] DeserializeDiplomacyOfferDataArray(JSONNode node)
		{
			if (IsValidNode(node))
			{
				var result = new DiplomacyOfferData[node.Count];
				for (int i = 0; i < result.Length; i++)
				{
					result[i] = DeserializeDiplomacyOfferData(node[i]);
				}
				return result;
			}
			return null;
		}

		#endregion

		#region BattleResultInfoData

		/// <summary>
		///   <para>Serializes specified <see cref="BattleResultInfoData"/> to JSON.</para>
		/// </summary>
		/// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
		/// <param name="data"><see cref="BattleResultInfoData"/> to be serialized.</param>
		/// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
		public static void Serialize(StringBuilder text, BattleResultInfoData data)
		{
			text.Append('{');
			Serialize(text, "id", false, ((RemoteObjectData)data).Id);
			Serialize(text, "version", true, ((RemoteObjectData)data).Version);
			Serialize(text, "removed", true, ((RemoteObjectData)data).Removed, false);
			Serialize(text, "createTime", true, ((NotificationData)data).CreateTime);
			Serialize(text, "subject", true, ((NotificationData)data).Subject, string.Empty);
			Serialize(text, "text", true, ((NotificationData)data).Text, string.Empty);
			Serialize(text, "textArgs", true, ((NotificationData)data).TextArgs);
			Serialize(text, "senderUserId", true, ((NotificationData)data).SenderUserId, 0);
			Serialize(text, "recipientUserId", true, ((NotificationData)data).RecipientUserId, 0);
			// position goes through its own overload and is read back by DeserializeTileId.
			Serialize(text, "position", true, data.Position);
			Serialize(text, "attackerUserId", true, data.AttackerUserId);
			Serialize(text, "attackerUserName", true, data.AttackerUserName, string.Empty);
			Serialize(text, "defenderUserId", true, data.DefenderUserId);
			Serialize(text, "defenderUserName", true, data.DefenderUserName, string.Empty);
			// result is a nested value written by its own overload and read back through
			// DeserializeBattleResult.
			Serialize(text, "result", true, data.Result);
			text.Append('}');
		}

		/// <summary>
		///   <para>Serializes specified <see cref="BattleResultInfoData"/> field to JSON.</para>
		/// </summary>
		/// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
		/// <param name="name">Field name.</param>
		/// <param name="addComa">Whether coma should be added in front of a field.</param>
		/// <param name="value"><see cref="BattleResultInfoData"/> to be serialized.</param>
		/// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
		public static void Serialize(StringBuilder text, string name, bool addComa, BattleResultInfoData value)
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
		///   <para>Serializes specified <see cref="BattleResultInfoData"/> array field to JSON.</para>
		/// </summary>
		/// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
		/// <param name="name">Field name.</param>
		/// <param name="addComa">Whether coma should be added in front of a field.</param>
		/// <param name="values"><see cref="BattleResultInfoData"/> array to be serialized.</param>
		/// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
		public static void Serialize(StringBuilder text, string name, bool addComa, BattleResultInfoData[] values)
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
				foreach (var dataItem in values)
				{
					if (dataItem != null)
					{
						if (first)
						{
							first = false;
						}
						else
						{
							text.Append(',');
						}
						Serialize(text, dataItem);
					}
				}
			}
			text.Append(']');
		}

		/// <summary>
		///   <para>Deserializes <see cref="BattleResultInfoData"/> from specified JSON node.</para>
		/// </summary>
		/// <param name="data">Target <see cref="BattleResultInfoData"/>.</param>
		/// <param name="node">JSON node.</param>
		/// <exception cref="ArgumentNullException"><paramref name="data"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException"><paramref name="node"/> does not represent JSON object.</exception>
		public static void DeserializeBattleResultInfoData(BattleResultInfoData data, JSONNode node)
		{
			((RemoteObjectData)data).Id = DeserializeInt(node["id"], 0);
			((RemoteObjectData)data).Version = DeserializeLong(node["version"], 0L);
			((RemoteObjectData)data).Removed = DeserializeBool(node["removed"], false);
			((NotificationData)data).CreateTime = DeserializeLong(node["createTime"], 0L);
			((NotificationData)data).Subject = DeserializeString(node["subject"], string.Empty);
			((NotificationData)data).Text = DeserializeString(node["text"], string.Empty);
			((NotificationData)data).TextArgs = DeserializeStringArray(node["textArgs"]);
			((NotificationData)data).SenderUserId = DeserializeInt(node["senderUserId"], 0);
			((NotificationData)data).RecipientUserId = DeserializeInt(node["recipientUserId"], 0);
			// The fields from here on belong to battle results. Both user names default to
			// string.Empty when written and when read.
			data.Position = DeserializeTileId(node["position"]);
			data.AttackerUserId = DeserializeInt(node["attackerUserId"], 0);
			data.AttackerUserName = DeserializeString(node["attackerUserName"], string.Empty);
			data.DefenderUserId = DeserializeInt(node["defenderUserId"], 0);
			data.DefenderUserName = DeserializeString(node["defenderUserName"], string.Empty);
			data.Result = DeserializeBattleResult(node["result"]);
		}

		/// <summary>
		///   <para>Deserializes <see cref="BattleResultInfoData"/> from specified JSON node.</para>
		/// </summary>
		/// <param name="node">JSON node.</param>
		/// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException"><paramref name="node"/> does not represent JSON object.</exception>
		public static BattleResultInfoData DeserializeBattleResultInfoData(JSONNode node)
		{
			if (IsValidNode(node))
			{
				var result = new BattleResultInfoData();
				DeserializeBattleResultInfoData(result, node);
				return result;
			}
			return null;
		}

		/// <summary>
		///   <para>Deserializes array of <see cref="BattleResultInfoData"/> from specified JSON node.</para>
		/// </summary>
		/// <param name="node">JSON node.</param>
		/// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException"><paramref name="node"/> is not a JSON array.</exception>
		/// <exception cref="ArgumentException">Array item does not represent JSON object.</exception>
		public static BattleResultInfoData[] DeserializeBattleResultInfoDataArray(JSONNode node)
		{
			if (IsValidNode(node))
			{
				var result = new BattleResultInfoData[node.Count];
				for (int i = 0; i < result.Length; i++)
				{
					result[i] = DeserializeBattleResultInfoData(node[i]);
				}
				return result;
			}
			return null;
		}

		#endregion

		#region TileRoadsConstructionData

		/// <summary>
		///   <para>Serializes specified <see cref="TileRoadsConstructionData"/> to JSON.</para>
		/// </summary>
		/// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
		/// <param name="data"><see cref="TileRoadsConstructionData"/> to be serialized.</param>
		/// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
		public static void Serialize(StringBuilder text, TileRoadsConstructionData data)
		{
			text.Append('{');
			Serialize(text, "id", false, ((RemoteObjectData)data).Id);
			Serialize(text, "version", true, ((RemoteObjectData)data).Version);
			Serialize(text, "removed", true, ((RemoteObjectData)data).Removed, false);
			// The task fields start here. Position, status, totalTime and timeLeft come from
			// TaskData and are shared with every task type below.
			Serialize(text, "position", true, ((TaskData)data).Position);
			// status is written as its TaskStatusId name and read back through
			// DeserializeEnum<TaskStatusId>, with the value cast from 0 as its default.
			Serialize(text, "status", true, ((TaskData)data).Status.ToString());
			// Both times pass 0 as the default here and in DeserializeTileRoadsConstructionData,
			// so the writer and the reader use the same default.
			Serialize(text, "totalTime", true, ((TaskData)data).TotalTime, 0);
			Serialize(text, "timeLeft", true, ((TaskData)data).TimeLeft, 0);
			Serialize(text, "level", true, data.Level);
			text.Append('}');
		}

		/// <summary>
		///   <para>Serializes specified <see cref="TileRoadsConstructionData"/> field to JSON.</para>
		/// </summary>
		/// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
		/// <param name="name">Field name.</param>
		/// <param name="addComa">Whether coma should be added in front of a field.</param>
		/// <param name="value"><see cref="TileRoadsConstructionData"/> to be serialized.</param>
		/// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
		public static void Serialize(StringBuilder text, string name, bool addComa, TileRoadsConstructionData value)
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
		///   <para>Serializes specified <see cref="TileRoadsConstructionData"/> array field to JSON.</para>
		/// </summary>
		/// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
		/// <param name="name">Field name.</param>
		/// <param name="addComa">Whether coma should be added in front of a field.</param>
		/// <param name="values"><see cref="TileRoadsConstructionData"/> array to be serialized.</param>
		/// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
		public static void Serialize(StringBuilder text, string name, bool addComa, TileRoadsConstructionData[] values)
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
				foreach (var dataItem in values)
				{
					if (dataItem != null)
					{
						if (first)
						{
							first = false;
						}
						else
						{
							text.Append(',');
						}
						Serialize(text, dataItem);
					}
				}
			}
			text.Append(']');
		}

		/// <summary>
		///   <para>Deserializes <see cref="TileRoadsConstructionData"/> from specified JSON node.</para>
		/// </summary>
		/// <param name="data">Target <see cref="TileRoadsConstructionData"/>.</param>
		/// <param name="node">JSON node.</param>
		/// <exception cref="ArgumentNullException"><paramref name="data"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException"><paramref name="node"/> does not represent JSON object.</exception>
		public static void DeserializeTileRoadsConstructionData(TileRoadsConstructionData data, JSONNode node)
		{
			((RemoteObjectData)data).Id = DeserializeInt(node["id"], 0);
			((RemoteObjectData)data).Version = DeserializeLong(node["version"], 0L);
			((RemoteObjectData)data).Removed = DeserializeBool(node["removed"], false);
			((TaskData)data).Position = DeserializeTileId(node["position"]);
			((TaskData)data).Status = DeserializeEnum<TaskStatusId>(node["status"], (TaskStatusId)0);
			((TaskData)data).TotalTime = DeserializeInt(node["totalTime"], 0);
			((TaskData)data).TimeLeft = DeserializeInt(node["timeLeft"], 0);
			// level is the only field specific to road construction. Its reader passes 0 as the
			// default.
			data.Level = DeserializeInt(node["level"], 0);
		}

		/// <summary>
		///   <para>Deserializes <see cref="TileRoadsConstructionData"/> from specified JSON node.</para>
		/// </summary>
		/// <param name="node">JSON node.</param>
		/// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException"><paramref name="node"/> does not represent JSON object.</exception>
		public static TileRoadsConstructionData DeserializeTileRoadsConstructionData(JSONNode node)
		{
			if (IsValidNode(node))
			{
				var result = new TileRoadsConstructionData();
				DeserializeTileRoadsConstructionData(result, node);
				return result;
			}
			return null;
		}

		/// <summary>
		///   <para>Deserializes array of <see cref="TileRoadsConstructionData"/> from specified JSON node.</para>
		/// </summary>
		/// <param name="node">JSON node.</param>
		/// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException"><paramref name="node"/> is not a JSON array.</exception>
		/// <exception cref="ArgumentException">Array item does not represent JSON object.</exception>
		public static TileRoadsConstructionData[] DeserializeTileRoadsConstructionDataArray(JSONNode node)
		{
			if (IsValidNode(node))
			{
				var result = new TileRoadsConstructionData[node.Count];
				for (int i = 0; i < result.Length; i++)
				{
					result[i] = DeserializeTileRoadsConstructionData(node[i]);
				}
				return result;
			}
			return null;
		}

        #endregion

        #region RealmStateInfo

        /// <summary>
        ///   <para>Serializes specified <see cref="RealmStateInfo"/> to JSON.</para>
        /// </summary>
        /// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
        /// <param name="data"><see cref="RealmStateInfo"/> to be serialized.</param>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
        public static void Serialize(StringBuilder text, RealmStateInfo data)
        {
            // RealmStateInfo has no id, version or removed block. It holds three fields, each
            // written by its own overload.
            text.Append('{');
				Serialize(text, "user", false, data.User);
				// tiles and buildings use the array overloads and are read back with
				// DeserializeTileInfoDataArray and DeserializeTileBuildingInfoDataArray.
				Serialize(text, "tiles", true, data.Tiles);
				Serialize(text, "buildings", true, data.Buildings);
                text.Append('}');
        }

        /// <summary>
        ///   <para>Serializes specified <see cref="RealmStateInfo"/> field to JSON.</para>
        /// </summary>
        /// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
        /// <param name="name">Field name.</param>
        /// <param name="addComa">Whether coma should be added in front of a field.</param>
        /// <param name="value"><see cref="RealmStateInfo"/> to be serialized.</param>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
        public static void Serialize(StringBuilder text, string name, bool addComa, RealmStateInfo value)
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
        ///   <para>Serializes specified <see cref="RealmStateInfo"/> array field to JSON.</para>
        /// </summary>
        /// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
        /// <param name="name">Field name.</param>
        /// <param name="addComa">Whether coma should be added in front of a field.</param>
        /// <param name="values"><see cref="RealmStateInfo"/> array to be serialized.</param>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
        public static void Serialize(StringBuilder text, string name, bool addComa, RealmStateInfo[] values)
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
                foreach (var dataItem in values)
                {
                    if (dataItem != null)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            text.Append(',');
                        }
                        Serialize(text, dataItem);
                    }
                }
            }
            text.Append(']');
        }

        /// <summary>
        ///   <para>Deserializes <see cref="RealmStateInfo"/> from specified JSON node.</para>
        /// </summary>
        /// <param name="data">Target <see cref="RealmStateInfo"/>.</param>
        /// <param name="node">JSON node.</param>
        /// <exception cref="ArgumentNullException"><paramref name="data"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="node"/> does not represent JSON object.</exception>
        public static void DeserializeRealmStateInfo(RealmStateInfo data, JSONNode node)
        {
            // DeserializeUserInfoData returns null for a rejected node, so User may be null after
            // this call.
            data.User = DeserializeUserInfoData(node["user"]);
            data.Tiles = DeserializeTileInfoDataArray(node["tiles"]);
            data.Buildings = DeserializeTileBuildingInfoDataArray(node["buildings"]);
        }

        /// <summary>
        ///   <para>Deserializes <see cref="RealmStateInfo"/> from specified JSON node.</para>
        /// </summary>
        /// <param name="node">JSON node.</param>
        /// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="node"/> does not represent JSON object.</exception>
        public static RealmStateInfo DeserializeRealmStateInfo(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var result = new RealmStateInfo();
                DeserializeRealmStateInfo(result, node);
                return result;
            }
            return null;
        }

        /// <summary>
        ///   <para>Deserializes array of <see cref="RealmStateInfo"/> from specified JSON node.</para>
        /// </summary>
        /// <param name="node">JSON node.</param>
        /// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="node"/> is not a JSON array.</exception>
        /// <exception cref="ArgumentException">Array item does not represent JSON object.</exception>
        public static RealmStateInfo[] DeserializeRealmStateInfoArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var result = new RealmStateInfo[node.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = DeserializeRealmStateInfo(node[i]);
                }
                return result;
            }
            return null;
        }

        #endregion

        #region RealmUpgradeData

        /// <summary>
        ///   <para>Serializes specified <see cref="RealmUpgradeData"/> to JSON.</para>
        /// </summary>
        /// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
        /// <param name="data"><see cref="RealmUpgradeData"/> to be serialized.</param>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
        public static void Serialize(StringBuilder text, RealmUpgradeData data)
        {
            // The base fields come in three layers: RemoteObjectData first, then TaskData, then
            // buildingId from TileBuildingTaskData. Only type and level belong to this class.
            text.Append('{');
				Serialize(text, "id", false, ((RemoteObjectData)data).Id);
				Serialize(text, "version", true, ((RemoteObjectData)data).Version);
				Serialize(text, "removed", true, ((RemoteObjectData)data).Removed, false);
				Serialize(text, "position", true, ((TaskData)data).Position);
				Serialize(text, "status", true, ((TaskData)data).Status.ToString());
				Serialize(text, "totalTime", true, ((TaskData)data).TotalTime, 0);
				Serialize(text, "timeLeft", true, ((TaskData)data).TimeLeft, 0);
				// buildingId is declared on TileBuildingTaskData and shared with the building and
				// unit tasks below. The reader passes 0 as its default.
				Serialize(text, "buildingId", true, ((TileBuildingTaskData)data).BuildingId);
				Serialize(text, "type", true, data.Type.ToString());
				Serialize(text, "level", true, data.Level);
                text.Append('}');
        }

        /// <summary>
        ///   <para>Serializes specified <see cref="RealmUpgradeData"/> field to JSON.</para>
        /// </summary>
        /// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
        /// <param name="name">Field name.</param>
        /// <param name="addComa">Whether coma should be added in front of a field.</param>
        /// <param name="value"><see cref="RealmUpgradeData"/> to be serialized.</param>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
        public static void Serialize(StringBuilder text, string name, bool addComa, RealmUpgradeData value)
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
        ///   <para>Serializes specified <see cref="RealmUpgradeData"/> array field to JSON.</para>
        /// </summary>
        /// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
        /// <param name="name">Field name.</param>
        /// <param name="addComa">Whether coma should be added in front of a field.</param>
        /// <param name="values"><see cref="RealmUpgradeData"/> array to be serialized.</param>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
        public static void Serialize(StringBuilder text, string name, bool addComa, RealmUpgradeData[] values)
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
                foreach (var dataItem in values)
                {
                    if (dataItem != null)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            text.Append(',');
                        }
                        Serialize(text, dataItem);
                    }
                }
            }
            text.Append(']');
        }

        /// <summary>
        ///   <para>Deserializes <see cref="RealmUpgradeData"/> from specified JSON node.</para>
        /// </summary>
        /// <param name="data">Target <see cref="RealmUpgradeData"/>.</param>
        /// <param name="node">JSON node.</param>
        /// <exception cref="ArgumentNullException"><paramref name="data"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="node"/> does not represent JSON object.</exception>
        public static void DeserializeRealmUpgradeData(RealmUpgradeData data, JSONNode node)
        {
            ((RemoteObjectData)data).Id = DeserializeInt(node["id"], 0);
            ((RemoteObjectData)data).Version = DeserializeLong(node["version"], 0L);
            ((RemoteObjectData)data).Removed = DeserializeBool(node["removed"], false);
            ((TaskData)data).Position = DeserializeTileId(node["position"]);
            ((TaskData)data).Status = DeserializeEnum<TaskStatusId>(node["status"], (TaskStatusId)0);
            ((TaskData)data).TotalTime = DeserializeInt(node["totalTime"], 0);
            ((TaskData)data).TimeLeft = DeserializeInt(node["timeLeft"], 0);
            ((TileBuildingTaskData)data).BuildingId = DeserializeInt(node["buildingId"], 0);
            // Here type is a RealmUpgradeId. The same key "type" holds a TileBuildingId in
            // building construction and a UnitTypeId in unit upgrades, so the key alone does not
            // tell a reader which enum to parse.
            data.Type = DeserializeEnum<RealmUpgradeId>(node["type"], (RealmUpgradeId)0);
            data.Level = DeserializeInt(node["level"], 0);
        }

        /// <summary>
        ///   <para>Deserializes <see cref="RealmUpgradeData"/> from specified JSON node.</para>
        /// </summary>
        /// <param name="node">JSON node.</param>
        /// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="node"/> does not represent JSON object.</exception>
        public static RealmUpgradeData DeserializeRealmUpgradeData(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var result = new RealmUpgradeData();
                DeserializeRealmUpgradeData(result, node);
                return result;
            }
            return null;
        }

        /// <summary>
        ///   <para>Deserializes array of <see cref="RealmUpgradeData"/> from specified JSON node.</para>
        /// </summary>
        /// <param name="node">JSON node.</param>
        /// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="node"/> is not a JSON array.</exception>
        /// <exception cref="ArgumentException">Array item does not represent JSON object.</exception>
        public static RealmUpgradeData[] DeserializeRealmUpgradeDataArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var result = new RealmUpgradeData[node.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = DeserializeRealmUpgradeData(node[i]);
                }
                return result;
            }
            return null;
        }

        #endregion

        #region TileBuildingConstructionData

        /// <summary>
        ///   <para>Serializes specified <see cref="TileBuildingConstructionData"/> to JSON.</para>
        /// </summary>
        /// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
        /// <param name="data"><see cref="TileBuildingConstructionData"/> to be serialized.</param>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
        public static void Serialize(StringBuilder text, TileBuildingConstructionData data)
        {
            text.Append('{');
				Serialize(text, "id", false, ((RemoteObjectData)data).Id);
				Serialize(text, "version", true, ((RemoteObjectData)data).Version);
				Serialize(text, "removed", true, ((RemoteObjectData)data).Removed, false);
				Serialize(text, "position", true, ((TaskData)data).Position);
				Serialize(text, "status", true, ((TaskData)data).Status.ToString());
				Serialize(text, "totalTime", true, ((TaskData)data).TotalTime, 0);
				Serialize(text, "timeLeft", true, ((TaskData)data).TimeLeft, 0);
				Serialize(text, "buildingId", true, ((TileBuildingTaskData)data).BuildingId);
				// level and type are written in the opposite order to RealmUpgradeData. Readers
				// look fields up by key, so the order does not affect deserialization.
				Serialize(text, "level", true, data.Level);
				Serialize(text, "type", true, data.Type.ToString());
                text.Append('}');
        }

        /// <summary>
        ///   <para>Serializes specified <see cref="TileBuildingConstructionData"/> field to JSON.</para>
        /// </summary>
        /// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
        /// <param name="name">Field name.</param>
        /// <param name="addComa">Whether coma should be added in front of a field.</param>
        /// <param name="value"><see cref="TileBuildingConstructionData"/> to be serialized.</param>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
        public static void Serialize(StringBuilder text, string name, bool addComa, TileBuildingConstructionData value)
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
        ///   <para>Serializes specified <see cref="TileBuildingConstructionData"/> array field to JSON.</para>
        /// </summary>
        /// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
        /// <param name="name">Field name.</param>
        /// <param name="addComa">Whether coma should be added in front of a field.</param>
        /// <param name="values"><see cref="TileBuildingConstructionData"/> array to be serialized.</param>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
        public static void Serialize(StringBuilder text, string name, bool addComa, TileBuildingConstructionData[] values)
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
                foreach (var dataItem in values)
                {
                    if (dataItem != null)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            text.Append(',');
                        }
                        Serialize(text, dataItem);
                    }
                }
            }
            text.Append(']');
        }

        /// <summary>
        ///   <para>Deserializes <see cref="TileBuildingConstructionData"/> from specified JSON node.</para>
        /// </summary>
        /// <param name="data">Target <see cref="TileBuildingConstructionData"/>.</param>
        /// <param name="node">JSON node.</param>
        /// <exception cref="ArgumentNullException"><paramref name="data"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="node"/> does not represent JSON object.</exception>
        public static void DeserializeTileBuildingConstructionData(TileBuildingConstructionData data, JSONNode node)
        {
            ((RemoteObjectData)data).Id = DeserializeInt(node["id"], 0);
            ((RemoteObjectData)data).Version = DeserializeLong(node["version"], 0L);
            ((RemoteObjectData)data).Removed = DeserializeBool(node["removed"], false);
            ((TaskData)data).Position = DeserializeTileId(node["position"]);
            ((TaskData)data).Status = DeserializeEnum<TaskStatusId>(node["status"], (TaskStatusId)0);
            ((TaskData)data).TotalTime = DeserializeInt(node["totalTime"], 0);
            ((TaskData)data).TimeLeft = DeserializeInt(node["timeLeft"], 0);
            ((TileBuildingTaskData)data).BuildingId = DeserializeInt(node["buildingId"], 0);
            data.Level = DeserializeInt(node["level"], 0);
            // type is passed the TileBuildingId value cast from 0 as its default.
            data.Type = DeserializeEnum<TileBuildingId>(node["type"], (TileBuildingId)0);
        }

        /// <summary>
        ///   <para>Deserializes <see cref="TileBuildingConstructionData"/> from specified JSON node.</para>
        /// </summary>
        /// <param name="node">JSON node.</param>
        /// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="node"/> does not represent JSON object.</exception>
        public static TileBuildingConstructionData DeserializeTileBuildingConstructionData(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var result = new TileBuildingConstructionData();
                DeserializeTileBuildingConstructionData(result, node);
                return result;
            }
            return null;
        }

        /// <summary>
        ///   <para>Deserializes array of <see cref="TileBuildingConstructionData"/> from specified JSON node.</para>
        /// </summary>
        /// <param name="node">JSON node.</param>
        /// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="node"/> is not a JSON array.</exception>
        /// <exception cref="ArgumentException">Array item does not represent JSON object.</exception>
        public static TileBuildingConstructionData[] DeserializeTileBuildingConstructionDataArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var result = new TileBuildingConstructionData[node.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = DeserializeTileBuildingConstructionData(node[i]);
                }
                return result;
            }
            return null;
        }

        #endregion

        #region UnitUpgradeData

        /// <summary>
        ///   <para>Serializes specified <see cref="UnitUpgradeData"/> to JSON.</para>
        /// </summary>
        /// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
        /// <param name="data"><see cref="UnitUpgradeData"/> to be serialized.</param>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
        public static void Serialize(StringBuilder text, UnitUpgradeData data)
        {
            text.Append('{');
				Serialize(text, "id", false, ((RemoteObjectData)data).Id);
				Serialize(text, "version", true, ((RemoteObjectData)data).Version);
				Serialize(text, "removed", true, ((RemoteObjectData)data).Removed, false);
				Serialize(text, "position", true, ((TaskData)data).Position);
				Serialize(text, "status", true, ((TaskData)data).Status.ToString());
				Serialize(text, "totalTime", true, ((TaskData)data).TotalTime, 0);
				Serialize(text, "timeLeft", true, ((TaskData)data).TimeLeft, 0);
				Serialize(text, "buildingId", true, ((TileBuildingTaskData)data).BuildingId);
				Serialize(text, "type", true, data.Type.ToString());
				Serialize(text, "level", true, data.Level);
                text.Append('}');
        }

        /// <summary>
        ///   <para>Serializes specified <see cref="UnitUpgradeData"/> field to JSON.</para>
        /// </summary>
        /// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
        /// <param name="name">Field name.</param>
        /// <param name="addComa">Whether coma should be added in front of a field.</param>
        /// <param name="value"><see cref="UnitUpgradeData"/> to be serialized.</param>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
        public static void Serialize(StringBuilder text, string name, bool addComa, UnitUpgradeData value)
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
        ///   <para>Serializes specified <see cref="UnitUpgradeData"/> array field to JSON.</para>
        /// </summary>
        /// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
        /// <param name="name">Field name.</param>
        /// <param name="addComa">Whether coma should be added in front of a field.</param>
        /// <param name="values"><see cref="UnitUpgradeData"/> array to be serialized.</param>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
        public static void Serialize(StringBuilder text, string name, bool addComa, UnitUpgradeData[] values)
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
                foreach (var dataItem in values)
                {
                    if (dataItem != null)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            text.Append(',');
                        }
                        Serialize(text, dataItem);
                    }
                }
            }
            text.Append(']');
        }

        /// <summary>
        ///   <para>Deserializes <see cref="UnitUpgradeData"/> from specified JSON node.</para>
        /// </summary>
        /// <param name="data">Target <see cref="UnitUpgradeData"/>.</param>
        /// <param name="node">JSON node.</param>
        /// <exception cref="ArgumentNullException"><paramref name="data"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="node"/> does not represent JSON object.</exception>
        public static void DeserializeUnitUpgradeData(UnitUpgradeData data, JSONNode node)
        {
            ((RemoteObjectData)data).Id = DeserializeInt(node["id"], 0);
            ((RemoteObjectData)data).Version = DeserializeLong(node["version"], 0L);
            ((RemoteObjectData)data).Removed = DeserializeBool(node["removed"], false);
            ((TaskData)data).Position = DeserializeTileId(node["position"]);
            ((TaskData)data).Status = DeserializeEnum<TaskStatusId>(node["status"], (TaskStatusId)0);
            ((TaskData)data).TotalTime = DeserializeInt(node["totalTime"], 0);
            ((TaskData)data).TimeLeft = DeserializeInt(node["timeLeft"], 0);
            ((TileBuildingTaskData)data).BuildingId = DeserializeInt(node["buildingId"], 0);
            // type is read as a UnitTypeId. The text must be a UnitTypeId name as produced by
            // ToString on the writing side.
            data.Type = DeserializeEnum<UnitTypeId>(node["type"], (UnitTypeId)0);
            data.Level = DeserializeInt(node["level"], 0);
        }

        /// <summary>
        ///   <para>Deserializes <see cref="UnitUpgradeData"/> from specified JSON node.</para>
        /// </summary>
        /// <param name="node">JSON node.</param>
        /// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="node"/> does not represent JSON object.</exception>
        public static UnitUpgradeData DeserializeUnitUpgradeData(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var result = new UnitUpgradeData();
                DeserializeUnitUpgradeData(result, node);
                return result;
            }
            return null;
        }

        /// <summary>
        ///   <para>Deserializes array of <see cref="UnitUpgradeData"/> from specified JSON node.</para>
        /// </summary>
        /// <param name="node">JSON node.</param>
        /// <exception cref="ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="node"/> is not a JSON array.</exception>
        /// <exception cref="ArgumentException">Array item does not represent JSON object.</exception>
        public static UnitUpgradeData[] DeserializeUnitUpgradeDataArray(JSONNode node)
        {
            if (IsValidNode(node))
            {
                var result = new UnitUpgradeData[node.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = DeserializeUnitUpgradeData(node[i]);
                }
                return result;
            }
            return null;
        }

        #endregion

        #region UnitSpawnData

        /// <summary>
        ///   <para>Serializes specified <see cref="UnitSpawnData"/> to JSON.</para>
        /// </summary>
        /// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
        /// <param name="data"><see cref="UnitSpawnData"/> to be serialized.</param>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
        public static void Serialize(StringBuilder text, UnitSpawnData data)
        {
            text.Append('{');
				Serialize(text, "id", false, ((RemoteObjectData)data).Id);
				Serialize(text, "version", true, ((RemoteObjectData)data).Version);
				Serialize(text, "removed", true, ((RemoteObjectData)data).Removed, false);
				Serialize(text, "position", true, ((TaskData)data).Position);
				Serialize(text, "status", true, ((TaskData)data).Status.ToString());
				Serialize(text, "totalTime", true, ((TaskData)data).TotalTime, 0);
				Serialize(text, "timeLeft", true, ((TaskData)data).TimeLeft, 0);
				Serialize(text, "buildingId", true, ((TileBuildingTaskData)data).BuildingId);
				// count is the only field in this file whose default is 1 rather than 0 or
				// string.Empty. Any reader for this key must pass the same default for the value
				// to round-trip.
				Serialize(text, "count", true, data.Count, 1);
				Serialize(text, "type", true, data.Type.ToString());
                text.Append('}');
        }

        /// <summary>
        ///   <para>Serializes specified <see cref="UnitSpawnData"/> field to JSON.</para>
        /// </summary>
        /// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
        /// <param name="name">Field name.</param>
        /// <param name="addComa">Whether coma should be added in front of a field.</param>
        /// <param name="value"><see cref="UnitSpawnData"/> to be serialized.</param>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
        public static void Serialize(StringBuilder text, string name, bool addComa, UnitSpawnData value)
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
        ///   <para>Serializes specified <see cref="UnitSpawnData"/> array field to JSON.</para>
        /// </summary>
        /// <param name="text"><see cref="StringBuilder"/> to which the data should be added.</param>
        /// <param name="name">Field name.</param>
        /// <param name="addComa">Whether coma should be added in front of a field.</param>
        /// <param name="values"><see cref="UnitSpawnData"/> array to be serialized.</param>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
        public static void Serialize(StringBuilder text, string name, bool addComa, UnitSpawnData[] values)
        {
            // A null array writes "name":[]. A non-null array whose items are all null writes the
            // same text.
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
                foreach (var dataItem in values)
                {
                    // Null spawn entries are skipped, so the written list can be shorter than the
                    // array passed in.
                    if (dataItem != null)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            text.Append(',');
                        }
                        Serialize(text, dataItem);
                    }
                }
            }
            text.Append(']');
        }

        #endregion
    }
}
