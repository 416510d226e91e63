using static TestGame;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FullSerializer;
using UnityEngine;
using Xunit;

/// <summary>Jobs 23-26 (save and load, languages, server time/data/vars, local notifications) from the start, and the loading rules they rest on.</summary>
[Collection("game")]
public class Jobs23to26Tests
{
	static Commands Start(string data, bool testMode = false, string server = null)
	{
		Engine.LogWriter = null;
		Commands g = HostGame.Start(new HostOptions { DataPath = data, TestMode = testMode, Server = server });
		// InfoDocsUpdater fixes its download folder on first use, once a process (a device's one data folder): this one's
		string dl = SaveModel.GetDocumentPath() + "gamedata/";
		Directory.CreateDirectory(dl);
		typeof(InfoDocsUpdater).GetField("infoDocPathFormat", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, dl + "{0}.fadat");
		g.Run("wait 1");
		return g;
	}

	/// <summary>A new game in data: named, tapped for money, the first business bought.</summary>
	static Commands Played(string data, bool testMode = false)
	{
		Commands g = Start(data, testMode);
		g.Run("click NameInputPanel(Clone)/yesButton");
		Taps(g, 6);
		g.Run("click BusinessTab");
		g.Run("click BusinessRow(Clone)/upgradeButton");
		g.Run("wait 1");
		return g;
	}

	static void Taps(Commands g, int n)
	{
		for (int i = 0; i < n; i++) { g.Run("tap"); g.Run("wait 0.2"); }
		g.Run("wait 1");
	}

	[Fact]
	public void Job23_MoneyLevelsAndWorldsOutliveARestart_ResetWipes()
	{
		string d = TestGame.NewDataFolder();
		Commands g = Played(d, true);
		string money = Shown(g, "HUD/moneyText");
		Assert.NotEqual("$0", money);
		g.Run("pause");
		// no quit: a pause has saved it
		g = Start(d, true);
		g.Run("click BusinessTab");
		Assert.Equal(money, Shown(g, "HUD/moneyText"));
		Assert.Equal("Lv.1", Shown(g, "BusinessRow(Clone)/levelText"));
		Assert.Null(Shown(g, "NameInputPanel(Clone)/title"));
		// the autosave every minuteToAutoSave minutes
		Taps(g, 3);
		money = Shown(g, "HUD/moneyText");
		g.Run("wait 121");
		g = Start(d, true);
		Assert.Equal(money, Shown(g, "HUD/moneyText"));
		// an autosave within 3 s of the last write (a pause's) is put off 3 s, not lost
		g.Run("wait 118");
		g.Run("pause");
		g.Run("resume");
		g.Run("wait 2");
		Taps(g, 3);
		money = Shown(g, "HUD/moneyText");
		g.Run("wait 4");
		g = Start(d, true);
		Assert.Equal(money, Shown(g, "HUD/moneyText"));
		// a second world, unlocked and entered, then quit: the restart is in it
		g.Run("click testButton");
		for (int i = 0; i < 42; i++) g.Run("click button1");
		g.Run("click TestButtons(Clone)/closeButton");
		g.Run("wait 1");
		g.Run("click worldSwitchButton");
		g.Run("click expandButton");
		g.Run("wait 10");
		Assert.Equal(WorldID.World2, GameModel.instance.currentWorld);
		g.Run("quit");
		g = Start(d, true);
		Assert.Equal(WorldID.World2, GameModel.instance.currentWorld);
		Assert.Equal("$0", Shown(g, "HUD/moneyText"));
		g.Run("click worldSwitchButton");
		g.Run("click world1Button");
		g.Run("wait 10");
		Assert.Equal(WorldID.World1, GameModel.instance.currentWorld);
		Assert.Equal(1, B1.level);
		// the test panel's reset wipes every file and quits
		g.Run("click testButton");
		Assert.Contains("the game quit", g.Run("click button4"));
		g = Start(d);
		g.Run("click BusinessTab");
		Assert.Equal("$0", Shown(g, "HUD/moneyText"));
		Assert.Equal("Lv.0", Shown(g, "BusinessRow(Clone)/levelText"));
		Assert.Equal(WorldID.World1, GameModel.instance.currentWorld);
		Assert.False(CountryModel.instance.world2Unlocked);
	}

