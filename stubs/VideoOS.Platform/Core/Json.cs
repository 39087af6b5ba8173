// Stand-in for the host SDK's JsonHandling: a JSON element tree read and written for real,
// handing the parsing and writing on to Newtonsoft.Json.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VideoOS.Platform.JsonHandling
{
    public enum TokenType { JBLOCK, JARRAY, JSTRING, JNUMBER, JBOOLEAN, JNULL }

    public partial interface IElement
    {
        string Key { get; set; }
    }

    public partial class StringElement : IElement
    {
        public StringElement(string key, string value) { Key = key; Value = value; }
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public partial class IntElement : IElement
    {
        public IntElement(string key, long value) { Key = key; Value = value; }
        public string Key { get; set; }
        public long Value { get; set; }
    }

    public partial class DoubleElement : IElement
    {
        public DoubleElement(string key, double value) { Key = key; Value = value; }
        public string Key { get; set; }
        public double Value { get; set; }
    }

    public partial class BooleanElement : IElement
    {
        public BooleanElement(string key, bool value) { Key = key; Value = value; }
        public string Key { get; set; }
        public bool Value { get; set; }
    }

    public partial class NullElement : IElement
    {
        public NullElement(string key) { Key = key; }
        public string Key { get; set; }
    }

    public partial class ElementList : IElement
    {
        public ElementList(string key, TokenType type) { Key = key; Type = type; }
        public string Key { get; set; }
        public TokenType Type { get; }
        public List<IElement> Elements { get; } = new List<IElement>();

        public void AddElement(IElement element) => Elements.Add(element);

        public IElement Element(string key) => Elements.Find(e => e.Key == key);

        /// <summary>A string value, or the text of a number or boolean; empty when absent, as a stored item reads back.</summary>
        public string GetStringElementValue(string key)
        {
            switch (Element(key))
            {
                case StringElement s: return s.Value;
                case IntElement i: return i.Value.ToString();
                case DoubleElement d: return d.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                case BooleanElement b: return b.Value.ToString();
                default: return "";
            }
        }

        /// <summary>A number, or a string holding one; 0 when absent or not a number.</summary>
        public int GetIntElementValue(string key)
        {
            switch (Element(key))
            {
                case IntElement i: return (int)i.Value;
                case DoubleElement d: return (int)d.Value;
                case StringElement s: return int.TryParse(s.Value, out var v) ? v : 0;
                default: return 0;
            }
        }

        public void ToJson(JsonBuilder builder) => builder.SetRoot(ToToken(this));

        internal static JToken ToToken(IElement e)
        {
            switch (e)
            {
                case ElementList l when l.Type == TokenType.JARRAY:
                    var a = new JArray();
                    foreach (var c in l.Elements) a.Add(ToToken(c));
                    return a;
                case ElementList l:
                    var o = new JObject();
                    foreach (var c in l.Elements) o[c.Key ?? ""] = ToToken(c);
                    return o;
                case StringElement s: return new JValue(s.Value);
                case IntElement i: return new JValue(i.Value);
                case DoubleElement d: return new JValue(d.Value);
                case BooleanElement b: return new JValue(b.Value);
                default: return JValue.CreateNull();
            }
        }

        internal static IElement FromToken(string key, JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.Object:
                    var o = new ElementList(key, TokenType.JBLOCK);
                    foreach (var p in ((JObject)t).Properties()) o.AddElement(FromToken(p.Name, p.Value));
                    return o;
                case JTokenType.Array:
                    var a = new ElementList(key, TokenType.JARRAY);
                    foreach (var c in (JArray)t) a.AddElement(FromToken("", c));
                    return a;
                case JTokenType.Integer: return new IntElement(key, t.Value<long>());
                case JTokenType.Float: return new DoubleElement(key, t.Value<double>());
                case JTokenType.Boolean: return new BooleanElement(key, t.Value<bool>());
                case JTokenType.Null: return new NullElement(key);
                default: return new StringElement(key, t.ToString());
            }
        }
    }

    public partial class JsonReader
    {
        private readonly string _json;
        public JsonReader(string json) { _json = json; }

        /// <summary>The root object or array; throws on text that is not JSON.</summary>
        public ElementList Parse()
        {
            var reader = new JsonTextReader(new System.IO.StringReader(_json)) { DateParseHandling = DateParseHandling.None };
            return ElementList.FromToken("", JToken.ReadFrom(reader)) as ElementList;
        }
    }

    public partial class JsonBuilder
    {
        private JToken _root = new JObject();
        private readonly bool _indent;

        public JsonBuilder() : this(false) { }
        public JsonBuilder(bool indent) { _indent = indent; }

        internal void SetRoot(JToken root) { _root = root; }

        public void AppendKeyString(string key, string value) => ((JObject)_root)[key] = value;

        public void AppendKeyStringEscaped(string key, string value) => ((JObject)_root)[key] = value;

        public string ToJson() => _root.ToString(_indent ? Formatting.Indented : Formatting.None);

        public override string ToString() => ToJson();
    }
}
