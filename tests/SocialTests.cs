/*
 * The tests drive the example game through text commands (taps, clicks, buttons, dialog answers)
 * and check sign-in, achievements, the leaderboard, cloud saves and recording by reading platform
 * state, console output and data folders. Each test begins with TestEnv.Fresh or TestEnv.Boot,
 * which reset statics and give an empty data folder. Calling Start again on an earlier folder acts
 * as a later launch, and copying a save into a new folder acts as a second device. Helpers wait on
 * frames and click GUI rects picked by style or text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GooglePlayGames;
using UniRx;
using UnityEngine;
using Xunit;

// Sign-in, achievements, leaderboard, cloud save and recording as the example's scene joins them.
public class SocialTests
{
	/// <summary>
	/// The id SocialData gives the BestCrash board; it keys the platform's score table and begins
	/// the stats output line.
	/// </summary>
	const string BestCrashBoard = "CgkI_placeholder_bestcrash";


	// A start of the example on that data folder, run to the main menu.
	static void Start(string folder) { SceneBuilder.Boot(folder); Program.Frames(30); }

	/// <summary>
	/// Steps one frame at a time until done holds, for at most 3000 frames; the assert then fails
	/// the test instead of letting it run on forever.
	/// </summary>
	static void FramesUntil(Func<bool> done)
	{
		for (int i = 0; i < 3000 && !done(); i++) Program.Frames(1);
		Assert.True(done());
	}

	static void RaceToGameOver() { Program.Run("tap TapToRace"); FramesUntil(() => GameOverMenu.Instance.visible); }

	/// <summary>
	/// First throws when no record of the last frame matches; Invariant formatting writes the
	/// coordinates with a dot under any culture.
	/// </summary>
	static void ClickGui(Func<GuiRecord, bool> which)
	{
		Vector2 c = GUI.LastFrame.First(which).Rect.center;
		Program.Run(FormattableString.Invariant($"click {c.x} {c.y}"));
	}

	// The values an observable gives; it must complete at once.
	static bool[] Values(UniRx.IObservable<bool> source)
	{
		var values = new List<bool>();
		bool completed = false;
		// completed turns true only if completion arrives during Subscribe, so a source that
		// completes later fails the assert.
		source.Subscribe(values.Add, () => completed = true);
		Assert.True(completed);
		return values.ToArray();
	}

	// Jobs

	[Fact]
	public void BootSignsInAndSilentlyFromTheSecondLaunchOn()
	{
		string folder = TestEnv.Fresh();
		// A first launch on an empty folder signs in without the "(silently)" suffix, so the
		// newline follows the name directly.
		Assert.Contains("[gpg] signed in as Local Player" + Environment.NewLine, TestEnv.Output(() => Start(folder)));
		Assert.True(SocialManager.Instance.authenticated);
		// Statics are reset, but Start reuses the first folder, so the second boot sees the first
		// launch's data and signs in silently.
		TestEnv.Fresh();
		Assert.Contains("[gpg] signed in as Local Player (silently)", TestEnv.Output(() => Start(folder)));
	}

	[Fact]
	public void TheFirstRunSignInButtonShowsLoginFailedOrSignsIn()
	{
		string folder = TestEnv.Fresh();
		// The boot's sign-in fails, leaving the player signed out with the sign-in button on the
		// menu.
		PlayGamesPlatform.FailNextSignIn = true;
		Start(folder);
		Assert.False(SocialManager.Instance.authenticated);
		// Set again so that the first click also fails and opens the dialog; the second click,
		// after OK, succeeds.
		PlayGamesPlatform.FailNextSignIn = true;
		ClickGui(r => r.Style == "trophyButtonGPG");
		Assert.Equal("Google Play Games: Login failed [OK]", NativeDialogs.Open.ToString());
		Program.Run("dialog OK");
		ClickGui(r => r.Style == "trophyButtonGPG");
		Assert.True(SocialManager.Instance.authenticated);
	}

	[Fact]
	public void GameOverReportsTheDamageAndTheStatsButtonShowsIt()
	{
		TestEnv.Boot();
		RaceToGameOver();
		long damage = PlayerData.Instance.BestCrash.ValueLong;
		Assert.True(damage > 0);
		// A single race's damage is both the stored best crash and the score reported to the
		// board.
		Assert.Equal(damage, PlayGamesPlatform.Instance.Scores[BestCrashBoard]);
		Assert.Contains(BestCrashBoard + ": " + damage, TestEnv.Output(() => Program.Run("button StatsButton")));
	}

	// Paused by the pause menu and by the rewarded offer (due at this game over), resumed after each.
	[Fact]
	public void ARaceIsRecordedAndPlayedFromTheGameOverPanelAndTheMenuOpensTheService()
	{
		string folder = TestEnv.Fresh();
		Start(folder);
		PlayerPrefs.SetInt("RewardOfferNext", 1);
		Program.Run("tap TapToRace");
		Program.Frames(30);
		Assert.True(Everyplay.IsRecording());
		// A click at fixed coordinates, after which the next frame must show recording paused and
		// a Continue entry to click.
		Program.Run("click 48 672");
		Program.Frames(1);
		Assert.True(Everyplay.IsPaused());
		ClickGui(r => r.Text == "Continue");
		Program.Frames(30);
		Assert.False(Everyplay.IsPaused());
		FramesUntil(() => RewardedVideoCanvas.Instance.visible);
		Assert.True(Everyplay.IsPaused());
		Program.Run("button AcceptButton");
		Program.Frames(3);
		Assert.False(Everyplay.IsPaused());
		FramesUntil(() => GameOverMenu.Instance.visible);
		Program.Frames(2);
		Assert.False(Everyplay.IsRecording());
		Assert.True(Engine.Find("EveryplayPanel").Single().activeInHierarchy);
		// This folder holds only this race, so the played recording's damage equals BestCrash.
		Assert.Matches(@"playing the last recording damage=" + PlayerData.Instance.BestCrash.ValueLong + @" coins=\d+ crashes=\d+ time=\d+",
			TestEnv.Output(() => Program.Run("button EveryplayButton")));
		TestEnv.Fresh();
		// A later launch on the same folder, where the menu's camera button opens the service.
		Start(folder);
		Assert.Contains("[everyplay] showing", TestEnv.Output(() => ClickGui(r => r.Style == "cameraButton")));
	}

	[Fact]
	public void ASecondDevicesGameOverMergesTheFirstDevicesCloudSave()
	{
		string first = TestEnv.Fresh();
		Start(first);
		RaceToGameOver();
		long damage1 = PlayerData.Instance.TotalCrashValue.TotalValue;
		string second = TestEnv.Fresh();
		// The first device's save is copied in before the second boots, yet its local total still
		// starts at 0.
		Directory.CreateDirectory(Path.Combine(second, "savedgames"));
		File.Copy(Path.Combine(first, "savedgames", "PlayerData"), Path.Combine(second, "savedgames", "PlayerData"));
		Start(second);
		Assert.Equal(0, PlayerData.Instance.TotalCrashValue.TotalValue);
		RaceToGameOver();
		long damage2 = (long)PlayerCar.active.damageCaused;
		// The merge adds totals and keeps the larger best: damages 400 and 250 give 650 and 400.
		Assert.Equal(damage1 + damage2, PlayerData.Instance.TotalCrashValue.TotalValue);
		Assert.Equal(Math.Max(damage1, damage2), PlayerData.Instance.BestCrash.ValueLong);
	}

	// Rules the jobs rest on

	[Fact]
	public void SocialDataFindsEachCarAndTheBoardWhateverTheCaseAndOnlyInItsOwnList()
	{
		TestEnv.Fresh();
		SocialData db = SocialData.Instance;
		foreach (string car in new[] { "Coupe", "CopCar", "Pickup", "IceTruck", "Tank" })
			Assert.Equal("CgkI_placeholder_" + car.ToLower(), db.GetAchievement(car).gpgId);
		Assert.Equal(BestCrashBoard, db.GetLeaderboard(ConstantsSocial.Leaderboards.BestCrash).gpgId);
		// Each lookup searches only its own list, so a car name finds no board and a board name
		// finds no achievement.
		Assert.Null(db.GetLeaderboard("CopCar"));
		Assert.Null(db.GetAchievement("BestCrash"));
		Assert.Null(db.GetAchievement("Bus"));
		Assert.Null(db.GetAchievement(null));
	}

	[Fact]
	public void SocialProviderNullFailsTheSignInAtOnceAndSendsNothing()
	{
		TestEnv.Fresh();
		var none = new SocialProviderNull();
		bool failed = false;
		// The failure callback runs inside Authenticate, before the assert reads failed.
		none.Authenticate(user => Assert.Fail("signed in"), () => failed = true, false);
		Assert.True(failed);
		Assert.Empty(Values(none.UnlockAchievement(SocialData.Instance.GetAchievement("Coupe"))));
		Assert.Empty(Values(none.ReportScore(SocialData.Instance.GetLeaderboard("BestCrash"), 5)));
	}

	// Refused while signed out (no key kept), then sent by Synchronize once per player.
	[Fact]
	public void SynchronizeSendsTheUnlockedCarsAchievementsOncePerSignedInPlayer()
	{
		TestEnv.Fresh();
		PlayerData pd = PlayerData.Instance;
		pd.UnlockItemWithCoins("Tank", 0);
		pd.UnlockItemWithCoins("Pickup", 0);
		var sent = PlayGamesPlatform.Instance.Achievements;
		// While signed out, the unlock emits a single false and completes.
		Assert.Equal(new[] { false }, Values(SocialManager.Instance.UnlockAchievement("Tank")));
		pd.Synchronize();
		Assert.Empty(sent);
		// No "gpg." key is kept for a refused unlock.
		Assert.Equal("", PlayerPrefs.GetString("gpg.CgkI_placeholder_tank"));
		SocialManager.Instance.Authenticate(true);
		pd.Synchronize();
		Assert.Equal(new[] { "CgkI_placeholder_pickup", "CgkI_placeholder_tank" }, sent.Keys.OrderBy(k => k));
		sent.Clear();
		// Each sent id now has its key stored, so a second Synchronize sends nothing.
		pd.Synchronize();
		Assert.Empty(sent);
		// A stored value that differs makes Synchronize send that achievement again.
		PlayerPrefs.SetString("gpg.CgkI_placeholder_tank", "another player");
		pd.Synchronize();
		Assert.Equal("CgkI_placeholder_tank", sent.Keys.Single());
	}

	// Device B uploads its save; device A leaves the cloud alone while signed out, then signed in
	// uploads both devices' data, as a third device reads it.
	[Fact]
	public void TheCloudSaveUploadedByTheSecondDeviceHoldsBothDevicesData()
	{
		string b = TestEnv.Fresh();
		// Signs device B in, so its Synchronize writes the cloud file.
		PlayGamesPlatform.Instance.Authenticate(null);
		PlayerData.Instance.GameTime.AddAmount(20);
		PlayerData.Instance.Synchronize();
		byte[] bSave = File.ReadAllBytes(Path.Combine(b, "savedgames", GameGlobals.gpgCloudSaveFileName));
		string cloud = Path.Combine(TestEnv.Fresh(), "savedgames", GameGlobals.gpgCloudSaveFileName);
		Directory.CreateDirectory(Path.GetDirectoryName(cloud));
		File.WriteAllBytes(cloud, bSave);
		PlayerData.Instance.GameTime.AddAmount(30);
		PlayerData.Instance.Synchronize();
		// Device A, still signed out, leaves B's bytes untouched.
		Assert.Equal(bSave, File.ReadAllBytes(cloud));
		PlayGamesPlatform.Instance.Authenticate(null);
		PlayerData.Instance.Synchronize();
		byte[] merged = File.ReadAllBytes(cloud);
		TestEnv.Fresh();
		PlayerData.Instance.container.LoadFromBinary(merged);
		// B's 20 plus A's 30 read back from the merged file.
		Assert.Equal(50, PlayerData.Instance.GameTime.TotalValue);
	}
}