	/// <summary>Decrypts a save file, edits it and writes it back: the whole JSON, or (rehashed as the game writes it) its saveString.</summary>
	static void EditSave(string path, Func<string, string> edit, bool onlySaveString)
	{
		string json = CryptoController.instance.DecryptFromBytes(File.ReadAllBytes(path));
		if (onlySaveString)
		{
			SaveFile f = null;
			new fsSerializer().TryDeserialize(fsJsonParser.Parse(json), ref f);
			f.saveString = edit(f.saveString);
			fsData data;
			new fsSerializer().TrySerialize(f, out data);
			json = fsJsonPrinter.CompressedJson(data);
		}
		else json = edit(json);
		File.WriteAllBytes(path, CryptoController.instance.EncryptToBytes(json));
	}

	[Fact]
	public void Load_MissingSectionLoadsTheRest_TamperedOrGarbledWorldFileStartsEmpty()
	{
		string d = TestGame.NewDataFolder();
		Commands g = Played(d);
		string id = AccountModel.instance.playerID;
		Assert.NotNull(id);
		// a pause saves, and keeps the game (its CryptoController) to edit the files with
		g.Run("pause");
		string w1 = Path.Combine(d, "World1.adat");
		byte[] saved = File.ReadAllBytes(w1);

		// PlayerModel's section gone (hash good): it starts at its defaults, the businesses load
		EditSave(w1, s => { int i = s.IndexOf(",\"PlayerModel\""); return s.Remove(i, s.IndexOf(",\"SkillModel\"") - i); }, true);
		g = Start(d);
		Assert.Equal(0, PlayerModel.instance.money);
		Assert.Equal(1, B1.level);

		// money raised without the hash: the world file counts as empty, the global file still loads
		File.WriteAllBytes(w1, saved);
		EditSave(w1, s => Regex.Replace(s, @"(\\""money\\"":)[^,]+", "${1}1000000.0"), false);
		g = Start(d);
		Assert.Equal(0, PlayerModel.instance.money);
		Assert.Equal(0, B1.level);
		Assert.Equal(id, AccountModel.instance.playerID);

		// bytes that don't decrypt to a save: the same
		File.WriteAllBytes(w1, saved.Select((b, i) => i == 40 ? (byte)(b ^ 1) : b).ToArray());
		g = Start(d);
		Assert.Equal(0, B1.level);
		Assert.Contains(Engine.Logs, l => l.Value.StartsWith("FullSerializerSaveService: Deserialization failed"));

		// a save string (hash good) that doesn't load: the world starts empty and plays
		File.WriteAllBytes(w1, saved);
		EditSave(w1, s => "[1]", true);
		g = Start(d);
		g.Run("click BusinessTab");
		Assert.Equal("Lv.0", Shown(g, "BusinessRow(Clone)/levelText"));
	}

	[Fact]
	public void Job24_TestKeyCyclesLanguages_LabelsPanelsAndRowsFollow()
	{
		Commands g = Start(TestGame.NewDataFolder(), true);
		g.Run("click BusinessTab");
		g.Run("key `");
		Assert.Equal(Language.ChineseTrad, LocalizationModel.currentLanguage);
		Assert.Equal("收益 / 點擊", Shown(g, "PlayerStats/profitPerTapTitle"));
		Assert.Equal("歡迎", Shown(g, "NameInputPanel(Clone)/title"));
		Assert.Equal("購買", Shown(g, "BusinessRow(Clone)/upgradeButton/label"));
		System.Collections.Generic.HashSet<string> titles = new System.Collections.Generic.HashSet<string>();
		for (int i = 0; i < 15; i++)
		{
			titles.Add(Shown(g, "PlayerStats/profitPerTapTitle"));
			Assert.NotNull(Shown(g, "NameInputPanel(Clone)/title"));
			Assert.NotNull(Shown(g, "BusinessRow(Clone)/upgradeButton/label"));
			g.Run("key `");
			g.Run("wait 0.1");
		}
		Assert.DoesNotContain(null, titles);
		Assert.Equal(15, titles.Count);
		Assert.Contains("Gewinn / Tippen", titles);
		Assert.Equal(Language.English, LocalizationModel.currentLanguage);
		Assert.Equal("Profit / tap", Shown(g, "PlayerStats/profitPerTapTitle"));
		Assert.Equal("Welcome", Shown(g, "NameInputPanel(Clone)/title"));
		Assert.Equal("BUY", Shown(g, "BusinessRow(Clone)/upgradeButton/label"));
	}

