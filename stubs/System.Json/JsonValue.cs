// Stand-in for Silverlight's System.Json.JsonValue (the library is not to be had), with the
// members the callers use: Parse and ToString hand the text on to Newtonsoft.Json. A JSON null
// and a missing key both give a null JsonValue.
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace System.Json
{
    public abstract class JsonValue
    {
        public abstract JsonType JsonType { get; }

        public virtual JsonValue this[string key]
        {
            get { throw new InvalidOperationException("Not a JSON object."); }
        }

        public static JsonValue Parse(string jsonString)
        {
            using (var reader = new JsonTextReader(new StringReader(jsonString)) { DateParseHandling = DateParseHandling.None })
            {
                return FromToken(JToken.ReadFrom(reader));
            }
        }

        public override string ToString()
        {
            return ToToken().ToString(Formatting.None);
        }

        internal abstract JToken ToToken();

        internal static JToken ToToken(JsonValue value)
        {
            return value == null ? JValue.CreateNull() : value.ToToken();
        }

        private static JsonValue FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var obj = new JsonObject();
                    foreach (var p in (JObject)token)
                    {
                        obj.Add(p.Key, FromToken(p.Value));
                    }
                    return obj;
                case JTokenType.Array:
                    var array = new JsonArray();
                    foreach (var item in token)
                    {
                        array.Add(FromToken(item));
                    }
                    return array;
                case JTokenType.Integer:
                case JTokenType.Float:
                    return new JsonPrimitive(((JValue)token).Value, JsonType.Number);
                case JTokenType.Boolean:
                    return new JsonPrimitive(((JValue)token).Value, JsonType.Boolean);
                case JTokenType.Null:
                    return null;
                default:
                    return new JsonPrimitive((string)token);
            }
        }

        public static implicit operator JsonValue(string value)
        {
            return new JsonPrimitive(value);
        }

        public static explicit operator string(JsonValue value)
        {
            return value == null ? null : Convert.ToString(((JsonPrimitive)value).Value, CultureInfo.InvariantCulture);
        }
    }
}
