// The host's scene: builds what the game's Unity scene file and its prefabs would hold, every field
// set before any Awake runs, art as blank placeholders.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class SceneBuilder
{
	/// <summary>
	/// Boot sets this to the URL returned by ReportingServer.Start.
	/// </summary>
	public static string ReportingUrl;

	// Where things stand: the menu car beside the road's lane 3 (x 12.15), the car park and the
	// store further back on the parking-space part (z -240..0).
	static readonly Vector3 SpawnAt = new Vector3(22f, 0f, -22f);
	/// <summary>
	/// Each camera pair is a camera position and the point it looks at. These pairs feed the
	/// starting rotation and the spline points of the menu's camera paths.
	/// </summary>
	static readonly Vector3 MenuCam = new Vector3(22f, 4.5f, -34f), MenuLook = new Vector3(22f, 0.7f, -22f);
	static readonly Vector3 RaceCam = new Vector3(12.15f, 8f, -8.5f), RaceLook = new Vector3(12.15f, 0f, 4.59f);
	static readonly Vector3 GarageCam = new Vector3(12f, 16f, -82f), GarageLook = new Vector3(12f, 0f, -60f);
	static readonly Vector3 StoreCam = new Vector3(12f, 8f, -128f), StoreLook = new Vector3(12f, 1f, -110f);

	// Sets the data folder, registers the builder for Application.LoadLevel, starts the reporting
	// server stand-in, points the reporting host at it and loads level 0.
	public static void Boot(string dataFolder, string actionFile = null) {
		Engine.DataFolder = dataFolder;
		// Later level loads call Build with the level index. Build never reads that index, so
		// every level gets the same scene.
		Engine.SceneBuilder = Build;
		ReportingUrl = ReportingServer.Start(actionFile);
		// The store's product list, set up as the game prices its products: US cents shown as dollars.
		foreach (var product in GameScene.inAppProductPricesForGA) {
			// Dividing by the decimal 100m keeps cents exact. For example, a value of 199 becomes
			// 1.99 and is stored as "$1.99".
			Prime31.GoogleIAB.Products[product.Key] = (product.Value / 100m).ToString("$0.00", System.Globalization.CultureInfo.InvariantCulture);
		}
		// Both the plain and the https reporting base URLs are redirected to the local reporting
		// server.
		WWW.Redirects[GameScene.baseReportingUrl] = ReportingUrl;
		WWW.Redirects[GameScene.baseReportingUrlHttps] = ReportingUrl;
		// Build runs inside the BeginLoad/EndLoad bracket, so the whole level-0 scene is made as
		// one load.
		Engine.BeginLoad();
		Build(0);
		Engine.EndLoad();
	}

	public static void Build(int level) {
		// One SoundEffect prefab with no clip of its own is shared by every SoundEffectSet built
		// below.
		GameObject sfxGo = Make("SoundEffect");
		Sound(sfxGo, null);
		SoundEffect sfx = Add<SoundEffect>(sfxGo);
		Prefab(sfxGo);
		// Every traffic car and player car draws from these same three crash clips.
		List<AudioClip> crashClips = new List<AudioClip> { Clip("Crash1", 1.2f), Clip("Crash2", 1.5f), Clip("Crash3", 0.9f) };
		Explosion explosion = ExplosionPrefab("Explosion", 20f, 30f);

		// GameScene: singletons, pools and store.
		GameObject sceneGo = Make("GameScene");
		GameScene scene = Add<GameScene>(sceneGo);
		Add<PlayerSetting>(sceneGo);
		// The types passed to Make are added as components right after the object is created.
		scene.singletons = Make("Singletons", null, Vector3.zero, typeof(EveryplayManager), typeof(EveryplayThumbnailPool));
		Sound(scene.singletons, null);
		Add<MasterAudio>(scene.singletons).clips = new AudioClip[] { Clip("Cash", 0.8f), Clip("Failed", 0.6f) };
		Prefab(scene.singletons);
		scene.pools = Make("Pools");
		// Each of the eight pools gets a child object named, for example, "VehiclesPool", with
		// poolName "Vehicles".
		foreach (string pool in new[] { "Bahn", "Vehicles", "Collectables", "Particles", "Decor", "SoundEffects", "Text", "Shuriken" }) {
			Add<SpawnPool>(Make(pool + "Pool", scene.pools)).poolName = pool;
		}
		Prefab(scene.pools);
		scene.store = Make("Store", sceneGo, StoreLook);
		// Entries line up with GameScene.inAppProducts by index. The loop below reads one entry
		// per product, so this array must have at least as many entries.
		int[] coins = { 0, 2000, 6000, 30000, 90000, 200000 };
		// The items' intro lifts each onto its shelf, 1 up; AnimationFrame poses them at its end.
		AnimationClip intro = AnimClip("StoreItemIntro", 1f);
		// The curve raises local y linearly from 0 at 0 s to 1 at 1 s.
		intro.SetCurve("", typeof(Transform), "localPosition.y", AnimationCurve.Linear(0f, 0f, 1f, 1f));
		for (int i = 0; i < GameScene.inAppProducts.Length; i++) {
			// Items are spaced 6 apart starting at -15. With six products they stand at x -15, -9,
			// -3, 3, 9 and 15 under the store.
			GameObject item = Make("StoreItem" + i, scene.store, new Vector3(i * 6f - 15f, 0f, 0f));
			Mesh(item, Mat("StoreItem", Color.yellow));
			Add<Animation>(item).clip = intro;
			Add<AnimationFrame>(item);
			StoreItem storeItem = Add<StoreItem>(item);
			storeItem.itemId = GameScene.inAppProducts[i];
			// A product with coins is a consumable coin pack. A zero entry, index 0 here, becomes
			// the non-consumable CoinDoubler entitlement.
			storeItem.consumable = coins[i] > 0;
			if (coins[i] > 0) {
				Add<CoinPack>(item).coins = coins[i];
			} else {
				Add<Entitlement>(item).itemId = "CoinDoubler";
			}
		}

		// Main Camera.
		GameObject camGo = Make("Main Camera", null, MenuCam, typeof(Camera), typeof(AudioListener), typeof(GameCamera), typeof(SmoothLookAt));
		// The MainCamera tag is what makes this object Camera.main, which Program.TapObject
		// projects through.
		camGo.tag = "MainCamera";
		// The camera starts at MenuCam looking toward MenuLook.
		camGo.transform.rotation = Quaternion.LookRotation(MenuLook - MenuCam);
		SplineController camSpline = Add<SplineController>(camGo);
		// With AutoStart off, the spline controller does not move the camera until something
		// starts it.
		camSpline.AutoStart = false;

		// The autobahn is built first because BuildMainMenu takes it as an argument and stores it
		// in the menu.
		Autobahn autobahn = BuildAutobahn(camGo, sfx, crashClips, explosion);
		BuildMainMenu(autobahn, scene.store, sfx, crashClips, explosion);
		BuildMenus();
	}

	static Autobahn BuildAutobahn(GameObject camGo, SoundEffect sfx, List<AudioClip> crashClips, Explosion explosion) {
		GameObject go = Make("Autobahn");
		Autobahn autobahn = Add<Autobahn>(go);
		Add<TimeLock>(go);
		// RoadPart scales z by length / 15. For example, the 240-long parking space gets z scale
		// 16, and each 15-long piece keeps scale 1.
		autobahn.partParkingSpace = RoadPart("RoadParkingSpace", 240f);
		autobahn.partBase = RoadPart("RoadBase", 15f);
		autobahn.partBaseStretched = RoadPart("RoadBaseStretched", 15f);
		autobahn.partOpen = RoadPart("RoadOpen", 15f);
		autobahn.partOpenToBase = RoadPart("RoadOpenToBase", 15f);
		autobahn.partCurve15 = RoadPart("RoadCurve15", 74f);
		// Traffic mass is length times 300, so the car weighs 1350 and the truck 3000.
		autobahn.car = TrafficPrefab("TrafficCar", 4.5f, new Vector3(1.9f, 1.5f, 4.5f), 1000f, sfx, crashClips);
		autobahn.truck = TrafficPrefab("TrafficTruck", 10f, new Vector3(2.5f, 3.2f, 10f), 2500f, sfx, crashClips);

		GameObject coin = Make("Coin", null, new Vector3(0f, 1f, 0f), typeof(CoinCollectable));
		coin.tag = Tags.Coins;
		Mesh(coin, Mat("Coin", Color.yellow));
		Add<Collectable>(coin).length = 4f;
		// The coin's collider is a trigger of radius 1, so it reports overlaps instead of blocking
		// cars.
		Add<SphereCollider>(coin, c => { c.radius = 1f; c.isTrigger = true; });
		// The coin turns 180 degrees a second around y, one full turn every two seconds.
		Add<Rotating>(coin).speed = new Vector3(0f, 180f, 0f);
		// Prefab returns the root object, so the Collectable component is fetched from it for the
		// list.
		autobahn.collectables.Add(Prefab(coin).GetComponent<Collectable>());

		autobahn.cameraObj = camGo;
		autobahn.backgroundPlane = Make("BackgroundPlane", go, new Vector3(0f, -2f, 0f));
		// The grass plane is scaled 100 by 100 and sits 2 below the road. It starts inactive.
		autobahn.backgroundPlane.transform.localScale = new Vector3(100f, 1f, 100f);
		Mesh(autobahn.backgroundPlane, Mat("Grass", Color.green));
		autobahn.backgroundPlane.SetActive(false);

		GameObject info = Make("InfoText", null, Vector3.zero, typeof(CameraFacingBillboard));
		Add<TextMesh>(info);
		// The prefab's TextMesh, not its object, is what the autobahn keeps.
		autobahn.infoTextPrefab = Prefab(info).GetComponent<TextMesh>();

		PostGameRocketStrike strike = Add<PostGameRocketStrike>(Make("RocketStrike"));
		strike.explosion = explosion;
		Prefab(strike.gameObject);
		autobahn.postGameRocketStrike = strike;
		return autobahn;
	}

	static void BuildMainMenu(Autobahn autobahn, GameObject store, SoundEffect sfx, List<AudioClip> crashClips, Explosion explosion) {
		GameObject go = Make("MainMenu");
		MainMenu menu = Add<MainMenu>(go);
		menu.autobahn = autobahn;
		menu.store = store;
		menu.cashSound = Clip("Cash", 0.8f);
		// The ground box is 400 by 400 and 1 thick, centred at local y -0.5, so its top lies at
		// local y 0 under the menu.
		Add<BoxCollider>(Make("Ground", go, new Vector3(0f, -0.5f, -100f))).size = new Vector3(400f, 1f, 400f);
		Add<EditorObject>(Make("CameraGuides", go));
		Add<Promo>(Label3D("Promo", go, SpawnAt + new Vector3(0f, 6f, 0f), "New cars in the garage!"));

		SpawnPos spawn = Add<SpawnPos>(Make("SpawnPos", go, SpawnAt));
		// Path reads its points in pairs. Here point 0 sits at SpawnAt facing (18, 0, -11), and
		// point 1 sits at (12.15, 0, 0) facing down the road toward z 10.
		spawn.startPath = Path("StartPath", go, 2.6f, SpawnAt, new Vector3(18f, 0f, -11f), new Vector3(12.15f, 0f, 0f), new Vector3(12.15f, 0f, 10f));
		menu.spawnPos = spawn;
		// Three pairs give three camera points, from the menu view to the race view behind lane 3.
		menu.cameraPathStart = Path("CameraPathStart", go, 2f, MenuCam, MenuLook, new Vector3(15f, 7f, -22f), new Vector3(12.15f, 0f, 0f), RaceCam, RaceLook);
		menu.cameraPathCarPark = Path("CameraPathCarPark", go, 2f, MenuCam, MenuLook, new Vector3(18f, 12f, -60f), GarageLook, GarageCam, GarageLook);
		menu.cameraPathStore = Path("CameraPathStore", go, 2f, GarageCam, GarageLook, new Vector3(12f, 12f, -108f), StoreLook, StoreCam, StoreLook);

		// The car park: five parking spaces, each holding a player-car prefab.
		menu.carPark = Make("CarPark", go, new Vector3(12f, 0f, -60f));
		// The crash explosion is larger than the shared one: radius 30 and force 45, against 20
		// and 30.
		Explosion crashExplosion = ExplosionPrefab("CrashExplosion", 30f, 45f);
		string[] models = { "Coupe", "CopCar", "Pickup", "IceTruck", "Tank" };
		int[] prices = { 0, 500, 5000, 10000, 25000 };
		Color[] colors = { Color.red, Color.blue, Color.white, new Color(0.6f, 0.9f, 1f, 1f), Color.green };
		// models, prices and colors are read by the same index, so they must stay the same length.
		for (int i = 0; i < models.Length; i++) {
			PlayerCar car = PlayerCarPrefab(models[i], prices[i], colors[i], sfx, crashClips, explosion, crashExplosion);
			// Spaces are 8 apart: local x -16, -8, 0, 8 and 16, which is world x 4 to 28 under
			// CarPark at x 12.
			ParkingSpace space = Add<ParkingSpace>(Make("ParkingSpace" + models[i], menu.carPark, new Vector3(i * 8f - 16f, 0f, 0f)));
			space.carPrefab = car;
			space.checkbox = CheckboxObject("Checkbox", space.gameObject, new Vector3(0f, 0f, -4f)).gameObject;
			space.padlock = Make("Padlock", space.gameObject, new Vector3(0f, 2.5f, 0f));
			Mesh(space.padlock, Mat("Padlock", Color.gray));
			space.carMeshPrefab = Make(models[i] + "Mesh");
			// The display mesh reuses the player car's own material, so the parked car and the
			// driven car share one colour.
			Mesh(space.carMeshPrefab, car.material);
			Prefab(space.carMeshPrefab);
			if (i == 0) {
				// The first model, the Coupe with price 0, is the menu's default car.
				menu.defaultPlayerCarPrefab = car;
			}
		}

		menu.bestScoreLabel = Label3D("BestScore", go, SpawnAt + new Vector3(0f, 4f, 2f), "").GetComponent<TextMesh>();
		menu.tapToRaceText = Label3D("TapToRace", go, SpawnAt + new Vector3(0f, 2.5f, -3f), "Tap to race").transform;
		Add<SimpleAnimation>(menu.tapToRaceText.gameObject);
		menu.buyDynamiteButton = CheckboxObject("BuyDynamite", go, SpawnAt + new Vector3(-5f, 0f, -5f));
		menu.buyDynamiteLabel = Label3D("BuyDynamiteLabel", go, SpawnAt + new Vector3(-5f, 1.5f, -5f), "Dynamite: 50");
		menu.carUpBtn = Make("CarUpBtn", go, SpawnAt + new Vector3(6.5f, 0f, 0f)).transform;
		menu.carDownBtn = Make("CarDownBtn", go, SpawnAt + new Vector3(-6.5f, 0f, 0f)).transform;
		Mesh(menu.carUpBtn.gameObject, Mat("Arrow", Color.white));
		Mesh(menu.carDownBtn.gameObject, Mat("Arrow", Color.white));

		// Styles given no size keep fontSize 0.
		menu.guiStyle = Style("guiStyle", 20);
		menu.regularStyle = Style("regularStyle", 14);
		menu.trophyButton = Style("trophyButton");
		menu.trophyButtonGPG = Style("trophyButtonGPG");
		menu.cameraButton = Style("cameraButton");
		menu.pauseButton = Style("pauseButton");
		menu.dynamiteButton = Style("dynamiteButton");
		menu.arrowButton = Style("arrowButton");
		menu.carButton = Style("carButton");
		menu.backButton = Style("backButton");
		menu.playButton = Style("playButton", 26);
		menu.shopButton = Style("shopButton");
		menu.raceButton = Style("raceButton");
		menu.storeButton = Style("storeButton");
		menu.restoreButton = Style("restoreButton");
		menu.coinTexture = Tex("coin");
		menu.dynamiteTexture = Tex("dynamite");
		menu.storeSign = Tex("storeSign");
		menu.storeSignPurchased = Tex("storeSignPurchased");
		menu.roundedCorners = Tex("roundedCorners");
	}

	static void BuildMenus() {
		GameObject pauseGo = Make("PauseMenu", null, Vector3.zero, typeof(TimeLock));
		PauseMenu pause = Add<PauseMenu>(pauseGo);
		pause.menuTop = Tex("menuTop");
		pause.menuBottom = Tex("menuBottom");
		pause.guiStyle = Style("pauseLabel", 30);
		// Only the pause label is centred at the top. Every other style keeps its default
		// alignment.
		pause.guiStyle.alignment = TextAnchor.UpperCenter;
		pause.playButton = Style("continueButton", 26);
		pause.trophyButton = Style("trophyButton");
		pause.homeButton = Style("homeButton");

		// The game-over menu and its uGUI canvas (shown by GameOverMenu.Show).
		GameObject overGo = Make("GameOverMenu", null, Vector3.zero, typeof(TimeLock));
		GameOverMenu over = Add<GameOverMenu>(overGo);
		over.coinTexture = Tex("coin");
		over.roundedCorners = Tex("roundedCorners");
		over.menuTop = Tex("menuTop");
		over.menuBottom = Tex("menuBottom");
		over.guiStyle = Style("gameOverLabel", 30);
		over.playButton = Style("playButton", 26);
		over.trophyButton = Style("trophyButton");
		over.homeButton = Style("homeButton");
		// The thumbnail updater sits on a child of the game-over menu object.
		over.everyplayThumbnail = Add<EveryplayTextureUpdater>(Make("EveryplayThumbnail", overGo));

		GameObject canvasGo = Ui("GameOverCanvas", overGo, 1280f, 720f);
		GameOverCanvas canvas = Add<GameOverCanvas>(canvasGo);
		over.gameOverCanvas = canvas;
		Add<CanvasGroup>(canvasGo);
		GamePanel panel = Add<GamePanel>(canvasGo);
		// The canvas animates on real time, as game time stands still under the game-over TimeLock.
		Add<Animator>(canvasGo, a => {
			a.updateMode = AnimatorUpdateMode.UnscaledTime;
			// PanelShow fires OnShownAnimationCompleted at its 0.5 s end, and PanelHide fires
			// Disable at its 0.4 s end.
			a.AddState("PanelShow", AnimClip("PanelShow", 0.5f, "OnShownAnimationCompleted"));
			a.AddState("PanelHide", AnimClip("PanelHide", 0.4f, "Disable"));
		});
		Background(canvasGo);
		UiText("DamageCausedCaption", canvasGo, "Damage caused");
		canvas.damageCausedLabel = UiText("DamageCausedLabel", canvasGo, "0 $");
		UiText("TotalDamageCaption", canvasGo, "Total damage");
		canvas.totalDamageLabel = UiText("TotalDamageLabel", canvasGo, "0 $");
		GameObject bottom = Ui("BottomPanel", canvasGo, 1280f, 160f);
		// The bottom panel's animator is added disabled and also runs on unscaled time.
		panel.bottomPanelAnimator = Add<Animator>(bottom, a => { a.AddState("BottomPanelFadeIn", AnimClip("BottomPanelFadeIn", 0.3f)); a.updateMode = AnimatorUpdateMode.UnscaledTime; a.enabled = false; });
		// The listeners are bound to this canvas instance's methods, so Program's "button
		// HomeButton" command calls canvas.HomeBtnClick.
		UiButton("HomeButton", bottom, canvas.HomeBtnClick);
		UiButton("PlayButton", bottom, canvas.PlayBtnClick);
		UiButton("StatsButton", bottom, canvas.StatsBtnClick);
		GameObject everyplay = Ui("EveryplayPanel", canvasGo, 400f, 240f);
		canvas.everyplayPanel = Add<CanvasGroup>(everyplay);
		canvas.everyplayImage = Add<RawImage>(Ui("EveryplayImage", everyplay, 320f, 180f));
		UiButton("EveryplayButton", everyplay, canvas.EveryplayBtnClick);
		// The canvas is built complete and then deactivated, so it is hidden until something
		// activates it.
		canvasGo.SetActive(false);

		// The rewarded-video offer.
		GameObject rewardGo = Ui("RewardedVideoCanvas", null, 1280f, 720f);
		RewardedVideoCanvas reward = Add<RewardedVideoCanvas>(rewardGo);
		reward.panel = Ui("Panel", rewardGo, 1280f, 720f);
		Background(reward.panel);
		UiText("OfferText", reward.panel, "Watch a video for a rocket strike?");
		UiButton("AcceptButton", reward.panel, reward.AcceptBtnClick);
		UiButton("DeclineButton", reward.panel, reward.DeclineBtnClick);

		// The HUD is a plain object of its own with no parent.
		PlayerHUD hud = Add<PlayerHUD>(Make("PlayerHUD"));
		hud.guiStyle = Style("hudLabel", 20);
		hud.coinTexture = Tex("coin");
		hud.dynamiteTexture = Tex("dynamite");
	}

	// Prefabs.

	static Transform RoadPart(string name, float length) {
		GameObject go = Make(name);
		Mesh(go, Mat("Asphalt", Color.gray));
		// A prefab of length 15 keeps scale 1, and 74 gives about 4.93.
		go.transform.localScale = new Vector3(1f, 1f, length / 15f);
		return Prefab(go).transform;
	}

	static Explosion ExplosionPrefab(string name, float radius, float force) {
		GameObject go = Make(name);
		// Each explosion prefab's 1.5 s clip carries the prefab's name, for example
		// "CrashExplosion".
		Sound(go, Clip(name, 1.5f));
		Explosion e = Add<Explosion>(go);
		e.radius = radius;
		e.force = force;
		Prefab(go);
		return e;
	}

	// A car of the traffic: the body child carries the collider and hands its hits to the car.
	static Car TrafficPrefab(string name, float length, Vector3 size, float damage, SoundEffect sfx, List<AudioClip> crashClips) {
		GameObject go = Make(name);
		go.tag = Tags.Car;
		Car car = Add<Car>(go);
		car.length = length;
		car.damage = damage;
		// The traffic body is kinematic, so physics does not move it while it drives.
		Add<Rigidbody>(go, r => { r.isKinematic = true; r.drag = 1f; r.mass = length * 300f; });
		Add<SoundEffectSet>(go, s => { s.soundEffect = sfx; s.audioClips.AddRange(crashClips); });
		GameObject body = Make("Body", go);
		// The collider centre is lifted by half the height plus 0.05. For the 1.5-high car that is
		// 0.8, which puts the box's bottom 0.05 above the car's origin.
		Add<BoxCollider>(body, c => { c.size = size; c.center = new Vector3(0f, size.y * 0.5f + 0.05f, 0f); });
		// The body child holds the collider, and this delegate points its hits back to the
		// parent's Car.
		Add<CarBodyDelegate>(body).Delegate = car;
		Mesh(body, Mat(name, Color.white));
		// materialNames and materials pair up by index, for example "Silver" with the grey
		// material.
		Add<MaterialChanger>(body, m => { m.materialNames.AddRange(new[] { "White", "Silver", "Black" }); m.materials.AddRange(new[] { Mat("White", Color.white), Mat("Silver", Color.gray), Mat("Black", Color.black) }); });
		Sound(body, Clip("CarHit", 0.5f));
		// This sound plays only on collisions with objects tagged Car.
		Add<PlayOnCollision>(body).withTag = Tags.Car;
		Prefab(go);
		return car;
	}

	static PlayerCar PlayerCarPrefab(string model, int price, Color color, SoundEffect sfx, List<AudioClip> crashClips, Explosion tnt, Explosion crashExplosion) {
		GameObject go = Make(model);
		go.tag = Tags.Player;
		// The car gets two extra sources: one without a clip that does not loop, and one looping
		// source used as the engine-start source.
		AudioSource main = Sound(go, null);
		AudioSource idle = Sound(go, null, true);
		Car car = Add<Car>(go);
		// Every model drives at 50 except the Tank at 40. Tank and IceTruck are 7 long, and the
		// others 4.5.
		car.speed = model == "Tank" ? 40f : 50f;
		car.length = model == "Tank" || model == "IceTruck" ? 7f : 4.5f;
		car.engineSound = Sound(go, Clip(model + "Engine", 2f), true);
		Add<Rigidbody>(go, r => { r.isKinematic = true; r.drag = 1f; r.mass = 1500f; });
		// car.length is already set when this lambda runs, so the box length matches the car, for
		// example 7 for the Tank.
		Add<BoxCollider>(go, c => { c.size = new Vector3(2f, 1.4f, car.length); c.center = new Vector3(0f, 0.75f, 0f); });
		Add<SoundEffectSet>(go, s => { s.soundEffect = sfx; s.audioClips.AddRange(crashClips); });
		PlayerCar pc = Add<PlayerCar>(go);
		pc.modelName = model;
		pc.unlockPrice = price;
		pc.speedGainPerMinute = 10f;
		pc.material = Mat(model, color);
		pc.tntExplosion = tnt;
		pc.engineStartAudioSource = idle;
		pc.engineStartSound = Clip("EngineStart", 1f);
		pc.engineLoopSound = Clip("EngineIdle", 2f);
		pc.engineLoopDelay = 22050;
		pc.raceStartSound = Clip("RaceStart", 1.5f);
		GameObject body = Make("Body", go);
		Mesh(body, pc.material);
		Add<MaterialChanger>(body, m => {
			// The first entry is the model's own material, paired with the model name.
			m.materialNames.AddRange(new[] { model, "Blue", "Yellow", "Black" });
			m.materials.AddRange(new[] { pc.material, Mat("Blue", Color.blue), Mat("Yellow", Color.yellow), Mat("Black", Color.black) });
		});
		if (model == "Pickup") {
			Add<Pickup>(go).crashExplosion = crashExplosion;
		} else if (model == "IceTruck") {
			IceTruck truck = Add<IceTruck>(go);
			truck.music = Sound(Make("Music", go), Clip("IceTruckMusic", 30f), true);
			truck.jumpSound = Sound(Make("JumpSound", go), Clip("Jump", 0.7f));
			// Only the IceTruck gets hasAction set.
			pc.hasAction = true;
		}
		Prefab(go);
		return pc;
	}

	// Scene pieces.

	// Child points (position, look-at target) in pairs.
	static SplinePath Path(string name, GameObject parent, float duration, params Vector3[] posLook) {
		SplinePath path = Add<SplinePath>(Make(name, parent));
		path.duration = duration;
		// Each step reads the pair i and i + 1, so posLook must have an even count. Integer
		// division names the points Point0, Point1 and so on.
		for (int i = 0; i < posLook.Length; i += 2) {
			// Each point faces from its position toward its paired look-at point.
			Make("Point" + i / 2, path.gameObject, posLook[i]).transform.rotation = Quaternion.LookRotation(posLook[i + 1] - posLook[i]);
		}
		return path;
	}

	static Checkbox CheckboxObject(string name, GameObject parent, Vector3 pos) {
		Checkbox box = Add<Checkbox>(Make(name, parent, pos));
		// The checkbox holds two children: a grey "Unchecked" mesh and a green "Checked" mesh.
		box.objectUnchecked = Make("Unchecked", box.gameObject);
		box.objectChecked = Make("Checked", box.gameObject);
		Mesh(box.objectUnchecked, Mat("Unchecked", Color.gray));
		Mesh(box.objectChecked, Mat("Checked", Color.green));
		return box;
	}

	static GameObject Label3D(string name, GameObject parent, Vector3 pos, string text) {
		GameObject go = Make(name, parent, pos);
		Add<TextMesh>(go).text = text;
		return go;
	}

	static GameObject Ui(string name, GameObject parent, float width, float height) {
		GameObject go = Make(name, parent);
		// The RectTransform's sizeDelta carries the given width and height.
		Add<RectTransform>(go).sizeDelta = new Vector2(width, height);
		return go;
	}

	static Text UiText(string name, GameObject parent, string text) {
		Text t = Add<Text>(Ui(name, parent, 600f, 60f));
		t.text = text;
		return t;
	}

	static void UiButton(string name, GameObject parent, Action onClick) {
		// The button is 160 by 100, and its onClick gets the given action as a listener.
		Add<Button>(Ui(name, parent, 160f, 100f)).onClick.AddListener(onClick);
	}

	// The tiled UI background of a canvas.
	static void Background(GameObject parent) {
		RawTiledImage image = Add<RawTiledImage>(Ui("Background", parent, 1280f, 720f));
		// The background is a blank 64 by 64 tile named "BackgroundTile", with DPI scaling on.
		image.texture = new Texture2D(64, 64) { name = "BackgroundTile" };
		image.scaleWithDpi = true;
	}

	// Helpers.

	static GameObject Make(string name, GameObject parent = null, Vector3 pos = default(Vector3), params Type[] components) {
		GameObject go = new GameObject(name);
		if (parent != null) {
			// The parent is set before the position, so pos is local to the parent, or world space
			// when there is no parent.
			go.transform.parent = parent.transform;
		}
		go.transform.localPosition = pos;
		// With no types passed, the params array is empty and nothing is added.
		foreach (Type type in components) {
			go.AddComponent(type);
		}
		return go;
	}

	static T Add<T>(GameObject go, Action<T> set = null) where T : Component {
		T c = go.AddComponent<T>();
		// The optional setter runs right after AddComponent, on the new component.
		if (set != null) {
			set(c);
		}
		return c;
	}

	static GameObject Prefab(GameObject root) {
		// The object registers as a prefab with the engine, and the same root is returned so calls
		// can chain.
		Engine.MakePrefab(root);
		return root;
	}

	static MeshRenderer Mesh(GameObject go, Material material) {
		MeshRenderer r = Add<MeshRenderer>(go);
		r.material = material;
		return r;
	}

	static AudioSource Sound(GameObject go, AudioClip clip, bool loop = false) {
		AudioSource s = Add<AudioSource>(go);
		s.clip = clip;
		s.loop = loop;
		// playOnAwake is off, so nothing sounds until code calls Play.
		s.playOnAwake = false;
		return s;
	}

	static AudioClip Clip(string name, float length) {
		return new AudioClip { name = name, length = length };
	}

	static Material Mat(string name, Color color) {
		return new Material { name = name, color = color };
	}

	static Texture2D Tex(string name) {
		return new Texture2D(32, 32) { name = name };
	}

	static GUIStyle Style(string name, int fontSize = 0) {
		// fontSize 0 is the default when no size is given, and the normal text colour is white.
		GUIStyle style = new GUIStyle { name = name, fontSize = fontSize };
		style.normal.textColor = Color.white;
		return style;
	}

	// A clip whose events all fire at its end.
	static AnimationClip AnimClip(string name, float length, params string[] endEvents) {
		AnimationClip clip = new AnimationClip { name = name, length = length };
		foreach (string fn in endEvents) {
			// Each event name fires at time equal to the clip length, that is, at its end.
			clip.AddEvent(new AnimationEvent { time = length, functionName = fn });
		}
		return clip;
	}
}
