/*
 * Acts as the persistent player profile, a ScriptableObject loaded from Resources. When enabled,
 * it creates a PlayerPrefs-backed container and uses reflection to bind each public balance,
 * statistic, value and stackable-item field to that container under the field's own name. It then
 * loads local storage and, outside the editor, attaches a Google cloud save provider. Synchronize
 * pushes local data to the cloud and unlocks achievements for owned cars. Cloud changes are loaded
 * into the container and written back. All subscriptions go into one CompositeDisposable.
 */
using UnityEngine;
using UnityEngine.Assertions;
using System.Collections.Generic;
using System.Reflection;
using UniRx;

public class PlayerData : ScriptableObject
{
	private static PlayerData msInstance;

	/// <summary>
	/// OnEnable uses this as the default for the public field with the same name minus "m_", so
	/// Coins starts at 500.
	/// </summary>
	[SerializeField]
	private int m_Coins = 500;
	/// <summary>
	/// Default for the Dynamite field: 3.
	/// </summary>
	[SerializeField]
	private int m_Dynamite = 3;
	
	public PlayerBalance Coins;
	public PlayerStatistic CoinsCollected;
	public PlayerStatistic CoinsPurchased;
	public PlayerStatistic CoinsEarned;
	public PlayerStackableItem Dynamite;
	public PlayerStatistic DynamiteTotal;
	public PlayerStatistic GameTime;
	public PlayerStatistic GamesPlayed;
	public PlayerStatistic TotalCrashValue;

	/// <summary>
	/// OnEnable reads this attribute and passes it to the PlayerValue. Fields without the attribute
	/// get Latest.
	/// </summary>
	[SyncStrategy(PlayerValue.SyncStrategy.Maximum)]
	public PlayerValue BestCrash;
	[SyncStrategy(PlayerValue.SyncStrategy.Maximum)]
	public PlayerValue BestCrashSecret;
	[SyncStrategy(PlayerValue.SyncStrategy.Maximum)]
	public PlayerValue Best;
	
	public PlayerStatistic Total;

	private PlayerDataContainer mDataContainer;
	protected ICloudSaveProvider mCloudSaveProvider;
	protected CompositeDisposable mDisposables = new CompositeDisposable();

	public static PlayerData Instance
	{
		get
		{
			if (msInstance == null)
			{
				// Loaded lazily on first access. Assert.IsNotNull throws if no "PlayerData" asset
				// is found in Resources.
				msInstance = (PlayerData) Resources.Load("PlayerData", typeof(PlayerData));
			}

			Assert.IsNotNull(msInstance);
			return msInstance;
		}
	}

	public PlayerDataContainer container
	{
		get
		{
			return mDataContainer;
		}
	}
	
	#region Extra variables
	
	private BehaviorSubject<bool> mCoinDoubler;
	
	#endregion
	
	/// <summary>
	/// Created on first read: the subject starts at false and then follows
	/// GetItemUnlocked("CoinDoubler"). The getter returns the latest unlock state pushed so far.
	/// </summary>
	public bool CoinDoubler
	{
		get
		{
			if (mCoinDoubler == null)
			{
				mCoinDoubler = new BehaviorSubject<bool>(false);
				GetItemUnlocked("CoinDoubler").Subscribe(mCoinDoubler).AddTo(mDisposables);
			}
			
			return mCoinDoubler.Value;
		}
	}
	
	public bool IsItemUnlocked(string itemId)
	{
		return mDataContainer.IsItemUnlocked(itemId);
	}
	
	public IObservable<bool> GetItemUnlocked(string itemId)
	{
		return mDataContainer.GetItemUnlocked(itemId);
	}
	
	/// <summary>
	/// The price is paid from the Coins balance, and the container's result is returned.
	/// </summary>
	public bool UnlockItemWithCoins(string itemId, long price)
	{
		return mDataContainer.UnlockItem(itemId, Coins, price, null);
	}
	
