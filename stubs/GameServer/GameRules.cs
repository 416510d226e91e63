// The game server stand-in: the endpoints ServerAPI calls and the rules behind their answers.
// Prestige bonus, army and prestige cards follow the client's own formulas (CountryModel,
// TechModel) with the constants of the ServerVarsInfo document it serves. Leaderboards rank what
// players sent. The country bonus (3% a gold, 2% a silver, 1% a bronze medal), the war's card
// rewards and the leaderboard tiers are the stand-in's own plain rules. Billing answers unpaid.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

/// <summary>
/// One request: its JSON body (ServerRequest posts the data as a JSON object), its auth token
/// ("Authorization: token X") and the address the client reached.
/// </summary>
internal sealed class Call
{
	public Call(HttpContext context, byte[] raw)
	{
		Context = context;
		Raw = raw;
		Body = new JsonObject();
		if (raw.Length > 0) {
			try {
				Body = JsonNode.Parse(raw) as JsonObject;
			}
			catch (JsonException) {
				Body = null;
			}
			if (Body == null) {
				throw new ApiError(400, "the body is not a JSON object");
			}
		}
		string authorization = context.Request.Headers.Authorization;
		if (authorization != null && authorization.StartsWith("token ", StringComparison.OrdinalIgnoreCase)) {
			Token = authorization.Substring(6).Trim();
		}
		BaseUrl = context.Request.Scheme + "://" + context.Request.Host;
	}

	public HttpContext Context { get; private set; }
	public byte[] Raw { get; private set; }
	public JsonObject Body { get; private set; }
	public string Token { get; private set; }
	public string BaseUrl { get; private set; }

	/// <summary>
	/// Set by an endpoint that answers late (/server_time_delayed).
	/// </summary>
	public double DelaySeconds;

	public string Text(string key)
	{
		JsonNode node = Body[key];
		return node == null ? string.Empty : InfoDocsStore.Cell(Body, key);
	}

