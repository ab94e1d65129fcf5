/*
 * Drives the example scene with the script lines a player's input would produce (taps, clicks at
 * screen points, keys, dialog presses), steps frames, then checks camera positions, PlayerData,
 * the last GUI frame and open native dialogs. Pd and CameraAt are properties, so each read follows
 * the latest boot, and Space and Checked search the live parking spaces. The later tests build a
 * MaterialChanger, Checkbox or ParkingSpace alone on a fresh engine and check that component's
 * rules.
 */
using System.Globalization;
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using Xunit;

// The main menu, garage, shop and back key of the example's scene, tapped as a phone taps.
public class MenuTests {
	static readonly Vector3 HomeCam = new Vector3(22f, 4.5f, -34f), GarageCam = new Vector3(12f, 16f, -82f), StoreCam = new Vector3(12f, 8f, -128f);

	static PlayerData Pd => PlayerData.Instance;
	static Vector3 CameraAt => Camera.main.transform.position;

	// The menu as after a first race: its buttons show once some game time is played.
	static void BootPlayed() {
		TestEnv.Boot();
		// One frame after adding the game time lets the menu redraw with its buttons before the
		// first tap.
		Pd.GameTime.AddAmount(60);
		Program.Frames(1);
	}

	static void Run(params string[] lines) { foreach (string line in lines) Program.Run(line); }
	static string CarMaterial() => PlayerCar.active.GetComponentInChildren<MaterialChanger>().gameObject.renderer.material.name;
	static ParkingSpace Space(string model) => Engine.Live<ParkingSpace>().First(ps => ps.carPrefab.modelName == model);
	static string Checked() => string.Join(",", Engine.Live<ParkingSpace>().Where(ps => ps.checkbox.GetComponent<Checkbox>().Checked).Select(ps => ps.carPrefab.modelName));

	// Session reports the stand-in server got so far, after waiting up to 2 s for the count to reach `until`.
	static int Sessions(int until = 0) {
		// At most 101 polls, 20 ms and one frame apart, give the 2 s limit; the count is taken
		// under the list's lock because requests arrive on another thread.
		for (int i = 0; ; i++) {
			int n;
			lock (ReportingServer.Requests) n = ReportingServer.Requests.Count(r => r.path == "/session");
			if (n >= until || i == 100) return n;
			System.Threading.Thread.Sleep(20);
			Program.Frames(1);
		}
	}

	// Jobs

	[Fact]
	public void ColourArrowsStepTheCarAndTheColourIsKeptAtTheNextStart() {
		TestEnv.Boot();
		string folder = Engine.DataFolder;
		Run("tap CarUpBtn");
		Assert.Equal("Blue", CarMaterial());
		Run("tap CarDownBtn", "tap CarDownBtn");
		Assert.Equal("Black", CarMaterial());
		// The restart reuses the same data folder, so Black must come back from the data saved
		// before it.
		Run("key Space", "frames 2");

		TestEnv.Fresh();
		SceneBuilder.Boot(folder);
		Program.Frames(30);
		Assert.Equal("Black", CarMaterial());
	}

	[Fact]
	public void GarageSelectsASpaceUnlocksALockedCarOnceAndPlaysWithIt() {
		BootPlayed();
		// From the default 500 coins, crediting price - 400 leaves exactly 100 after buying: a
		// price of 5,000 gives 5,100, then 100.
		long price = Space("CopCar").carPrefab.unlockPrice;
		Pd.Coins.CreditAmount(price - 400);
		Run("click 65 666", "frames 70");
		Assert.Equal(GarageCam, CameraAt);
		Assert.Equal("Coupe", Checked());
		Run("tap ParkingSpaceCopCar");
		Assert.Equal("CopCar", Checked());
		// The buy button shows the price with group separators, 5000 as "5,000".
		Assert.Contains(GUI.LastFrame, r => r.Kind == "Button" && r.Text == price.ToString("#,0"));

		Run("click 1150 666", "frames 1");
		Assert.Equal(100, Pd.Coins.TotalValue);
		Assert.False(Space("CopCar").padlock.activeSelf);
		AudioSource cash = Engine.Live<MasterAudio>().Single().audio;
		Assert.True(cash.isPlaying && cash.clip.name == "Cash");
		Assert.Equal(100.0, PlayGamesPlatform.Instance.Achievements["CgkI_placeholder_copcar"]);
		Assert.Equal("g01", PlayerPrefs.GetString("gpg.CgkI_placeholder_copcar"));

		// The same point now starts the race, and coins stay at 100, so the price is charged once.
		Run("click 1150 666", "frames 150");
		Assert.Equal(("CopCar", true, 100L), (PlayerCar.active.modelName, PlayerCar.active.gameStarted, Pd.Coins.TotalValue));
	}

