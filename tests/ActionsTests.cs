/*
 * Drives the example scene frame by frame with Program.Run commands (taps, keys, screen clicks,
 * swipes, button and dialog presses) and Program.Frames, then checks game state, counts of spawned
 * objects by name, PlayerPrefs and captured console output. BootAndRace and Race bring a car onto
 * the road, Until steps frames up to a limit and then asserts its condition, and ToEnd waits for
 * either end-of-game screen. Each test starts from TestEnv.Boot, TestEnv.Fresh or BootAndRace, and
 * the constructor seeds UnityEngine.Random, since xUnit builds a new instance for every test.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Car actions, the rewarded offer, the game-over and pause menus and the ads around them, through the example's scene.
public class ActionsTests
{
	/// <summary>
	/// Read again on each use, because a reload of the level can replace the active car.
	/// </summary>
	static PlayerCar Player => PlayerCar.active;

	// The traffic is random: a fixed seed makes a failure repeatable.
	public ActionsTests() => UnityEngine.Random.seed = 1;

	/// <summary>
	/// Steps one frame at a time while done is false, at most frames times, then asserts done, so a
	/// condition never reached fails the test instead of hanging it; a condition already true costs
	/// no frame.
	/// </summary>
	static void Until(Func<bool> done, int frames = 3000) {
		for (int i = 0; i < frames && !done(); i++) Program.Frames(1);
		Assert.True(done());
	}

	// The example's scene, with that car bought with coins and chosen as the garage leaves it, racing from the main menu.
	static void BootAndRace(string model = null) {
		if (model == null) {
			TestEnv.Boot();
		} else {
			string folder = TestEnv.Fresh();
			// 30000 coins cover the 10000 unlock, which must succeed before the scene boots with
			// that model saved.
			PlayerData.Instance.Coins.CreditAmount(30000);
			Assert.True(PlayerData.Instance.UnlockItemWithCoins(model, 10000));
			PlayerVault.SetString("CarModel", model);
			SceneBuilder.Boot(folder);
			Program.Frames(30);
		}
		Race();
	}

	// From the menu (or the queued start) until the car drives on the road.
	static void Race() {
		if (!MainMenu.Instance.GameStarted) Program.Run("tap TapToRace");
		Until(() => Player.car.Autobahn != null && Player.car.BahnPosition > 0f);
	}

	/// <summary>
	/// With the default of 0 frames, the command's effect is checked in the same frame it ran.
	/// </summary>
	static void Do(string command, int frames = 0) {
		Program.Run(command);
		Program.Frames(frames);
	}

	/// <summary>
	/// The offer screen shows ahead of game over when a video is due, so either one ends the wait.
	/// </summary>
	static void ToEnd() => Until(() => GameOverMenu.Instance.visible || RewardedVideoCanvas.Instance.visible);

	/// <summary>
	/// Spawned prefabs are counted under their "(Clone)" names.
	/// </summary>
	static int Live(string name) => Engine.Find(name).Count();

	// Jobs

	[Fact]
	public void PickupDetonatesItselfWreckingAndThrowingTheTrafficAround() {
		BootAndRace("Pickup");
		// A driving car in another lane, so the blast throws it sideways (the road runs along z).
		Car victim = null;
		Until(() => (victim = Car.OnRoad.FirstOrDefault(c => c != Player.car && !c.HasCrashed && c.Lane != Player.car.Lane
			&& (c.transform.position - Player.transform.position).magnitude < 25f)) != null);
		// The sign of the victim's x offset; a positive product with its x velocity means the
		// blast pushed it further to that side.
		float side = victim.transform.position.x - Player.transform.position.x;
		Program.Run("swipe up");
		Assert.True(Player.car.HasCrashed && victim.HasCrashed);
		Assert.True(Player.damageCaused >= victim.damage);
		Assert.True(victim.rigidbody.velocity.x * side > 0f);
		Assert.Equal(1, Live("CrashExplosion(Clone)"));
		Program.Frames(90);
		Assert.Equal(0, Live("CrashExplosion(Clone)"));
	}

	[Fact]
	public void AfterACrashReturnUsesOneDynamiteForAnExplosion() {
		BootAndRace();
		Until(() => Player.car.HasCrashed);
		float damage = Player.damageCaused;
		Do("key Return", 2);
		// The default stock is three (the TNT test spends two and has one left), so one Return
		// leaves two.
		Assert.Equal(2, PlayerData.Instance.Dynamite.Count);
		Assert.Equal(1, Live("Explosion(Clone)"));
		Assert.True(Player.damageCaused > damage);
		Program.Frames(90);
		Assert.Equal(0, Live("Explosion(Clone)"));
	}

	[Fact]
	public void IceTruckJumpsSpinningOverTheTraffic() {
		BootAndRace("IceTruck");
		// Right behind the next car of its lane, close to crashing into it.
		Car next = null;
		// The gap runs bumper to bumper: the distance between the two positions less half of each
		// car's length must be under 3.
		Until(() => (next = Player.car.Autobahn.GetLane(Player.car.Lane).GetNextCar(Player.car.BahnPosition)) != null
			&& next.BahnPosition - next.length * 0.5f - Player.car.BahnPosition - Player.car.length * 0.5f < 3f);
		Do("key Space", 15);
		Assert.True(Player.car.spinning && Player.transform.position.y > 2f);
		// After 15 frames the player's front is past the next car's rear, so the truck went over
		// it without a crash.
		Assert.True(Player.car.BahnPosition + Player.car.length * 0.5f > next.BahnPosition - next.length * 0.5f);
		Assert.False(Player.car.HasCrashed || next.HasCrashed);
		Program.Frames(30);
		Assert.False(Player.car.spinning);
	}

	// The second game offers the video (the counters' default); watched, the rocket strike comes before game over.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void AnAcceptedOfferBringsTheRocketStrikeADeclinedOneGameOverAtOnce(bool accept) {
		BootAndRace();
		// Counts one game as played, so the race about to end is the one that reaches the offer.
		PlayerPrefs.SetInt("RewardOfferCur", 1);
		ToEnd();
		Assert.True(RewardedVideoCanvas.Instance.visible);
		float damage = Player.damageCaused;
		Program.Run(accept ? "button AcceptButton" : "button DeclineButton");
		Assert.False(RewardedVideoCanvas.Instance.visible);
		Assert.Equal(accept ? 1 : 0, Live("RocketStrike(Clone)"));
		Until(() => GameOverMenu.Instance.visible);
		// The rocket strike is gone again by the time game over shows.
		Assert.Equal(0, Live("RocketStrike(Clone)"));
		Assert.True(!accept || Player.damageCaused > damage);
	}

	[Theory]
	[InlineData("HomeButton", false)]
	[InlineData("PlayButton", true)]
	public void GameOverHomeAndPlayReloadTheLevelWithTimeRunning(string button, bool racing) {
		BootAndRace();
		ToEnd();
		MainMenu menu = MainMenu.Instance;
		// Game over stops time, and the reload must set the scale back to 1.
		Assert.Equal(0f, Time.timeScale);
		Do("button " + button, 20);
		Assert.NotSame(menu, MainMenu.Instance);
		Assert.Equal(racing, MainMenu.Instance.GameStarted);
		Assert.False(GameOverMenu.Instance.visible);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void TheShownGameOverAsksForAReviewAndKeepsTheAnswer() {
		BootAndRace();
		PlayerPrefs.SetInt("ReviewLaunches", 2);
		// Two launches and a first launch 72 hours ago make the review due at this game over.
		PlayerPrefs.SetString("ReviewFirstLaunch", (DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 72 * 3600).ToString());
		ToEnd();
		// The dialog is not open yet when game over shows; it appears within 20 frames.
		Assert.Null(NativeDialogs.Open);
		Program.Frames(20);
		Assert.Contains("[Rate now]", NativeDialogs.Open.ToString());
		Program.Run("dialog Rate now");
		Assert.Equal(1, PlayerPrefs.GetInt("HasReviewed", 0));
	}

	[Fact]
	public void PauseStopsGameTimeContinueRunsItAndHomeEndsTheRace() {
		BootAndRace();
		// Screen clicks: (48, 672) is the pause button, (940, 595) Continue and (172, 595) Home in
		// the pause menu, so these depend on the scene's layout.
		Do("click 48 672", 20);
		Vector3 at = Player.transform.position;
		Program.Frames(20);
		Assert.True(PauseMenu.Instance.visible);
		// An unchanged position over 20 frames shows that the car is frozen, not just covered by
		// the menu.
		Assert.Equal(at, Player.transform.position);
		Do("click 940 595", 20);
		Assert.False(PauseMenu.Instance.visible);
		Assert.NotEqual(at, Player.transform.position);

		MainMenu menu = MainMenu.Instance;
		Do("key Escape", 20);
		Do("click 172 595", 20);
		Assert.NotSame(menu, MainMenu.Instance);
		Assert.False(MainMenu.Instance.GameStarted);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void GoingHomeShowsAnInterstitial() {
		BootAndRace();
		ToEnd();
		// Real time is waited past 31 seconds so that the interstitial interval has run out before
		// Home.
		Until(() => Time.realtimeSinceStartup > 31f);
		Assert.Contains("[ads] showing the default zone", TestEnv.Output(() => Do("button HomeButton", 20)));
	}

	// Rules

	[Fact]
	public void TheOfferComesWhenTheGameCounterReachesTheNextOfferGame() {
		TestEnv.Boot();
		for (int game = 1; game <= 3; game++) {
			Race();
			ToEnd();
			// Only game 2 offers the video, while the counter counts every game.
			Assert.Equal(game == 2, RewardedVideoCanvas.Instance.visible);
			Assert.Equal(game, PlayerPrefs.GetInt("RewardOfferCur", 0));
			Program.Run("button DeclineButton");
			Until(() => GameOverMenu.Instance.visible);
			Program.Run("button PlayButton");
			Until(() => !GameOverMenu.Instance.visible);
		}
		// The next offer game lands at 4 or 5, and the fixed seed makes the value repeatable.
		Assert.InRange(PlayerPrefs.GetInt("RewardOfferNext", 0), 4, 5);
	}

	[Fact]
	public void TheReviewWaitsForLaunchesAndHoursAndKeepsItsAnswers() {
		TestEnv.Fresh();
		long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		// True only when this call opened the dialog; a dialog that is already open counts as no
		// ask.
		Func<bool> asks = () => { bool open = NativeDialogs.Open != null; GameScene.AskForReview(); return !open && NativeDialogs.Open != null; };
		Assert.False(asks() || asks() || asks());
		// A first launch 48 hours back makes the next call ask.
		PlayerPrefs.SetString("ReviewFirstLaunch", (now - 48 * 3600).ToString());
		Assert.True(asks());
		NativeDialogs.Press("Remind me later");
		Assert.False(asks());
		// After Remind me later, a last launch 8 hours back brings the dialog back.
		PlayerPrefs.SetString("ReviewLastLaunch", (now - 8 * 3600).ToString());
		Assert.True(asks());
		NativeDialogs.Press("No, thanks");
		// After No, thanks, even a last launch at time 0 does not bring it back.
		PlayerPrefs.SetString("ReviewLastLaunch", "0");
		Assert.False(asks());
		// Seven calls in all leave six launches counted.
		Assert.Equal(6, PlayerPrefs.GetInt("ReviewLaunches", 0));
	}

	[Fact]
	public void TimeRunsAgainOnlyWhenEveryLockIsGoneAcrossPauseAndGameOver() {
		BootAndRace();
		ToEnd();
		// Escape opens pause over game over, and Home from there must release both screens' locks.
		Do("key Escape", 2);
		Assert.True(PauseMenu.Instance.visible);
		Do("button HomeButton", 20);
		Assert.Equal(1f, Time.timeScale);
		Assert.False(PauseMenu.Instance.visible);

		// Two locks hold time at 0 and releasing one keeps it there; destroying the other's object
		// takes effect after a frame and brings back the 0.5 set before locking.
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
	public void InterstitialsWaitTheirIntervalAndSkipPremiumPlayers() {
		TestEnv.Boot();
		Func<string> show = () => TestEnv.Output(GameScene.ShowInterstitial);
		// Straight after boot the interval has not passed, so nothing shows.
		Assert.Empty(show());
		Program.Frames(900);
		Assert.Contains("[ads]", show());
		// A second call right after a shown ad shows nothing.
		Assert.Empty(show());
		Program.Frames(900);
		PlayerData.Instance.Coins.CreditAmount(100);
		// Buying "pu" makes the player premium, so no ad shows even though the interval has passed
		// again.
		Assert.True(PlayerData.Instance.UnlockItemWithCoins("pu", 100));
		Assert.Empty(show());
	}

	[Fact]
	public void TntNeedsACrashAndADynamiteElseTheFailedSoundPlays() {
		BootAndRace();
		// Leaves one dynamite out of the default three.
		PlayerData.Instance.Dynamite.UseItem(2);
		Func<string> tnt = () => TestEnv.Output(() => Do("key Return", 1));
		// A Return before any crash uses no dynamite.
		tnt();
		Assert.Equal(1, PlayerData.Instance.Dynamite.Count);
		Until(() => Player.car.HasCrashed);
		Assert.DoesNotContain("play Failed", tnt());
		Assert.Equal(0, PlayerData.Instance.Dynamite.Count);
		Program.Frames(90);
		// With no dynamite left, Return only plays Failed and spawns no explosion.
		Assert.Contains("[audio] play Failed", tnt());
		Assert.Equal(0, Live("Explosion(Clone)"));
	}
}