	public double Number(string key)
	{
		double value;
		return double.TryParse(Text(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
	}

	public int Int(string key)
	{
		return (int)Math.Round(Number(key));
	}

	public bool Bool(string key)
	{
		string text = Text(key).ToLowerInvariant();
		return text == "true" || text == "1";
	}
}

internal sealed class GameRules
{
	readonly GameServerOptions options;
	readonly ServerState state;
	readonly Random random;
	readonly object gate = new object();
	bool dirty;

	public GameRules(GameServerOptions options)
	{
		if (string.IsNullOrEmpty(options.InfoDocsFolder)) {
			throw new ArgumentException("the game server stand-in needs the folder of the data documents");
		}
		this.options = options;
		Docs = new InfoDocsStore(options.InfoDocsFolder);
		state = ServerState.Load(options.StateFile);
		random = options.Seed.HasValue ? new Random(options.Seed.Value) : new Random();
		if (state.War == null) {
			state.War = new WarRecord { Id = 1, EndsAt = NextWarEnd(DateTime.UtcNow) };
		}
	}

	public InfoDocsStore Docs { get; private set; }

	public Dictionary<string, Func<Call, Dictionary<string, object>>> Routes()
	{
		return new Dictionary<string, Func<Call, Dictionary<string, object>>> {
			["/server_time"] = ServerTime,
			["/server_time_delayed"] = ServerTimeDelayed,
			["/info_files"] = InfoFiles,
			["/player/register"] = Register,
			["/player/server_stats"] = ServerStats,
			["/player/change_country"] = ChangeCountry,
			["/world/download_progress"] = DownloadProgress,
			["/world/expand"] = Expand,
			["/tech_card/list"] = TechCardList,
			["/tech_card/buy"] = TechCardBuy,
			["/war/prestige"] = Prestige,
			["/war/country_leaderboard"] = CountryLeaderboard,
			["/war/global_leaderboard"] = GlobalLeaderboard,
			["/war/result"] = WarResult,
			["/purchase/validate"] = ValidatePurchase,
		};
	}

	public Dictionary<string, object> Run(Call call, Func<Call, Dictionary<string, object>> endpoint)
	{
		lock (gate) {
			Tick();
			CheckSignature(call);
			Dictionary<string, object> answer = endpoint(call);
			SaveIfChanged();
			return answer;
		}
	}

	public void EndWarNow()
	{
		lock (gate) {
			state.War.EndsAt = DateTime.UtcNow;
			dirty = true;
			Tick();
			SaveIfChanged();
		}
	}

	void SaveIfChanged()
	{
		if (dirty) {
			dirty = false;
			state.Save(options.StateFile);
		}
	}

	/// <summary>
	/// ServerRequest signs the body with HMAC-MD5 keyed by characters 1, 0 and 3 of the ad ID
	/// (query parameter s); a signature that is there must match.
	/// </summary>
	static void CheckSignature(Call call)
	{
		string signature = call.Context.Request.Query["s"];
		string adId = call.Text("ad_id");
		if (call.Raw.Length > 0 && !string.IsNullOrEmpty(signature) && adId.Length >= 4) {
			byte[] key = Encoding.UTF8.GetBytes(string.Empty + adId[1] + adId[0] + adId[3]);
			if (!string.Equals(Convert.ToHexStringLower(HMACMD5.HashData(key, call.Raw)), signature, StringComparison.OrdinalIgnoreCase)) {
				throw new ApiError(400, "the request signature does not match its body");
			}
		}
	}

	/// <summary>
	/// A player endpoint needs a registered player_id and its auth token.
	/// </summary>
	PlayerRecord Player(Call call)
	{
		string id = call.Text("player_id");
		PlayerRecord player;
		if (string.IsNullOrEmpty(id) || !state.Players.TryGetValue(id, out player)) {
			throw new ApiError(401, "unknown player '" + id + "': register first");
		}
		if (call.Token != player.Token) {
			throw new ApiError(401, call.Token == null ? "the auth token is missing" : "wrong auth token");
		}
		return player;
	}

	// ---- time and documents ----

	static string Time(DateTime utc)
	{
		// UTC without a zone suffix: DateTime.TryParse in the client keeps the value as it is, so it
		// compares right with DateTime.UtcNow on any machine.
		return utc.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
	}

	Dictionary<string, object> ServerTime(Call call)
	{
		return new Dictionary<string, object> { ["server_time"] = Time(DateTime.UtcNow) };
	}

	/// <summary>
	/// The time, answered later than the client accepts (secondsToRejectTimeSync), for its retry.
	/// </summary>
	Dictionary<string, object> ServerTimeDelayed(Call call)
	{
		call.DelaySeconds = Docs.Number("secondsToRejectTimeSync", 10) + 1;
		return ServerTime(call);
	}

	Dictionary<string, object> InfoFiles(Call call)
	{
		Dictionary<string, object> answer = new Dictionary<string, object>();
		foreach (string name in Docs.Names()) {
			answer[name] = new Dictionary<string, object> {
				["hash"] = InfoDocsStore.Md5(Docs.Text(name)),
				["url"] = call.BaseUrl + "/info_docs/" + Uri.EscapeDataString(name) + ".json",
			};
		}
		return answer;
	}

	// ---- the player ----

	static string CountryCode(string text)
	{
		text = (text ?? string.Empty).Trim().ToUpperInvariant();
		return text.Length == 2 && text.All(c => c >= 'A' && c <= 'Z') ? text : null;
	}

	/// <summary>
	/// Registers the device (by ad_id; a known device gets its player back). The country is the
	/// request's country_code, else the stand-in's default.
	/// </summary>
	Dictionary<string, object> Register(Call call)
	{
		string adId = call.Text("ad_id");
		PlayerRecord player = adId.Length == 0 ? null : state.Players.Values.FirstOrDefault(p => p.AdId == adId);
		if (player == null) {
			string id = Guid.NewGuid().ToString("N");
			player = new PlayerRecord {
				Id = id,
				Token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16)),
				AdId = adId,
				Country = CountryCode(call.Text("country_code")) ?? options.DefaultCountry,
				SupportCode = id.Substring(0, 8).ToUpperInvariant(),
				RegisteredAt = DateTime.UtcNow,
			};
			state.Players[id] = player;
			state.Country(player.Country);
		}
		dirty = true;
		Dictionary<string, object> answer = PlayerDocument(player, false);
		answer["auth_token"] = player.Token;
		return answer;
	}

