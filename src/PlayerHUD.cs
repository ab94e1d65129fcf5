/*
 * Draws the player's heads-up display with Unity's immediate-mode GUI on every OnGUI call. The
 * right column shows distance or, in crash mode, damage caused, then the coin count. The left
 * column shows an "x" label with the damage multiplier, then the dynamite count. Every rectangle
 * is scaled from a 320-pixel-wide reference layout. Nothing is drawn while either menu is visible,
 * before the game starts, or while the floored position is zero or less.
 */
using System.Text;
using UnityEngine;


public class PlayerHUD : MonoBehaviour
{
	public GUIStyle guiStyle;
	public Texture2D coinTexture;
	public Texture2D dynamiteTexture;
	/// <summary>
	/// Reused across frames and emptied by setting Length to 0 before each format.
	/// </summary>
	private StringBuilder mStringBuilder = new StringBuilder();

	/// <summary>
	/// Groups thousands and drops decimals, so damage 1234567 shows as "1,234,567" under an English
	/// culture.
	/// </summary>
	private static readonly string damageFormatString = "{0:#,0}";
	/// <summary>
	/// Always two decimals, so a multiplier of 1.5 shows as "1.50".
	/// </summary>
	private static readonly string multiplicatorFormatString = "{0:0.00}";

	private static readonly string strX = "x";
	private static readonly string strDollar = "$";

	// Use this for initialization
	void Start()
	{
		// At 1280 pixels wide the factor is 4, so a font size of 10 becomes 40.
		float fPixelWidth = Screen.width / 320.0f;
		guiStyle.fontSize = Mathf.RoundToInt(guiStyle.fontSize * fPixelWidth);
	}

	void OnGUI()
	{
		if (GameOverMenu.Instance.visible || RewardedVideoCanvas.Instance.visible)		{
			return;
		}
		
		PlayerCar playerCar = PlayerCar.active;
		if (playerCar == null || playerCar.gameStarted == false)
			return;

		Car myCar = playerCar.car;
		float fWidth = Screen.width;
		float fHeight = Screen.height;

		float fPixelWidth = fWidth / 320.0f;

		float bahnPos = Mathf.Floor(myCar.ScoredBahnPosition);
		if (bahnPos <= 0)
			return;

		// Overwrites the size set in Start with 20 times the current width factor.
		guiStyle.fontSize = Mathf.RoundToInt(20.0f * fPixelWidth);

		string strMultiplicator = string.Empty;
		string strDistOrDamage;
		string strCoins = playerCar.coinsCollected.ToString();
		string strDynamites = PlayerData.Instance.Dynamite.Count.ToString();
		if (playerCar.crashGameMode)
		{
			mStringBuilder.Length = 0;
			mStringBuilder.AppendFormat(damageFormatString, (long)playerCar.damageCaused);
			strDistOrDamage = mStringBuilder.ToString();
			
			mStringBuilder.Length = 0;
			mStringBuilder.AppendFormat(multiplicatorFormatString, playerCar.DamageMultiplicator);
			strMultiplicator = mStringBuilder.ToString();
		} else {
			// Outside crash mode the multiplier stays empty, so only the "x" is drawn on the left.
			strDistOrDamage = ((long)bahnPos).ToString();
		}

		guiStyle.alignment = TextAnchor.UpperRight;
		// A 128-unit label ending 24 units from the right edge, leaving a 16-unit slot for the
		// dollar sign and coin icon.
		GUI.Label(new Rect(fWidth - 152.0f * fPixelWidth, 0, 128.0f * fPixelWidth, 32.0f * fPixelWidth), strDistOrDamage, guiStyle);

		guiStyle.alignment = TextAnchor.UpperCenter;
		GUI.Label(new Rect(fWidth - 20.0f * fPixelWidth, 0, 16.0f * fPixelWidth, 16.0f * fPixelWidth), strDollar, guiStyle);
		GUI.DrawTexture(new Rect(fWidth - 20.0f * fPixelWidth, 28.0f * fPixelWidth, 16.0f * fPixelWidth, 16.0f * fPixelWidth), coinTexture);
		guiStyle.alignment = TextAnchor.MiddleRight;
		GUI.Label(new Rect(fWidth - 152.0f * fPixelWidth, 27.5f * fPixelWidth, 128.0f * fPixelWidth, 16.0f * fPixelWidth), strCoins, guiStyle);

		// Multiplicator
		guiStyle.alignment = TextAnchor.UpperLeft;
		// The left column mirrors the right one: its top row is text, and its second row starts 28
		// scaled units down.
		GUI.Label(new Rect(8.0f * fPixelWidth, 0, 128.0f * fPixelWidth, 32.0f * fPixelWidth), strX, guiStyle);
		guiStyle.alignment = TextAnchor.UpperLeft;
		GUI.Label(new Rect(24.0f * fPixelWidth, 0, 128.0f * fPixelWidth, 32.0f * fPixelWidth), strMultiplicator, guiStyle);
		GUI.DrawTexture(new Rect(4.0f * fPixelWidth, 28.0f * fPixelWidth, 16.0f * fPixelWidth, 16.0f * fPixelWidth), dynamiteTexture);
		guiStyle.alignment = TextAnchor.MiddleLeft;
		GUI.Label(new Rect(24.0f * fPixelWidth, 27.5f * fPixelWidth, 128.0f * fPixelWidth, 16.0f * fPixelWidth), strDynamites, guiStyle);
	}
}