	protected void CreateDataContainer()
	{
		string dataKey = "";
		if (Application.isPlaying) {
			dataKey = DeviceManager.DeviceId;
		}
		
		mDataContainer = new PlayerDataContainer(DeviceManager.Instance, new PlayerPrefsSaveProvider(GameGlobals.playerDataPrefsKey));
		
		if (Application.isPlaying) {
			// While playing, each data id the container publishes becomes the Unity Analytics user
			// id.
			mDataContainer.dataIdAsObservable.Subscribe(delegate(string dataId) {
				UnityEngine.Cloud.Analytics.UnityAnalytics.SetUserId(dataId);
			}).AddTo(mDisposables);
		}
	}

	protected void CreateCloudSaveProvider()
	{
		ICloudSaveProvider provider = null;
		// In the editor no provider is created, so mCloudSaveProvider stays null; Synchronize
		// checks for this before using it.
		if (!UnityEngine.Application.isEditor)
		{
			provider = new GoogleCloudSaveProvider(GameGlobals.gpgCloudSaveFileName);
		}
		if (provider != null)
		{
			mCloudSaveProvider = provider;
			provider.cloudSave.Subscribe(OnCloudSaveChanged).AddTo(mDisposables);
		}
	}

	protected void OnCloudSaveChanged(CloudSave save)
	{
		// An empty cloud save is ignored, and nothing is written back.
		if (save.isEmpty) 
		{
			return;
		}
		
		// Cloud data is loaded into the container. The local save produced afterwards is pushed
		// back to the cloud when it is non-empty.
		mDataContainer.LoadFromBinary(save.data);
		
		var saveWithMergedData = mDataContainer.SaveToLocalStorage();
		if (!saveWithMergedData.isEmpty)
		{
			mCloudSaveProvider.Save(saveWithMergedData);
		}
	}

	public void Synchronize()
	{
		// Local storage is synced first, then PlayerPrefs and PlayerVault are flushed to disk, and
		// only then does the cloud provider get the save.
		var localSave = mDataContainer.SyncWithLocalStorage();
		PlayerPrefs.Save();
		PlayerVault.Save();

		if (mCloudSaveProvider != null)
		{
			if (!localSave.isEmpty)
			{
				mCloudSaveProvider.Save(localSave);
			}
			
			mCloudSaveProvider.Synchronize();
		}

		if (SocialManager.Instance.authenticated)
		{
			// Achievements are attempted only when signed in. Each unlocked car id is passed on as
			// its achievement id.
			string[] carIds = new string[] { "Coupe", "CopCar", "Pickup", "IceTruck", "Tank" };
			foreach (var carId in carIds)
			{
				if (IsItemUnlocked(carId))
				{
					SocialManager.Instance.UnlockAchievement(carId);
				}
			}
		}
	}
	
	public void ResetAllValues()
	{
		if (mDataContainer != null)
		{
			mDataContainer.Reset();
		}
	}

