using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// Reads the data documents: the copy InfoDocsUpdater downloaded into gamedata/ when there is one,
/// else the one bundled under Resources/InfoDocs/. A document is a JSON array of rows, each an
/// object of column name to value.
/// </summary>
public static class InfoDocs {
	public static InfoDoc GetInfoDoc(string name) {
		List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
		List<object> parsedRows = Json.Deserialize(LoadAsText(name)) as List<object>;
		if (parsedRows == null) {
			Debug.LogError("Info doc " + name + " is missing or not a list of rows");
		}
		else {
			foreach (object row in parsedRows) {
				// Anything but an object counts as an empty row, so row numbers stay as in the document.
				rows.Add(row as Dictionary<string, object> ?? new Dictionary<string, object>());
			}
		}
		return new InfoDoc(rows);
	}

	/// <summary>
	/// The document's text: the downloaded copy (stored under the MD5 of the name, encrypted with
	/// GHEncryption.SimpleEncrypt), else the bundled one, else empty.
	/// </summary>
	public static string LoadAsText(string name) {
		string downloadedPath = SaveModel.GetDocumentPath() + "gamedata/" + GHEncryption.Md5Sum(name) + ".fadat";
		if (File.Exists(downloadedPath)) {
			try {
				return GHEncryption.SimpleDecrypt(File.ReadAllText(downloadedPath));
			}
			catch (Exception e) {
				Debug.LogError("Downloaded info doc " + name + " can't be read, using the bundled one: " + e.Message);
			}
		}
		TextAsset bundled = Resources.Load("InfoDocs/" + name, typeof(TextAsset)) as TextAsset;
		return bundled == null ? string.Empty : bundled.text;
	}
}
