/*
 * Boots the example with an optional answer file, then waits frame by frame until the expected
 * reports, dialogs or deliveries appear, sleeping briefly so the loopback HTTP exchange can run.
 * Requests sent to the reporting server are read from its shared list under its lock, and consumed
 * purchases are collected from the billing event into Consumed. Pay sets the purchase result
 * before it starts a purchase, so a purchase made without Pay ends unpaid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Prime31;
using UnityEngine;
using Xunit;

// The session report, the server's actions and purchase delivery, through the example's scene and the
// reporting server stand-in on loopback; purchases pay only through the test's own GoogleIAB.TestPurchaseResult.
public class ServerTests
{
	static readonly string Doubler = GameScene.inAppProducts[0], Small = GameScene.inAppProducts[1];
	static List<string> Consumed; // what the billing stand-in consumed since the boot

	// Boots with the session answer in a file (returned, so a test may change the next answer).
	static string Boot(string answer = null)
	{
		// A random file name per boot keeps each test's answer separate; the caller may rewrite
		// the file before the next session.
		string file = answer == null ? null : Path.Combine(TestEnv.RunFolder, "answer-" + Path.GetRandomFileName());
		if (file != null) File.WriteAllText(file, answer);
		// The list is cleared before the boot so that counts and Single see only this test's
		// requests.
		lock (ReportingServer.Requests) ReportingServer.Requests.Clear();
		TestEnv.Boot(file);
		Consumed = new List<string>();
		GoogleIABManager.consumePurchaseSucceededEvent += p => Consumed.Add(p.productId);
		return file;
	}

	// Frames (with time for the loopback server) until done.
	static void Until(Func<bool> done)
	{
		// At most 1200 frames with 1 ms sleeps; the final assert fails the test when time runs
		// out.
		for (int i = 0; i < 1200 && !done(); i++) { Program.Frames(1); System.Threading.Thread.Sleep(1); }
		Assert.True(done());
	}

	// The app in the background for more than the session resume time, then back.
	static void Resume() { Engine.ApplicationPause(true); Program.Frames(910); Engine.ApplicationPause(false); }
	static List<Dictionary<string, string>> Reports(string path) { lock (ReportingServer.Requests) return ReportingServer.Requests.Where(r => r.path == path).Select(r => r.fields).ToList(); }
	static List<string> Buttons() => GUI.LastFrame.Where(g => g.Kind == "Button").Select(g => g.Style).ToList();
	static GameObject Item(string sku) => Engine.Live<StoreItem>().Single(s => s.itemId == sku).gameObject;
	static long Coins => PlayerData.Instance.Coins.TotalValue;
	static string Install => PlayerVault.GetString("InstallId");
	/// <summary>
	/// The payload defaults to null; the result must be set before PurchaseProduct for the purchase
	/// to count as paid.
	/// </summary>
	static void Pay(string sku, string payload = null) { GoogleIAB.TestPurchaseResult = new GooglePurchase { developerPayload = payload }; GameScene.PurchaseProduct(sku); }

	// The test's own answer to every report (the server stand-in cannot verify a receipt, so it never answers valid).
	static void AnswerReports(string json)
	{
		// Port 0 lets the system pick a free loopback port, which is released and then taken by
		// the HttpListener.
		var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string url = "http://127.0.0.1:" + ((IPEndPoint) probe.LocalEndpoint).Port + "/";
		probe.Stop();
		var listener = new HttpListener { Prefixes = { url } };
		listener.Start();
		// Every request, one after another, gets the same JSON.
		System.Threading.Tasks.Task.Run(() => {
			while (true) {
				HttpListenerResponse response = listener.GetContext().Response;
				response.OutputStream.Write(System.Text.Encoding.UTF8.GetBytes(json));
				response.Close();
			}
		});
		// Reports meant for the reporting URL now go to this listener.
		WWW.Redirects[GameScene.baseReportingUrlHttps] = url;
	}

	// Jobs

	[Fact]
	public void SessionIsReportedAtBootAndOnResumeWithTheStats()
	{
		Boot();
		Until(() => Reports("/session").Count == 1);
		var boot = Reports("/session")[0];
		Assert.Equal(new[] { "app", "id", "os", "v", "lang", "store" }, boot.Keys);
		// The boot report carries exactly these six fields in this order.
		Assert.Equal(new[] { GameScene.reportingAppId, Install, "android", BundleVersionBindings.BundleVersion, "en", "play" }, boot.Values);
		PlayerData pd = PlayerData.Instance;
		pd.CoinsEarned.AddAmount(600);
		pd.GameTime.AddAmount(120);
		pd.CoinsPurchased.AddAmount(2000);
		pd.UnlockItemWithCoins("pu", 0L);
		pd.UnlockItemWithCoins("CoinDoubler", 0L);
		Resume();
		Until(() => Reports("/session").Count == 2);
		var r = Reports("/session")[1];
		// cpm 300 is the 600 earned coins over 120 of game time counted as two minutes.
		Assert.Equal(new[] { "600", "2000", "true", "true", "300" }, new[] { r["ce"], r["cp"], r["pu"], r["cd"], r["cpm"] });
	}

	[Fact]
	public void ServerActionStoresAdsAndMovesTheMenuToTheShop()
	{
		// The ads value is stored in PlayerPrefs, and goto:shop moves the menu until store buttons
		// draw.
		Boot("{\"ads\": \"unity\", \"action\": \"goto:shop\"}");
		Until(() => Buttons().Contains("storeButton"));
		Assert.Equal("unity", PlayerPrefs.GetString("ads"));
	}

	[Fact]
	public void ServerMessageBoxButtonRunsItsAction()
	{
		Boot("{\"messageBox\": {\"caption\": \"News\", \"message\": \"New cars\", \"buttons\": [\"Later\", \"Visit\"], \"actions\": [null, \"goto:garage\"]}}");
		Until(() => NativeDialogs.Open != null);
		Assert.Equal("News: New cars [Later] [Visit]", NativeDialogs.Open.ToString());
		NativeDialogs.Press("Visit");
		// Visit runs goto:garage, whose screen draws the shop button.
		Until(() => Buttons().Contains("shopButton"));
	}

	[Fact]
	public void APurchaseInTheShopIsUnpaidAndShowsTheFailureDialog()
	{
		Boot();
		long coins = Coins;
		Program.Run("key L");
		// No purchase result is set, so the second pack fails at once, with no coins and no
		// report.
		Until(() => Buttons().Contains("storeButton"));
		Program.Frames(90);
		Vector2 c = GUI.LastFrame.Where(g => g.Style == "storeButton").ElementAt(1).Rect.center;
		Program.Run(FormattableString.Invariant($"click {c.x} {c.y}"));
		Assert.Equal("PurchaseFailed".l(), NativeDialogs.Open.message);
		Assert.Equal(coins, Coins);
		Assert.Empty(Reports("/purchase"));
	}

	[Fact]
	public void APaidPurchaseIsReportedAndTheRefusedReceiptConsumedWithTheFailureDialog()
	{
		Boot();
		long coins = Coins;
		Pay(Small);
		Assert.True(NativeDialogs.ProgressShowing);
		// Progress shows until the server answers. It refuses the receipt, so nothing is delivered
		// but the purchase is consumed, and the report data contains the purchase id.
		Until(() => NativeDialogs.Open != null);
		var f = Reports("/purchase").Single();
		Assert.Equal(new[] { GameScene.reportingAppId, Install, "play", Small }, new[] { f["app"], f["id"], f["store"], f["productId"] });
		Assert.Contains(f["purchaseId"], f["data"]);
		Assert.Equal("PurchaseValidationFailed".l(), NativeDialogs.Open.message);
		Assert.False(NativeDialogs.ProgressShowing || PlayerData.Instance.IsItemUnlocked("pu") || Coins != coins);
		Assert.Equal(new[] { Small }, Consumed);
	}

	[Fact]
	public void AReportThatFailsLeavesThePurchaseForTheNextInventoryQuery()
	{
		Boot();
		// With the server down the report fails, so nothing is consumed and no dialog opens; after
		// a restart, the resume's inventory query reports and consumes the purchase.
		ReportingServer.Stop();
		Pay(Small);
		Until(() => !NativeDialogs.ProgressShowing);
		Assert.True(Consumed.Count == 0 && NativeDialogs.Open == null);
		WWW.Redirects[GameScene.baseReportingUrlHttps] = ReportingServer.Start();
		Resume();
		Until(() => Consumed.Count == 1);
		Assert.Equal(Small, Reports("/purchase").Single()["productId"]);
		Assert.Equal("PurchaseValidationFailed".l(), NativeDialogs.Open.message);
	}

	[Fact]
	public void ConsumeAsGameSceneSendsItDeliversTheStoreItem()
	{
		Boot();
		PlayerData pd = PlayerData.Instance;
		long coins = Coins;
		int pack = Item(Small).GetComponent<CoinPack>().coins;
		// Consume through SendMessage credits the pack's coins and the purchased coins, unlocks pu
		// and stops interstitials; the doubler becomes owned without any coins.
		Item(Small).SendMessage("Consume", "token", SendMessageOptions.DontRequireReceiver);
		Assert.Equal(new[] { coins + pack, pack }, new[] { Coins, pd.CoinsPurchased.TotalValue });
		Assert.True(pd.IsItemUnlocked("pu") && !GameScene.MayShowInterstitial);
		Entitlement doubler = Item(Doubler).GetComponent<Entitlement>();
		Assert.False(doubler.IsPurchased || pd.CoinDoubler);
		Item(Doubler).SendMessage("Consume", "token", SendMessageOptions.DontRequireReceiver);
		Assert.True(doubler.IsPurchased && pd.CoinDoubler);
		Assert.Equal(coins + pack, Coins);
	}

	// Rules

	[Fact]
	public void OnlyConsumablesAndEntitlementsNotOwnedAreReported()
	{
		Boot();
		// An owned entitlement and an unknown product are not reported and show no progress; each
		// of the two consumables is reported.
		PlayerData.Instance.UnlockItemWithCoins("CoinDoubler", 0L);
		Pay(Doubler);
		Pay("unknown.product");
		Assert.False(NativeDialogs.ProgressShowing);
		Pay(Small);
		Pay(Small);
		Until(() => Consumed.Count == 2);
		Assert.Equal(new[] { Small, Small }, Reports("/purchase").Select(r => r["productId"]));
	}

	[Fact]
	public void ARestoredReceiptCountsForAConsumableOnlyWithThisInstallsPayload()
	{
		Boot();
		// Every report is answered as valid and restored.
		AnswerReports("{\"valid\": true, \"restored\": true}");
		long coins = Coins;
		// A restored consumable with another install's payload is refused and consumed without
		// coins, while one bought with no payload given pays its coins.
		Pay(Small, "another install");
		Until(() => Consumed.Count == 1);
		Assert.Equal("PurchaseValidationFailed".l(), NativeDialogs.Open.message);
		Assert.Equal(coins, Coins);
		NativeDialogs.Press("OK".l());
		Pay(Small);
		Until(() => Consumed.Count == 2);
		Assert.Equal(coins + Item(Small).GetComponent<CoinPack>().coins, Coins);
		// A restored entitlement counts whatever its payload, with no dialog and no consumption.
		Pay(Doubler, "another install");
		Until(() => PlayerData.Instance.CoinDoubler);
		Assert.True(NativeDialogs.Open == null && Consumed.Count == 2);
	}

	[Fact]
	public void ActionsParseTheirTargets()
	{
		string log = TestEnv.Output(() => {
			string answer = Boot("{\"action\": \"show:1:https://a.example/x\", \"messageBox\": {\"caption\": \"C\", \"message\": \"M\", \"buttons\": [\"No\", \"Yes\"], \"action\": \"open:https://b.example/\"}}");
			Until(() => NativeDialogs.Open != null);
			NativeDialogs.Press("Yes");
			// The next answer, for the resume's session, buys the small pack from its first
			// button; being unpaid, that purchase fails.
			File.WriteAllText(answer, "{\"action\": \"show:https://c.example/1:y\", \"messageBox\": {\"caption\": \"C\", \"message\": \"M\", \"buttons\": [\"Buy\", \"No\"], \"actions\": [\"buy:" + Small + "\", null]}}");
			Resume();
			Until(() => NativeDialogs.Open != null);
			NativeDialogs.Press("Buy");
			Assert.Equal("PurchaseFailed".l(), NativeDialogs.Open.message);
		});
		// Except leaves the lines the log lacks, so every expected line must appear in the log.
		Assert.Empty(new[] { "[web] showing web view https://a.example/x", "[log] Application.OpenURL https://b.example/",
			"[web] showing web view https://c.example/1:y", "[billing] purchase of " + Small + " not paid" }.Except(log.Split(Environment.NewLine)));
	}
}