	[Fact]
	public void Job25_TimeSynced_ChangedDocsDownloaded_UpdatePanelBelowMinVersion_StartMessage()
	{
		string docs = TestGame.NewDataFolder(), d = TestGame.NewDataFolder();
		foreach (string f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "InfoDocs")))
			File.Copy(f, Path.Combine(docs, Path.GetFileName(f)));
		string vars = Path.Combine(docs, "ServerVarsInfo.json"), texts = Path.Combine(docs, "LocalizationInfo.json");
		string original = File.ReadAllText(vars);
		File.WriteAllText(vars, original.Replace("\"minVersion\",\"Google\":\"0.1.0\"", "\"minVersion\",\"Google\":\"9.0.0\""));
		// a row missing from a document: its label shows the key
		File.WriteAllLines(texts, File.ReadAllLines(texts).Where(l => !l.Contains("\"PROFIT_PER_TAP\"")));
		using (RunningGameServer server = GameServer.Start(new GameServerOptions { InfoDocsFolder = docs }))
		{
			Commands g = Start(d, false, server.Url);
			g.Run("wait 1");
			Assert.True(GHTime.instance.IsTimeSyncedToServer());
			Assert.InRange((GHTime.currentTimeUTC - DateTime.UtcNow).TotalSeconds, -2, 2);
			Assert.Equal(2, Directory.GetFiles(Path.Combine(d, "gamedata")).Length);
			Assert.Equal("Version is too low! Please update the game to <color=#800000ff>v9.0.0</color>.", Shown(g, "AlertPanel(Clone)/description"));
			g.Run("click AlertPanel(Clone)/yesButton");
			Assert.Contains(Engine.OpenedURLs, u => u.StartsWith("https://play.google.com/store/apps/details?id="));

			File.WriteAllText(vars, original.Replace("\"needToShowStartMessage\",\"Google\":\"false\"", "\"needToShowStartMessage\",\"Google\":\"true\"").Replace("\"startMessageTitle\",\"Google\":\"\"", "\"startMessageTitle\",\"Google\":\"News\""));
			// a start is a new process: no strings loaded yet
			typeof(LocalizationModel).GetField("localizations", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
			g = Start(d, false, server.Url);
			g.Run("wait 1");
			Assert.Equal("PROFIT_PER_TAP", Shown(g, "PlayerStats/profitPerTapTitle"));
			// the copy downloaded last time speaks first, then the one downloaded now
			Assert.Equal("Update", Shown(g, "AlertPanel(Clone)/title"));
			Assert.Equal("News", Shown(g, "AlertPanel(Clone)#2/title"));
			Assert.Equal("0.1.0", ServerVarsModel.minVersion);
		}
	}

	[Fact]
	public void Job26_PauseSchedulesNotifications_ResumeClearsThem_OptionOffSchedulesNone()
	{
		Commands g = Start(TestGame.NewDataFolder());
		g.Run("click NameInputPanel(Clone)/yesButton");
		string p = Printed(() => g.Run("pause"));
		Assert.StartsWith("[GHPlugin] cancel all local notifications", p);
		Assert.Contains("[GHPlugin] schedule local notification: delay=86400s, title=\"Money is waiting\", body=\"Your businesses miss you. Come back and build your empire!\", id=0", p);
		Assert.Contains("delay=604800s", p);
		Assert.Contains("delay=1209600s", p);
		Assert.Equal("[GHPlugin] cancel all local notifications", Printed(() => g.Run("resume")).Trim());

		Taps(g, 6);
		g.Run("click BusinessTab");
		g.Run("click BusinessRow(Clone)/upgradeButton");
		Assert.Contains("delay=86400s, title=\"Money is waiting\", body=\"Your businesses earned $86,400 while you were away. Come and collect it!\", id=0", Printed(() => g.Run("pause")));
		g.Run("resume");

		g.Run("click optionsButton");
		g.Run("click OptionPanel(Clone)/notificationButton");
		Assert.DoesNotContain("schedule", Printed(() => g.Run("pause")));
	}
}
