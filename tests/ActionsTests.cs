using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Car actions, the rewarded offer, the game-over and pause menus and the ads around them, through the example's scene.
public class ActionsTests
{
	static PlayerCar Player { get { return PlayerCar.active; } }

	static void Until(Func<bool> done, int frames = 3000)
	{
		for (int i = 0; i < frames && !done(); i++) {
			Program.Frames(1);
		}
		Assert.True(done());
	}

	// The example's scene with that car bought with coins and chosen, as the garage leaves it.
	static void BootWith(string model)
	{
		string folder = TestEnv.Fresh();
		PlayerData.Instance.Coins.CreditAmount(30000);
		Assert.True(PlayerData.Instance.UnlockItemWithCoins(model, 10000));
		PlayerVault.SetString("CarModel", model);
		SceneBuilder.Boot(folder);
		Program.Frames(30);
	}

	// From the menu (or the queued start) until the car drives on the road.
	static void Race()
	{
		if (!MainMenu.Instance.GameStarted) {
			Program.Run("tap TapToRace");
		}
		Until(() => Player.car.Autobahn != null && Player.car.BahnPosition > 0f);
	}

	static void ToEnd()
	{
		Until(() => GameOverMenu.Instance.visible || RewardedVideoCanvas.Instance.visible);
	}

	static string Output(Action run)
	{
		TextWriter console = Console.Out;
		StringWriter w = new StringWriter();
		Console.SetOut(w);
		try { run(); } finally { Console.SetOut(console); }
		return w.ToString();
	}

	static bool Near(Car c, float d)
	{
		return c != Player.car && (c.transform.position - Player.transform.position).magnitude < d;
	}

	// Jobs

	[Fact]
	public void PickupDetonatesItselfWreckingAndThrowingTheTrafficAround()
	{
		BootWith("Pickup");
		Race();
		Car victim = null;
		// A driving car in another lane, so the blast throws it sideways (the road runs along z).
		Until(() => (victim = Car.OnRoad.FirstOrDefault(c => Near(c, 20f) && !c.HasCrashed && c.Lane != Player.car.Lane)) != null);
		float side = victim.transform.position.x - Player.transform.position.x;
		Program.Run("swipe up");
		Assert.True(Player.car.HasCrashed && victim.HasCrashed);
		Assert.True(Player.damageCaused >= victim.damage);
		Assert.True(victim.rigidbody.velocity.x * side > 0f);
		Assert.Single(Engine.Find("CrashExplosion(Clone)"));
		Program.Frames(90);
		Assert.Empty(Engine.Find("CrashExplosion(Clone)"));
	}

	[Fact]
	public void AfterACrashReturnUsesOneDynamiteForAnExplosion()
	{
		TestEnv.Boot();
		Race();
		Until(() => Player.car.HasCrashed);
		float damage = Player.damageCaused;
		Program.Run("key Return");
		Program.Frames(2);
		Assert.Equal(2, PlayerData.Instance.Dynamite.Count);
		Assert.Single(Engine.Find("Explosion(Clone)"));
		Assert.True(Player.damageCaused > damage);
	}

	[Fact]
	public void IceTruckJumpsSpinningOverTheTraffic()
	{
		BootWith("IceTruck");
		Race();
		Program.Run("key Space");
		Program.Frames(15);
		Assert.True(Player.car.spinning);
		Assert.True(Player.transform.position.y > 2f);
		Program.Frames(30);
		Assert.False(Player.car.spinning);
	}

	// The second game offers the video (the counters' default); watched, the rocket strike comes before game over.
	[Fact]
	public void AWatchedVideoBringsTheRocketStrikeThenGameOver()
	{
		TestEnv.Boot();
		PlayerPrefs.SetInt("RewardOfferCur", 1);
		Race();
		ToEnd();
		Assert.True(RewardedVideoCanvas.Instance.visible);
		float damage = Player.damageCaused;
		Program.Run("button AcceptButton");
		Assert.False(RewardedVideoCanvas.Instance.visible);
		Assert.Single(Engine.Find("RocketStrike(Clone)"));
		Until(() => GameOverMenu.Instance.visible);
		Assert.Empty(Engine.Find("RocketStrike(Clone)"));
		Assert.True(Player.damageCaused > damage);
	}

	[Fact]
	public void ADeclinedOfferHidesAndGameOverFollows()
	{
		TestEnv.Boot();
		PlayerPrefs.SetInt("RewardOfferCur", 1);
		Race();
		ToEnd();
		Program.Run("button DeclineButton");
		Program.Frames(1);
		Assert.False(RewardedVideoCanvas.Instance.visible);
		Assert.True(GameOverMenu.Instance.visible);
		Assert.Empty(Engine.Find("RocketStrike(Clone)"));
	}

