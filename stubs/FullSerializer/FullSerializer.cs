// Stand-in for FullSerializer (namespace FullSerializer): fsSerializer, fsData, fsResult,
// fsJsonParser, fsJsonPrinter, the fsObject attribute and fsObjectProcessor. JSON text and trees
// are Newtonsoft.Json's. A value whose type differs from the slot's declared type is written as
// {"$type": name, "$content": value}, so object values (ints, enums, DateTime, TimeSpan, lists,
// dictionaries, nested SaveDicts) come back as the same types. The processor named by [fsObject]
// runs around (de)serialization; [OnSerializing]/[OnDeserialized] methods are not called.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FullSerializer
{
	/// <summary>A parsed or serialized JSON tree.</summary>
	public sealed class fsData
	{
		/// <summary>
		/// Here the tree exposes only ToString. FullSerializer's fsData also offers type checks and
		/// accessors (IsNull, IsDictionary, AsDictionary and the like), which callers cannot use
		/// with this one.
		/// </summary>
		internal readonly JToken token;
		internal readonly string parseError;

		internal fsData(JToken token, string parseError = null)
		{
			this.token = token;
			this.parseError = parseError;
		}

		public override string ToString()
		{
			return fsJsonPrinter.CompressedJson(this);
		}
	}

	public struct fsResult
	{
		readonly bool failed;
		readonly List<string> messages;

		fsResult(bool failed, string message)
		{
			this.failed = failed;
			messages = message == null ? null : new List<string> { message };
		}

		internal static fsResult Success { get { return new fsResult(false, null); } }
		internal static fsResult Fail(string message) { return new fsResult(true, message); }

		public bool Succeeded { get { return !failed; } }
		public bool Failed { get { return failed; } }
		// This stand-in reports problems as failures only.
		public bool HasWarnings { get { return false; } }

		public string FormattedMessages
		{
			get { return messages == null ? string.Empty : string.Join(",\n", messages); }
		}

		/// <summary>Throws when the operation failed or has warnings.</summary>
		public fsResult AssertSuccessWithoutWarnings()
		{
			if (Failed || HasWarnings)
			{
				throw new Exception(FormattedMessages);
			}
			return this;
		}
	}

	public static class fsJsonParser
	{
		/// <summary>Parses JSON text; text that is not JSON gives data that fails to deserialize.</summary>
		public static fsData Parse(string input)
		{
			// Bad or null text never throws here: the message is kept in the data and surfaces as
			// a failed fsResult from TryDeserialize. FullSerializer's one-argument Parse throws on
			// invalid JSON.
			try
			{
				using (JsonTextReader reader = new JsonTextReader(new StringReader(input ?? string.Empty)))
				{
					reader.DateParseHandling = DateParseHandling.None;
					reader.FloatParseHandling = FloatParseHandling.Double;
					JToken token = JToken.ReadFrom(reader);
					return new fsData(token);
				}
			}
			catch (Exception e)
			{
				return new fsData(null, "JSON parse error: " + e.Message);
			}
		}
	}

	public static class fsJsonPrinter
	{
		public static string CompressedJson(fsData data)
		{
			if (data == null || data.token == null)
			{
				return "null";
			}
			return data.token.ToString(Formatting.None);
		}
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
	public sealed class fsObjectAttribute : Attribute
	{
		/// <summary>An fsObjectProcessor type run around this type's (de)serialization.</summary>
		public Type Processor;
	}

	/// <summary>
	/// Only these two hooks exist and are called. FullSerializer's processor also has
	/// OnAfterSerialize and OnBeforeDeserialize steps. Here the hooks never run for dictionaries,
	/// lists or arrays, because those return before the processor is looked up.
	/// </summary>
	public abstract class fsObjectProcessor
	{
		public virtual bool CanProcess(Type type) { return true; }
		public virtual void OnBeforeSerialize(Type storageType, object instance) { }
		public virtual void OnAfterDeserialize(Type storageType, object instance) { }
	}

	public class fsSerializer
	{
		const string TypeKey = "$type";
		const string ContentKey = "$content";

		static readonly Dictionary<string, Type> resolvedTypes = new Dictionary<string, Type>();

		public fsResult TrySerialize<T>(T instance, out fsData data)
		{
			try
			{
				data = new fsData(Write(typeof(T), instance));
				return fsResult.Success;
			}
			catch (Exception e)
			{
				data = new fsData(JValue.CreateNull());
				return fsResult.Fail("Serialization failed: " + e.Message);
			}
		}

		public fsResult TryDeserialize<T>(fsData data, ref T instance)
		{
			if (data == null || data.token == null)
			{
				return fsResult.Fail(data == null ? "No data" : data.parseError);
			}
			try
			{
				instance = (T)Read(typeof(T), data.token, instance);
				return fsResult.Success;
			}
			catch (Exception e)
			{
				return fsResult.Fail("Deserialization of " + typeof(T) + " failed: " + e.Message);
			}
		}

		#region writing
		JToken Write(Type storageType, object value)
		{
			if (value == null)
			{
				return JValue.CreateNull();
			}
			Type type = value.GetType();
			JToken content = WriteContent(type, value);
			if (type == storageType || IsPlainJson(value))
			{
				return content;
			}
			JObject wrapped = new JObject();
			wrapped[TypeKey] = GetTypeName(type);
			wrapped[ContentKey] = content;
			return wrapped;
		}

		/// <summary>Values that JSON gives back as the same type without a type name.</summary>
		static bool IsPlainJson(object value)
		{
			return value is string || value is bool || (value is double && double.IsFinite((double)value));
		}

		JToken WriteContent(Type type, object value)
		{
			if (value is string || value is bool || value is char)
			{
				return new JValue(value);
			}
			if (type.IsEnum)
			{
				return new JValue(value.ToString());
			}
			if (value is DateTime)
			{
				return new JValue(((DateTime)value).ToString("o", CultureInfo.InvariantCulture));
			}
			if (value is TimeSpan)
			{
				return new JValue(((TimeSpan)value).ToString("c", CultureInfo.InvariantCulture));
			}
			if (type.IsPrimitive || value is decimal)
			{
				return new JValue(value);
			}
			IDictionary dictionary = value as IDictionary;
			if (dictionary != null)
			{
				Type valueType = GetDictionaryTypes(type)[1];
				JObject result = new JObject();
				foreach (DictionaryEntry entry in dictionary)
				{
					// Every dictionary becomes a JSON object whose keys are the invariant-culture
					// text of each key; ReadKey parses them back by the key type. For example, an
					// int key 3 is written as "3". FullSerializer writes dictionaries whose keys
					// do not serialize as strings as an array of Key/Value pairs instead.
					result[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = Write(valueType, entry.Value);
				}
				return result;
			}
			IList list = value as IList;
			if (list != null)
			{
				Type elementType = GetElementType(type);
				JArray result = new JArray();
				foreach (object item in list)
				{
					result.Add(Write(elementType, item));
				}
				return result;
			}

			fsObjectProcessor processor = GetProcessor(type);
			if (processor != null)
			{
				processor.OnBeforeSerialize(type, value);
			}
			JObject fields = new JObject();
			foreach (FieldInfo field in GetSerializedFields(type))
			{
				fields[field.Name] = Write(field.FieldType, field.GetValue(value));
			}
			return fields;
		}
		#endregion

		#region reading
		object Read(Type storageType, JToken token, object existing)
		{
			Type type = storageType;
			JObject jObject = token as JObject;
			if (jObject != null && jObject.ContainsKey(TypeKey))
			{
				type = ResolveType((string)jObject[TypeKey]);
				token = jObject[ContentKey] ?? JValue.CreateNull();
				if (existing != null && existing.GetType() != type)
				{
					existing = null;
				}
			}

			if (token.Type == JTokenType.Null)
			{
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			}

			if (type == typeof(object) || type.IsInterface || type.IsAbstract)
			{
				type = GetPlainType(token);
			}

			return ReadContent(type, token, existing);
		}

		static Type GetPlainType(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Integer: return typeof(long);
				case JTokenType.Float: return typeof(double);
				case JTokenType.Boolean: return typeof(bool);
				case JTokenType.Object: return typeof(Dictionary<string, object>);
				case JTokenType.Array: return typeof(List<object>);
				default: return typeof(string);
			}
		}

		object ReadContent(Type type, JToken token, object existing)
		{
			if (type == typeof(string))
			{
				return (string)token;
			}
			if (type.IsEnum)
			{
				if (token.Type == JTokenType.Integer)
				{
					return Enum.ToObject(type, (long)token);
				}
				return Enum.Parse(type, (string)token);
			}
			if (type == typeof(DateTime))
			{
				return DateTime.Parse((string)token, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			}
			if (type == typeof(TimeSpan))
			{
				return TimeSpan.Parse((string)token, CultureInfo.InvariantCulture);
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				return Convert.ChangeType(((JValue)token).Value, type, CultureInfo.InvariantCulture);
			}
			if (type.IsArray)
			{
				Type elementType = type.GetElementType();
				JArray items = (JArray)token;
				Array array = Array.CreateInstance(elementType, items.Count);
				for (int i = 0; i < items.Count; i++)
				{
					array.SetValue(Read(elementType, items[i], null), i);
				}
				return array;
			}

			object instance = existing ?? Activator.CreateInstance(type, true);

			IDictionary dictionary = instance as IDictionary;
			if (dictionary != null)
			{
				Type[] keyValueTypes = GetDictionaryTypes(type);
				dictionary.Clear();
				foreach (JProperty property in ((JObject)token).Properties())
				{
					dictionary[ReadKey(keyValueTypes[0], property.Name)] = Read(keyValueTypes[1], property.Value, null);
				}
				return instance;
			}
			IList list = instance as IList;
			if (list != null)
			{
				Type elementType = GetElementType(type);
				list.Clear();
				foreach (JToken item in (JArray)token)
				{
					list.Add(Read(elementType, item, null));
				}
				return instance;
			}

			JObject fields = (JObject)token;
			foreach (FieldInfo field in GetSerializedFields(type))
			{
				JToken fieldToken;
				if (fields.TryGetValue(field.Name, out fieldToken))
				{
					field.SetValue(instance, Read(field.FieldType, fieldToken, field.GetValue(instance)));
				}
			}
			fsObjectProcessor processor = GetProcessor(type);
			if (processor != null)
			{
				processor.OnAfterDeserialize(type, instance);
			}
			return instance;
		}

		static object ReadKey(Type keyType, string key)
		{
			if (keyType == typeof(string) || keyType == typeof(object))
			{
				return key;
			}
			if (keyType.IsEnum)
			{
				return Enum.Parse(keyType, key);
			}
			return Convert.ChangeType(key, keyType, CultureInfo.InvariantCulture);
		}
		#endregion

		#region types
		static IEnumerable<FieldInfo> GetSerializedFields(Type type)
		{
			// Only public instance fields that are neither readonly nor [NonSerialized] are
			// written and read, in reflection order. Properties and private fields are never
			// touched. FullSerializer also serializes public auto-properties and members marked
			// for it, so a value kept in a property is lost here.
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				if (!field.IsDefined(typeof(NonSerializedAttribute), false) && !field.IsInitOnly)
				{
					yield return field;
				}
			}
		}

		static fsObjectProcessor GetProcessor(Type type)
		{
			fsObjectAttribute attribute = type.GetCustomAttribute<fsObjectAttribute>(true);
			if (attribute == null || attribute.Processor == null)
			{
				return null;
			}
			fsObjectProcessor processor = (fsObjectProcessor)Activator.CreateInstance(attribute.Processor, true);
			return processor.CanProcess(type) ? processor : null;
		}

		static Type[] GetDictionaryTypes(Type type)
		{
			foreach (Type face in type.GetInterfaces())
			{
				if (face.IsGenericType && face.GetGenericTypeDefinition() == typeof(IDictionary<,>))
				{
					return face.GetGenericArguments();
				}
			}
			return new[] { typeof(object), typeof(object) };
		}

		static Type GetElementType(Type type)
		{
			if (type.IsArray)
			{
				return type.GetElementType();
			}
			foreach (Type face in type.GetInterfaces())
			{
				if (face.IsGenericType && face.GetGenericTypeDefinition() == typeof(IList<>))
				{
					return face.GetGenericArguments()[0];
				}
			}
			return typeof(object);
		}

		/// <summary>Full name without assembly names, e.g. List`1[[System.Int32]].</summary>
		static string GetTypeName(Type type)
		{
			if (type.IsArray)
			{
				return GetTypeName(type.GetElementType()) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
			}
			if (!type.IsGenericType)
			{
				return type.FullName;
			}
			List<string> arguments = new List<string>();
			foreach (Type argument in type.GetGenericArguments())
			{
				arguments.Add("[" + GetTypeName(argument) + "]");
			}
			return type.GetGenericTypeDefinition().FullName + "[" + string.Join(",", arguments) + "]";
		}

		static Type ResolveType(string name)
		{
			lock (resolvedTypes)
			{
				Type type;
				if (!resolvedTypes.TryGetValue(name, out type))
				{
					type = Type.GetType(name, null, FindType, false);
					if (type == null)
					{
						throw new Exception("Unknown type " + name);
					}
					resolvedTypes[name] = type;
				}
				return type;
			}
		}

		static Type FindType(Assembly assembly, string name, bool ignoreCase)
		{
			if (assembly != null)
			{
				return assembly.GetType(name, false, ignoreCase);
			}
			foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = loaded.GetType(name, false, ignoreCase);
				if (type != null)
				{
					return type;
				}
			}
			return null;
		}
		#endregion
	}
}
