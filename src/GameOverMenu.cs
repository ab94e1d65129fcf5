/*
 * Keeps the game-over state as a static Instance. The damage setters write formatted text into the
 * GameOverCanvas labels, and Show activates that canvas. The canvas calls DoClose once its hide
 * animation ends; DoClose then releases the TimeLock, may show an interstitial and restarts the
 * game.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class GameOverMenu : MonoBehaviour {
	private static Texture2D black;

	public static GameOverMenu Instance;
	
	public GameOverCanvas gameOverCanvas;
	
	public long DamageCaused {
		set {
			// Adds group separators and a dollar suffix: 1234567 becomes "1,234,567 $" in a
			// comma-grouping culture, and 0 gives "0 $".
			gameOverCanvas.damageCausedLabel.text = String.Format("{0:#,0} $", value);
		}
	}

	public long TotalDamage {
		set {
			gameOverCanvas.totalDamageLabel.text = String.Format("{0:#,0} $", value);
		}
	}

	public bool visible
	{
		get;
		private set;
	}


	public Texture2D coinTexture;
	public Texture2D roundedCorners;
	public Texture menuTop;
	public Texture menuBottom;

	public GUIStyle guiStyle;
	public GUIStyle playButton;	
	public GUIStyle trophyButton;
	public GUIStyle homeButton;

	// Everyplay assets
	public EveryplayTextureUpdater everyplayThumbnail;
	private Texture2D mEveryplayThumbnail;
	private GUIStyle thumbnailStyle = new GUIStyle();

	private GUIStyle buttonStyle;

	private float fadeInTime = .5f;
	
	//Fade
	private float status;
	private float lastTime;
	private bool fadingOut = false;
	
	private bool handledFadeIn = false;
	
	void Awake() {
		// Set in Awake so that the canvas's close callback can reach this object.
		Instance = this;
		if (everyplayThumbnail != null) {
			everyplayThumbnail.gameObject.SetActive(false);
		}
	}
	
	// Use this for initialization
	void Start () {
		// The 1x1 black texture is static, so it is built once and shared by every instance.
		if (black == null) {
			black = new Texture2D(1, 1);
			black.SetPixel(0, 0, Color.black);
			black.Apply();
		}
		
		lastTime = Time.realtimeSinceStartup;
	}
	
	private void FadeInComplete() {
	}

	void Update () {
	}
	
	
	private void Close() {
		// Calls made while already fading out are ignored, so the fade timer is not restarted.
		if (fadingOut)
			return;
		
		fadingOut = true;
		status = fadeInTime;
	}

	public void DoClose() {
		GetComponent<TimeLock>().Unlock();
		
		// The interstitial is offered only when no new game is queued, which means the player
		// chose Home rather than Play.
		if (!MainMenu.StartQueued) {
			GameScene.MayShowInterstitial = true;
			GameScene.ShowInterstitial();
		}
		
		GameScene.Restart();
	}

	public void Show() {
		visible = true;
		gameOverCanvas.gameObject.SetActive(true);
	}
}
