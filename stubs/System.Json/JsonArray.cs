// Stand-in for Silverlight's System.Json.JsonArray (the library is not to be had): an ordered
// list of values, written through Newtonsoft.Json.
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace System.Json
{
    public class JsonArray : JsonValue, IEnumerable<JsonValue>
    {
        private readonly List<JsonValue> list = new List<JsonValue>();

        public override JsonType JsonType
        {
            get { return JsonType.Array; }
        }

        public void Add(JsonValue item)
        {
            list.Add(item);
        }

        public IEnumerator<JsonValue> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override JToken ToToken()
        {
            var array = new JArray();
            foreach (var item in list)
            {
                array.Add(ToToken(item));
            }
            return array;
        }
    }
}
