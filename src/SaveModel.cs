/*
 * Reads and writes the game's save files: one global file and one per world. Each file is a
 * FullSerializer JSON SaveFile encrypted by CryptoController. LoadGlobal and LoadLocal must run
 * before Save, because SaveMethod writes both loaded SaveFiles. When no file exists, each load
 * uses a new SaveFile and reports a first run. Every write sets saveTimer to MIN_SAVE_INTERVAL and
 * Update counts it down, so Save calls close together become one delayed write.
 */
using UnityEngine;
using System;
using System.IO;
using CodeStage.AntiCheat.ObscuredTypes;
using FullSerializer;

public class SaveModel : Singleton<SaveModel> {
	static float MIN_SAVE_INTERVAL = 3f;
	
	SaveFile localSaveData;
	SaveFile globalSaveData;
	WorldID currentSaveWorld;

	public float saveTimer;
	
	void Update() {
		if(saveTimer > 0) {
			saveTimer -= Time.deltaTime;
		}
	}

	/// <summary>
	/// For example, a save at t=0 sets the timer to 3. Calls at t=1 and t=2 each cancel and
	/// reschedule the write, so a single write happens at t=5.
	/// </summary>
	public void Save(bool forceSave = false) {
		if(forceSave == false && saveTimer > 0) {
			// If there is a successive call, postpone the upcoming save until the MIN_SAVE_INTERVAL has been passed since the last call
			CancelInvoke("SaveMethod");
			Invoke("SaveMethod", MIN_SAVE_INTERVAL);
		}
		else {
			SaveMethod();
		}
	}

	void SaveMethod() {
		// The local file name uses the world that is current when writing, not the world passed to
		// LoadLocal.
		globalSaveData.Save();
		WriteSaveFile(globalSaveData, GetGlobalSaveFileName());

		localSaveData.Save();
		WriteSaveFile(localSaveData, GetLocalSaveFileName(GameModel.instance.currentWorld));
	}

	public bool LoadGlobal() {
		bool isFirstTime = false;

		SaveFile temp = ReadSaveFile(GetGlobalSaveFileName());

		// A missing file gives null. An unreadable file comes back from ReadSaveFile as a new
		// SaveFile and is not counted as a first run.
		if(temp == null){
			temp = new SaveFile();
			isFirstTime = true;
		}

		globalSaveData = temp;
		globalSaveData.Load(typeof(ISavableGlobal));

		return isFirstTime;
	}

	public bool LoadLocal(WorldID iWorldID) {
		bool isFirstTime = false;
		SaveFile temp = ReadSaveFile(GetLocalSaveFileName(iWorldID));
		
		if(temp == null){
			temp = new SaveFile();
			isFirstTime = true;
		}
		
		localSaveData = temp;

		localSaveData.Load(typeof(ISavableLocal));

		return isFirstTime;
	}

	/// <summary>
	/// Removal overwrites the file with an empty SaveFile instead of deleting it.
	/// </summary>
	public static void RemoveLocalSaveFile(WorldID iWorldID) {
		WriteSaveFile(new SaveFile(), GetLocalSaveFileName(iWorldID));
	}

	public static void RemoveAllSaveFiles() {
		WriteSaveFile(new SaveFile(), GetLocalSaveFileName(WorldID.World1));
		WriteSaveFile(new SaveFile(), GetLocalSaveFileName(WorldID.World2));
		WriteSaveFile(new SaveFile(), GetLocalSaveFileName(WorldID.World3));
		WriteSaveFile(new SaveFile(), GetGlobalSaveFileName());
	}

	/// <summary>
	/// Every call, whether it succeeds or fails, resets the throttle timer on SaveModel.instance,
	/// so these static methods need the singleton.
	/// </summary>
	static void WriteSaveFile(SaveFile saveFile, string fileName) {
		string filePath = GetDocumentPath() + fileName;
		fsSerializer serializer = new fsSerializer();
		fsData data;
		fsResult result = serializer.TrySerialize<SaveFile>(saveFile, out data);
		// Warnings count as failure, and then the existing file is left as it was.
		if(result.Succeeded && !result.HasWarnings) {  	
			string sData = fsJsonPrinter.CompressedJson(data);  
			if(GameModel.isTestMode) {
				Debug.Log("Saving " + fileName + ":" + sData);
			}
			byte[] saveData = CryptoController.instance.EncryptToBytes(sData);
			File.WriteAllBytes(filePath, saveData);
		}
		else {
			Debug.LogError("FullSerializer: Serialization failed: ");
			Debug.LogError(result.FormattedMessages);
		}
		SaveModel.instance.saveTimer = MIN_SAVE_INTERVAL;
	}

	static SaveFile ReadSaveFile(string fileName) {
		SaveFile result = null;
		string filePath = GetDocumentPath() + fileName;
		if(File.Exists(filePath)) {
			byte[] data = File.ReadAllBytes(filePath);
			
			string sData = CryptoController.instance.DecryptFromBytes(data);
			fsSerializer serializer = new fsSerializer();
			fsData parsedData = fsJsonParser.Parse(sData);
			// Deserializing runs SaveFileProcessor.OnAfterDeserialize, which checks the hash and
			// may already have emptied the save.
			fsResult deserializeResult = serializer.TryDeserialize<SaveFile>(parsedData, ref result);
			if(deserializeResult.Failed || deserializeResult.HasWarnings) {  
				Debug.LogError("FullSerializerSaveService: Deserialization failed: ");
				Debug.LogError(deserializeResult.FormattedMessages);
				result = new SaveFile();
			}
		}
		return result;
	}
	
	public void LoadSecondarySaveFile() {
		string filePath = GetDocumentPath() + "cust.dat";
		SaveDict result = new SaveDict();
		if(File.Exists(filePath)) {
			byte[] data = File.ReadAllBytes(filePath);
			
			string sData = CryptoController.instance.DecryptFromBytes(data);
			fsSerializer serializer = new fsSerializer();
			fsData parsedData = fsJsonParser.Parse(sData);
			fsResult deserializeResult = serializer.TryDeserialize<SaveDict>(parsedData, ref result);
			if(deserializeResult.Failed || deserializeResult.HasWarnings) {  
				Debug.LogError("FullSerializerSaveService: Deserialization failed: ");
				Debug.LogError(deserializeResult.FormattedMessages);
				result = new SaveDict();
			}
		}
	}
	
	static string GetGlobalSaveFileName() {
		string result = "global" + ".adat";
		return result;
	}
	
	static string GetLocalSaveFileName(WorldID _worldID) {
		string result = _worldID.ToString() + ".adat";
		return result;
	}

	public static string GetDocumentPath() {
		string result = Application.persistentDataPath;
		
		// On Android, any ".apk" in the path is replaced with "/Documents/" and a slash is added.
		// On iOS only a slash is added.
		if(Application.platform == RuntimePlatform.Android)
		{
			string path = Application.persistentDataPath;
			result = path.Replace(".apk", "/Documents/");
			result += "/";
		}
		else if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			result = Application.persistentDataPath + "/";
		}
		else if(Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer || 
				Application.platform == RuntimePlatform.OSXPlayer) {
			result = string.Empty;
		}
		
		return result;
	}
}
