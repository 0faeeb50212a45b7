// Plain stand-in for the SimpleJSON library (not SimpleJSON itself): only the members the game's code calls.
// Parsing and writing are done by Newtonsoft.Json.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    // A parsed JSON value. A missing key reads as null; the Value of a literal is its text
    // ("null" for JSON null); objects and arrays have an empty Value.
    public abstract class JSONNode
    {
        public virtual JSONNode this[string key]
        {
            get { return null; }
            set { }
        }

        // On an object: the i-th value.
        public virtual JSONNode this[int index]
        {
            get { return null; }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public virtual string Value
        {
            get { return string.Empty; }
        }

        public int AsInt
        {
            get
            {
                int result;
                return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
            }
        }

        // Throws JsonReaderException on malformed text.
        public static JSONNode Parse(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Decimal;
                return FromToken(JToken.ReadFrom(reader));
            }
        }

        public override string ToString()
        {
            return ToToken().ToString(Formatting.None);
        }

        internal abstract JToken ToToken();

        private static JSONNode FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var obj = new JSONClass();
                    foreach (var property in (JObject)token)
                    {
                        obj[property.Key] = FromToken(property.Value);
                    }
                    return obj;
                case JTokenType.Array:
                    var array = new JSONArray();
                    foreach (var item in (JArray)token)
                    {
                        array.Items.Add(FromToken(item));
                    }
                    return array;
                case JTokenType.String:
                    return new JSONData((string)token);
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return new JSONData("null", true);
                default:
                    // Numbers and booleans keep their JSON text.
                    return new JSONData(token.ToString(Formatting.None), true);
            }
        }
    }

    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            return JSONNode.Parse(text);
        }
    }

    public class JSONClass : JSONNode
    {
        private readonly List<KeyValuePair<string, JSONNode>> _items = new List<KeyValuePair<string, JSONNode>>();

        public override JSONNode this[string key]
        {
            get
            {
                int index = IndexOf(key);
                // A missing key gives a real null here. SimpleJSON returns a lazy creator that
                // only compares equal to null, so reading .Value or AsInt on a missing key works
                // there but throws NullReferenceException here.
                return index < 0 ? null : _items[index].Value;
            }
            set
            {
                int index = IndexOf(key);
                if (index < 0)
                {
                    _items.Add(new KeyValuePair<string, JSONNode>(key, value));
                }
                else
                {
                    _items[index] = new KeyValuePair<string, JSONNode>(key, value);
                }
            }
        }

        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < _items.Count ? _items[index].Value : null; }
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        internal override JToken ToToken()
        {
            var obj = new JObject();
            foreach (var item in _items)
            {
                obj[item.Key] = item.Value == null ? JValue.CreateNull() : item.Value.ToToken();
            }
            return obj;
        }

        private int IndexOf(string key)
        {
            for (int i = 0; i < _items.Count; ++i)
            {
                if (_items[i].Key == key)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    // Made by Parse for JSON arrays.
    internal sealed class JSONArray : JSONNode
    {
        internal readonly List<JSONNode> Items = new List<JSONNode>();

        public override JSONNode this[int index]
        {
            // An index out of range gives a real null here. SimpleJSON's JSONArray returns a lazy
            // creator that compares equal to null but can still be read.
            get { return index >= 0 && index < Items.Count ? Items[index] : null; }
        }

        public override int Count
        {
            get { return Items.Count; }
        }

        internal override JToken ToToken()
        {
            var array = new JArray();
            foreach (var item in Items)
            {
                array.Add(item.ToToken());
            }
            return array;
        }
    }

    public class JSONData : JSONNode
    {
        private readonly string _value;
        private readonly bool _isLiteral;

        public JSONData(int value)
            : this(value.ToString(CultureInfo.InvariantCulture), true)
        {
        }

        internal JSONData(string value, bool isLiteral = false)
        {
            _value = value;
            _isLiteral = isLiteral;
        }

        public override string Value
        {
            get { return _value; }
        }

        internal override JToken ToToken()
        {
            return _isLiteral ? JToken.Parse(_value) : new JValue(_value);
        }
    }
}
