// Stand-in for MiniJSON (namespace MiniJSON): Json.Serialize / Json.Deserialize between JSON text
// and Dictionary<string, object>, List<object>, long, double, bool, string and null. Newtonsoft.Json
// does the parsing and printing. BestHTTP.JSON's stand-in uses it as well.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>Objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;,
		/// whole numbers long, other numbers double. Text that is not JSON gives null.</summary>
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
				{
					reader.DateParseHandling = DateParseHandling.None;
					reader.FloatParseHandling = FloatParseHandling.Double;
					JToken token = JToken.ReadFrom(reader);
					return ToPlain(token);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		/// <summary>Dictionaries become objects (keys as text), other collections arrays, enums
		/// their number; anything else that is not a number, bool or string its ToString().</summary>
		public static string Serialize(object obj)
		{
			return ToToken(obj).ToString(Formatting.None);
		}

		static object ToPlain(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					Dictionary<string, object> dictionary = new Dictionary<string, object>();
					foreach (JProperty property in ((JObject)token).Properties())
					{
						dictionary[property.Name] = ToPlain(property.Value);
					}
					return dictionary;
				case JTokenType.Array:
					List<object> list = new List<object>();
					foreach (JToken item in (JArray)token)
					{
						list.Add(ToPlain(item));
					}
					return list;
				case JTokenType.Integer:
					object value = ((JValue)token).Value;
					return value is long ? value : (object)Convert.ToDouble(value, CultureInfo.InvariantCulture);
				case JTokenType.Float:
					return Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
				case JTokenType.Boolean:
					return (bool)token;
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return token.ToString();
			}
		}

		static JToken ToToken(object obj)
		{
			if (obj == null)
			{
				return JValue.CreateNull();
			}
			if (obj is string || obj is bool)
			{
				return new JValue(obj);
			}
			if (obj is Enum)
			{
				return new JValue(Convert.ToInt64(obj, CultureInfo.InvariantCulture));
			}
			if (obj.GetType().IsPrimitive || obj is decimal)
			{
				return obj is char ? new JValue(obj.ToString()) : new JValue(obj);
			}
			IDictionary dictionary = obj as IDictionary;
			if (dictionary != null)
			{
				JObject result = new JObject();
				foreach (DictionaryEntry entry in dictionary)
				{
					result[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = ToToken(entry.Value);
				}
				return result;
			}
			IEnumerable enumerable = obj as IEnumerable;
			if (enumerable != null)
			{
				JArray result = new JArray();
				foreach (object item in enumerable)
				{
					result.Add(ToToken(item));
				}
				return result;
			}
			return new JValue(Convert.ToString(obj, CultureInfo.InvariantCulture));
		}
	}
}

// src imports this namespace without using anything from it.
namespace MiniJSON.NextGen
{
	public static class NextGenNamespace
	{
	}
}
