// Stands in for the SimpleJSON library: JSON.Parse and the JSONNode tree, written from the game's
// callers. ToString prints standard JSON (escaped strings, numbers as written) that Newtonsoft reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public static class JSON
    {
        /// <summary>
        /// Parses a JSON text into a node tree; throws a FormatException on malformed input.
        /// </summary>
        public static JSONNode Parse(string text)
        {
            return new JSONParser(text).ParseDocument();
        }
    }

    /// <summary>
    /// A JSON value. Reading a key that is absent (or reading a key of a value that is not an
    /// object) gives a null node, which compares equal to null and converts to a null string, so
    /// lookups can be chained and tested.
    /// </summary>
    public abstract class JSONNode
    {
        public virtual JSONNode this[string key]
        {
            get { return new JSONNull(); }
            set { }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public virtual IEnumerable<string> Keys
        {
            get { yield break; }
        }

        /// <summary>
        /// The text of a string or number, "true"/"false" for a bool; null for a null node.
        /// </summary>
        internal abstract string Value { get; }

        internal abstract void WriteTo(StringBuilder builder);

        internal virtual bool IsNull
        {
            get { return false; }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            WriteTo(builder);
            return builder.ToString();
        }

        public static implicit operator string(JSONNode node)
        {
            return IsNullNode(node) ? null : node.Value;
        }

        public static implicit operator JSONNode(string value)
        {
            return value == null ? (JSONNode)new JSONNull() : new JSONString(value);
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
            return !IsNullNode(node) && node.Value == value;
        }

        public static bool operator !=(JSONNode node, string value)
        {
            return !(node == value);
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        private static bool IsNullNode(JSONNode node)
        {
            return ReferenceEquals(node, null) || node.IsNull;
        }

        internal static void WriteString(StringBuilder builder, string value)
        {
            builder.Append('"');
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if (c < 0x20)
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }
            builder.Append('"');
        }
    }

    internal sealed class JSONObject : JSONNode
    {
        private readonly OrderedDictionary<string, JSONNode> _members = new OrderedDictionary<string, JSONNode>();

        public override JSONNode this[string key]
        {
            get
            {
                JSONNode node;
                return key != null && _members.TryGetValue(key, out node) ? node : new JSONNull();
            }
            set
            {
                _members[key] = value ?? new JSONNull();
            }
        }

        public override int Count
        {
            get { return _members.Count; }
        }

        public override IEnumerable<string> Keys
        {
            get { return new List<string>(_members.Keys); }
        }

        internal override string Value
        {
            get { return ""; }
        }

        internal override void WriteTo(StringBuilder builder)
        {
            builder.Append('{');
            bool first = true;
            foreach (KeyValuePair<string, JSONNode> member in _members)
            {
                if (!first)
                {
                    builder.Append(',');
                }
                first = false;
                WriteString(builder, member.Key);
                builder.Append(':');
                member.Value.WriteTo(builder);
            }
            builder.Append('}');
        }
    }

    internal sealed class JSONArray : JSONNode
    {
        private readonly List<JSONNode> _items = new List<JSONNode>();

        public override int Count
        {
            get { return _items.Count; }
        }

        internal void Add(JSONNode node)
        {
            _items.Add(node);
        }

        internal override string Value
        {
            get { return ""; }
        }

        internal override void WriteTo(StringBuilder builder)
        {
            builder.Append('[');
            for (int i = 0; i < _items.Count; i++)
            {
                if (i > 0)
                {
                    builder.Append(',');
                }
                _items[i].WriteTo(builder);
            }
            builder.Append(']');
        }
    }

    internal sealed class JSONString : JSONNode
    {
        private readonly string _value;

        public JSONString(string value)
        {
            _value = value;
        }

        internal override string Value
        {
            get { return _value; }
        }

        internal override void WriteTo(StringBuilder builder)
        {
            WriteString(builder, _value);
        }
    }

    /// <summary>
    /// Keeps the number as written, so it prints back exactly (no rounding through double).
    /// </summary>
    internal sealed class JSONNumber : JSONNode
    {
        private readonly string _text;

        public JSONNumber(string text)
        {
            _text = text;
        }

        internal override string Value
        {
            get { return _text; }
        }

        internal override void WriteTo(StringBuilder builder)
        {
            builder.Append(_text);
        }
    }

    internal sealed class JSONBool : JSONNode
    {
        private readonly bool _value;

        public JSONBool(bool value)
        {
            _value = value;
        }

        internal override string Value
        {
            get { return _value ? "true" : "false"; }
        }

        internal override void WriteTo(StringBuilder builder)
        {
            builder.Append(Value);
        }
    }

    internal sealed class JSONNull : JSONNode
    {
        internal override string Value
        {
            get { return null; }
        }

        internal override bool IsNull
        {
            get { return true; }
        }

        internal override void WriteTo(StringBuilder builder)
        {
            builder.Append("null");
        }
    }

    internal sealed class JSONParser
    {
        private readonly string _text;
        private int _position;

        public JSONParser(string text)
        {
            _text = text ?? "";
        }

        public JSONNode ParseDocument()
        {
            SkipWhitespace();
            JSONNode node = ParseValue();
            SkipWhitespace();
            if (_position < _text.Length)
            {
                throw Error("unexpected text after the value");
            }
            return node;
        }

        private JSONNode ParseValue()
        {
            if (_position >= _text.Length)
            {
                throw Error("unexpected end of text");
            }
            char c = _text[_position];
            switch (c)
            {
                case '{':
                    return ParseObject();
                case '[':
                    return ParseArray();
                case '"':
                    return new JSONString(ParseString());
                case 't':
                    Expect("true");
                    return new JSONBool(true);
                case 'f':
                    Expect("false");
                    return new JSONBool(false);
                case 'n':
                    Expect("null");
                    return new JSONNull();
                default:
                    if (c == '-' || (c >= '0' && c <= '9'))
                    {
                        return ParseNumber();
                    }
                    throw Error("unexpected character '" + c + "'");
            }
        }

        private JSONNode ParseObject()
        {
            JSONObject node = new JSONObject();
            _position++;
            SkipWhitespace();
            if (Peek() == '}')
            {
                _position++;
                return node;
            }
            while (true)
            {
                SkipWhitespace();
                if (Peek() != '"')
                {
                    throw Error("expected a quoted key");
                }
                string key = ParseString();
                SkipWhitespace();
                if (Peek() != ':')
                {
                    throw Error("expected ':'");
                }
                _position++;
                SkipWhitespace();
                node[key] = ParseValue();
                SkipWhitespace();
                char c = Peek();
                _position++;
                if (c == '}')
                {
                    return node;
                }
                if (c != ',')
                {
                    _position--;
                    throw Error("expected ',' or '}'");
                }
            }
        }

        private JSONNode ParseArray()
        {
            JSONArray node = new JSONArray();
            _position++;
            SkipWhitespace();
            if (Peek() == ']')
            {
                _position++;
                return node;
            }
            while (true)
            {
                SkipWhitespace();
                node.Add(ParseValue());
                SkipWhitespace();
                char c = Peek();
                _position++;
                if (c == ']')
                {
                    return node;
                }
                if (c != ',')
                {
                    _position--;
                    throw Error("expected ',' or ']'");
                }
            }
        }

        private string ParseString()
        {
            StringBuilder builder = new StringBuilder();
            _position++;
            while (true)
            {
                if (_position >= _text.Length)
                {
                    throw Error("unterminated string");
                }
                char c = _text[_position++];
                if (c == '"')
                {
                    return builder.ToString();
                }
                if (c != '\\')
                {
                    builder.Append(c);
                    continue;
                }
                if (_position >= _text.Length)
                {
                    throw Error("unterminated string");
                }
                char escaped = _text[_position++];
                switch (escaped)
                {
                    case '"': builder.Append('"'); break;
                    case '\\': builder.Append('\\'); break;
                    case '/': builder.Append('/'); break;
                    case 'b': builder.Append('\b'); break;
                    case 'f': builder.Append('\f'); break;
                    case 'n': builder.Append('\n'); break;
                    case 'r': builder.Append('\r'); break;
                    case 't': builder.Append('\t'); break;
                    case 'u':
                        int code;
                        if (_position + 4 > _text.Length
                            || !int.TryParse(_text.Substring(_position, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                        {
                            throw Error("bad \\u escape");
                        }
                        builder.Append((char)code);
                        _position += 4;
                        break;
                    default:
                        throw Error("bad escape '\\" + escaped + "'");
                }
            }
        }

        private JSONNode ParseNumber()
        {
            int start = _position;
            while (_position < _text.Length && "+-0123456789.eE".IndexOf(_text[_position]) >= 0)
            {
                _position++;
            }
            string number = _text.Substring(start, _position - start);
            double unused;
            if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out unused))
            {
                _position = start;
                throw Error("bad number '" + number + "'");
            }
            return new JSONNumber(number);
        }

        private void Expect(string word)
        {
            if (string.CompareOrdinal(_text, _position, word, 0, word.Length) != 0)
            {
                throw Error("expected '" + word + "'");
            }
            _position += word.Length;
        }

        private char Peek()
        {
            if (_position >= _text.Length)
            {
                throw Error("unexpected end of text");
            }
            return _text[_position];
        }

        private void SkipWhitespace()
        {
            while (_position < _text.Length && (char.IsWhiteSpace(_text[_position]) || _text[_position] == '\uFEFF'))
            {
                _position++;
            }
        }

        private FormatException Error(string message)
        {
            return new FormatException("JSON parse error at " + _position + ": " + message);
        }
    }
}
