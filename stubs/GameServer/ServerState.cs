// The game server stand-in: its in-memory state (registered players with their worlds, diamonds,
// tech cards and stats; the countries' medals; the current war and the last finished one), kept in
// a JSON file between runs when a state file is given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

internal sealed class PlayerRecord
{
	public string Id;
	public string Token;
	public string AdId;
	public string Country;
	public string SupportCode;
	public DateTime RegisteredAt;
	public int WorldCount = 1;
	public WorldRecord[] Worlds = { new WorldRecord(), new WorldRecord(), new WorldRecord() };

	// Diamonds: the client's own counters as it last reported them, and the server's two.
	public bool DiamondsReported;
	public int ReceivedLocal, ReceivedAchievement, ReceivedNetWorth, SpentLocal;
	public int ReceivedServer, SpentServer;

	/// <summary>
	/// Owned tech cards: ID to copies (the card's level).
	/// </summary>
	public Dictionary<int, int> Cards = new Dictionary<int, int>();
	public int PrestigeTechCardCount;

	/// <summary>
	/// The war this player last prestiged in, and the result of the last war it took part in.
	/// </summary>
	public int WarId = -1;
	public WarResultRecord Result;

	/// <summary>
	/// The stats_* values the last prestige sent, handed back by /world/download_progress.
	/// </summary>
	public Dictionary<string, JsonNode> Stats = new Dictionary<string, JsonNode>();

	public double Army()
	{
		return Worlds.Sum(w => w.ArmySent);
	}

	public int CardCount()
	{
		return Cards.Values.Sum();
	}

	public int Diamonds()
	{
		return ReceivedLocal + ReceivedAchievement + ReceivedNetWorth + ReceivedServer - SpentLocal - SpentServer;
	}
}

internal sealed class WorldRecord
{
	public double ArmySent;
	public double PrestigeBonus;
	public double NetWorth;
	public int PrestigeCount;
	public int GrandPrestigeCount;
}

internal sealed class CountryRecord
{
	public int Gold, Silver, Bronze;

	/// <summary>
	/// The country bonus in percent: the stand-in's own rule, 3 per gold, 2 per silver and 1 per
	/// bronze medal won in wars.
	/// </summary>
	public double Bonus()
	{
		return 3 * Gold + 2 * Silver + Bronze;
	}
}

internal sealed class WarRecord
{
	public int Id;
	public DateTime EndsAt;

	/// <summary>
	/// Once finished: the countries by rank, with the army each sent.
	/// </summary>
	public List<CountryScore> Ranking = new List<CountryScore>();
}

internal sealed class CountryScore
{
	public string Country;
	public double Score;
}

internal sealed class WarResultRecord
{
	public int WarId;
	public double ArmySent;
	public List<int> Cards = new List<int>();
	public bool Delivered;
}

internal sealed class ServerState
{
	public Dictionary<string, PlayerRecord> Players = new Dictionary<string, PlayerRecord>();
	public Dictionary<string, CountryRecord> Countries = new Dictionary<string, CountryRecord>();
	public WarRecord War;
	public WarRecord LastWar;

	static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

	public static ServerState Load(string file)
	{
		if (!string.IsNullOrEmpty(file) && File.Exists(file)) {
			return JsonSerializer.Deserialize<ServerState>(File.ReadAllText(file), options);
		}
		return new ServerState();
	}

	public void Save(string file)
	{
		if (!string.IsNullOrEmpty(file)) {
			string folder = Path.GetDirectoryName(Path.GetFullPath(file));
			Directory.CreateDirectory(folder);
			File.WriteAllText(file + ".tmp", JsonSerializer.Serialize(this, options));
			File.Move(file + ".tmp", file, true);
		}
	}

	public CountryRecord Country(string code)
	{
		CountryRecord country;
		if (!Countries.TryGetValue(code, out country)) {
			country = new CountryRecord();
			Countries[code] = country;
		}
		return country;
	}

	/// <summary>
	/// Every country with a registered player or a medal, and the army its players sent in the
	/// current war, best first (ties by medals, then by code).
	/// </summary>
	public List<CountryScore> Scores()
	{
		foreach (PlayerRecord player in Players.Values) {
			Country(player.Country);
		}
		return Countries.Keys
			.Select(code => new CountryScore { Country = code, Score = Players.Values.Where(p => p.Country == code).Sum(p => p.Army()) })
			.OrderByDescending(s => s.Score)
			.ThenByDescending(s => Countries[s.Country].Gold).ThenByDescending(s => Countries[s.Country].Silver).ThenByDescending(s => Countries[s.Country].Bronze)
			.ThenBy(s => s.Country, StringComparer.Ordinal)
			.ToList();
	}
}
