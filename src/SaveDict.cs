/*
 * String-keyed save data with typed reads. A read falls back when the key is missing or
 * GHTool.TryConvert cannot convert the value.
 */
using System.Collections.Generic;

public class SaveDict : Dictionary<string, object> {
	public bool isEmpty = true;

	public T GetValueOrDefault<T>(string key, T valueIfNotFound = default(T)) {
		T result;
		object objectValue;
		if(!TryGetValue(key, out objectValue) || !GHTool.TryConvert(objectValue, out result)){
			result = valueIfNotFound;
		}

		return result;
	}

	public T GetValueOrEmpty<T>(string key) where T : new() {
		T result;
		object objectValue;
		if ( !this.TryGetValue(key, out objectValue) || 
			!GHTool.TryConvert(objectValue, out result) ||
			objectValue == null) {
			// For reference types default(T) is null, so a new T is built. A stored null also ends
			// up here, so callers get an empty object instead of null.
			result = (default(T) == null ? new T() : default(T));
		} 

		return result;
	}
}
