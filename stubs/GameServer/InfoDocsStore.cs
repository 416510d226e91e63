// The game server stand-in: the data documents it serves (every <name>.json in the folder it is
// given, normally src/Resources/InfoDocs), their MD5 hashes in the form the client compares
// (GHEncryption.Md5Sum: 32 lowercase hex digits of the text's UTF-8 bytes), and the server vars and
// tech cards it reads from those same documents for its own rules.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

internal sealed class InfoDocsStore
{
	readonly string folder;

	public InfoDocsStore(string folder)
	{
		this.folder = Path.GetFullPath(folder);
	}

	/// <summary>
	/// The document names (file names without .json), read again on every call, so a file added or
	/// changed in the folder is what the next client sees.
	/// </summary>
	public List<string> Names()
	{
		if (!Directory.Exists(folder)) {
			return new List<string>();
		}
		return Directory.GetFiles(folder, "*.json").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.Ordinal).ToList();
	}

	/// <summary>
	/// The document's text as the client loads it (File.ReadAllText drops a byte order mark), or
	/// null when there is no such document.
	/// </summary>
	public string Text(string name)
	{
		if (string.IsNullOrEmpty(name) || !Names().Contains(name)) {
			return null;
		}
		return File.ReadAllText(Path.Combine(folder, name + ".json"));
	}

	public static string Md5(string text)
	{
		return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty)));
	}

	/// <summary>
	/// The rows of a document (a JSON array of objects); empty when it is missing or malformed.
	/// </summary>
	public List<JsonObject> Rows(string name)
	{
		try {
			string text = Text(name);
			if (text != null && JsonNode.Parse(text) is JsonArray rows) {
				return rows.OfType<JsonObject>().ToList();
			}
		}
		catch (Exception) {
		}
		return new List<JsonObject>();
	}

	/// <summary>
	/// A server var from ServerVarsInfo (key column ServerVarsKey, value column Google, the column
	/// the client reads on every store but Amazon), or null when it is not there.
	/// </summary>
	public string Var(string key)
	{
		string value = null;
		foreach (JsonObject row in Rows("ServerVarsInfo")) {
			// A later row with the same key wins, as in ServerVarsModel.
			if (Cell(row, "ServerVarsKey") == key) {
				value = Cell(row, "Google");
			}
		}
		return value;
	}

	/// <summary>
	/// A numeric server var; the default is the one ServerVarsModel starts with.
	/// </summary>
	public double Number(string key, double defaultValue)
	{
		double value;
		return double.TryParse(Var(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
	}

	/// <summary>
	/// The net worth thresholds of the prestige tech cards (prestigeTechCardListString), with the
	/// client's built-in list as the default.
	/// </summary>
	public List<double> PrestigeTechCardList()
	{
		string text = Var("prestigeTechCardListString") ?? "2.1E+13, 2.2E+13, 2.3E+13, 5E+15, 1E+18, 1E+24, 1E+30, 1E+36, 1E+45, 1E+54, 1E+63, 1E+72, 1E+84, 1E+96, 1E+108, 1E+120, 1E+135, 1E+150, 1E+165, 1E+180, 1E+198, 1E+216, 1E+234, 1E+255, 1E+276, 1E+297";
		List<double> list = new List<double>();
		foreach (string part in text.Split(',')) {
			double value;
			if (double.TryParse(part.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value)) {
				list.Add(value);
			}
		}
		return list;
	}

	/// <summary>
	/// The tech cards a draw can give: the TechInfo rows with IDs 1 to 99 that are not golden
	/// (IsGolden "1" or true), as the client's own draw for prestige cards. Without a TechInfo
	/// document, IDs 1 to 99, the range the client assumes.
	/// </summary>
	public List<int> NonGoldenTechCards()
	{
		List<int> ids = new List<int>();
		foreach (JsonObject row in Rows("TechInfo")) {
			int id;
			string golden = Cell(row, "IsGolden");
			if (int.TryParse(Cell(row, "TechID"), out id) && id >= 1 && id <= 99 && golden != "1" && golden != "true" && golden != "True") {
				ids.Add(id);
			}
		}
		return ids.Count > 0 ? ids : Enumerable.Range(1, 99).ToList();
	}

	/// <summary>
	/// A cell as text: strings as they are, numbers and booleans as written in the document.
	/// </summary>
	public static string Cell(JsonObject row, string column)
	{
		JsonNode node = row[column];
		if (node == null) {
			return null;
		}
		return node.GetValueKind() == System.Text.Json.JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
	}
}
