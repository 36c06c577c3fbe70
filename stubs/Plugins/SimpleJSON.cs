// Stand-in for the SimpleJSON plugin: the called API over System.Text.Json.Nodes.
// JSON.Parse reads text with JsonNode.Parse and turns it into a tree of JSONNodes; ToString turns
// the tree back into JsonNodes and writes them with ToJsonString. A key or index that is not there
// reads as a placeholder node: its Value is "", its As* give 0 / false, AsArray / AsObject give an
// empty container, and it compares equal to null (as does a JSON null).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
    public static class JSON
    {
        private static readonly JsonDocumentOptions parseOptions = new JsonDocumentOptions
        {
            AllowTrailingCommas = true,
            CommentHandling = JsonCommentHandling.Skip
        };

        /// <summary>
        /// Returns null for empty text; malformed text throws System.Text.Json.JsonException.
        /// </summary>
        public static JSONNode Parse(string aJSON)
        {
            if (aJSON == null || aJSON.Trim().Length == 0)
            {
                return null;
            }
            JsonNode parsed = JsonNode.Parse(aJSON, null, parseOptions);
            return JSONNode.FromJsonNode(parsed);
        }
    }

    public abstract class JSONNode
    {
        // Quotes come out as \" and non-ASCII letters as they are, rather than as \u escapes.
        private static readonly JsonSerializerOptions writeOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        public virtual JSONNode this[int aIndex]
        {
            // Reading an index or key from a string, number, bool or null value gives a detached
            // JSONMissing here, which compares equal to null; SimpleJSON's base node returns null
            // itself.
            get { return new JSONMissing(); }
            set { }
        }

        public virtual JSONNode this[string aKey]
        {
            get { return new JSONMissing(); }
            set { }
        }

        public virtual string Value
        {
            get { return ""; }
            set { }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public virtual IEnumerable<JSONNode> Children
        {
            get { return new JSONNode[0]; }
        }

        public virtual void Add(string aKey, JSONNode aItem)
        {
        }

        public void Add(JSONNode aItem)
        {
            Add("", aItem);
        }

        public virtual int AsInt
        {
            get
            {
                int i;
                if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                {
                    return i;
                }
                // A number that is not a whole integer falls back to AsDouble cast to int, which
                // drops the fraction toward zero: "2.9" gives 2 and "-2.9" gives -2. SimpleJSON's
                // AsInt gives 0 for any text that int.TryParse rejects.
                return (int)AsDouble;
            }
        }

        public virtual float AsFloat
        {
            get
            {
                float f;
                if (float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                {
                    return f;
                }
                return 0f;
            }
        }

        public virtual double AsDouble
        {
            get
            {
                double d;
                if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                {
                    return d;
                }
                return 0.0;
            }
        }

        public virtual bool AsBool
        {
            get
            {
                bool b;
                if (bool.TryParse(Value, out b))
                {
                    return b;
                }
                // Text that bool.TryParse rejects is read as a number, so "0" and "" give false
                // and "1" gives true. SimpleJSON instead gives true for any non-empty text.
                return AsDouble != 0.0;
            }
        }

        public virtual JSONArray AsArray
        {
            get { return this as JSONArray; }
        }

        public virtual JSONClass AsObject
        {
            get { return this as JSONClass; }
        }

        /// <summary>
        /// The node as compact JSON text, which JSON.Parse reads back.
        /// </summary>
        public override string ToString()
        {
            JsonNode node = ToJsonNode();
            if (node == null)
            {
                return "null";
            }
            return node.ToJsonString(writeOptions);
        }

        internal abstract JsonNode ToJsonNode();

        internal virtual bool IsNullLike
        {
            get { return false; }
        }

        internal static JSONNode FromJsonNode(JsonNode node)
        {
            if (node == null)
            {
                return JSONData.CreateNull();
            }

            JsonObject obj = node as JsonObject;
            if (obj != null)
            {
                JSONClass result = new JSONClass();
                foreach (KeyValuePair<string, JsonNode> pair in obj)
                {
                    result[pair.Key] = FromJsonNode(pair.Value);
                }
                return result;
            }

            JsonArray array = node as JsonArray;
            if (array != null)
            {
                JSONArray result = new JSONArray();
                for (int i = 0; i < array.Count; i++)
                {
                    result.Add(FromJsonNode(array[i]));
                }
                return result;
            }

            JsonValueKind kind = node.GetValueKind();
            if (kind == JsonValueKind.String)
            {
                return new JSONData(node.GetValue<string>());
            }
            if (kind == JsonValueKind.True || kind == JsonValueKind.False)
            {
                return new JSONData(kind == JsonValueKind.True);
            }
            if (kind == JsonValueKind.Number)
            {
                return JSONData.CreateNumber(node.ToJsonString());
            }
            return JSONData.CreateNull();
        }

        private static bool IsNull(object o)
        {
            if (ReferenceEquals(o, null))
            {
                return true;
            }
            JSONNode node = o as JSONNode;
            return !ReferenceEquals(node, null) && node.IsNullLike;
        }

        public static implicit operator JSONNode(string s)
        {
            return new JSONData(s);
        }

        public static implicit operator string(JSONNode d)
        {
            if (IsNull(d))
            {
                return null;
            }
            return d.Value;
        }

        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return false;
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        private readonly List<JSONNode> items = new List<JSONNode>();

        public override JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= items.Count)
                {
                    return new JSONMissing();
                }
                return items[aIndex];
            }
            set
            {
                if (aIndex >= 0 && aIndex < items.Count)
                {
                    items[aIndex] = OrNull(value);
                }
                else
                {
                    items.Add(OrNull(value));
                }
            }
        }

        public override JSONNode this[string aKey]
        {
            get { return new JSONMissing(); }
            set { items.Add(OrNull(value)); }
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override IEnumerable<JSONNode> Children
        {
            get { return items; }
        }

        public override void Add(string aKey, JSONNode aItem)
        {
            items.Add(OrNull(aItem));
        }

        public IEnumerator<JSONNode> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        internal override JsonNode ToJsonNode()
        {
            JsonArray array = new JsonArray();
            for (int i = 0; i < items.Count; i++)
            {
                array.Add(items[i].ToJsonNode());
            }
            return array;
        }

        internal static JSONNode OrNull(JSONNode node)
        {
            if (ReferenceEquals(node, null) || node is JSONMissing)
            {
                return JSONData.CreateNull();
            }
            return node;
        }
    }

    public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
    {
        private readonly OrderedDictionary<string, JSONNode> members = new OrderedDictionary<string, JSONNode>();

        public override JSONNode this[string aKey]
        {
            get
            {
                JSONNode node;
                if (aKey != null && members.TryGetValue(aKey, out node))
                {
                    return node;
                }
                // The fresh JSONMissing is not tied to this object, so assigning through it, as in
                // obj["a"]["b"] = x with "a" absent, changes nothing here. SimpleJSON's lazy
                // creator would add "a" to the parent.
                return new JSONMissing();
            }
            set
            {
                Add(aKey, value);
            }
        }

        public override JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= members.Count)
                {
                    return new JSONMissing();
                }
                return members.GetAt(aIndex).Value;
            }
            set
            {
                if (aIndex >= 0 && aIndex < members.Count)
                {
                    members.SetAt(aIndex, JSONArray.OrNull(value));
                }
                else
                {
                    Add("", value);
                }
            }
        }

        public override int Count
        {
            get { return members.Count; }
        }

        public override IEnumerable<JSONNode> Children
        {
            get { return members.Values; }
        }

        public IEnumerable<string> Keys
        {
            get { return members.Keys; }
        }

        /// <summary>
        /// Replaces the value of an existing key; an empty key adds under a fresh unique key.
        /// </summary>
        public override void Add(string aKey, JSONNode aItem)
        {
            if (string.IsNullOrEmpty(aKey))
            {
                aKey = Guid.NewGuid().ToString();
            }
            members[aKey] = JSONArray.OrNull(aItem);
        }

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            return members.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return members.GetEnumerator();
        }

        internal override JsonNode ToJsonNode()
        {
            JsonObject obj = new JsonObject();
            foreach (KeyValuePair<string, JSONNode> pair in members)
            {
                obj[pair.Key] = pair.Value.ToJsonNode();
            }
            return obj;
        }
    }

    public class JSONData : JSONNode
    {
        private enum Kind
        {
            String,
            Number,
            Bool,
            Null
        }

        private string data;
        private Kind kind;

        public JSONData(string aData)
        {
            data = aData;
            kind = aData == null ? Kind.Null : Kind.String;
        }

        public JSONData(float aData)
        {
            SetNumber(aData.ToString("R", CultureInfo.InvariantCulture), float.IsFinite(aData));
        }

        public JSONData(double aData)
        {
            SetNumber(aData.ToString("R", CultureInfo.InvariantCulture), double.IsFinite(aData));
        }

        public JSONData(int aData)
        {
            SetNumber(aData.ToString(CultureInfo.InvariantCulture), true);
        }

        public JSONData(bool aData)
        {
            data = aData ? "true" : "false";
            kind = Kind.Bool;
        }

        private JSONData()
        {
        }

        internal static JSONData CreateNumber(string text)
        {
            JSONData result = new JSONData();
            result.SetNumber(text, true);
            return result;
        }

        internal static JSONData CreateNull()
        {
            JSONData result = new JSONData();
            result.kind = Kind.Null;
            return result;
        }

        // NaN and infinities are not JSON numbers, so they are kept as strings that AsFloat reads.
        private void SetNumber(string text, bool finite)
        {
            data = text;
            kind = finite ? Kind.Number : Kind.String;
        }

        public override string Value
        {
            get { return kind == Kind.Null ? "" : data; }
            set
            {
                data = value;
                kind = value == null ? Kind.Null : Kind.String;
            }
        }

        internal override bool IsNullLike
        {
            get { return kind == Kind.Null; }
        }

        internal override JsonNode ToJsonNode()
        {
            if (kind == Kind.Null)
            {
                return null;
            }
            if (kind == Kind.Bool)
            {
                return JsonValue.Create(data == "true");
            }
            if (kind == Kind.Number)
            {
                return JsonNode.Parse(data);
            }
            return JsonValue.Create(data);
        }
    }

    /// <summary>
    /// What an absent key or index reads as. It is attached to nothing: assigning through it does
    /// not add to the node it came from.
    /// </summary>
    internal sealed class JSONMissing : JSONNode
    {
        public override JSONArray AsArray
        {
            get { return new JSONArray(); }
        }

        public override JSONClass AsObject
        {
            get { return new JSONClass(); }
        }

        internal override bool IsNullLike
        {
            get { return true; }
        }

        internal override JsonNode ToJsonNode()
        {
            return null;
        }
    }
}
