using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// The game's shared helpers: value conversion for saves and documents, number and time
/// formatting, sprites, and the UI move and scale tweens.
/// </summary>
public static class GHTool {

	#region Conversion

	/// <summary>
	/// Coerces a value read back from a save or a document into T: numbers of any numeric type or
	/// text, enums from their names or numbers, DateTime and TimeSpan from ticks or text, lists,
	/// arrays and dictionaries element by element (keys too), SaveDict from any dictionary.
	/// Returns false, with T's default, when the value is null or can't be converted.
	/// </summary>
	public static bool TryConvert<T>(object value, out T result) {
		object converted;
		if (TryConvert(value, typeof(T), out converted)) {
			result = (T)converted;
			return true;
		}
		result = default(T);
		return false;
	}

	static bool TryConvert(object value, Type type, out object result) {
		result = null;
		if (value == null) {
			return false;
		}
		if (type.IsInstanceOfType(value)) {
			result = value;
			return true;
		}
		Type nullableType = Nullable.GetUnderlyingType(type);
		if (nullableType != null) {
			type = nullableType;
		}
		try {
			if (type.IsEnum) {
				string text = value as string;
				if (text != null) {
					text = text.Trim();
					if (text.Length == 0) {
						return false;
					}
					result = Enum.Parse(type, text, true);
				}
				else {
					result = Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
				}
				return true;
			}
			if (type == typeof(string)) {
				result = Convert.ToString(value, CultureInfo.InvariantCulture);
				return true;
			}
			if (type == typeof(bool)) {
				string text = value as string;
				if (text != null) {
					text = text.Trim();
					if (text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase)) {
						result = true;
						return true;
					}
					if (text == "0" || text.Equals("false", StringComparison.OrdinalIgnoreCase)) {
						result = false;
						return true;
					}
					return false;
				}
				result = Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
				return true;
			}
			if (type == typeof(DateTime)) {
				if (value is string) {
					result = DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				}
				else {
					result = new DateTime(Convert.ToInt64(value, CultureInfo.InvariantCulture));
				}
				return true;
			}
			if (type == typeof(TimeSpan)) {
				if (value is string) {
					result = TimeSpan.Parse((string)value, CultureInfo.InvariantCulture);
				}
				else {
					result = new TimeSpan(Convert.ToInt64(value, CultureInfo.InvariantCulture));
				}
				return true;
			}
			if (type.IsPrimitive || type == typeof(decimal)) {
				string text = value as string;
				if (text != null) {
					text = text.Trim();
					if (text.Length == 0) {
						return false;
					}
					// Integral types also take "12.0" or "1E+3".
					if (type != typeof(double) && type != typeof(float) && type != typeof(decimal)) {
						long integral;
						if (!long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out integral)) {
							integral = (long)Math.Round(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture));
						}
						value = integral;
					}
					else {
						value = double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
					}
				}
				else if (value is Enum) {
					value = Convert.ToInt64(value, CultureInfo.InvariantCulture);
				}
				else if ((value is double || value is float || value is decimal) && type != typeof(double) && type != typeof(float) && type != typeof(decimal)) {
					value = Math.Round(Convert.ToDouble(value, CultureInfo.InvariantCulture));
				}
				result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
				return true;
			}
			if (type.IsArray) {
				IEnumerable items = value as IEnumerable;
				if (items == null || value is string) {
					return false;
				}
				Type elementType = type.GetElementType();
				List<object> all = new List<object>();
				foreach (object item in items) {
					object convertedItem;
					if (!TryConvertElement(item, elementType, out convertedItem)) {
						return false;
					}
					all.Add(convertedItem);
				}
				Array array = Array.CreateInstance(elementType, all.Count);
				for (int i = 0; i < all.Count; ++i) {
					array.SetValue(all[i], i);
				}
				result = array;
				return true;
			}
			if (typeof(IDictionary).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface) {
				IDictionary source = value as IDictionary;
				if (source == null) {
					return false;
				}
				Type keyType = typeof(object);
				Type valueType = typeof(object);
				for (Type t = type; t != null; t = t.BaseType) {
					if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)) {
						keyType = t.GetGenericArguments()[0];
						valueType = t.GetGenericArguments()[1];
						break;
					}
				}
				IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
				foreach (DictionaryEntry entry in source) {
					object key;
					object item;
					if (!TryConvert(entry.Key, keyType, out key) || !TryConvertElement(entry.Value, valueType, out item)) {
						return false;
					}
					dictionary[key] = item;
				}
				result = dictionary;
				return true;
			}
			if (typeof(IList).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface) {
				IEnumerable items = value as IEnumerable;
				if (items == null || value is string || value is IDictionary) {
					return false;
				}
				Type elementType = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in items) {
					object convertedItem;
					if (!TryConvertElement(item, elementType, out convertedItem)) {
						return false;
					}
					list.Add(convertedItem);
				}
				result = list;
				return true;
			}
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type)) {
				result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
				return true;
			}
		}
		catch (Exception) {
			result = null;
		}
		return false;
	}

	/// <summary>
	/// Elements and dictionary values may be null (for reference types) and are then kept as null.
	/// </summary>
	static bool TryConvertElement(object value, Type type, out object result) {
		if (value == null && (!type.IsValueType || Nullable.GetUnderlyingType(type) != null)) {
			result = null;
			return true;
		}
		return TryConvert(value, type, out result);
	}

	public static object GetEnum(Type enumType, string name) {
		return Enum.Parse(enumType, name);
	}

	public static string GetStringFromDict(string key, Dictionary<string, object> dict) {
		object value;
		if (dict != null && dict.TryGetValue(key, out value) && value != null) {
			return value.ToString();
		}
		return string.Empty;
	}

	/// <summary>
	/// 0 when the key is missing or its value isn't a number.
	/// </summary>
	public static int GetIntFromDict(string key, Dictionary<string, object> dict) {
		object value;
		int result = 0;
		if (dict != null && dict.TryGetValue(key, out value)) {
			TryConvert(value, out result);
		}
		return result;
	}

	/// <summary>
	/// Splits a comma-separated row into its fields. A field in double quotes may hold commas, and
	/// two double quotes inside it stand for one.
	/// </summary>
	public static string[] ParseRow(string row) {
		List<string> items = new List<string>();
		StringBuilder item = new StringBuilder();
		bool inQuotes = false;
		for (int i = 0; i < row.Length; ++i) {
			char c = row[i];
			if (inQuotes) {
				if (c == '"' && i + 1 < row.Length && row[i + 1] == '"') {
					item.Append('"');
					++i;
				}
				else if (c == '"') {
					inQuotes = false;
				}
				else {
					item.Append(c);
				}
			}
			else if (c == '"') {
				inQuotes = true;
			}
			else if (c == ',') {
				items.Add(item.ToString());
				item.Length = 0;
			}
			else if (c != '\r') {
				item.Append(c);
			}
		}
		items.Add(item.ToString());
		return items.ToArray();
	}

	public static List<double> ParseStringToListDouble(string text) {
		List<double> result = new List<double>();
		foreach (string item in text.Split(',')) {
			if (item.Trim().Length > 0) {
				result.Add(double.Parse(item.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture));
			}
		}
		return result;
	}

	public static List<int> ParseStringToListInt(string text) {
		List<int> result = new List<int>();
		foreach (string item in text.Split(',')) {
			if (item.Trim().Length > 0) {
				result.Add(int.Parse(item.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture));
			}
		}
		return result;
	}

	#endregion

	#region Text

	/// <summary>
	/// Names of the thousands groups from a million up; past them the groups are named aa, ab, ...
	/// </summary>
	static readonly string[] SHORT_NUMBER_NAMES = { "M", "B", "T" };

	/// <summary>
	/// Below a thousand, up to two decimals; below a million, whole numbers with separators; from a
	/// million on, three decimals and the name of the thousands group: 1234567 is "1.235M", 1e15
	/// is "1aa".
	/// </summary>
	public static string ShowDoubleInShortString(this double value) {
		if (double.IsNaN(value) || double.IsInfinity(value)) {
			return value.ToString(CultureInfo.InvariantCulture);
		}
		double absValue = Math.Abs(value);
		if (absValue < 1000) {
			return value.ToString("#,##0.##", CultureInfo.InvariantCulture);
		}
		if (absValue < 1e6) {
			return value.ToString("#,##0", CultureInfo.InvariantCulture);
		}
		int group = (int)Math.Floor(Math.Log10(absValue) / 3);
		double mantissa = Math.Round(value / Math.Pow(10, group * 3), 3);
		if (Math.Abs(mantissa) >= 1000) {
			group++;
			mantissa /= 1000;
		}
		return mantissa.ToString("0.###", CultureInfo.InvariantCulture) + GetThousandsGroupName(group);
	}

	static string GetThousandsGroupName(int group) {
		int index = group - 2;
		if (index < SHORT_NUMBER_NAMES.Length) {
			return SHORT_NUMBER_NAMES[index];
		}
		index -= SHORT_NUMBER_NAMES.Length;
		return ((char)('a' + index / 26 % 26)).ToString() + (char)('a' + index % 26);
	}

	/// <summary>
	/// "1d 02:03:04", or "02:03:04" under a day. A negative span shows as zero.
	/// </summary>
	public static string ShowTimeSpan(TimeSpan timeSpan) {
		if (timeSpan < TimeSpan.Zero) {
			timeSpan = TimeSpan.Zero;
		}
		string result = string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
		if (timeSpan.Days > 0) {
			result = timeSpan.Days + "d " + result;
		}
		return result;
	}

	/// <summary>
	/// "HH:MM:SS" with all the hours, e.g. "26:03:04". A negative span shows as zero.
	/// </summary>
	public static string ShowTimeSpanHoursMinutesSeconds(TimeSpan timeSpan) {
		if (timeSpan < TimeSpan.Zero) {
			timeSpan = TimeSpan.Zero;
		}
		return string.Format("{0:00}:{1:00}:{2:00}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
	}

	/// <summary>
	/// Seconds as "HHh MMm", e.g. 5400 is "01h 30m".
	/// </summary>
	public static string ShowTimeIn_HHh_MMm(double seconds) {
		TimeSpan timeSpan = TimeSpan.FromSeconds(Math.Max(0, seconds));
		return string.Format("{0:00}h {1:00}m", (int)timeSpan.TotalHours, timeSpan.Minutes);
	}

	public static string ReplaceStringInString(string text, string oldString, string newString) {
		if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(oldString)) {
			return text;
		}
		return text.Replace(oldString, newString ?? string.Empty);
	}

	/// <summary>
	/// e.g. "Jun 5, 2016".
	/// </summary>
	public static string GetDateString(DateTime date) {
		return date.ToString("MMM d, yyyy", CultureInfo.InvariantCulture);
	}

	#endregion

	#region Unity

	public static void ChangeSprite(Image image, string path) {
		image.sprite = Resources.Load<Sprite>(path);
	}

	public static void ChangeSprite(SpriteRenderer spriteRenderer, string path) {
		spriteRenderer.sprite = Resources.Load<Sprite>(path);
	}

	/// <summary>
	/// Activates the object and moves it to its UILocationInfo in-position, tweened or at once.
	/// Objects without a UILocationInfo are only activated.
	/// </summary>
	public static void MoveIn(GameObject go, bool useAnimation = true) {
		go.SetActive(true);
		UILocationInfo location = go.GetComponent<UILocationInfo>();
		if (location == null) {
			return;
		}
		location.isIn = true;
		if (useAnimation) {
			Move(location, location.Pos_IN).setEase(location.InAnimationType).setDelay(location.delay);
		}
		else {
			SetPosition(location, location.Pos_IN);
		}
	}

	/// <summary>
	/// Moves the object to its UILocationInfo out-position, tweened or at once, then deactivates it
	/// (unless told not to) and calls onComplete; both happen also without animation.
	/// </summary>
	public static void MoveOut(GameObject go, bool useAnimation = true, bool deactivateOnComplete = true, Action onComplete = null) {
		Action complete = delegate {
			if (deactivateOnComplete) {
				go.SetActive(false);
			}
			if (onComplete != null) {
				onComplete();
			}
		};
		UILocationInfo location = go.GetComponent<UILocationInfo>();
		if (location == null) {
			complete();
			return;
		}
		location.isIn = false;
		if (useAnimation && go.activeInHierarchy) {
			LTDescr tween = Move(location, location.Pos_OUT).setEase(location.OutAnimationType);
			tween.onComplete = complete;
		}
		else {
			SetPosition(location, location.Pos_OUT);
			complete();
		}
	}

	/// <summary>
	/// UI objects move by their anchored position (as UILocationInfo reads it), others by their
	/// local position.
	/// </summary>
	static LTDescr Move(UILocationInfo location, Vector3 position) {
		if (location.rectTransform != null) {
			return LeanTween.move(location.rectTransform, position, location.animDuration);
		}
		return LeanTween.moveLocal(location.gameObject, position, location.animDuration);
	}

	static void SetPosition(UILocationInfo location, Vector3 position) {
		if (location.rectTransform != null) {
			location.rectTransform.anchoredPosition = position;
		}
		else {
			location.transform.localPosition = position;
		}
	}

	public static void ScaleTo(GameObject go, Vector3 scale, float duration, LeanTweenType easeType) {
		ScaleTo(go, scale, duration, 0f, easeType);
	}

	public static void ScaleTo(GameObject go, Vector3 scale, float duration, float delay = 0f, LeanTweenType easeType = LeanTweenType.linear, Action onComplete = null) {
		LTDescr tween = LeanTween.scale(go, scale, duration).setEase(easeType).setDelay(delay);
		if (onComplete != null) {
			tween.onComplete = onComplete;
		}
	}

	public static void StopTween(GameObject go) {
		LeanTween.cancel(go);
	}

	/// <summary>
	/// A test-mode check: logs every UI graphic under the object that takes raycasts without being
	/// or sitting on a control, unless it carries OmitRaycastCheck.
	/// </summary>
	public static void CheckForRaycastOption(GameObject go) {
		foreach (Graphic graphic in go.GetComponentsInChildren<Graphic>(true)) {
			if (graphic.raycastTarget && graphic.GetComponent<OmitRaycastCheck>() == null && graphic.GetComponentInParent<Selectable>() == null) {
				Debug.LogWarning("Raycast target without a control: " + graphic.name);
			}
		}
	}

	public static void LogInTestMode(string message) {
		if (GameModel.isTestMode) {
			Debug.Log(message);
		}
	}

	public static void LogErrorInTestMode(string message) {
		if (GameModel.isTestMode) {
			Debug.LogError(message);
		}
	}

	#endregion
}
