// Stand-in for Silverlight's System.Json.JsonObject (the library is not to be had): named values,
// written through Newtonsoft.Json; a missing key reads as null.
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace System.Json
{
    public class JsonObject : JsonValue, IEnumerable<KeyValuePair<string, JsonValue>>
    {
        private readonly Dictionary<string, JsonValue> map = new Dictionary<string, JsonValue>();

        public override JsonType JsonType
        {
            get { return JsonType.Object; }
        }

        public override JsonValue this[string key]
        {
            get
            {
                JsonValue value;
                map.TryGetValue(key, out value);
                return value;
            }
        }

        public void Add(string key, JsonValue value)
        {
            map.Add(key, value);
        }

        public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator()
        {
            return map.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override JToken ToToken()
        {
            var obj = new JObject();
            foreach (var pair in map)
            {
                obj[pair.Key] = ToToken(pair.Value);
            }
            return obj;
        }
    }
}
