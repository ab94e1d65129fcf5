/// <summary>
/// Storage names and service keys; the keys are placeholders to be replaced with the real ones.
/// </summary>
public static class GameGlobals {

	public static readonly string playerDataPrefsKey = "PlayerData";
	public static readonly string gpgCloudSaveFileName = "PlayerData";

	public static readonly string googlePlayInAppBillingKey = "YOUR_GOOGLE_PLAY_IN_APP_BILLING_KEY";

	public static readonly string unityAdsGameId = "YOUR_UNITY_ADS_GAME_ID";
	public static readonly string unityAdsPlacementId = "YOUR_UNITY_ADS_PLACEMENT_ID";
}