	Dictionary<string, object> ServerStats(Call call)
	{
		return PlayerDocument(Player(call), false);
	}

	/// <summary>
	/// The player's whole progress as the server knows it, to restore it on a device: the sync
	/// document plus the client's diamond counters and the stats of the last prestige.
	/// </summary>
	Dictionary<string, object> DownloadProgress(Call call)
	{
		return PlayerDocument(Player(call), true);
	}

	Dictionary<string, object> ChangeCountry(Call call)
	{
		PlayerRecord player = Player(call);
		string code = CountryCode(call.Text("country_code"));
		if (code == null) {
			throw new ApiError(400, "country_code must be two letters");
		}
		player.Country = code;
		state.Country(code);
		dirty = true;
		return PlayerDocument(player, false);
	}

	/// <summary>
	/// What the player sync reads (AccountModel, CountryModel.SyncCountryModelToServer): identity,
	/// country bonus, world count, the world_N_* stats, tech cards, the server's diamond counters.
	/// The client's own diamond counters and stats only with full (they could be older than the
	/// client's).
	/// </summary>
	Dictionary<string, object> PlayerDocument(PlayerRecord player, bool full)
	{
		Dictionary<string, object> answer = new Dictionary<string, object> {
			["player_id"] = player.Id,
			["country_code"] = player.Country,
			["support_code"] = player.SupportCode,
			["registered_at"] = Time(player.RegisteredAt),
			["country_bonus"] = state.Country(player.Country).Bonus(),
			["world_count"] = player.WorldCount,
			["tech_cards"] = CardList(player),
			["tech_cards_count"] = player.CardCount(),
			["prestige_tech_card_count"] = player.PrestigeTechCardCount,
		};
		for (int i = 0; i < 3; i++) {
			WorldRecord world = player.Worlds[i];
			answer["world_" + i + "_army_sent"] = world.ArmySent;
			answer["world_" + i + "_prestige_bonus"] = world.PrestigeBonus;
			answer["world_" + i + "_prestige_count"] = world.PrestigeCount;
			answer["world_" + i + "_grand_prestige_count"] = world.GrandPrestigeCount;
			answer["world_" + i + "_net_worth"] = world.NetWorth;
			answer["world_" + i + "_reset_stats"] = false;
		}
		AddDiamonds(player, answer, full);
		if (full) {
			foreach (KeyValuePair<string, JsonNode> stat in player.Stats) {
				answer[stat.Key] = stat.Value == null ? null : stat.Value.DeepClone();
			}
		}
		return answer;
	}

	static void AddDiamonds(PlayerRecord player, Dictionary<string, object> answer, bool withReported)
	{
		answer["diamond_received_server"] = player.ReceivedServer;
		answer["diamond_spent_server"] = player.SpentServer;
		if (withReported && player.DiamondsReported) {
			answer["diamond_received_local"] = player.ReceivedLocal;
			answer["diamond_received_achievement"] = player.ReceivedAchievement;
			answer["diamond_received_net_worth"] = player.ReceivedNetWorth;
			answer["diamond_spent_local"] = player.SpentLocal;
			answer["diamonds"] = player.Diamonds();
		}
	}

	/// <summary>
	/// The client's own diamond counters (earned and spent on the device) are its word; the server
	/// keeps the two that go through it.
	/// </summary>
	void TakeDiamonds(Call call, PlayerRecord player)
	{
		player.ReceivedLocal = call.Int("diamond_received_local");
		player.ReceivedAchievement = call.Int("diamond_received_achievement");
		player.ReceivedNetWorth = call.Int("diamond_received_net_worth");
		player.SpentLocal = call.Int("diamond_spent_local");
		player.DiamondsReported = true;
		dirty = true;
	}

