/*
 * Tests the player's saved data: coins, stackable dynamite, unlocks, statistics, and how a second
 * device's cloud save merges in. Each test starts from TestEnv.Fresh, which restores the statics
 * and gives an empty data folder, so PlayerData.Instance loads from empty storage. TwoDevices lets
 * device B play and keeps B's local save bytes. It then starts a new world for device A, lets A
 * play, and has SyncSignedIn write B's bytes to the cloud file before A synchronizes. Quantity
 * adds up the transaction quantities for one item id, which shows whether an entry was counted
 * twice.
 */
using System;
using System.Linq;
using UniRx;
using GooglePlayGames;
using UnityEngine;
using Xunit;

// The player data as the game loads it: PlayerData.Instance from Resources, PlayerPrefs in a temp
// folder, the cloud save merged through PlayerData.Synchronize.
public class PlayerDataTests
{
	// Device B (its own data folder, so its own device id) plays and keeps its save; then device A
	// plays and synchronizes while the cloud holds B's save.
	static PlayerData TwoDevices(Action<PlayerData> playB, Action<PlayerData> playA)
	{
		TestEnv.Fresh();
		PlayerData b = PlayerData.Instance;
		playB(b);
		// The bytes must be taken now, because the next Fresh discards this world and B's
		// PlayerData with it.
		byte[] save = b.container.SaveToLocalStorage().data;

		TestEnv.Fresh();
		PlayerData a = PlayerData.Instance;
		// The merge tells B's entries apart by device id, so the two devices must not share one.
		Assert.NotEqual(b.container.deviceId, a.container.deviceId);
		playA(a);
		SyncSignedIn(a, save);
		return a;
	}

	static void SyncSignedIn(PlayerData pd, byte[] cloud = null)
	{
		PlayGamesPlatform gpg = PlayGamesPlatform.Instance;
		gpg.Authenticate(null);
		try {
			if (cloud != null) {
				// The cloud file has to hold B's save before Synchronize reads and merges it.
				gpg.SavedGame.Write(GameGlobals.gpgCloudSaveFileName, cloud, ok => Assert.True(ok));
			}
			pd.Synchronize();
		} finally {
			// Signing out in finally leaves the next test signed out even when an assertion in the
			// sync throws.
			gpg.SignOut();
		}
	}

	static int Quantity(PlayerData pd, string itemId)
	{
		// The quantities are summed rather than counted, so an unlock recorded once per device
		// would show as 2.
		return pd.container.allTransactions.Where(tx => tx.itemId == itemId).Sum(tx => tx.quantity);
	}

	// Jobs

	[Fact]
	public void CoinsAndDynamiteAreKeptAcrossAReload()
	{
		string folder = TestEnv.Fresh();
		PlayerData pd = PlayerData.Instance;
		pd.Coins.CreditAmount(40);
		Assert.Equal(2, pd.Dynamite.PurchaseItem(2, pd.Coins, 100));
		Assert.Equal(1, pd.Dynamite.UseItem(1));
		// Synchronize stores the data in this folder, and the reload below reads it back from
		// there.
		pd.Synchronize();

		Engine.Reset();
		Engine.DataFolder = folder;
		PlayerData reloaded = PlayerData.Instance;
		Assert.NotSame(pd, reloaded);
		// The numbers imply a new player starts with 500 coins and 3 dynamite: 500 + 40 − 2×100 =
		// 340 coins, and 3 + 2 − 1 = 4 dynamite.
		Assert.Equal(340, reloaded.Coins.TotalValue);
		Assert.Equal(4, reloaded.Dynamite.Count);
	}

	[Fact]
	public void UnlockingWithCoinsDebitsOnceAndAnUnaffordableUnlockChangesNothing()
	{
		TestEnv.Fresh();
		PlayerData pd = PlayerData.Instance;
		Assert.True(pd.UnlockItemWithCoins("Coupe", 200));
		// Unlocking an item that is already unlocked still returns true but takes no coins, so the
		// balance stays at 500 − 200 = 300.
		Assert.True(pd.UnlockItemWithCoins("Coupe", 200));
		Assert.True(pd.IsItemUnlocked("Coupe"));
		Assert.Equal(300, pd.Coins.TotalValue);

		int transactions = pd.container.allTransactions.Length;
		// A price of 301 is one more than the 300 balance, so the unlock is refused.
		Assert.False(pd.UnlockItemWithCoins("Tank", 301));
		Assert.False(pd.IsItemUnlocked("Tank"));
		// A comma in the extra data would split the transaction when it is saved.
		Assert.False(pd.container.UnlockItem("Tank", null, 0, "red,blue"));
		Assert.False(pd.IsItemUnlocked("Tank"));
		Assert.Equal(300, pd.Coins.TotalValue);
		Assert.Equal(transactions, pd.container.allTransactions.Length);
	}

	[Fact]
	public void ASecondDevicesSaveSumsStatisticsAndKeepsAUniqueUnlockSingle()
	{
		PlayerData a = TwoDevices(
			b => { b.GamesPlayed.AddAmount(2); b.UnlockItemWithCoins("Coupe", 100); },
			a => { a.GamesPlayed.AddAmount(3); a.UnlockItemWithCoins("Coupe", 100); });
		// The cloud now holds the merged save: merging it again must count nothing twice.
		SyncSignedIn(a);

		// The merged save went to the cloud and was merged again, yet 2 + 3 is still 5 and only
		// one of the two 100-coin debits stays, giving 400.
		Assert.Equal(5, a.GamesPlayed.TotalValue);
		Assert.True(a.IsItemUnlocked("Coupe"));
		Assert.Equal(1, Quantity(a, "coupe"));
		Assert.Equal(400, a.Coins.TotalValue);
	}

