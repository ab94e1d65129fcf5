/*
 * Draws the pause overlay with immediate-mode GUI and fades it in and out. While visible, Update
 * locks time, pauses recording and moves status up or down. OnGUI turns status into a 0 to 1
 * factor for alpha and slide positions. Continue, Escape and the home button start the fade-out,
 * and DoClose either resumes play or, after the home button, hands over to the game-over menu's
 * close.
 */
using UnityEngine;

public class PauseMenu : MonoBehaviour {
	public bool pausedBySystem = false;
	
	public Texture menuTop;
	public Texture menuBottom;
	
	public GUIStyle guiStyle;
	public GUIStyle playButton;
	public GUIStyle trophyButton;
	public GUIStyle homeButton;

	private GUIStyle captionStyle = new GUIStyle();
	private GUIStyle buttonStyle;
	
	public static PauseMenu Instance;
	public bool visible;
	
	private float fadeInTime = 0.5f;
	/// <summary>
	/// Fade progress in seconds: it rises from 0 past fadeInTime while open and falls below 0 while
	/// fading out.
	/// </summary>
	private float status;
	
	private float lastTime;
	
	private bool fadingOut;
	private bool handledFadeIn;
	private bool exitOnClose;
	
	private static Texture2D black;

	
	void Start() {
		if (black == null) {
			black = new Texture2D(1, 1);
			black.SetPixel(0, 0, Color.black);
			black.Apply();
		}
		Instance = this;
		
		lastTime = Time.realtimeSinceStartup;
	}
	
	
	void FadeInComplete() {
		GameScene.CacheInterstitial();
	}
	
	void Update() {
		float now = Time.realtimeSinceStartup;
		// Uses real time since startup, with each step capped at Time.maximumDeltaTime, so a long
		// stall does not jump straight through the fade.
		float passed = Mathf.Min(now - lastTime, Time.maximumDeltaTime);
		lastTime = now;
		
		if (visible) {
			GetComponent<TimeLock>().Lock();
			if (EveryplayManager.Instance.IsRecording()) {
				EveryplayManager.Instance.PauseRecording();
			}

			if (!fadingOut) {
				status += passed;
				
				// handledFadeIn makes FadeInComplete run once per opening; DoClose clears it.
				if (status > fadeInTime && !handledFadeIn) {
					FadeInComplete();
					handledFadeIn = true;
				}
			} else {
				status -= passed;
				if (status < 0) {
					DoClose();
				}
			}
		}
		
		if (Input.GetKeyDown(KeyCode.Escape) && visible) {
			// Escape is left to the game-over menu or rewarded video canvas when either is
			// showing.
			if (GameOverMenu.Instance.visible || RewardedVideoCanvas.Instance.visible) {
				return;
			}
			GameScene.BackKeyHandled = true;
			Close();
		}
	}

	void Close() {
		if (fadingOut) {
			return;
		}
		
		fadingOut = true;
		// status keeps growing while open, so it restarts at fadeInTime; the fade-out then lasts
		// fadeInTime seconds even if the fade-in was cut short.
		status = fadeInTime;
	}

	void DoClose() {
		if (exitOnClose) {
			EveryplayManager.Instance.StopRecording();
			GameOverMenu.Instance.DoClose();
		} else {
			EveryplayManager.Instance.ResumeRecording();
			status = 0;
			visible = false;
			fadingOut = false;
			handledFadeIn = false;
			pausedBySystem = false;
	
			GetComponent<TimeLock>().Unlock();
		}
	}
	