	static void Spend(PlayerRecord player, int cost)
	{
		if (player.Diamonds() < cost) {
			throw new ApiError(400, "not enough diamonds: " + player.Diamonds() + " of " + cost);
		}
		player.SpentServer += cost;
	}

	Dictionary<string, object> Expand(Call call)
	{
		PlayerRecord player = Player(call);
		int world = call.Int("current_world");
		if (world < 0 || world > 1) {
			throw new ApiError(400, "only worlds 0 and 1 expand");
		}
		if (world >= player.WorldCount) {
			throw new ApiError(400, "world " + world + " is not unlocked");
		}
		player.WorldCount = Math.Max(player.WorldCount, world + 2);
		dirty = true;
		return new Dictionary<string, object> { ["world_count"] = player.WorldCount };
	}

	// ---- tech cards ----

	static List<object> CardList(PlayerRecord player)
	{
		return player.Cards.OrderBy(c => c.Key).Select(c => (object)new Dictionary<string, object> { ["id"] = c.Key, ["level"] = c.Value }).ToList();
	}

	/// <summary>
	/// Draws non-golden cards, as the client's own prestige draw, and gives them to the player (a
	/// war's cards wait for its result to hand them over: give false).
	/// </summary>
	List<int> Draw(PlayerRecord player, int count, bool give = true)
	{
		List<int> pool = Docs.NonGoldenTechCards();
		List<int> drawn = new List<int>();
		for (int i = 0; i < count; i++) {
			drawn.Add(pool[random.Next(pool.Count)]);
		}
		if (give) {
			Give(player, drawn);
		}
		return drawn;
	}

	void Give(PlayerRecord player, List<int> cards)
	{
		foreach (int id in cards) {
			player.Cards[id] = player.Cards.GetValueOrDefault(id) + 1;
		}
		dirty = true;
	}

	Dictionary<string, object> TechCardList(Call call)
	{
		PlayerRecord player = Player(call);
		return new Dictionary<string, object> { ["tech_cards"] = CardList(player), ["tech_cards_count"] = player.CardCount() };
	}

	/// <summary>
	/// A pack of numTechCardsInPack cards for techPackDiamondCost diamonds.
	/// </summary>
	Dictionary<string, object> TechCardBuy(Call call)
	{
		PlayerRecord player = Player(call);
		TakeDiamonds(call, player);
		Spend(player, (int)Docs.Number("techPackDiamondCost", 500));
		List<int> cards = Draw(player, (int)Docs.Number("numTechCardsInPack", 5));
		Dictionary<string, object> answer = new Dictionary<string, object> {
			["purchased_tech_cards"] = cards,
			["all_tech_cards"] = player.CardCount(),
			["tech_cards_count"] = player.CardCount(),
		};
		AddDiamonds(player, answer, true);
		return answer;
	}

	// ---- prestige and war ----

