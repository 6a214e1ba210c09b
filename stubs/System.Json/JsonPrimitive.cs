// Stand-in for Silverlight's System.Json.JsonPrimitive (the library is not to be had): a string,
// number or boolean, with the constructors the callers use.
using Newtonsoft.Json.Linq;

namespace System.Json
{
    public class JsonPrimitive : JsonValue
    {
        private readonly JsonType jsonType;

        public JsonPrimitive(string value) : this(value, JsonType.String)
        {
        }

        public JsonPrimitive(int value) : this(value, JsonType.Number)
        {
        }

        internal JsonPrimitive(object value, JsonType jsonType)
        {
            Value = value;
            this.jsonType = jsonType;
        }

        public object Value { get; private set; }

        public override JsonType JsonType
        {
            get { return jsonType; }
        }

        internal override JToken ToToken()
        {
            return new JValue(Value);
        }
    }
}
