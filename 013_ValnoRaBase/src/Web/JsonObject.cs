namespace ValnoRa.Base.Web
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	/// <summary>
	/// A parsed JSON value: an object (Dictionary), an array (Array) or a scalar (String, and
	/// Integer when the text is a whole number).
	/// </summary>
	public class JsonObject
	{
		public JsonObject[] Array { get; private set; }

		public IDictionary<string, JsonObject> Dictionary { get; private set; }

		public long Integer { get; private set; }

		public bool IsDictionary
		{
			get { return this.Dictionary != null; }
		}

		public string String { get; private set; }

		public static JsonObject CreateFromString(string json)
		{
			// Dates stay as the text the service sent.
			using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
			{
				return Create(JToken.ReadFrom(reader));
			}
		}

		private static JsonObject Create(JToken token)
		{
			var result = new JsonObject();
			if (token is JObject)
			{
				result.Dictionary = ((JObject)token).Properties().ToDictionary(p => p.Name, p => Create(p.Value));
			}
			else if (token is JArray)
			{
				result.Array = token.Select(Create).ToArray();
			}
			else
			{
				var value = ((JValue)token).Value;
				result.String = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
				long integer;
				// Some services send numbers as strings.
				if (long.TryParse(result.String, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer))
				{
					result.Integer = integer;
				}
			}

			return result;
		}
	}
}
