/*
 * Bootstraps the game and acts as its service hub. Awake does per-scene work every time and guards
 * one-time setup with a static flag: persistent singletons and pools, install id, analytics,
 * in-app billing handlers, social sign-in and Unity Ads. Session reports go to a reporting server
 * as GET URLs, and a successful JSON reply can change the ad preference, run an action URI or show
 * a message box whose buttons run further action URIs. Purchases go from PurchaseProduct through
 * Google billing events into DoConsumePurchase. That coroutine posts the receipt to the server,
 * checks the verdict, passes a token to the matching StoreItem and consumes the purchase. Most
 * state is static and shared; msActiveInstance supplies the instance needed to start coroutines
 * and reach the cached store items.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using Prime31;
using System.Security.Cryptography;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class GameScene : MonoBehaviour
{
	/// <summary>
	/// Sent as the os parameter in both session and token reports.
	/// </summary>
	private static readonly string OSNAME = "android";
	private static readonly string FLURRY_API = "YOUR_FLURRY_API_KEY";

	public static readonly string ksUnityAnalyticsId = "YOUR_UNITY_ANALYTICS_ID";

	// Any platform
	public static readonly bool showHeyzapInstallSplash = true;

	// iOS configuration
	public static readonly string iosAppStoreId = "YOUR_IOS_APP_STORE_ID";
	public static readonly string iosUrlScheme = "your://app-scheme";

	// Review configuration
	public static readonly int minLaunchCountForReview = 3;
	public static readonly int hoursUntilFirstPrompt = 48;
	public static readonly int hoursBetweenPrompt = 8;

	// Android configuration
	public static readonly bool isAmazonAppStore = false;
	/// <summary>
	/// Format strings whose {0} is filled with the package name when AskForReview opens the store
	/// page.
	/// </summary>
	public static readonly string googlePlayUrlScheme = "market://details?id={0}";
	public static readonly string amazonStoreUrlScheme = "http://www.amazon.com/gp/mas/dl/android?p={0}";
	public static readonly string gcmSenderId = "YOUR_GCM_SENDER_ID";

	public static readonly string activeStoreName = "play";
	/// <summary>
	/// The store page AskForReview opens; this build points at the Google Play scheme.
	/// </summary>
	public static readonly string activeStoreUrlScheme = googlePlayUrlScheme;

	// Chartboost configuration
	public static readonly string chartboostKey = "YOUR_CHARTBOOST_KEY";
	public static readonly string chartboostSecret = "YOUR_CHARTBOOST_SECRET";

	// Reporting configuration
	public static readonly string reportingAppId = "YOUR_REPORTING_APP_ID";
	/// <summary>
	/// Static fields initialise in textual order, so both base URLs must stay above the derived
	/// URLs that concatenate them.
	/// </summary>
	public static readonly string baseReportingUrl = "https://api.gamereports.example/";
	public static readonly string baseReportingUrlHttps = "https://api.gamereports.example/";
	public static readonly string sessionReportingUrl = GameScene.baseReportingUrl + "session";
	/// <summary>
	/// Purchases post to the URL built from baseReportingUrlHttps; session and token reports use
	/// baseReportingUrl.
	/// </summary>
	public static readonly string purchaseReportingUrl = GameScene.baseReportingUrlHttps + "purchase";
	public static readonly string tokenReportingUrl = GameScene.baseReportingUrl + "token";

	// Heyzap statistics keys
	public static readonly string heyzapHighestDamage = "fZm";
	public static readonly string heyzapTotalDamage = "fZo";
	public static readonly string gcHighestDamage = "com.solvador.autobahnderby.most_damage";

	#region Facebook SDK
	// insert your own App ID here.
	public static readonly string facebookAppId = "YOUR_FACEBOOK_APP_ID";
	#endregion Facebook SDK

	// Gameplay/Monetization parameters
	public static readonly long minCoinsEarnedForStats = 100;
	public static readonly long msStartCoinsAmount = 500;
	public static readonly long msStartDynamiteAmount = 3;

	// Remote notifications
	public static readonly string gcmRemoteNotificationPrefix = "gcm:";
	public static readonly string iosRemoteNotificationPrefix = "ios:";
	public static readonly string urbanAirshipKey = "YOUR_URBAN_AIRSHIP_KEY";
	public static readonly string urbanAirshipSecret = "YOUR_URBAN_AIRSHIP_SECRET";

	// SponsorPay configuration
	public static bool msSponsorPayInitialized = false;
	public static bool msAmazonDebugMode = false; // set this flag to TRUE for SponsorPay UAT on Amazon app store
	public static readonly string sponsorPayAppId = "YOUR_SPONSORPAY_APP_ID";
	public static readonly string sponsorPaySecurityToken = "YOUR_SPONSORPAY_SECURITY_TOKEN";
	public static readonly string sponsorPayCurrencyName = "Coins";

	/// <summary>
	/// SKU list passed to queryInventory when billing becomes supported and again on session
	/// resume.
	/// </summary>
	public static readonly string[] inAppProducts = new string[] {
		"com.solvador.autobahnderby.doubler",
		"com.solvador.autobahnderby.coinpacks.small",
		"com.solvador.autobahnderby.coinpacks.medium",
		"com.solvador.autobahnderby.coinpacks.large",
		"com.solvador.autobahnderby.coinpacks.extra",
		"com.solvador.autobahnderby.coinpacks.mega"
	};

	/// <summary>
	/// Prices in cents, keyed by the same SKUs; LogPurchase divides by 100, so 399 is logged as
	/// 3.99 in inAppProductCurrencyForGA.
	/// </summary>
	public static readonly Dictionary<string, int> inAppProductPricesForGA = new Dictionary<string, int> {
		{ "com.solvador.autobahnderby.doubler", 399 },
		{ "com.solvador.autobahnderby.coinpacks.small", 199 },
		{ "com.solvador.autobahnderby.coinpacks.medium", 499 },
		{ "com.solvador.autobahnderby.coinpacks.large", 1999 },
		{ "com.solvador.autobahnderby.coinpacks.extra", 4999 },
		{ "com.solvador.autobahnderby.coinpacks.mega", 9999 }
	};

	public static readonly string inAppProductCurrencyForGA = "USD";

	/// <summary>
	/// Filled by queryInventorySucceededEvent and keyed by product id, so each query overwrites the
	/// earlier entry for a SKU.
	/// </summary>
	public static Dictionary<string, ProductInfo> inAppProductInfo = new Dictionary<string, ProductInfo>();

	/// <summary>
	/// Holds the SKU info as a plain object; Info casts it back and yields null if it holds another
	/// type.
	/// </summary>
	public struct ProductInfo {
		public string productId;
		public string price;
		object info;

		public ProductInfo(string id, string price, object info) {
			this.productId = id;
			this.price = price;
			this.info = info;
		}

		public GoogleSkuInfo Info { 
			get { return info as GoogleSkuInfo; }
		}
	};

	/// <summary>
	/// One hasher instance shared by every GetMD5Hash call.
	/// </summary>
	static MD5 md5 = new MD5CryptoServiceProvider();

    /// <summary>
    /// Set at the end of Awake so the one-time setup runs once per process, not once per scene
    /// load.
    /// </summary>
    static bool msInitialized = false;
	static bool msShowingInterstitial = false;
	static bool msMayShowInterstitial = true;
	static bool msHeyzapInitialized = false;
	static bool msHeyzapFailed = false;
	static bool msAdBusy = false;
	static bool msProcessedTransaction = false;
	/// <summary>
	/// These three flags let the push token go out exactly once: either inside the session URL or
	/// by ReportToken after the session request finishes.
	/// </summary>
	static bool msHasReportedSession = false;
	static bool msHasReportedToken = false;
	static bool msReportingSession = false;

	/// <summary>
	/// Reassigned on every Awake; static code uses it to start coroutines and to reach the current
	/// scene's store items.
	/// </summary>
	static GameScene msActiveInstance = null;
	public static bool msProgressDialogShowing = false;
	public static bool msEveryplayEnabled = false;
	static string msVersionName;
	static string msInstallId;
	/// <summary>
	/// Starts at negative infinity so the first interstitial passes the interval check. On first
	/// launch Awake sets it to the current time, which holds ads back for msAdMinInterval seconds.
	/// </summary>
	static float msLastAdShown = float.NegativeInfinity;
	static float msAdMinInterval = 30f;
	/// <summary>
	/// A pause longer than this many seconds counts as a new session when the app resumes.
	/// </summary>
	static float msSessionResumeTime = 30f;
	static bool msInAppBillingSupported = false;
	static bool msPurchaseTransactionInProgress = false;
	/// <summary>
	/// When set, it is appended to the session URL or sent by ReportToken.
	/// </summary>
	static string msRemoteNotificationToken = null;
	static float msPauseTime = 0f;
	static GameObject msPools = null;
	static GameObject msStaticObject = null;

	/// <summary>
	/// Code that handles Escape itself sets this to true earlier in the frame to suppress the
	/// default back-key behaviour; LateUpdate clears it every frame.
	/// </summary>
	public static bool BackKeyHandled = false;

    public static readonly string ChartboostLocation = "Main";

	public static GameMode GameMode = global::GameMode.Default;

	/// <summary>
	/// Prefabs: singletons and pools are instantiated once and kept across scene loads; store is
	/// scanned for StoreItem children on each Awake.
	/// </summary>
	public GameObject singletons;
	public GameObject pools;
	public GameObject store;

	/// <summary>
	/// Rebuilt on every Awake from the current scene's store, and searched by product id in the
	/// purchase helpers.
	/// </summary>
	private StoreItem[] mStoreItems;

    public static bool HeyzapInitialized {
        get { return msHeyzapInitialized; }
    }

    /// <summary>
    /// True when the "ads" preference is unset or equals "heyzap"; HandleActionDict can overwrite
    /// it from a server reply.
    /// </summary>
    public static bool PreferHeyzapAds {
        get {
            return PlayerPrefs.GetString("ads", "heyzap") == "heyzap";
        }
    }

    /// <summary>
    /// Hashes the UTF-8 bytes of the input and returns 32 lowercase hex characters; used for the
    /// install id and the purchase consume token.
    /// </summary>
    public static string GetMD5Hash(string TextToHash) {
        // Byte array representation of source string
        byte[] sourceBytes = Encoding.UTF8.GetBytes(TextToHash);

        // Generate hash value(Byte Array) for input data
        byte[] hashBytes = md5.ComputeHash(sourceBytes);

        // Convert result into a string(Hex)
        var hash = new StringBuilder();
        for (int i = 0; i < hashBytes.Length; i++) {
            // "x2" pads each byte to two lowercase digits, so 0x0A becomes "0a" and the length
            // stays fixed.
            hash.Append(hashBytes[i].ToString("x2"));
        }

        // Return the hex string
        return hash.ToString();
    }

    /// <summary>
    /// Sends the event to both Unity Analytics and Fabric Answers; any exception is swallowed so
    /// analytics failures do not reach the caller.
    /// </summary>
    public static void LogEvent(string eventName) {
        try {
            UnityEngine.Cloud.Analytics.UnityAnalytics.CustomEvent(eventName, null);
            Fabric.Answers.Answers.LogCustom(eventName, null);
        }
        catch(Exception) {}
    }

    /// <summary>
    /// Reads alternating key/value entries, so ("level", 3, "score", 120) gives {level:3,
    /// score:120}. An unpaired trailing entry is ignored, and pairs with a null key or value are
    /// skipped. A repeated key keeps its last value. A null or empty array yields null, not an
    /// empty dictionary.
    /// </summary>
    private static Dictionary<string, object> CreateParamsDict(object[] parameters) {
        Dictionary<string, object> paramsDict = null;
        if (parameters != null && parameters.Length > 0) {
            paramsDict = new Dictionary<string, object>();
            for (int i=1; i<parameters.Length; i += 2) {
                if (parameters[i-1] != null && parameters[i] != null) {
                    string key = parameters[i-1].ToString();
                    paramsDict[key] = parameters[i];
                }
            }
        }
        return paramsDict;
    }

    /// <summary>
    /// Same as the plain overload, with parameters flattened as key/value pairs by
    /// CreateParamsDict.
    /// </summary>
    public static void LogEvent(string eventName, params object[] parameters) {
        try {
            Dictionary<string, object> paramsDict = CreateParamsDict(parameters);
            UnityEngine.Cloud.Analytics.UnityAnalytics.CustomEvent(eventName, paramsDict);
            Fabric.Answers.Answers.LogCustom(eventName, paramsDict);
        }
        catch(Exception) {}
    }

    public static void LogEventWithArgs(string eventName, Dictionary<string,object> args) {
        try {
            UnityEngine.Cloud.Analytics.UnityAnalytics.CustomEvent(eventName, args);
            Fabric.Answers.Answers.LogCustom(eventName, args);
        }
        catch(Exception) {}
    }

    public static bool InputBlocked {
        get {
            return false;
        }
    }

    public static bool MayShowInterstitial {
        get { return msMayShowInterstitial; }
        set {
            msMayShowInterstitial = value;
        }
    }

    /// <summary>
    /// Shows an ad only if interstitials are allowed, item "pu" is not unlocked, and
    /// msAdMinInterval has passed since the last ad finished. For example, an ad closed at 100 s
    /// blocks another until 130 s.
    /// </summary>
    public static void ShowInterstitial() {
		if (!msMayShowInterstitial) {
			return;
		}
        if (PlayerData.Instance.IsItemUnlocked("pu")) {
            return;
        }
		if (Time.realtimeSinceStartup - msLastAdShown < msAdMinInterval) {
			return;
		}
        msAdBusy = true;
        // msLastAdShown is updated in the result callback, so the interval counts from when the ad
        // ends, not when it starts.
        Advertisement.Show(null, new ShowOptions { resultCallback = result => { msAdBusy = false; msLastAdShown = Time.realtimeSinceStartup; } });
	}

    public static void CacheInterstitial() {
        if (PlayerData.Instance.IsItemUnlocked("pu")) {
            //  Because we have the ability to restore purchases at the game loading, it is important
            //  we check PlayerData for the purchased items. We DO NOT want to request Ads from the
            //  advertising service/SDKs in the case the user does not want to see any ad in the first place.
            return;
        }
    }

	/// <summary>
	/// Builds a GET URL with escaped app, install id, OS, version, language and store, then appends
	/// optional stats and starts the request. Does nothing in the editor.
	/// </summary>
	private static void ReportSession() {
		if (Application.isEditor) {
			return;
		}

		// Falls back to "unknown" if Awake did not read a bundle version.
		string version = msVersionName != null ? msVersionName : "unknown";
		string sessionUrl = string.Format("{0}?app={1}&id={2}&os={3}&v={4}&lang={5}",
		                                  GameScene.sessionReportingUrl,
		                           		  WWW.EscapeURL(GameScene.reportingAppId),
		                           		  WWW.EscapeURL(msInstallId),
										  WWW.EscapeURL(OSNAME),
		                                  WWW.EscapeURL(version),
		                                  WWW.EscapeURL(Localize.getLangCode()));

		sessionUrl += string.Format("&store={0}",
                               WWW.EscapeURL(activeStoreName));

		if (msRemoteNotificationToken != null) {
			sessionUrl += string.Format("&token={0}",
			                           WWW.EscapeURL(msRemoteNotificationToken));
			// Marks the token as sent so that DoReporting and ReportToken do not send it again.
			msHasReportedToken = true;
		}

        long coinsEarned = PlayerData.Instance.CoinsEarned.TotalValue;
        long coinsPurchased = PlayerData.Instance.CoinsPurchased.TotalValue;
        long gameTime = PlayerData.Instance.GameTime.TotalValue;
        bool hasPremiumUpgrade = PlayerData.Instance.IsItemUnlocked("pu");
        bool hasCoinDoubler = PlayerData.Instance.IsItemUnlocked("CoinDoubler");
        // Coin stats and item flags are added only when positive or unlocked, so a fresh install
        // sends none of them.
        if (coinsEarned > 0) {
            sessionUrl += string.Format("&ce={0}", coinsEarned);
        }
        if (coinsPurchased > 0) {
            sessionUrl += string.Format("&cp={0}", coinsPurchased);
        }
        if (hasPremiumUpgrade) {
            sessionUrl += "&pu=true";
        }
        if (hasCoinDoubler) {
            sessionUrl += "&cd=true";
        }
        // Requires gameTime above zero to avoid dividing by zero. Example: 600 coins over a
        // gameTime of 300 gives 300 / 60 = 5, and 600 / 5 = 120, sent as &cpm=120.
        if (coinsEarned > minCoinsEarnedForStats && gameTime > 0) {
            int cpm = (int) (coinsEarned / (gameTime / 60d));
            sessionUrl += string.Format("&cpm={0}", cpm);
        }

		// Set before the request starts, so ReportToken may proceed once msReportingSession
		// clears.
		msHasReportedSession = true;

		// A null or inactive active instance makes StartCoroutine fail; the exception is dropped
		// and the session stays marked as reported.
		try {
			msActiveInstance.StartCoroutine(DoReporting(sessionUrl));
		}
		catch (Exception) {
		}
	}

	/// <summary>
	/// Holds msReportingSession true while the request runs so ReportToken waits. Afterwards it
	/// sends a token that arrived meanwhile, and hands the body to HandleActionDictString only when
	/// there is no error.
	/// </summary>
	private static IEnumerator DoReporting(string url) {
		msReportingSession = true;

		WWW www = new WWW(url);
		yield return www;

		msReportingSession = false;

		if (!msHasReportedToken && msRemoteNotificationToken != null) {
			ReportToken();
		}

		if (www.error == null || www.error.Length == 0) {
			HandleActionDictString(www.text);
		}
	}

	private static void ReportToken() {
		// Sends only after a session report has finished, only if a token is known, and only once.
		if (!msHasReportedSession || msReportingSession || msRemoteNotificationToken == null || msHasReportedToken) {
			return;
		}
		// Flagged before sending, so a failed request is not retried.
		msHasReportedToken = true;

		string version = msVersionName != null ? msVersionName : "unknown";
		string tokenUrl = string.Format("{0}?app={1}&id={2}&os={3}&v={4}&token={5}",
		                                GameScene.tokenReportingUrl,
		                                WWW.EscapeURL(GameScene.reportingAppId),
		                                WWW.EscapeURL(msInstallId),
		                                WWW.EscapeURL(OSNAME),
		                                WWW.EscapeURL(version),
		                                WWW.EscapeURL(msRemoteNotificationToken));

		try {
			// The request starts on construction; the response is not read.
			WWW www = new WWW(tokenUrl);
		}
		catch (Exception) {
			return;
		}
	}

	/// <summary>
	/// Posts the receipt as a form and returns the WWW for the caller to yield on. Extra parameters
	/// are name/value pairs such as "data", json, "signature", sig. Pairs with an empty name or
	/// value are dropped, and a null purchaseId is sent as the text "null".
	/// </summary>
	private static WWW ReportPurchase(string store, string productId, string purchaseId, params string[] parameters) {
		WWWForm form = new WWWForm();
		form.AddField("app", GameScene.reportingAppId);
		form.AddField("id", msInstallId);
		form.AddField("store", store);
		form.AddField("productId", productId);
		form.AddField("purchaseId", purchaseId != null ? purchaseId : "null");
		for (int i = 1; i < parameters.Length; i += 2) {
			if (!string.IsNullOrEmpty(parameters[i - 1]) && !string.IsNullOrEmpty(parameters[i])) {
				form.AddField(parameters[i - 1], parameters[i]);
			}
		}

		WWW www = new WWW(GameScene.purchaseReportingUrl, form);
		return www;
	}

	/// <summary>
	/// Dispatches server-provided action URIs: show: opens a web view, open: opens a URL
	/// externally, goto: queues a menu screen and buy: starts a purchase. Null or unknown prefixes
	/// do nothing.
	/// </summary>
	private static void InvokeAction(string actionUri) {
		if (actionUri == null) {
			return;
		}

		if (actionUri.StartsWith("show:")) {
			string url = actionUri.Substring("show:".Length);
			bool borderless = false;
		    // A leading "1:" after show: is stripped before the URL is shown, so "show:1:<url>"
		    // shows <url>.
		    if (url.StartsWith("1:")) {
		        url = url.Substring(2);
                borderless = true;
            }
			EtceteraAndroid.showWebView(url);
		}
		else if (actionUri.StartsWith("open:")) {
			string url = actionUri.Substring("open:".Length);
			Application.OpenURL(url);
		}
		else if (actionUri.StartsWith("goto:")) {
			string target = actionUri.Substring("goto:".Length);
			// Menu changes are queued only while the main menu exists and no game is running;
			// targets other than home, garage and shop are ignored.
			if (MainMenu.Instance != null && !MainMenu.Instance.GameStarted) {
				if (target == "home") {
					MainMenu.MoveToQueued = MainMenu.MenuMode.Default;
				}
                else if (target == "garage") {
					MainMenu.MoveToQueued = MainMenu.MenuMode.Garage;
				}
                else if (target == "shop") {
                    MainMenu.MoveToQueued = MainMenu.MenuMode.Shop;
				}
			}
		}
		else if (actionUri.StartsWith("buy:")) {
			string sku = actionUri.Substring("buy:".Length);
			PurchaseProduct(sku);
		}
	}

	/// <summary>
	/// Expects caption, message and a buttons list; a missing key or wrong type throws, and the
	/// exception is caught by HandleActionDict. With no buttons nothing is shown.
	/// </summary>
	private static void ShowMessageBox(System.Collections.IDictionary messageBox) {
		if (messageBox == null) {
			return;
		}

		string caption = (string) messageBox["caption"];
		string message = (string) messageBox["message"];
		System.Collections.IList list = (System.Collections.IList) messageBox["buttons"];
		string[] buttons = new string[list.Count];
		for (int i = 0; i < buttons.Length; i++) {
			buttons[i] = (string) list[i];
		}

		if (buttons.Length > 0) {
			string[] actions = new string[list.Count];
			if (messageBox.Contains("action")) {
				// A single "action" applies to the last button only, for example an OK after a
				// Cancel.
				actions[buttons.Length - 1] = messageBox["action"] as string;
			}
			// "actions" maps one action per button and replaces any single "action". It must have
			// at least as many entries as there are buttons, or indexing throws before the box
			// appears.
			if (messageBox.Contains("actions")) {
				System.Collections.IList aList = (System.Collections.IList) messageBox["actions"];
				for (int i = 0; i < buttons.Length; i++) {
					actions[i] = aList[i] as string;
				}
			}

			// A running game is paused first so the dialog does not appear over live gameplay.
			if (MainMenu.Instance.GameStarted && !GameOverMenu.Instance.visible) {
				PauseMenu.Instance.pausedBySystem = true;
				PauseMenu.Instance.visible = true;
			}
				
			NativeDialogs.Instance.ShowMessageBox(
				caption,
				message,
				buttons,
				(string btn) => {
					// Matches the pressed label against the button texts; with duplicate labels
					// the first one's action runs.
					for (int i = 0; i < buttons.Length; i++) {
						if (buttons[i] == btn) {
							InvokeAction(actions[i]);
							break;
						}
					}
				}
			);
		}
	}

	/// <summary>
	/// Malformed JSON throws inside the try and is ignored.
	/// </summary>
	private static void HandleActionDictString(string jsonText) {
		try {
			Dictionary<string, object> json = jsonText.dictionaryFromJson();
			HandleActionDict(json);
		}
		catch (Exception) {
		}
	}

	/// <summary>
	/// Applies keys in the order ads, action, messageBox; an exception in one step skips the later
	/// ones.
	/// </summary>
	private static void HandleActionDict(System.Collections.IDictionary actionDict) {
		if (actionDict == null) {
			return;
		}

		try {
			if (actionDict.Contains("ads")) {
				PlayerPrefs.SetString("ads", actionDict["ads"].ToString());
			}

			if (actionDict.Contains("action")) {
				InvokeAction(actionDict["action"] as string);
			}

			if (actionDict.Contains("messageBox")) {
				ShowMessageBox(actionDict["messageBox"] as System.Collections.IDictionary);
			}
		}
		catch (Exception) {
		}
	}

	/// <summary>
	/// Steps before the msInitialized check run on every scene load; everything after runs once per
	/// process.
	/// </summary>
	void Awake() {
		msActiveInstance = this;

		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Input.multiTouchEnabled = true;

		// Despawns objects left from the previous scene; on the first Awake msPools is still null,
		// so nothing happens.
		ClearPools();

		// Must run on every Awake because store refers to the current scene's object.
		mStoreItems = store.GetComponentsInChildren<StoreItem>();

		if (msInitialized) {
			return;
		}

		bool firstLaunch = false;
		// The preference defaults to 1, so only the very first run sees it. That run delays ads by
		// msAdMinInterval and skips the authentication UI.
		if (PlayerPrefs.GetInt("FirstLaunch", 1) == 1) {
			firstLaunch = true;
			msLastAdShown = Time.realtimeSinceStartup;
			PlayerPrefs.SetInt("FirstLaunch", 0);
		}

		// Created once and kept across scene loads.
		msStaticObject = (GameObject) GameObject.Instantiate(singletons);
		GameObject.DontDestroyOnLoad(msStaticObject);

		msVersionName = BundleVersionBindings.BundleVersion;

		// Persisted once per install as the MD5 hex of the device identifier. It is sent in
		// reports, used as the purchase developer payload and compared on restored receipts.
		string installId = PlayerVault.GetString("InstallId");
		if (installId == null) {
			installId = GameScene.GetMD5Hash(SystemInfo.deviceUniqueIdentifier);
			PlayerVault.SetString("InstallId", installId);
			PlayerVault.Save();
		}
		msInstallId = installId;

		UnityEngine.Cloud.Analytics.UnityAnalytics.StartSDK(GameScene.ksUnityAnalyticsId);
		// Needs msInstallId and msActiveInstance, both set above.
		ReportSession();
		UnityEngine.Cloud.Analytics.UnityAnalytics.CustomEvent("game.launch", null);

		// Handlers are attached before GoogleIAB.init so the events raised after initialisation
		// find them.
		GoogleIABManager.billingSupportedEvent += () => {
			msInAppBillingSupported = true;
			GoogleIAB.queryInventory (inAppProducts);
		};

		GoogleIABManager.billingNotSupportedEvent += (error) => {
			Debug.Log ("GoogleIAB: Billing not supported: " + error);
		};

		// Each owned purchase returned goes through ConsumePurchase without a progress dialog, so
		// purchases left unconsumed earlier are validated again. SKU details are then cached.
		GoogleIABManager.queryInventorySucceededEvent += (purchases, skuInfos) => {
			foreach (GooglePurchase purchase in purchases) {
				ConsumePurchase(purchase, false);
			}

			foreach (GoogleSkuInfo skuInfo in skuInfos) {
				inAppProductInfo[skuInfo.productId] = new ProductInfo(skuInfo.productId, skuInfo.price, skuInfo);
			}
		};

		GoogleIABManager.queryInventoryFailedEvent += (error) => {
			Debug.Log ("GoogleIAB: Query inventory failed: " + error);
		};

		// Clears the in-progress flag before consuming, with a progress dialog because the user is
		// waiting.
		GoogleIABManager.purchaseSucceededEvent += (purchase) => {
			msPurchaseTransactionInProgress = false;
			ConsumePurchase (purchase, true);
		};

		GoogleIABManager.purchaseFailedEvent += (obj, reason) => {
			msPurchaseTransactionInProgress = false;
			// A user cancellation is detected by substring in the error text and gets no error
			// dialog.
			if (!obj.Contains("User cancel")) {
				NativeDialogs.Instance.ShowMessageBox(
						LocalizationExtension.l("Error"),
						LocalizationExtension.l("PurchaseFailed"),
						new string[] { LocalizationExtension.l("OK") },
						(string btn) => {
						});
			}
			Debug.Log ("GoogleIAB: Purchase failed: " + obj);
		};

		GoogleIABManager.consumePurchaseFailedEvent += (error) => {
			Debug.Log ("GoogleIAB: Consume purchase failed: " + error);
		};

		GoogleIAB.init (GameGlobals.googlePlayInAppBillingKey);

        // Authentication UI is shown on every launch except the first.
        bool showAuth = !firstLaunch;

		SocialManager.Activate ();
		SocialManager.Instance.Authenticate (showAuth);

		bool testAdId = false;
		Advertisement.Initialize (GameGlobals.unityAdsGameId, testAdId);

        // Pools persist across scenes; each SpawnPool is also flagged to survive loads.
        msPools = (GameObject) GameObject.Instantiate(pools);
        GameObject.DontDestroyOnLoad(msPools);
        SpawnPool[] spawnPools = msPools.GetComponentsInChildren<SpawnPool>();
        foreach (SpawnPool spawnPool in spawnPools) {
            spawnPool.dontDestroyOnLoad = true;
        }
        PoolManager.Pools["Shuriken"].maxParticleDespawnTime = 10;

		// Set last, so an exception earlier in setup leaves it false and setup runs again on the
		// next Awake.
		msInitialized = true;
	}

	public static bool IsEveryplayEnabled {
		get { return msEveryplayEnabled; }
	}

	void Start() {
	}

	void OnDestroy() {
	}

	private void ClearPools () {
		if (msPools == null) {
			return;
		}

		SpawnPool[] spawnPools = msPools.GetComponentsInChildren<SpawnPool>();
		foreach (var spawnPool in spawnPools) {
			spawnPool.DespawnAll();
		}
	}

	/// <summary>
	/// Sends a fresh session report and re-queries inventory to pick up unconsumed purchases. The
	/// query is skipped while a purchase is in flight, since its success or failure event handles
	/// that purchase.
	/// </summary>
	private void ResumeSession() {
		ReportSession();

		if (msInAppBillingSupported && !msPurchaseTransactionInProgress) {
			GoogleIAB.queryInventory (inAppProducts);
		}
	}

	/// <summary>
	/// Logs only SKUs found in the price table. A zero price or null currency is replaced by the
	/// table value, so callers passing 0m and null log the list price, e.g. 399 as 3.99 USD.
	/// Exceptions are logged, not thrown.
	/// </summary>
	void LogPurchase(string sku, decimal reportedPrice, string reportedCurrency, string receipt, string signature) {
		try {
			int priceInCents = 0;
			string currency = inAppProductCurrencyForGA;
			if (inAppProductPricesForGA.TryGetValue(sku, out priceInCents)) {
				if (reportedPrice == 0m || reportedCurrency == null) {
					reportedPrice = priceInCents / 100.0m;
					reportedCurrency = inAppProductCurrencyForGA;
				}
				UnityEngine.Cloud.Analytics.UnityAnalytics.Transaction(sku, reportedPrice, reportedCurrency, receipt, signature);
			}
		}
		catch (System.Exception ex) {
			Debug.LogException(ex);
		}
	}

	/// <summary>
	/// Without an active instance there is nothing to start the coroutine on, so the purchase waits
	/// for a later inventory query.
	/// </summary>
	private static void ConsumePurchase(GooglePurchase purchase, bool showProgress = false) {
		if (msActiveInstance == null) {
			return;
		}
		msActiveInstance.StartCoroutine(msActiveInstance.DoConsumePurchase(purchase, showProgress));
	}

	/// <summary>
	/// Unknown products and already-owned non-consumables are skipped. Otherwise the receipt is
	/// posted, the server verdict read, the StoreItem credited and the purchase consumed.
	/// </summary>
	private System.Collections.IEnumerator DoConsumePurchase(GooglePurchase purchase, bool showProgress) {
		if (CanConsumeProduct(purchase.productId)) {
			if (showProgress) {
				ShowProgressDialog ();
			}
			WWW www = ReportPurchase("play", purchase.productId, purchase.orderId,
									 "data", purchase.originalJson,
									 "signature", purchase.signature);

			yield return www;

			// Called after every response; HideProgressDialog does nothing if no dialog was shown.
			HideProgressDialog ();

			if (!string.IsNullOrEmpty(www.error)) {
				// Leave the purchase unconsumed; it is reported again on the next inventory query.
				yield break;
			}

			bool validateReceipt = HandlePurchaseResponse(www);
			if (validateReceipt && string.IsNullOrEmpty(www.error)) {
				Dictionary<string, object> response = www.text.dictionaryFromJson ();
				object r;
				// On a restored receipt for a product that is not restorable, the developer
				// payload must equal this install's id. A receipt carrying another install's id is
				// therefore rejected.
				if (response != null && response.TryGetValue ("restored", out r) && r is bool && (bool) r) {
					if (!IsRestorable(purchase.productId)) {
						Dictionary<string, object> receipt = purchase.originalJson.dictionaryFromJson ();
						if (receipt != null && receipt.TryGetValue ("developerPayload", out r) && !msInstallId.Equals(r)) {
							validateReceipt = false;
						}
					}
				}
			}
			if (validateReceipt) {
				// The token is the MD5 of product id plus purchase token and is passed to the
				// StoreItem's Consume handler.
				string token = GetMD5Hash(purchase.productId + purchase.purchaseToken);
				// Only consumable items return true, so non-consumables stay owned with the store
				// and are neither consumed nor logged here.
				if (ConsumeProduct(purchase.productId, token)) {
					GoogleIAB.consumeProduct (purchase.productId);
					LogPurchase(purchase.productId, 0m, null, purchase.originalJson, purchase.signature);
				}
			} else {
				// A rejected purchase is still consumed, so it is not offered again on the next
				// inventory query, and the user sees an error.
				GoogleIAB.consumeProduct (purchase.productId);
				ShowPurchaseValidationFailedError ();
			}
		}
	}

	/// <summary>
	/// Returns false only when the reply parses and holds "valid" as boolean false; a missing key,
	/// a non-boolean value or unparsable text counts as valid.
	/// </summary>
	bool HandlePurchaseResponse(WWW www) {
		if (string.IsNullOrEmpty (www.error)) {
			Dictionary<string, object> response = www.text.dictionaryFromJson ();
			object app;
			if (response != null && response.TryGetValue ("valid", out app) && app is bool && !((bool) app)) {
				return false;
			}
		}

		return true;
	}

	private void ShowPurchaseValidationFailedError () {
		NativeDialogs.Instance.ShowMessageBox(
				LocalizationExtension.l("Error"),
				LocalizationExtension.l("PurchaseValidationFailed"),
				new string[] { LocalizationExtension.l("OK") },
				(string btn) => {
				});
	}

	/// <summary>
	/// The first StoreItem with a matching id receives Consume with the token; its consumable flag
	/// is returned, and false if no item matches.
	/// </summary>
	bool ConsumeProduct(string productId, string token) {
		foreach (StoreItem item in mStoreItems) {
			if (item.itemId == productId) {
				item.SendMessage("Consume", token, SendMessageOptions.DontRequireReceiver);
				return item.consumable;
			}
		}

		return false;
	}

	/// <summary>
	/// True only for a matching non-consumable item; unknown ids give false.
	/// </summary>
	bool IsRestorable(string productId) {
		foreach (StoreItem item in mStoreItems) {
			if (item.itemId == productId) {
				return !item.consumable;
			}
		}

		return false;
	}

	/// <summary>
	/// Consumables always pass. Non-consumables pass only with an Entitlement component not yet
	/// marked purchased. Unknown ids fail.
	/// </summary>
	bool CanConsumeProduct(string productId) {
		foreach (StoreItem item in mStoreItems) {
			if (item.itemId == productId) {
				if (item.consumable) {
					return true;
				} else {
					Entitlement entitlement = item.GetComponent<Entitlement>();
					if (entitlement == null) {
						return false;
					} else {
						return !entitlement.IsPurchased;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Shows an error dialog and returns false when billing was not reported as supported.
	/// </summary>
	public static bool AssertPurchasesEnabled () {
		if (!msInAppBillingSupported) {
			NativeDialogs.Instance.ShowMessageBox(
					LocalizationExtension.l("Error"),
					LocalizationExtension.l("InAppNotSupported"),
					new string[] { LocalizationExtension.l("OK") },
					(string btn) => {
					});
			return false;
		}

		return true;
	}

	public static void ShowProgressDialog () {
		// The flag keeps repeated calls from stacking dialogs and makes hide a no-op when nothing
		// is shown.
		if (msProgressDialogShowing) {
			return;
		}
		NativeDialogs.Instance.ShowProgressDialog(LocalizationExtension.l("Connecting"), LocalizationExtension.l("PleaseWait"));
		msProgressDialogShowing = true;
	}

	public static void HideProgressDialog () {
		if (!msProgressDialogShowing) {
			return;
		}
		NativeDialogs.Instance.HideProgressDialog();
		msProgressDialogShowing = false;
	}

	public static void RestoreTransactions () {
		if (!AssertPurchasesEnabled ()) {
			return;
		}
	}

	public static void PurchaseProduct(string productId) {
		if (!AssertPurchasesEnabled ()) {
			return;
		}

		// Cleared by the purchase succeeded or failed event; while set, ResumeSession does not
		// query inventory.
		msPurchaseTransactionInProgress = true;

		// The install id goes as developer payload and is checked by DoConsumePurchase on restored
		// receipts.
		GoogleIAB.purchaseProduct(productId, msInstallId);
	}

	void OnApplicationPause(bool pause) {
		if (pause) {
			msPauseTime = Time.realtimeSinceStartup;
		}
		// Pauses only a running game that is not on the game-over or rewarded-video screen.
		if (pause && MainMenu.Instance.GameStarted && !GameOverMenu.Instance.visible && !RewardedVideoCanvas.Instance.visible) {
			PauseMenu.Instance.pausedBySystem = true;
			PauseMenu.Instance.visible = true;
		}
		// Example: paused at 100 s and resumed at 140 s gives 40 > 30, so data is synced and a
		// session is reported; resuming at 120 s does neither. An unpause with no recorded pause
		// compares against 0.
		if (!pause && Time.realtimeSinceStartup - msPauseTime > msSessionResumeTime) {
			PlayerData.Instance.Synchronize ();
			ResumeSession();
		}
	}

	void OnApplicationQuit() {
		PlayerData.Instance.Synchronize();

		GoogleIAB.unbindService ();
		// Cleared so nothing tries to use billing after the service is unbound.
		msInAppBillingSupported = false;
	}

	public static void ShowAuthenticationFailedMessage() {
		NativeDialogs.Instance.ShowMessageBox(
				"Game Center",
				LocalizationExtension.l("AuthenticationFailed"),
				new string[] { LocalizationExtension.l("OK") },
				(string btn) => {
				});
	}

	public static void ShowLeaderboards() {
		SocialManager.Instance.ShowLeaderboard (ConstantsSocial.Leaderboards.BestCrash);
	}

	/// <summary>
	/// LateUpdate runs after every Update, so handlers elsewhere can set BackKeyHandled first in
	/// the same frame.
	/// </summary>
	void LateUpdate() {
		//
		// Android-only since there is no back button on iOS devices.
		//
		if (!BackKeyHandled && Input.GetKeyDown(KeyCode.Escape)) {
			if (MainMenu.Instance.GameStarted) {
				PauseMenu.Instance.visible = true;
			}
			else {
				NativeDialogs.Instance.ShowMessageBox(
						LocalizationExtension.l("Alert"),
						LocalizationExtension.l("ReallyQuit"),
						new string[] { LocalizationExtension.l("Return"), LocalizationExtension.l("Quit") },
						(string btn) => {
							// Compares the localized label, so the Return and Quit texts must
							// differ.
							if (btn == LocalizationExtension.l("Quit")) {
				                // Sends the app to the background instead of ending the process.
				                BundleVersionBindings.MoveTaskToBack();
							}
						});
			}
		}

		BackKeyHandled = false;
	}

	/// <summary>
	/// Each call counts as a launch. The prompt needs at least minLaunchCountForReview calls,
	/// hoursUntilFirstPrompt since the first call and hoursBetweenPrompt since the last prompt.
	/// Example: a third call 50 hours after the first, with no earlier prompt, shows the dialog.
	/// </summary>
	public static void AskForReview() {
		System.DateTime epochStart = new System.DateTime(1970, 1, 1);
		System.DateTime dateNowUtc = System.DateTime.UtcNow;
		// Timestamps are seconds since the Unix epoch, stored as strings in PlayerPrefs.
		long secondsSinceEpoch = (int) (dateNowUtc - epochStart).TotalSeconds;

		int hasReviewed = PlayerPrefs.GetInt("HasReviewed", 0);
		if (hasReviewed != 0) {
			return;
		}

		int reviewBlocked = PlayerPrefs.GetInt("ReviewBlocked", 0);
		if (reviewBlocked != 0) {
			return;
		}

		int launches = PlayerPrefs.GetInt("ReviewLaunches", 0);
		if (launches == 0) {
			PlayerPrefs.SetString("ReviewFirstLaunch", secondsSinceEpoch.ToString());
		}
		launches += 1;
		PlayerPrefs.SetInt("ReviewLaunches", launches);

		if (launches < minLaunchCountForReview) {
			return;
		}

		string firstLaunchStr = PlayerPrefs.GetString("ReviewFirstLaunch", string.Empty);
		long firstLaunch = 0;
		// A missing or unparsable value leaves 0, so the first-launch and last-prompt checks treat
		// it as long ago.
		long.TryParse(firstLaunchStr, out firstLaunch);
		if (secondsSinceEpoch - firstLaunch < hoursUntilFirstPrompt * 3600L) {
			return;
		}

		string lastLaunchTimeStr = PlayerPrefs.GetString("ReviewLastLaunch", string.Empty);
		long lastLaunchTime = 0;
		long.TryParse(lastLaunchTimeStr, out lastLaunchTime);
		if (secondsSinceEpoch - lastLaunchTime < hoursBetweenPrompt * 3600L) {
			return;
		}

		// Stored before showing, so choosing remind waits hoursBetweenPrompt before the next
		// prompt.
		PlayerPrefs.SetString("ReviewLastLaunch", secondsSinceEpoch.ToString());

		NativeDialogs.Instance.ShowMessageBox(
				LocalizationExtension.l("AskReviewTitle", "Review"),
				LocalizationExtension.l("AskReviewMessage", "Review"),
				new string[] { LocalizationExtension.l("ReviewRateButton", "Review"),
							   LocalizationExtension.l("ReviewCancelButton", "Review"),
							   LocalizationExtension.l("ReviewRemindButton", "Review") },
				(string btn) => {
					// Rate opens the store page and ends prompting for good; cancel blocks it for
					// good; remind changes nothing else.
					if (btn == LocalizationExtension.l("ReviewRateButton", "Review")) {
                        Application.OpenURL(string.Format (activeStoreUrlScheme, BundleVersionBindings.PackageName));
						PlayerPrefs.SetInt("HasReviewed", 1);
					} else if (btn == LocalizationExtension.l("ReviewCancelButton", "Review")) {
						PlayerPrefs.SetInt("ReviewBlocked", 1);
					}
				});
	}

    /// <summary>
    /// Requires the pools created in the first Awake. Despawns everything, then reloads scene 0,
    /// whose Awake runs ClearPools again.
    /// </summary>
    public static void Restart() {
        SpawnPool[] spawnPools = msPools.GetComponentsInChildren<SpawnPool>();
        foreach (SpawnPool spawnPool in spawnPools) {
            spawnPool.DespawnAll();
        }
        Application.LoadLevel(0);
    }
}