	[Fact]
	public void AResetDropsTheOtherDevicesDataEvenWhenItsSaveComesBack()
	{
		PlayerData a = TwoDevices(
			b => { b.GamesPlayed.AddAmount(2); b.UnlockItemWithCoins("Coupe", 100); },
			a => a.GamesPlayed.AddAmount(3));
		Assert.Equal(5, a.GamesPlayed.TotalValue);

		string oldDevice = a.container.deviceId;
		// A reset gives the device a new id, so B's data in the cloud save no longer counts, and
		// the coins go back to the starting 500.
		a.ResetAllValues();
		SyncSignedIn(a);

		Assert.NotEqual(oldDevice, a.container.deviceId);
		Assert.Equal(0, a.GamesPlayed.TotalValue);
		Assert.False(a.IsItemUnlocked("Coupe"));
		Assert.Equal(500, a.Coins.TotalValue);
	}

	// Rules the jobs rest on

	[Fact]
	public void PlayerValueLatestTakesTheNewerCopyMaximumTheHigherValue()
	{
		TestEnv.Fresh();
		var older = new PlayerDataContainer(DeviceManager.Instance, new PlayerPrefsSaveProvider("older"));
		var newer = new PlayerDataContainer(DeviceManager.Instance, new PlayerPrefsSaveProvider("newer"));
		var olderLatest = new PlayerValue(older, "Speed");
		var olderMax = new PlayerValue(older, "Best", 0.0, PlayerValue.SyncStrategy.Maximum);
		var newerLatest = new PlayerValue(newer, "Speed");
		var newerMax = new PlayerValue(newer, "Best", 0.0, PlayerValue.SyncStrategy.Maximum);
		olderLatest.Value = 9;
		olderMax.Value = 9;
		newerLatest.Value = 4;
		newerMax.Value = 4;
		byte[] olderSave = older.SaveToBinary();

		older.LoadFromBinary(newer.SaveToBinary());
		Assert.Equal(4, olderLatest.Value);
		Assert.Equal(9, olderMax.Value);

		newer.LoadFromBinary(olderSave);
		Assert.Equal(4, newerLatest.Value);
		Assert.Equal(9, newerMax.Value);

		// Watched before its save loads, a value still takes the saved one over its default.
		var watched = new PlayerDataContainer(DeviceManager.Instance, new PlayerPrefsSaveProvider("watched"));
		var watchedLatest = new PlayerValue(watched, "Speed");
		watchedLatest.AsObservable.Subscribe(v => { });
		watched.LoadFromBinary(olderSave);
		Assert.Equal(9, watchedLatest.Value);
	}

	[Fact]
	public void PlayerUnionMergesTheDevicesEntriesOnce()
	{
		TestEnv.Fresh();
		var one = new PlayerDataContainer(DeviceManager.Instance, new PlayerPrefsSaveProvider("one"));
		DeviceManager.Instance.ForceDeviceChange();
		var two = new PlayerDataContainer(DeviceManager.Instance, new PlayerPrefsSaveProvider("two"));
		var unionOne = new PlayerUnion(one, "Cars");
		var unionTwo = new PlayerUnion(two, "Cars");
		Assert.True(unionOne.AddEntry("coupe"));
		Assert.True(unionOne.AddEntry("tank"));
		Assert.True(unionTwo.AddEntry("tank"));
		Assert.True(unionTwo.AddEntry("pickup"));

		one.LoadFromBinary(two.SaveToBinary());
		Assert.Equal(new[] { "coupe", "pickup", "tank" }, unionOne.Entries.OrderBy(e => e).ToArray());
		Assert.False(unionOne.AddEntry("pickup"));
	}

	[Fact]
	public void AMergedNegativeBalanceUndoesTheNewestPurchases()
	{
		// B buys 4 dynamite (400), later A unlocks a car (450): together 850 of 500.
		PlayerData a = TwoDevices(
			b => Assert.Equal(4, b.Dynamite.PurchaseItem(4, b.Coins, 100)),
			a => Assert.True(a.UnlockItemWithCoins("Coupe", 450)));

		// B's 400 and A's 450 together exceed 500, so A's newer unlock is undone. That leaves 500
		// − 400 = 100 coins and 3 + 4 = 7 dynamite.
		Assert.False(a.IsItemUnlocked("Coupe"));
		Assert.Equal(7, a.Dynamite.Count);
		Assert.Equal(100, a.Coins.TotalValue);
	}

	[Fact]
	public void StackableItemsNeverGoBelowZero()
	{
		// Each device buys one and uses all four: merged, 3 + 1 + 1 - 4 - 4 would be -3.
		Action<PlayerData> play = pd => {
			Assert.Equal(1, pd.Dynamite.PurchaseItem(1, pd.Coins, 50));
			// Asking for 5 when only 4 are held uses none and returns 0.
			Assert.Equal(0, pd.Dynamite.UseItem(5));
			Assert.Equal(4, pd.Dynamite.UseItem(4));
		};
		PlayerData a = TwoDevices(play, play);

		Assert.Equal(0, a.Dynamite.Count);
		Assert.Equal(1, a.Dynamite.PurchaseItem(1, a.Coins, 50));
		Assert.Equal(1, a.Dynamite.Count);
	}
}
