/*
 * Runs the player's car, but only for the active instance. Update advances the car, ramps its
 * speed and turns keys and touches into lane changes and messages. LateUpdate checks for a crash
 * with the next car in the lane. In crash mode, once the wreck has rested, it may offer a rewarded
 * video, then records stats, credits coins and opens the game-over menu. Coins are credited once,
 * at game over or on destroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(Car))]
public class PlayerCar : MonoBehaviour {
	/// <summary>
	/// Set by MakeActive and cleared in OnDestroy; any other instance returns at the top of Update.
	/// </summary>
	private static PlayerCar msActive;
	private Car mCar;
	private float mGameTime;
	private bool mHasSteered;

	public string modelName;
	public int unlockPrice = 0;

	[HideInInspector]
	public bool gameStarted;

	bool mGameOver;
	
	int soundId;
	float mRestCounter;
	float mSpeed;
	
	public float speedGainPerMinute;
	public Material material;
	
	/// <summary>
	/// Minimum swipe length in screen pixels, compared as a squared distance.
	/// </summary>
	private float minMove = 15;

	PostGameRocketStrike mPostGameStrike;
	bool mHasProcessedPostGame;

	public Explosion tntExplosion;
	public bool hasAction;
	[HideInInspector]
	public float damageCaused;
	[HideInInspector]
	public int crashesActive;
	[HideInInspector]
	public int crashesTotal;
	[HideInInspector]
	public int coinsCollected;
	
	bool coinsProcessed;

	public AudioSource engineStartAudioSource;

	public AudioClip engineStartSound;
	public AudioClip engineLoopSound;
	public int engineLoopDelay;
	public AudioClip raceStartSound;
	
	/// <summary>
	/// The wrecked car counts as resting once its speed stays below mRestVel (2) for more than
	/// mRestMinTime (2) seconds.
	/// </summary>
	private float mRestVel = 2;
	private float mRestMinTime = 2;
	
	bool mSpeedControl = true;
	public bool crashGameMode = true;
	public float maxSpeed = 100;
	
	public float damageMultiplicatorPosFact = 0.0001f;
	private float materialDefaultBrightness = 0.75f;
	private float materialDeactiveBrightness = 0.3f;
	public float raceStartDuration = 2.6f;

	static readonly string TooltipName = "MoveTooltip";
	bool mMoveTooltipShown;

	float mTimeOfPlayerCrash = 0;

	void Awake() {
		mCar = GetComponent<Car>();

		GameScene.GameMode = (crashGameMode ? GameMode.Crash : GameMode.MostDamage);
		
		if (PlayerPrefs.GetInt(TooltipName, 0) == 0) {
			MainMenu.Instance.tooltip = TooltipName.l();
			mMoveTooltipShown = true;
		}
	}
	
	void HideTooltip() {
		if (mMoveTooltipShown) {
			PlayerPrefs.SetInt(TooltipName, 1);
			mMoveTooltipShown = false;
		}
	}

	void Start() {
		crashesActive = 0;
		crashesTotal = 0;
		
		UpdateMaterial();
	}

	
	/// <summary>
	/// Credits coins if the game-over path did not, so collected coins are credited even without
	/// reaching game over.
	/// </summary>
	void OnDestroy() {
		if (msActive == this) {
			if (!coinsProcessed) {
				ProcessCoins();
			}
			msActive = null;
		}
		
	}
	
	public float DamageMultiplicator {
		get {
			// Grows linearly with scored distance: at position 5000 with the default factor, 1 +
			// 5000 * 0.0001 = 1.5.
			return 1 + mCar.ScoredBahnPosition * damageMultiplicatorPosFact;
		}
	}
	
	public int CoinsFact {
		get {
			return (PlayerData.Instance.CoinDoubler ? 2 : 1);
		}
	}

	/// <summary>
	/// coinsProcessed makes this run once per car.
	/// </summary>
	public void ProcessCoins(bool saveVault = true) {
		if (coinsProcessed) {
			return;
		}
		
		PlayerData.Instance.Coins.CreditAmount(coinsCollected, null);
		coinsProcessed = true;
		
		PlayerData.Instance.CoinsEarned.AddAmount(coinsCollected, null);
		PlayerData.Instance.GameTime.AddAmount((long)mGameTime, null);
		
		// Lifetime coins per minute of play: 600 coins over 1200 seconds gives 600 / 20 = 30.
		double coinPerMinute = PlayerData.Instance.CoinsEarned.TotalValue / (PlayerData.Instance.GameTime.TotalValue / 60.0);
		Debug.Log("Coins per minute: " + (long)coinPerMinute);
		
		// Game over passes false because it synchronizes player data itself afterwards.
		if (saveVault) {
			PlayerData.Instance.Synchronize();
		}
	}
	
	
	public void MakeActive() {
		msActive = this;
		if (material != null) {
			material.SetColor("_Color", new Color(materialDefaultBrightness, materialDefaultBrightness, materialDefaultBrightness, 1));
		}
	}
	
	/// <summary>
	/// Raises the best distance when beaten and always adds this run's distance to the total.
	/// </summary>
	public void UpdateStats() {
		long best = PlayerData.Instance.Best.ValueLong;
		long distance = (long)mCar.ScoredBahnPosition;
		
		if (distance > best) {
			PlayerData.Instance.Best.Value = distance;
		}
		
		PlayerData.Instance.Total.AddAmount( distance, null );
	}
	
	public void EnableSpeedControl()
	{
		if (mSpeedControl)
			return;
		
		mCar.speed = mSpeed;
		mSpeedControl = true;
	}
	
	public void DisableSpeedControl()
	{
		mSpeedControl = false;
	}
	
	void ExplodeTNT() {
		if (!car.HasCrashed) {
			return;
		}
		
		// The explosion spawns only when UseItem reports exactly one item used; otherwise the
		// failure sound plays.
		if (PlayerData.Instance.Dynamite.UseItem(1) == 1) {
			Transform t = transform;

			SmoothLookAt positioner = Camera.main.GetComponent<SmoothLookAt>();
			// Prefers the camera's follow target, so the blast lands where the camera looks rather
			// than at this car.
			if (positioner.target != null) {
				t = positioner.target;
			}

			Instantiate(tntExplosion, t.position, Quaternion.identity );
		} else {
			MasterAudio.PlaySound(MasterAudio.SoundType.FailedSound);
		}
	}
	
	public bool IsUnlocked {
		get {
			return unlockPrice <= 0 || PlayerData.Instance.IsItemUnlocked(modelName);
		}
	}
	
	public void UpdateMaterial() {
		// Locked cars are drawn darker, grey 0.3 against 0.75, by tinting the material's _Color.
		float b = (IsUnlocked ? materialDefaultBrightness : materialDeactiveBrightness);
		
		if (material != null) {
			material.SetColor("_Color", new Color(b,b,b, 1));
		}
	}
	
	public bool SpeedControlEnabled {
		get {
			return mSpeedControl;
		}
	}
	
	public Car car {
		get {
			return mCar;
		}
	}
	
	public static PlayerCar active {
		get {
			return msActive;
		}
	}
	
	public float ControlledSpeed {
		get {
			return mSpeed;
		}
	}

	void HandleSteer() {
		HideTooltip();
		
		// Only the first steer logs the event.
		if (!mHasSteered) {
			GameScene.LogEvent("player.steered");
		}
		
		mHasSteered = true;
	}
	
	Dictionary<string, object> BuildAnalyticsArgs() {
		Dictionary<string, object> args = new Dictionary<string, object>();
		
		args["car"] = modelName;
		args["num"] = (int)PlayerData.Instance.GamesPlayed.TotalValue;
		
		// Divides by CoinsFact, so 20 coins with the doubler on are reported as 10.
		args.Add("c", coinsCollected / CoinsFact);
		args.Add("nc", crashesTotal);
		args.Add("d", (int)damageCaused);
		args.Add("t", (int)mGameTime);
		// tc, the game time at the crash, is added only when the car has crashed.
		if (mCar.HasCrashed) {
			args.Add("tc", (int)mTimeOfPlayerCrash);
		}
		
		return args;
	}

	
	/// <summary>
	/// Where and when a finger first touched, kept per finger id in mTouches.
	/// </summary>
	struct TouchInfo {
		public Vector2 startPos;
		public float startTime;
		
		public TouchInfo(Vector2 startPos, float startTime) {
			this.startPos = startPos;
			this.startTime = startTime;
		}
	}
	Dictionary<int, TouchInfo> mTouches = new Dictionary<int, TouchInfo>();
	
	void Update() {
		if (msActive != this) {
			return;
		}
		
		mCar.DoUpdate(Time.deltaTime);
		
		if (gameStarted) {
			mGameTime += Time.deltaTime;
		}
		
		if (mCar.Autobahn != null && !mCar.HasCrashed && mSpeedControl) {
			// The ramp is per second: 30 per minute adds 0.5 speed each second, capped at
			// maxSpeed, and mSpeed remembers the result for EnableSpeedControl.
			mCar.speed += speedGainPerMinute / 60.0f * Time.deltaTime;
		
			if (mCar.speed > maxSpeed) {
				mCar.speed = maxSpeed;
			}
			mSpeed = mCar.speed;
		}
		
		// Input is ignored until the car has moved past position 0.
		if (mCar.BahnPosition <= 0) {
			return;
		}
		
		if (Input.GetKeyDown(KeyCode.A)) {
			mCar.ChangeLane(-1);
			HandleSteer();
		}
		
		if (Input.GetKeyDown(KeyCode.D)) {
			mCar.ChangeLane(1);
			HandleSteer();
		}
		
		if (Input.GetKeyDown(KeyCode.Space)) {
			SendMessage("HandleTap", SendMessageOptions.DontRequireReceiver);
		}
		
		if (Input.GetKeyDown(KeyCode.Return)) {
			ExplodeTNT();
		}
		
		for (int i = 0; i < Input.touchCount; i++) {
			Touch t = Input.GetTouch(i);
			
			if (t.phase == TouchPhase.Began) {
				mTouches[t.fingerId] = new TouchInfo(t.position, Time.realtimeSinceStartup);
			}
			else if (t.phase == TouchPhase.Moved) {
				TouchInfo info;
				if (mTouches.TryGetValue(t.fingerId, out info)) {
					Vector2 diff = t.position - info.startPos;
					// A finger counts as a swipe only after moving more than 15 pixels. The
					// dominant axis decides: left or right changes lane, and up sends OnSwipeUp,
					// with y growing upward in screen coordinates.
					if (diff.sqrMagnitude > (minMove * minMove)) {
						if (Mathf.Abs(diff.x) > Mathf.Abs(diff.y)) {
							if (diff.x < 0) {
								mCar.ChangeLane(-1);
							} else {
								mCar.ChangeLane(1);
							}
							HandleSteer();
						} else if (diff.y > 0) {
							SendMessage("OnSwipeUp", SendMessageOptions.DontRequireReceiver);
						}
						
						// Removing the finger makes each touch fire at most one swipe; a downward
						// swipe is consumed with no action.
						mTouches.Remove(t.fingerId);
					}
				}
			}
			else if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) {
				TouchInfo info;
				if (mTouches.TryGetValue(t.fingerId, out info)) {
					
					float vertMin = 0.2f;
					float horiMin = 0.0f;
					
					// Taps count only if they started in the middle band of the height, 20% to
					// 80%, across the full width since horiMin is 0; on a 1000-pixel-high screen,
					// y must be between 200 and 800.
					if (info.startPos.x > Screen.width * horiMin && info.startPos.x < Screen.width * (1 - horiMin) && 
							info.startPos.y > Screen.height * vertMin && info.startPos.y < Screen.height * (1 - vertMin)) {
						float now = Time.realtimeSinceStartup;
						// A tap must end within 0.3 seconds; a second tap sends HandleDoubleTap
						// instead of HandleTap.
						if (now - info.startTime < 0.3f) {
							if (t.tapCount == 2) {
								SendMessage("HandleDoubleTap", SendMessageOptions.DontRequireReceiver);
							} else {
								SendMessage("HandleTap", SendMessageOptions.DontRequireReceiver);
							}
						}
					}
					mTouches.Remove(t.fingerId);
				}
			}
		}
		
		// Remove ended touches that didn't report ended
		if (mTouches.Count > Input.touchCount) {
			// Ids are queued first because a Dictionary cannot be changed while its Keys are
			// enumerated.
			Queue<int> toRemove = new Queue<int>();
			
			foreach (int fingerId in mTouches.Keys) {
				bool hasTouch = false;
				for (int i = 0; !hasTouch && i < Input.touchCount; i++) {
					if (Input.GetTouch(i).fingerId == fingerId) {
						hasTouch = true;
					}
				}
				if (!hasTouch) {
					toRemove.Enqueue(fingerId);
				}
			}
			
			while (toRemove.Count != 0) {
				mTouches.Remove(toRemove.Dequeue());
			}
		}
	}

	IEnumerator WaitAndResumeRecording() {
		// wait two frames and resume recording
		yield return null;
		yield return null;
		Debug.Log("[Everyplay] resuming recording");
		EveryplayManager.Instance.ResumeRecording();
	}

	void LateUpdate() {
		// Lane crash checks are skipped while the car is changing lane.
		if (mCar.Autobahn != null && !mCar.HasCrashed && mCar.ChangingLane == 0) {
			
			Lane lane = mCar.Autobahn.GetLane(mCar.Lane);
			if (lane != null)
			{
				Car nextCar = lane.GetNextCar(mCar.BahnPosition);
				
				mCar.CheckCrashWithNextCar(nextCar);
			}
		}

		
		if (car.HasCrashed && crashGameMode) {
			float sqrSpeed = rigidbody.velocity.sqrMagnitude;
			
			if (sqrSpeed >= mRestVel * mRestVel) {
				mRestCounter = 0;
			} else {
				mRestCounter += Time.deltaTime;
			}
			
			// This block runs once, guarded by mHasProcessedPostGame. It counts runs that reach
			// this point in PlayerPrefs and offers a rewarded video when the count reaches the
			// next offer point and an ad is ready.
			if (!mGameOver && crashesActive == 0 && mRestCounter > mRestMinTime && !mHasProcessedPostGame) {
				// decide on rewarded offering
				int curOfferOpp = PlayerPrefs.GetInt("RewardOfferCur", 0);
				int nextOfferOpp = PlayerPrefs.GetInt("RewardOfferNext", 2);
				
				++curOfferOpp;
				
				if (curOfferOpp >= nextOfferOpp && UnityEngine.Advertisements.Advertisement.IsReady(GameGlobals.unityAdsPlacementId)) {
					if (EveryplayManager.Instance.IsRecording()) {
						EveryplayManager.Instance.PauseRecording();
					}

					// A refusal hides the canvas, and so does every ad result; only a finished ad
					// resumes recording after two frames and spawns the post-game rocket strike.
					RewardedVideoCanvas.Instance.callback = (bool showOffer) => {
						if (showOffer) {
							GameScene.LogEvent("reward.postgame.accepted");
							
							UnityEngine.Advertisements.Advertisement.Show(GameGlobals.unityAdsPlacementId, new UnityEngine.Advertisements.ShowOptions {
								resultCallback = result => {
									if (result == UnityEngine.Advertisements.ShowResult.Finished) {
										GameScene.LogEvent("reward.postgame.rewarded");
										StartCoroutine(WaitAndResumeRecording());
										
										mPostGameStrike = (PostGameRocketStrike)Instantiate(Autobahn.Instance.postGameRocketStrike);
										GameScene.LogEvent("game.postgame.rocketstrike");
									}
									RewardedVideoCanvas.Instance.Hide();
								}
							});
						} else {
							GameScene.LogEvent("reward.postgame.denied");
							RewardedVideoCanvas.Instance.Hide();
						}
					};
					RewardedVideoCanvas.Instance.Show();
					GameScene.LogEvent("reward.postgame.offered");
					
					// Random.Range with ints excludes the maximum, so the next offer comes 2 or 3
					// runs later: with the default of 2, run 2 offers and the next point is 4 or
					// 5.
					nextOfferOpp = curOfferOpp + UnityEngine.Random.Range(2, 4);
					
					PlayerPrefs.SetInt("RewardOfferNext", nextOfferOpp);
				}
				
				PlayerPrefs.SetInt("RewardOfferCur", curOfferOpp);
				mHasProcessedPostGame = true;
			}
			
			// Game over waits until the offer canvas is closed and any rocket strike has been
			// destroyed, since a destroyed Unity object compares equal to null.
			if (!mGameOver && crashesActive == 0 && mRestCounter > mRestMinTime && mHasProcessedPostGame && !RewardedVideoCanvas.Instance.visible && mPostGameStrike == null) {
				Dictionary<string, object> args = BuildAnalyticsArgs();
				
				GameScene.LogEventWithArgs("game.over", args);
				
				long curScore = (long)damageCaused;
				long maxScore = PlayerData.Instance.BestCrash.ValueLong;
				
				if (curScore > maxScore) {
					maxScore = curScore;
					PlayerData.Instance.BestCrash.Value = maxScore;
				}
				UpdateStats();
				
				// Metadata errors are logged and do not stop the game-over steps.
				try {
					Everyplay.SetMetadata("damage", curScore);
					Everyplay.SetMetadata("coins", coinsCollected);
					Everyplay.SetMetadata("crashes", crashesTotal);
					Everyplay.SetMetadata("time", Mathf.RoundToInt(mGameTime));
				} catch (System.Exception e) {
					Debug.LogException(e);
				}

				EveryplayManager.Instance.StopRecording();
				
				// Damage joins the stored total before ProcessCoins(false), and the single
				// Synchronize at the end saves both.
				PlayerData.Instance.TotalCrashValue.AddAmount(curScore, null);
				ProcessCoins(false);
				
				SocialManager.Instance.ReportScore("BestCrash", curScore);

				GameOverMenu menu = GameOverMenu.Instance;
				menu.Show();
				menu.DamageCaused = curScore;
				menu.TotalDamage = PlayerData.Instance.TotalCrashValue.TotalValue;
				
				Autobahn.Instance.GetComponent<TimeLock>().Lock();
				
				crashesTotal = 0;
				
				mGameOver = true;
				
				GameScene.CacheInterstitial();
				
				PlayerData.Instance.Synchronize();
			}
			
			// Reset every frame after the crash, so the zero checks above only see crashes counted
			// since the previous LateUpdate.
			crashesActive = 0;
		}
	}
	
	IEnumerator DoPlayStartEngineSound() {
		yield return new WaitForSeconds(0.5f);
		
		if (!gameStarted) {
			++soundId;
			int sid = soundId;
			
			audio.loop = false;
			audio.clip = engineStartSound;
			audio.Play();
			
			// engineLoopDelay is in samples at 44100 Hz, so 22050 waits half a second.
			yield return new WaitForSeconds(engineLoopDelay / 44100.0f);
			
			// soundId changes on each call, so only the latest call switches to the loop, and none
			// does once the game has started.
			if (sid == soundId && !gameStarted) {
				engineStartAudioSource.loop = true;
				engineStartAudioSource.clip = engineLoopSound;
				engineStartAudioSource.Play();
				
				// The start clip is stopped only if nothing else, such as the race start sound,
				// has replaced it.
				if (audio.clip == engineStartSound)
					audio.Stop();
			}
		}
	}
	
	public void PlayStartEngineSound() {
		StartCoroutine(DoPlayStartEngineSound());
	}
	
	public void StopEngineStartEngineSound() {
		engineStartAudioSource.Stop();
	}
	
	public void PlayStartRaceSound() {
		audio.loop = false;
		audio.clip = raceStartSound;
		audio.Play();
	}
	
	void OnCrashed() {
		mTimeOfPlayerCrash = mGameTime;
	}
}