	[Fact]
	public void GarageWithTooFewCoinsOffersTheShop() {
		BootPlayed();
		// With the default 500 coins the Tank is out of reach: a dialog opens and coins and
		// padlock stay as they were.
		Run("click 65 666", "frames 70", "tap ParkingSpaceTank", "click 1150 666");
		Assert.Equal("Not enough coins", NativeDialogs.Open.title);
		Assert.True(Pd.Coins.TotalValue == 500 && Space("Tank").padlock.activeSelf);
		Run("dialog Visit", "frames 70");
		Assert.Equal(StoreCam, CameraAt);
	}

	[Fact]
	public void DynamiteCheckboxBuysOneForFiftyCoinsOrAsksToBuyCoins() {
		TestEnv.Boot();
		Run("tap BuyDynamite");
		// One dynamite costs 50, so 500 becomes 450; the checkbox ends unchecked and no game
		// starts.
		Assert.Equal((450L, 4), (Pd.Coins.TotalValue, Pd.Dynamite.Count));
		Assert.False(MainMenu.Instance.buyDynamiteButton.Checked || MainMenu.Instance.GameStarted);

		// 450 - 420 leaves 30, which is 20 short of the 50 price, the number the dialog states;
		// nothing is bought.
		Pd.Coins.DebitAmount(420);
		Run("tap BuyDynamite");
		Assert.Equal("You need 20 more coins. Visit the shop to get more?", NativeDialogs.Open.message);
		Assert.Equal((30L, 4), (Pd.Coins.TotalValue, Pd.Dynamite.Count));
	}

	[Fact]
	public void ShopShowsItsItemsAndAnUnpaidPurchaseCreditsNothing() {
		BootPlayed();
		Run("key L", "frames 150");
		Assert.Equal(StoreCam, CameraAt);
		// Regular-style labels in draw order: one " x 2" text, then each coin pack's amount
		// followed by its price.
		string[] labels = GUI.LastFrame.Where(r => r.Kind == "Label" && r.Style == "regularStyle").Select(r => r.Text).ToArray();
		Assert.Equal(new[] { " x 2", "$3.99", "2,000", "$1.99", "6,000", "$4.99", "30,000", "$19.99", "90,000", "$49.99", "200,000", "$99.99" }, labels);

		// The click is formatted with the invariant culture so the script line keeps a dot as
		// decimal point; with no purchase result set, it ends in an error dialog.
		Rect pack = GUI.LastFrame.Where(r => r.Style == "storeButton").ElementAt(1).Rect;
		Run(string.Format(CultureInfo.InvariantCulture, "click {0} {1}", pack.center.x, pack.center.y), "frames 1");
		Assert.Equal("Error", NativeDialogs.Open.title);
		Assert.Equal((500L, 0L), (Pd.Coins.TotalValue, Pd.CoinsPurchased.TotalValue));
		Run("dialog OK");

		// Owning the CoinDoubler and dropping one product's info change the next frame's shop:
		// five store buttons, a " Purchased" text and a "Buy" text.
		Pd.UnlockItemWithCoins("CoinDoubler", 0);
		GameScene.inAppProductInfo.Remove(GameScene.inAppProducts[1]);
		Run("frames 1");
		Assert.Equal(5, GUI.LastFrame.Count(r => r.Style == "storeButton"));
		Assert.Contains(GUI.LastFrame, r => r.Text == " Purchased");
		Assert.Contains(GUI.LastFrame, r => r.Text == "Buy");

		Run("click 65 666", "frames 70");
		Assert.Equal(GarageCam, CameraAt);
		Run("key L", "frames 70", "key H", "frames 150");
		Assert.Equal(HomeCam, CameraAt);
	}

