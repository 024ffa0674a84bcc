// Stands in for the SimpleJSON library: JSON.Parse and JSONNode, handed on to Newtonsoft.Json's
// JToken. ToString prints the node as JSON, which JsonUtility reads back.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        /// <summary>
        /// Parses a JSON text; strings stay strings (no dates are read into them).
        /// </summary>
        public static JSONNode Parse(string text)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
            {
                return new JSONNode(JToken.Load(reader));
            }
        }
    }

    /// <summary>
    /// A JSON value. Reading a key that is absent (or a key of a value that is not an object) gives
    /// a node that compares equal to null and converts to a null string, so lookups can be chained
    /// and tested.
    /// </summary>
#pragma warning disable 660, 661 // == compares a node with a string; nodes keep reference identity
    public class JSONNode
    {
        private readonly JToken _token;

        internal JSONNode(JToken token)
        {
            _token = token;
        }

        public JSONNode this[string key]
        {
            get
            {
                JObject jsonObject = _token as JObject;
                return new JSONNode(jsonObject == null ? null : jsonObject[key]);
            }
            set
            {
                ((JObject)_token)[key] = value._token;
            }
        }

        public int Count
        {
            get { return ((JObject)_token).Count; }
        }

        public IEnumerable<string> Keys
        {
            get { return ((JObject)_token).Properties().Select(property => property.Name); }
        }

        public override string ToString()
        {
            return _token.ToString(Formatting.None);
        }

        public static implicit operator string(JSONNode node)
        {
            return IsNullNode(node) ? null : (string)node._token;
        }

        public static implicit operator JSONNode(string value)
        {
            return new JSONNode(new JValue(value));
        }

        /// <summary>
        /// Against null: true for a missing or null node. Against a string: compares the node's text.
        /// </summary>
        public static bool operator ==(JSONNode node, string value)
        {
            if (value == null)
            {
                return IsNullNode(node);
            }
            return !IsNullNode(node) && (string)node._token == value;
        }

        public static bool operator !=(JSONNode node, string value)
        {
            return !(node == value);
        }

        private static bool IsNullNode(JSONNode node)
        {
            return ReferenceEquals(node, null) || node._token == null || node._token.Type == JTokenType.Null;
        }
    }
#pragma warning restore 660, 661
}
