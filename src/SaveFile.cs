/*
 * Holds one save slot as a JSON string plus an obscured hash of that string. It moves data between
 * the string and every class that implements a given savable interface. Load finds those classes
 * by reflection, reads each one's static instance, and hands each its own SaveDict keyed by class
 * name. Save gathers each class's SaveDict and serializes the combined dictionary. Save needs an
 * earlier Load, because Load fills the instance and method tables. Around FullSerializer,
 * playerData gets the hash before writing and is checked after reading, and a mismatch empties the
 * save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using System.Security.Cryptography;
using FullSerializer;
using CodeStage.AntiCheat.ObscuredTypes;

[fsObject(Processor = typeof(SaveFileProcessor))]
[Serializable]
public class SaveFile {

	/// <summary>
	/// Save increments this count; InvalidateSave sets it to -1.
	/// </summary>
	public int saveCount;

	public string saveString = string.Empty;
	public string playerData = string.Empty;

	static readonly fsSerializer serializer = new fsSerializer();
	
	Dictionary<Type, object> instances;
	Dictionary<Type, MethodInfo> getSaveDictMethods;
	Dictionary<Type, MethodInfo> loadSaveDictMethods;

	void SetupSavables(Type iSavableType) {
		instances = new Dictionary<Type, object>();
		getSaveDictMethods = new Dictionary<Type, MethodInfo>();
		loadSaveDictMethods = new Dictionary<Type, MethodInfo>();
		
		Assembly ass = iSavableType.Assembly;
		IEnumerable<Type> classTypes = ass.GetTypes().Where(t => iSavableType.IsAssignableFrom(t) && t.IsClass);
		foreach (Type type in classTypes) {
			// Each savable class needs a public static instance property, which FlattenHierarchy
			// also finds on base classes. Every call rebuilds the tables from scratch.
			instances.Add(type, type.GetProperty("instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy).GetValue(null, null ));
			if(iSavableType == typeof(ISavableGlobal)) {
				getSaveDictMethods.Add(type, type.GetMethod("GetSaveDictGlobal")); 
				loadSaveDictMethods.Add(type, type.GetMethod("LoadSaveDictGlobal")); 
			}
			else if(iSavableType == typeof(ISavableLocal)) {
				getSaveDictMethods.Add(type, type.GetMethod("GetSaveDictLocal"));
				loadSaveDictMethods.Add(type, type.GetMethod("LoadSaveDictLocal")); 
			}
		}
	}
	
	string GetSaveString() {
		SaveDict saveDict = new SaveDict();
		foreach (Type key in instances.Keys) {
			SaveDict itemSavDict = (SaveDict)getSaveDictMethods[key].Invoke( instances[key], null );
			// Entries are keyed by the short type name, which LoadSaveString uses to find each
			// class's data again.
			saveDict.Add(key.Name, itemSavDict);
		}
		fsData serializedData;
		serializer.TrySerialize(saveDict, out serializedData);
		
		return fsJsonPrinter.CompressedJson(serializedData);
	}
	
	public void LoadSaveString(Type iType) {
		SetupSavables(iType);
		
		SaveDict saveDict = new SaveDict();
		// An empty saveString, as after InvalidateSave, skips parsing, so every savable receives
		// an empty SaveDict.
		if(saveString != null && saveString.Length > 0) {
			fsData serializedData = fsJsonParser.Parse(saveString);
			// Any warning throws here; Load catches it, loads every savable empty and returns false.
			serializer.TryDeserialize(serializedData, ref saveDict).AssertSuccessWithoutWarnings();
			saveDict.isEmpty = false;
		} 
		
		foreach (Type key in instances.Keys) {
			// GetValueOrEmpty returns a new SaveDict for any class that has no entry in the save.
			SaveDict itemSavDict = saveDict.GetValueOrEmpty<SaveDict>(key.Name);
			loadSaveDictMethods[key].Invoke( instances[key], new object[] { itemSavDict } );

		}
	}

	public void Save() {
		saveString = GetSaveString();
		saveCount++;
	}
	
	public bool Load(Type iSavableType) {
		bool result = true;
		try {
			LoadSaveString(iSavableType);
		}
		catch(Exception e) {
			Debug.LogError("LoadSaveString failed!");
			Debug.LogError(e.ToString() + ": " + e.Message);
			result = false;
			// Every savable then loads empty, as from a save whose hash check failed.
			InvalidateSave();
			LoadSaveString(iSavableType);
		}
		return result;
	}

	internal void PrepareForSave() {
		// playerData first holds the SHA-256 of saveString and then that value passed through
		// ObscuredString.EncryptDecrypt. PrepareForLoad applies the same call before comparing.
		playerData = CryptoController.HashSHA256(saveString);
		playerData = ObscuredString.EncryptDecrypt(playerData);
	}

	internal void PrepareForLoad() {
		try{
			playerData = ObscuredString.EncryptDecrypt(playerData);
			// On a mismatch, saveString no longer matches its stored hash, so the slot is emptied
			// and saveCount becomes -1.
			if(!playerData.Equals(CryptoController.HashSHA256(saveString)))
			{
				Debug.LogError("Save file hash check failed!!");
				InvalidateSave();
			}
		}
		catch(Exception e){
			Debug.LogError("Decryption fail! Save file tempered!");
			Debug.LogError(e.ToString() + ": " + e.Message);
			InvalidateSave();
		}
	}

	void InvalidateSave() {
		saveCount = -1;
		saveString = string.Empty;
	}

	/// <summary>
	/// Both serialization hooks call the same preparation methods that SaveFileProcessor uses.
	/// </summary>
	[System.Runtime.Serialization.OnSerializing]
	internal void OnSerializing(System.Runtime.Serialization.StreamingContext context) {
		PrepareForSave();
	}
 
	[System.Runtime.Serialization.OnDeserialized]
	internal void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
	{
		PrepareForLoad();
	}
}