	[Fact]
	public void BackKeyAsksToQuitInTheMenuStepsBackInGarageAndShopAndPausesARace() {
		BootPlayed();
		Run("key Escape", "frames 1");
		Assert.Equal(new[] { "Return", "Quit" }, NativeDialogs.Open.buttons);
		Run("dialog Return", "key Escape", "frames 1");
		Assert.Contains("task moved to the back", TestEnv.Output(() => Run("dialog Quit")));

		Run("key L", "frames 150", "key Escape", "frames 70");
		Assert.Equal(GarageCam, CameraAt);
		Run("key Escape", "frames 70");
		Assert.Equal(HomeCam, CameraAt);
		Assert.Null(NativeDialogs.Open);

		Run("key Space", "frames 60", "key Escape", "frames 1");
		Assert.True(PauseMenu.Instance.visible);
		Assert.Null(NativeDialogs.Open);
	}

	[Fact]
	public void AMoveToTheScreenTheMenuIsOnLeavesEscapeAndTheGarageWorking() {
		BootPlayed();
		Run("key H", "frames 30", "key Escape", "frames 1");
		Assert.Equal(new[] { "Return", "Quit" }, NativeDialogs.Open.buttons);
		Run("dialog Return", "click 65 666", "frames 150");
		Assert.Equal(GarageCam, CameraAt);
	}

	[Fact]
	public void AppPausedInARaceShowsThePauseMenuAndAfterThirtySecondsSavesAndReportsAgain() {
		// The request list is shared and not cleared here, so the expectation is the earlier
		// reports plus this boot's one.
		int sessions = Sessions() + 1;
		TestEnv.Boot();
		Assert.Equal(sessions, Sessions(sessions));
		Run("key Space", "frames 60", "pause");
		Assert.True(PauseMenu.Instance.visible);
		// 30 frames stay under the resume time: waiting for one more session times out and the
		// count stays the same.
		Run("frames 30", "resume");
		Assert.Equal(sessions, Sessions(sessions + 1));

		Pd.Coins.CreditAmount(7);
		string saved = PlayerPrefs.GetString(GameGlobals.playerDataPrefsKey);
		// 930 frames at 30 per second are 31 s, past the 30 s mark, so resuming saves the changed
		// coins and reports one new session.
		Run("pause", "frames 930", "resume");
		Assert.NotEqual(saved, PlayerPrefs.GetString(GameGlobals.playerDataPrefsKey));
		Assert.Equal(sessions + 1, Sessions(sessions + 1));
	}

	[Fact]
	public void MenuShowsTheBestCrashAfterAGame() {
		TestEnv.Boot();
		Assert.Equal("", MainMenu.Instance.bestScoreLabel.text);
		Run("key Space");
		// At most 300 rounds: the rewarded video is declined when it shows, else ten frames pass,
		// until game over.
		for (int i = 0; i < 300 && !GameOverMenu.Instance.visible; i++) {
			Program.Run(RewardedVideoCanvas.Instance.visible ? "button DeclineButton" : "frames 10");
		}
		Run("frames 60", "button HomeButton", "frames 60");
		Assert.True(Pd.BestCrash.ValueLong > 0);
		Assert.Equal(string.Format("Best: {0:#,0}$", Pd.BestCrash.ValueLong), MainMenu.Instance.bestScoreLabel.text);
	}

	// Rules

	static MaterialChanger Changer(params string[] names) {
		// The renderer starts on "Paint"; names and materials are parallel lists in the same
		// order.
		GameObject go = new GameObject("Body");
		go.AddComponent<MeshRenderer>().material = new Material { name = "Paint" };
		MaterialChanger mc = go.AddComponent<MaterialChanger>();
		mc.materialNames.AddRange(names);
		mc.materials.AddRange(names.Select(n => new Material { name = n }));
		return mc;
	}