	[Theory]
	[InlineData("HomeButton", false)]
	[InlineData("PlayButton", true)]
	public void GameOverHomeAndPlayReloadTheLevelWithTimeRunning(string button, bool racing)
	{
		TestEnv.Boot();
		Race();
		ToEnd();
		MainMenu menu = MainMenu.Instance;
		Assert.Equal(0f, Time.timeScale);
		Program.Run("button " + button);
		Program.Frames(20);
		Assert.NotSame(menu, MainMenu.Instance);
		Assert.Equal(racing, MainMenu.Instance.GameStarted);
		Assert.False(GameOverMenu.Instance.visible);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void TheShownGameOverAsksForAReviewAndKeepsTheAnswer()
	{
		TestEnv.Boot();
		PlayerPrefs.SetInt("ReviewLaunches", 2);
		PlayerPrefs.SetString("ReviewFirstLaunch", (DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 72 * 3600).ToString());
		Race();
		ToEnd();
		Assert.Null(NativeDialogs.Open);
		Program.Frames(20);
		Assert.Contains("[Rate now]", NativeDialogs.Open.ToString());
		Program.Run("dialog Rate now");
		Assert.Equal(1, PlayerPrefs.GetInt("HasReviewed", 0));
	}

	[Fact]
	public void PauseStopsGameTimeContinueRunsItAndHomeEndsTheRace()
	{
		TestEnv.Boot();
		Race();
		Program.Run("click 48 672");
		Program.Frames(20);
		Vector3 at = Player.transform.position;
		Program.Frames(20);
		Assert.True(PauseMenu.Instance.visible);
		Assert.Equal(at, Player.transform.position);
		Program.Run("click 940 595");
		Program.Frames(20);
		Assert.False(PauseMenu.Instance.visible);
		Assert.NotEqual(at, Player.transform.position);

		MainMenu menu = MainMenu.Instance;
		Program.Run("key Escape");
		Program.Frames(20);
		Program.Run("click 172 595");
		Program.Frames(20);
		Assert.NotSame(menu, MainMenu.Instance);
		Assert.False(MainMenu.Instance.GameStarted);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void GoingHomeShowsAnInterstitial()
	{
		TestEnv.Boot();
		Race();
		ToEnd();
		Until(() => Time.realtimeSinceStartup > 31f);
		Assert.Contains("[ads] showing the default zone", Output(() => {
			Program.Run("button HomeButton");
			Program.Frames(20);
		}));
	}

	// Rules

	[Fact]
	public void TheOfferComesWhenTheGameCounterReachesTheNextOfferGame()
	{
		TestEnv.Boot();
		for (int game = 1; game <= 3; game++) {
			Race();
			ToEnd();
			Console.Error.WriteLine("game " + game + " offer " + RewardedVideoCanvas.Instance.visible + " over " + GameOverMenu.Instance.visible + " cur " + PlayerPrefs.GetInt("RewardOfferCur", 0) + " crashed " + Player.car.HasCrashed + " t " + Time.realtimeSinceStartup);
			Assert.Equal(game == 2, RewardedVideoCanvas.Instance.visible);
			Assert.Equal(game, PlayerPrefs.GetInt("RewardOfferCur", 0));
			if (game == 2) {
				Program.Run("button DeclineButton");
				Program.Frames(1);
			}
			Program.Run("button PlayButton");
			Program.Frames(20);
		}
		Assert.InRange(PlayerPrefs.GetInt("RewardOfferNext", 0), 4, 5);
	}

	[Fact]
	public void TheReviewWaitsForLaunchesAndHoursAndKeepsItsAnswers()
	{
		TestEnv.Fresh();
		long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		Func<bool> asks = () => { int open = NativeDialogs.Open == null ? 0 : 1; GameScene.AskForReview(); return NativeDialogs.Open != null && open == 0; };
		Assert.False(asks());
		Assert.False(asks());
		Assert.False(asks());
		PlayerPrefs.SetString("ReviewFirstLaunch", (now - 48 * 3600).ToString());
		Assert.True(asks());
		NativeDialogs.Press("Remind me later");
		Assert.False(asks());
		PlayerPrefs.SetString("ReviewLastLaunch", (now - 8 * 3600).ToString());
		Assert.True(asks());
		NativeDialogs.Press("No, thanks");
		PlayerPrefs.SetString("ReviewLastLaunch", "0");
		Assert.False(asks());
		Assert.Equal(6, PlayerPrefs.GetInt("ReviewLaunches", 0));
	}

	[Fact]
	public void TimeRunsAgainOnlyWhenEveryLockIsGoneAcrossPauseAndGameOver()
	{
		TestEnv.Boot();
		Race();
		ToEnd();
		Program.Run("key Escape");
		Program.Frames(2);
		Assert.True(PauseMenu.Instance.visible);
		Program.Run("button HomeButton");
		Program.Frames(20);
		Assert.Equal(1f, Time.timeScale);
		Assert.False(PauseMenu.Instance.visible);

		TimeLock a = new GameObject("A").AddComponent<TimeLock>(), b = new GameObject("B").AddComponent<TimeLock>();
		Time.timeScale = 0.5f;
		a.Lock();
		b.Lock();
		a.Unlock();
		Assert.Equal(0f, Time.timeScale);
		UnityEngine.Object.Destroy(b.gameObject);
		Program.Frames(1);
		Assert.Equal(0.5f, Time.timeScale);
	}

	[Fact]
	public void InterstitialsWaitTheirIntervalAndSkipPremiumPlayers()
	{
		TestEnv.Boot();
		Func<string> show = () => Output(GameScene.ShowInterstitial);
		Assert.Empty(show());
		Program.Frames(900);
		Assert.Contains("[ads]", show());
		Assert.Empty(show());
		Program.Frames(900);
		PlayerData.Instance.Coins.CreditAmount(100);
		Assert.True(PlayerData.Instance.UnlockItemWithCoins("pu", 100));
		Assert.Empty(show());
	}

	[Fact]
	public void TntNeedsACrashAndADynamiteElseTheFailedSoundPlays()
	{
		TestEnv.Boot();
		PlayerData.Instance.Dynamite.UseItem(3);
		Race();
		Program.Run("key Return");
		Program.Frames(1);
		Until(() => Player.car.HasCrashed);
		Assert.Contains("[audio] play Failed", Output(() => { Program.Run("key Return"); Program.Frames(1); }));
		Assert.Empty(Engine.Find("Explosion(Clone)"));
		Assert.Equal(0, PlayerData.Instance.Dynamite.Count);
	}
}