	void OnGUI() {
		if (!visible) {
			return;
		}
		
		if (GameOverMenu.Instance.visible || RewardedVideoCanvas.Instance.visible) {
			return;
		}

		GUI.depth = 1;
		float s = Mathf.Clamp01(status / fadeInTime);
		
		// When exiting, the overlay goes from 0.7 alpha at s = 1 to fully opaque at s = 0, so the
		// screen ends black instead of clearing.
		if (!fadingOut || !exitOnClose) {
			GUI.color = new Color(1, 1, 1, 0.7f * s);
		} else {
			GUI.color = new Color(1, 1, 1, Mathf.Lerp(1.0f, 0.7f, s));
		}
		
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), black);
		
		float tSkip = -0.1f;
		
		GUI.color = new Color(1, 1, 1, s);
		
		// The top banner slides from one screen width above the top down to 0.1 width above it.
		GUI.DrawTexture(new Rect(0, Mathf.Lerp(-Screen.width, (Screen.width*tSkip), s), Screen.width, Screen.width * 0.5f), menuTop);
		
		float vscale = Screen.width / 320.0f;
		// The bottom panel sits 0.7 width from the bottom but no higher than 0.7 width from the
		// top; on 320x480, by = 480 - 224 = 256, which passes the 224 minimum.
		float by = Screen.height - Screen.width*0.7f;
		if (by < Screen.width*0.7f) {
			by = Screen.width*0.7f;
		}
		
		by = Mathf.Lerp(Screen.height, by, s);
		
		GUI.DrawTexture(new Rect(0, by, Screen.width, Screen.width), menuBottom);
		
		float tY = Screen.width * (0.35f + tSkip);
		
		captionStyle.font = playButton.font;
		captionStyle.alignment = TextAnchor.UpperCenter;
		captionStyle.normal.textColor = Color.white;
		captionStyle.fontSize = Mathf.RoundToInt(40 * vscale);
		captionStyle.fontStyle = FontStyle.Bold;
		GUI.Label(new Rect(0, tY, Screen.width, 32 * vscale), "Paused".l(), captionStyle);
		
		tY += 60 * vscale;
		
		guiStyle.fontSize = Mathf.RoundToInt(30 * vscale);
		
		long curDamage = (long)PlayerCar.active.damageCaused;
		// This run's damage joins the stored total only at game over, so it is added here to show
		// the running total.
		long totalDamage = (long)(PlayerData.Instance.TotalCrashValue.TotalValue + PlayerCar.active.damageCaused);
		
		guiStyle.normal.textColor = new Color(1, 1, 0, s);
		GUI.Label(new Rect(0, tY, Screen.width, 32 * vscale), "DamageCaused".l(), guiStyle);
		tY += 48 * vscale;
		
		guiStyle.normal.textColor = new Color(1, 1, 1, s);
		GUI.Label(new Rect(0, tY, Screen.width, 32 * vscale), string.Format("{0:#,0} $", curDamage), guiStyle);
		tY += 64 * vscale;
		
		guiStyle.normal.textColor = new Color(1, 1, 0, s);
		GUI.Label(new Rect(0, tY, Screen.width, 32 * vscale), "TotalDamage".l(), guiStyle);
		tY += 48 * vscale;
		
		guiStyle.normal.textColor = new Color(1, 1, 1, s);
		GUI.Label(new Rect(0, tY, Screen.width, 32 * vscale), string.Format("{0:#,0} $", totalDamage), guiStyle);
		
		if (buttonStyle == null) {
			buttonStyle = GUI.skin.button;
		}
		
		buttonStyle.fontSize = Mathf.RoundToInt(20 * vscale);
		float buttonHeight = 56 * vscale;
		float buttonWidth = buttonHeight * 2.75f;
		
		by = Screen.height - buttonHeight - (64 * vscale * 0.05f);
		float prevBy = Screen.height + buttonHeight;
		by = Mathf.Lerp(prevBy, by, s);
		
		float bx = Screen.width - buttonWidth - 8 * vscale;
		
		playButton.fontStyle = FontStyle.Bold;
		playButton.fontSize = Mathf.RoundToInt(26 * vscale);
		playButton.alignment = TextAnchor.MiddleCenter;
		playButton.normal.textColor = Color.white;
		playButton.active.textColor = Color.white;

		if (GUI.Button(new Rect(bx, by, buttonWidth, buttonHeight), "Continue".l(), playButton)) {
			Close();
		}

		buttonWidth = buttonHeight * 1.25f;
		if (GUI.Button(new Rect(8 * vscale, by, buttonWidth, buttonHeight), "", homeButton)) {
			exitOnClose = true;
			Close();
		}

		// Centres the trophy button between the home and Continue buttons: at vscale 1, home spans
		// 8 to 78 and Continue starts at 158, giving x = (8 + 70 + 158 - 70) / 2 = 83.
		if (GUI.Button(new Rect((8 * vscale + buttonWidth + bx - buttonWidth) * 0.5f, by, buttonWidth, buttonHeight), "", trophyButton)) {
			GameScene.ShowLeaderboards();
		}

		GUI.color = Color.white;
		GUI.depth = 0;
	}
}