	/// <summary>
	/// A prestige in the player's current world: checked against the server's prestige count (409
	/// when off sync), the requirement, and the diamonds of a prestige without resetting. Refused
	/// (503) while war results are calculated.
	/// </summary>
	Dictionary<string, object> Prestige(Call call)
	{
		PlayerRecord player = Player(call);
		if (DateTime.UtcNow >= state.War.EndsAt) {
			throw new ApiError(503, "the war results are being calculated");
		}
		int w = call.Int("world");
		if (w < 0 || w > 2 || w >= player.WorldCount) {
			throw new ApiError(400, "world " + w + " is not unlocked");
		}
		WorldRecord world = player.Worlds[w];
		if (call.Int("prestige_count") != world.PrestigeCount) {
			throw new ApiError(409, "prestige count " + call.Int("prestige_count") + " differs from the server's " + world.PrestigeCount);
		}
		double netWorth = call.Number("net_worth");
		double requirement = Math.Max(Docs.Number("prestigeReq", 2e13), world.NetWorth);
		if (double.IsNaN(netWorth) || double.IsInfinity(netWorth) || netWorth < requirement) {
			throw new ApiError(400, "net worth " + netWorth.ToString("G4", CultureInfo.InvariantCulture) + " is below the prestige requirement " + requirement.ToString("G4", CultureInfo.InvariantCulture));
		}
		TakeDiamonds(call, player);
		if (call.Bool("without_resetting")) {
			Spend(player, (int)Docs.Number("prestigeDiamondCost", 200));
		}

		// CountryModel.CalculatePrestigeAmountByNetworth and CalculateArmyAmountByNetworth.
		world.PrestigeBonus += Docs.Number("prestigeConstant1", 1200) * Math.Sqrt(netWorth / Docs.Number("prestigeConstant2", 5e15));
		double army = Math.Min(Docs.Number("armyConstant1", 10) * Math.Log10(Math.Max(netWorth, 1)), Docs.Number("maxArmyPerWorld", 5000));
		world.ArmySent = Math.Max(world.ArmySent, army);
		world.PrestigeCount++;
		world.NetWorth = netWorth;

		// TechModel.GetNewTechCardByNetworth: one card per threshold passed since the last one given.
		List<double> thresholds = Docs.PrestigeTechCardList();
		int count = 0;
		for (int i = player.PrestigeTechCardCount; i < thresholds.Count && netWorth >= thresholds[i]; i++) {
			count++;
		}
		List<int> cards = Draw(player, count);
		player.PrestigeTechCardCount += count;

		player.WarId = state.War.Id;
		foreach (KeyValuePair<string, JsonNode> pair in call.Body) {
			if (pair.Key.StartsWith("stats_")) {
				player.Stats[pair.Key] = pair.Value == null ? null : pair.Value.DeepClone();
			}
		}
		dirty = true;

		Dictionary<string, object> answer = new Dictionary<string, object> {
			["prestige_bonus"] = world.PrestigeBonus,
			["army_sent"] = world.ArmySent,
			["prestige_count"] = world.PrestigeCount,
			["prestige_tech_cards"] = cards,
			["war_ends_at"] = Time(state.War.EndsAt),
		};
		AddDiamonds(player, answer, true);
		return answer;
	}

	/// <summary>
	/// The player's country in the current war: the army needed to be in its top 1, 5, 10, 25, 50
	/// and 100 percent of the players who sent army, hardest first.
	/// </summary>
	Dictionary<string, object> CountryLeaderboard(Call call)
	{
		PlayerRecord player = Player(call);
		List<double> armies = state.Players.Values.Where(p => p.Country == player.Country && p.Army() > 0).Select(p => p.Army()).OrderByDescending(a => a).ToList();
		List<object> leaderboard = new List<object>();
		if (armies.Count > 0) {
			foreach (int topN in new[] { 1, 5, 10, 25, 50, 100 }) {
				int place = Math.Max(1, (int)Math.Ceiling(armies.Count * topN / 100.0));
				leaderboard.Add(new Dictionary<string, object> { ["top_n"] = topN, ["score"] = armies[place - 1] });
			}
		}
		return new Dictionary<string, object> { ["leaderboard"] = leaderboard };
	}

	/// <summary>
	/// The countries by the army their players sent in the current war, with medals and multiplier.
	/// </summary>
	Dictionary<string, object> GlobalLeaderboard(Call call)
	{
		Player(call);
		List<CountryScore> scores = state.Scores();
		List<object> leaderboard = new List<object>();
		for (int i = 0; i < scores.Count; i++) {
			CountryRecord country = state.Country(scores[i].Country);
			leaderboard.Add(new Dictionary<string, object> {
				["country_code"] = scores[i].Country,
				["score"] = scores[i].Score,
				["gold_medals"] = country.Gold,
				["silver_medals"] = country.Silver,
				["bronze_medals"] = country.Bronze,
				["multiplier"] = 1 + country.Bonus() / 100,
			});
		}
		return new Dictionary<string, object> { ["leaderboard"] = leaderboard };
	}