	private void OnEnable()
	{
		// The container must exist before the loop, because every wrapper is constructed with it.
		CreateDataContainer();

		// Initialize player data
		var privateInstanceFields = typeof(PlayerData).GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
		var publicInstanceFields = typeof(PlayerData).GetFields();
		var balanceType = typeof(PlayerBalance);
		var statisticType = typeof(PlayerStatistic);
		var valueType = typeof(PlayerValue);
		var stackableItemType = typeof(PlayerStackableItem);
		var syncStrategyType = typeof(SyncStrategyAttribute);
		
		var privateInstanceFieldsDict = new Dictionary<string, FieldInfo>();
		foreach (var privateInstanceField in privateInstanceFields)
		{
			// For example, m_Coins is stored under "Coins", so the public Coins field can find its
			// default.
			if (privateInstanceField.Name.StartsWith("m_"))
			{
				privateInstanceFieldsDict.Add(privateInstanceField.Name.Substring(2), privateInstanceField);
			}
		}
		
		foreach (var publicInstanceField in publicInstanceFields)
		{
			if (publicInstanceField.FieldType == balanceType && mDataContainer != null)
			{
				FieldInfo privateInstanceField;
				object defaultValue = null;
				// The default is taken only when the private field is an int; otherwise the
				// wrapper gets 0.
				if (privateInstanceFieldsDict.TryGetValue(publicInstanceField.Name, out privateInstanceField))
				{
					if (privateInstanceField.FieldType == typeof(int))
					{
						defaultValue = privateInstanceField.GetValue(this);
					}
				}
				PlayerBalance balance = new PlayerBalance(mDataContainer, publicInstanceField.Name, defaultValue != null ? (int)defaultValue : 0);
				publicInstanceField.SetValue(this, balance);
			}
			else if (publicInstanceField.FieldType == statisticType && mDataContainer != null)
			{
				FieldInfo privateInstanceField;
				object defaultValue = null;
				if (privateInstanceFieldsDict.TryGetValue(publicInstanceField.Name, out privateInstanceField))
				{
					if (privateInstanceField.FieldType == typeof(int))
					{
						defaultValue = privateInstanceField.GetValue(this);
					}
				}
				PlayerStatistic statistic = new PlayerStatistic(mDataContainer, publicInstanceField.Name, defaultValue != null ? (int)defaultValue : 0);
				publicInstanceField.SetValue(this, statistic);
			}
			else if (publicInstanceField.FieldType == valueType && mDataContainer != null)
			{
				FieldInfo privateInstanceField;
				object defaultValue = null;
				if (privateInstanceFieldsDict.TryGetValue(publicInstanceField.Name, out privateInstanceField))
				{
					// PlayerValue defaults come from a private double field. With none, as for
					// Best, BestCrash and BestCrashSecret, 0.0 is used.
					if (privateInstanceField.FieldType == typeof(double))
					{
						defaultValue = privateInstanceField.GetValue(this);
					}
				}
				PlayerValue.SyncStrategy syncStrategy = PlayerValue.SyncStrategy.Latest;
				object[] syncStrategyAttributes = publicInstanceField.GetCustomAttributes(syncStrategyType, false);
				if (syncStrategyAttributes != null && syncStrategyAttributes.Length > 0)
				{
					syncStrategy = ((SyncStrategyAttribute)syncStrategyAttributes[0]).strategy;
				}
				PlayerValue playerValue = new PlayerValue(mDataContainer, publicInstanceField.Name, defaultValue != null ? (double)defaultValue : 0.0, syncStrategy);
				publicInstanceField.SetValue(this, playerValue);
			}
			else if (publicInstanceField.FieldType == stackableItemType && mDataContainer != null)
			{
				FieldInfo privateInstanceField;
				object defaultValue = null;
				if (privateInstanceFieldsDict.TryGetValue(publicInstanceField.Name, out privateInstanceField))
				{
					if (privateInstanceField.FieldType == typeof(int))
					{
						defaultValue = privateInstanceField.GetValue(this);
					}
				}
				PlayerStackableItem stackableItem = new PlayerStackableItem(mDataContainer, publicInstanceField.Name, defaultValue != null ? (int)defaultValue : 0);
				publicInstanceField.SetValue(this, stackableItem);
			}
		}
		
		if (mDataContainer != null)
		{
			// Stored values are loaded only after every field has been bound to the container.
			mDataContainer.LoadFromLocalStorage();
		}

		// Created last, so cloud changes reach a container already loaded from local storage.
		CreateCloudSaveProvider();
	}
	
	private void OnDisable()
	{
		// Drops the subscriptions, including the coin doubler's; mCoinDoubler is reset, so the next
		// read subscribes to the container of the next OnEnable.
		mDisposables.Clear();
		mCoinDoubler = null;
	}
}