	[Fact]
	public void MaterialChangerStepsRoundBothWaysAndAnOutOfRangeIndexKeepsTheMaterial() {
		TestEnv.Fresh();
		MaterialChanger mc = Changer("Red", "Blue", "Black");
		Renderer r = mc.gameObject.renderer;
		// From the start a step of -1 wraps to the last entry, Black; then a step of 2 wraps from
		// index 2 to 1, Blue.
		mc.StepMaterial(-1);
		Assert.Equal("Black", r.material.name);
		mc.StepMaterial(2);
		mc.ChangeMaterial("Green");
		Assert.Equal(("Blue", "Blue"), (mc.MaterialName, r.material.name));
		// Index 3 is past the three entries: the name reads null and the renderer keeps Blue; a
		// step of 1 from there lands on Red.
		mc.MaterialIndex = 3;
		Assert.Equal(((string)null, "Blue"), (mc.MaterialName, r.material.name));
		mc.StepMaterial(1);
		Assert.Equal("Red", r.material.name);

		mc = Changer();
		mc.StepMaterial(1);
		Assert.Equal("Paint", mc.gameObject.renderer.material.name);
	}

	[Fact]
	public void CheckboxShowsOneOfItsObjectsFromStartAndOnEverySet() {
		TestEnv.Fresh();
		// These objects are built between BeginLoad and EndLoad, as in a scene load, so the first
		// frame applies their start state.
		Engine.BeginLoad();
		Checkbox box = new GameObject("Box").AddComponent<Checkbox>();
		box.objectUnchecked = new GameObject("Off");
		box.objectChecked = new GameObject("On");
		Checkbox half = new GameObject("Half").AddComponent<Checkbox>();
		half.objectChecked = new GameObject("HalfOn");
		Engine.EndLoad();
		Program.Frames(1);
		Assert.True(box.objectUnchecked.activeSelf && !box.objectChecked.activeSelf);

		box.gameObject.SendMessage("SetChecked", true);
		Assert.True(box.Checked && box.objectChecked.activeSelf && !box.objectUnchecked.activeSelf);
		// Setting the current value again re-applies the objects, which shows an object that was
		// hidden from outside.
		box.objectChecked.SetActive(false);
		box.Checked = true;
		Assert.True(box.objectChecked.activeSelf);
		half.Checked = true;
		Assert.True(half.objectChecked.activeSelf);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void ParkingSpaceShowsThePadlockAndTheLockedMeshUntilItsCarIsUnlocked(bool lockedMesh) {
		TestEnv.Fresh();
		Engine.BeginLoad();
		PlayerCar car = new GameObject("CopCar").AddComponent<PlayerCar>();
		car.modelName = "CopCar";
		car.unlockPrice = 100;
		ParkingSpace space = new GameObject("Space").AddComponent<ParkingSpace>();
		space.carPrefab = car;
		space.padlock = new GameObject("Padlock");
		space.carMeshPrefab = new GameObject("Mesh");
		space.carLockedMeshPrefab = lockedMesh ? new GameObject("LockedMesh") : null;
		foreach (GameObject prefab in new[] { car.gameObject, space.carMeshPrefab, space.carLockedMeshPrefab }.Where(p => p != null)) {
			Engine.MakePrefab(prefab);
		}
		Engine.EndLoad();
		Program.Frames(1);
		GameObject mesh = Engine.Find("Mesh(Clone)").Single();
		GameObject locked = Engine.Find("LockedMesh(Clone)").SingleOrDefault();
		Assert.Equal((true, !lockedMesh, lockedMesh), (space.padlock.activeSelf, mesh.activeSelf, locked != null && locked.activeSelf));

		// The default 500 coins cover the price of 100; UpdateLock then re-reads the lock state.
		Assert.True(Pd.UnlockItemWithCoins("CopCar", 100));
		space.UpdateLock();
		Assert.Equal((false, true, false), (space.padlock.activeSelf, mesh.activeSelf, locked != null && locked.activeSelf));
	}
}