	/// <summary>
	/// The result of the last finished war; 404 while one is being calculated or none has ended.
	/// The war's tech cards become the player's when this hands them over, once.
	/// </summary>
	Dictionary<string, object> WarResult(Call call)
	{
		PlayerRecord player = Player(call);
		if (DateTime.UtcNow >= state.War.EndsAt || state.LastWar == null) {
			throw new ApiError(404, state.LastWar == null && DateTime.UtcNow < state.War.EndsAt ? "no war has ended yet" : "the war results are being calculated");
		}
		WarRecord war = state.LastWar;
		int index = war.Ranking.FindIndex(s => s.Country == player.Country);
		WarResultRecord result = player.Result != null && player.Result.WarId == war.Id ? player.Result : null;
		List<int> cards = new List<int>();
		if (result != null && !result.Delivered) {
			cards = result.Cards;
			Give(player, cards);
			result.Delivered = true;
		}
		return new Dictionary<string, object> {
			["country_rank"] = index >= 0 ? index + 1 : war.Ranking.Count + 1,
			["country_army_sent"] = index >= 0 ? war.Ranking[index].Score : 0,
			["country_bonus"] = state.Country(player.Country).Bonus(),
			["army_sent"] = result == null ? 0 : result.ArmySent,
			["tech_card_rewards"] = cards,
			["tech_cards_count"] = player.CardCount(),
			["leaderboard"] = war.Ranking.Select(s => (object)new Dictionary<string, object> { ["country_code"] = s.Country }).ToList(),
		};
	}

	/// <summary>
	/// The end after the given time: now + WarMinutes, or the next warEndDayOfWeek at warEndHour:00
	/// UTC.
	/// </summary>
	DateTime NextWarEnd(DateTime after)
	{
		if (options.WarMinutes > 0) {
			return after.AddMinutes(options.WarMinutes);
		}
		int day = ((int)Docs.Number("warEndDayOfWeek", 0) % 7 + 7) % 7;
		int hour = Math.Clamp((int)Docs.Number("warEndHour", 12), 0, 23);
		DateTime end = new DateTime(after.Year, after.Month, after.Day, hour, 0, 0, DateTimeKind.Utc);
		end = end.AddDays((day - (int)end.DayOfWeek + 7) % 7);
		return end <= after ? end.AddDays(7) : end;
	}

	/// <summary>
	/// Once a war has ended and its calculation time passed: rank the countries by army, give the
	/// top three with any army a gold, silver and bronze medal, give their players who sent army
	/// 3, 2 and 1 cards, keep each participant's result, reset the armies and start the next war.
	/// </summary>
	void Tick()
	{
		DateTime now = DateTime.UtcNow;
		WarRecord war = state.War;
		if (now < war.EndsAt.AddSeconds(options.CalcSeconds)) {
			return;
		}
		war.Ranking = state.Scores();
		for (int i = 0; i < 3 && i < war.Ranking.Count && war.Ranking[i].Score > 0; i++) {
			CountryRecord country = state.Country(war.Ranking[i].Country);
			if (i == 0) {
				country.Gold++;
			} else if (i == 1) {
				country.Silver++;
			} else {
				country.Bronze++;
			}
		}
		foreach (PlayerRecord player in state.Players.Values) {
			if (player.WarId == war.Id) {
				int rank = war.Ranking.FindIndex(s => s.Country == player.Country) + 1;
				bool medal = rank >= 1 && rank <= 3 && war.Ranking[rank - 1].Score > 0 && player.Army() > 0;
				player.Result = new WarResultRecord { WarId = war.Id, ArmySent = player.Army(), Cards = Draw(player, medal ? 4 - rank : 0, false) };
			}
			foreach (WorldRecord world in player.Worlds) {
				world.ArmySent = 0;
			}
		}
		state.LastWar = war;
		state.War = new WarRecord { Id = war.Id + 1, EndsAt = NextWarEnd(now) };
		dirty = true;
	}

	Dictionary<string, object> ValidatePurchase(Call call)
	{
		PlayerRecord player = Player(call);
		return new Dictionary<string, object> {
			["purchase_valid"] = false,
			["diamond_received_server"] = player.ReceivedServer,
			["purchased_tech_cards"] = new List<int>(),
			["tech_cards_count"] = player.CardCount(),
		};
	}
}
