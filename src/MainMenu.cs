using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
#if UNITY_ANDROID && !UNITY_EDITOR
using Prime31;
#endif

public class MainMenu : MonoBehaviour {
    public Transform tapToRaceText;
    public Transform carUpBtn;
    public Transform carDownBtn;

    private MenuMode mLastMode = MenuMode.Default;
    
    public bool GameStarted { get { return mGameStarted; } }
    
    public static bool StartQueued;
    public static MainMenu Instance = null;
    public static MenuMode MoveToQueued = MenuMode.None;

    private PlayerCar playerCar = null;
    private bool mGameStarted = false;

    private MenuMode mQueuedChange = MenuMode.None;
    private MenuMode mMode = MenuMode.Default;

    private bool mTransitioning = false;
    private float mTransitionPos = 0f;

    private ParkingSpace[] mParkingSpaces;
    private ParkingSpace mSelectedParkingSpace;

    private StoreItem[] mStoreItems;
    private Animation[] mStoreAnimations;

    private static bool mDebugPauseEnabled = false;
    private static bool mDebugIsPaused = false;

    public PlayerCar defaultPlayerCarPrefab;
    public SpawnPos spawnPos;
    
    public Autobahn autobahn;
    public GameObject carPark;
    public GameObject store;

    public AudioClip cashSound;
    
    public SplinePath cameraPathStart;
    public SplinePath cameraPathCarPark;
    public SplinePath cameraPathStore;

    public TextMesh bestScoreLabel;

    public Checkbox buyDynamiteButton;
    public GameObject buyDynamiteLabel;
    public float buttonHitRadius = 5f;
    public float carHitRadius = 8f;
    public int dynamiteCosts = 50;

    public GUIStyle guiStyle, regularStyle, trophyButton, trophyButtonGPG, cameraButton, pauseButton, dynamiteButton, arrowButton, carButton, backButton, playButton, shopButton, raceButton, storeButton, restoreButton;
    public Texture2D coinTexture;
    public Texture2D dynamiteTexture;
    public Texture2D storeSign, storeSignPurchased;
    public Texture2D roundedCorners;

	[HideInInspector]
	public string tooltip;
	float tooltipTime = 8f;
    
    public enum MenuMode {
        None = 0,
        Default,
        Garage,
        Shop,
    };

    void Awake() {
        Instance = this;

        mParkingSpaces = carPark.GetComponentsInChildren<ParkingSpace>();
        mStoreItems = store.GetComponentsInChildren<StoreItem>();
        mStoreAnimations = store.GetComponentsInChildren<Animation>();
    }

    void OnDestroy() {
        if (Instance == this) {
            Instance = null;
        }
    }

    void AskToBuy(long missingCoins) {  
        GameScene.LogEvent("menu.asktobuy.offered");
        NativeDialogs.Instance.ShowMessageBox(
            "NotEnoughCoins".l(),
            string.Format("YouNeedXMoreCoins".l(),missingCoins),
            new[] { "Cancel".l(), "Visit".l() },
            (btn) => {
                if (btn == "Visit".l()) {
                    GameScene.LogEvent("menu.asktobuy.accepted");
                    MoveTo(MenuMode.Shop);
                } else {
                    GameScene.LogEvent("menu.asktobuy.denied");
                }
            }
        );       
    }
    
    IEnumerator Start() {
		if (!StartQueued) {
			GameScene.LogEvent("menu.main");
		}

        GameScene.MayShowInterstitial = !StartQueued;

        buyDynamiteLabel.SetActive(PlayerData.Instance.Dynamite.Count == 0);

        PlayerCar activeCarPrefab = defaultPlayerCarPrefab;

        string activeModel = PlayerVault.GetString("CarModel");
        if (activeModel != null) {
            foreach (ParkingSpace ps in mParkingSpaces) {
                if (ps.carPrefab.modelName == activeModel) {
                    if (ps.carPrefab.IsUnlocked) {
                        activeCarPrefab = ps.carPrefab;
                    }
                    break;
                }
            }
        }

        CreateCar(activeCarPrefab);

        string bestScoreText = String.Empty;
        if (GameScene.GameMode == GameMode.Classic) {
            long best = PlayerData.Instance.Best.ValueLong;
            if (best > 0L) {
                if (best < 1000) {
                    bestScoreText = String.Format("{0}m", best);
                } else if (best < 10000) {
                    bestScoreText = String.Format("{0:0.00}km", (best / 1000.0));                   
                } else {
                    bestScoreText = String.Format("{0:0.0}km", (best / 1000.0));                   
                }
                bestScoreText = "Best: " + bestScoreText;
            }
        } else if (GameScene.GameMode == GameMode.Crash) {
            long best = PlayerData.Instance.BestCrash.ValueLong;
            if (best > 0L) {
                bestScoreText = String.Format("{0:#,0}$", best);
                bestScoreText = "Best: " + bestScoreText;
            }
        }        
        bestScoreLabel.text = bestScoreText;

        playerCar.PlayStartEngineSound();

        yield return null;
        RenderSettings.fog = false;
    }
    
    void UncheckAllCars() {
        foreach (ParkingSpace ps in mParkingSpaces) {
            ps.checkbox.SendMessage("SetChecked", false);
        }
    }

    void CreateCar(PlayerCar prefab) {
        if (playerCar != null) {
            Destroy(playerCar.gameObject);
            playerCar = null;
        }

        playerCar = (PlayerCar)Instantiate(prefab,
                                           spawnPos.transform.position,
                                           spawnPos.transform.rotation);
        playerCar.MakeActive();
        
        MaterialChanger mc = playerCar.GetComponentInChildren<MaterialChanger>();
        if (mc != null) {
            string matLastUsed = PlayerPrefs.GetString("Color_" + playerCar.modelName);
            mc.ChangeMaterial(matLastUsed);
        }
        bool hasColors = mc != null;
        carUpBtn.gameObject.SetActive(hasColors);
        carDownBtn.gameObject.SetActive(hasColors);

        SplineController carController = playerCar.gameObject.AddComponent<SplineController>();
        carController.AutoStart = false;
        carController.AutoClose = false;
        carController.HideOnExecute = true;
        carController.ForceAverageVelocity = true;
        carController.SetPath(spawnPos.startPath);
    }

    void OnEnterGarage() {
    	GameScene.LogEvent("menu.carpark");

        if (mSelectedParkingSpace == null) {
            UncheckAllCars();
			
            string currentModel = playerCar.modelName;

            foreach (ParkingSpace ps in mParkingSpaces) {
                bool isMatching = (ps.carPrefab.modelName == currentModel);
                if (isMatching) {
                    mSelectedParkingSpace = ps;
                }
				ps.checkbox.SendMessage("SetChecked", isMatching);
            }
        }
    }

    void OnLeavingGarage() {
        if (mSelectedParkingSpace.carPrefab.IsUnlocked && playerCar.modelName != mSelectedParkingSpace.carPrefab.modelName) {
            CreateCar(mSelectedParkingSpace.carPrefab);
        }
    }

    void OnLeftGarage() {
        if (!StartQueued && !mGameStarted) {
			GameScene.LogEvent("menu.main");
		}
    }

    void OnEnterStore() {
    	GameScene.LogEvent("menu.store");

        foreach (Animation anim in mStoreAnimations) {
            if (anim.clip == null) { continue; }
            anim.gameObject.SampleAnimation(anim.clip, 0f);
        }
    }

    void OnEnteredStore() {
        foreach (Animation anim in mStoreAnimations) {
            if (anim.clip == null) { continue; }
            anim[anim.clip.name].time = 0f;
            anim[anim.clip.name].speed = 1f;
            anim.Play();
        }
    }

    void OnLeavingStore() {

    }

    void OnLeftStore() {

    }

    IEnumerator DoMoveToMode(MenuMode mode) {
        if (mMode == mode) {
            mTransitioning = false;
            yield break;
        }

        if (mode != MenuMode.Default) {
            GameScene.MayShowInterstitial = false;
        }

        SplineController cameraController = Camera.main.GetComponent<SplineController>();

        bool reversed = false;

        if (mode == MenuMode.Default) {
            if (mMode == MenuMode.Garage) {
                cameraController.SetPath(cameraPathCarPark);
                reversed = true;
            }
        } else if (mode == MenuMode.Garage) {
            if (mMode == MenuMode.Default) {
                cameraController.SetPath(cameraPathCarPark);
            } else if (mMode == MenuMode.Shop) {
                cameraController.SetPath(cameraPathStore);
                reversed = true;
            } else {
                mTransitioning = false;
                yield break;
            }
        } else if (mode == MenuMode.Shop) {
            if (mMode == MenuMode.Garage) {
                cameraController.SetPath(cameraPathStore);
            } else {
                mTransitioning = false;
                yield break;
            }
        }

        // Now start moving
        
        cameraController.FollowSpline(reversed);
        
        mLastMode = mMode;

        if (mode == MenuMode.Garage) {
            OnEnterGarage();
        } else if (mode == MenuMode.Shop) {
            OnEnterStore();
        }

        if (mLastMode == MenuMode.Garage) {
            OnLeavingGarage();
        } else if (mLastMode == MenuMode.Shop) {
            OnLeavingStore();
        }
        
        float time = 0f;

        mTransitionPos = 0f;

        while (time < cameraController.Duration) {
            mTransitionPos = time / cameraController.Duration;
            yield return null;
            time += Time.deltaTime;

            if (time >= cameraController.Duration * 0.5f) {
                mMode = mode;
            }
        }

        if (mMode == MenuMode.Shop) {
            OnEnteredStore();
        }

        if (mLastMode == MenuMode.Garage) {
            OnLeftGarage();
        } else if (mLastMode == MenuMode.Shop) {
            OnLeftStore();
        }
        
        mTransitioning = false;
    }

    void MoveToGarage() {
        MoveTo(mMode == MenuMode.Default ? MenuMode.Garage : MenuMode.Default);
    }

    public void MoveTo(MenuMode mode) {
        if (mTransitioning) {
            return;
        }
        
        mTransitioning = true;
        
        if (mMode == MenuMode.Default && mode == MenuMode.Shop) {
            mode = MenuMode.Garage;
            mQueuedChange = MenuMode.Shop;
        } else if (mMode == MenuMode.Shop && mode == MenuMode.Default) {
            mode = MenuMode.Garage;
            mQueuedChange = MenuMode.Default;        
        }
        
        StartCoroutine(DoMoveToMode(mode));
    }
    
    void Update() {
        if (mGameStarted) {
            return;
        }

        if (MoveToQueued != MenuMode.None) {
            MoveTo(MoveToQueued);
            MoveToQueued = MenuMode.None;
        }

        if (StartQueued) {
            if (tapToRaceText != null) {
	            Destroy(tapToRaceText.gameObject);
                tapToRaceText = null;
            }

            if (mMode == MenuMode.Default && !mTransitioning) {
                StartQueued = false;
                StartGame();
                return;
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape) && !GameScene.BackKeyHandled) {
            if (!mTransitioning) {
                if (mMode == MenuMode.Shop) {
                    mQueuedChange = MenuMode.Garage;
                } else if (mMode == MenuMode.Garage) {
                    mQueuedChange = MenuMode.Default;
                }
            }
            if (mQueuedChange != MenuMode.None || mTransitioning) {
                GameScene.BackKeyHandled = true;
            }
        }
        
        if (mQueuedChange != MenuMode.None && !mTransitioning) {
            MoveTo(mQueuedChange);
            mQueuedChange = MenuMode.None;
        }

        bool pressed = false;
        Vector3 mousePos = Input.mousePosition;

        if (Input.GetMouseButtonDown(0)) {
            pressed = true;
        }
        
        if (Input.touchCount > 0) {
            if (Input.touches[0].phase == TouchPhase.Began) {
                pressed = true;
            }
            mousePos = Input.touches[0].position;
        }

        float dynamiteHitRadiusSqr = 2.5f*2.5f;
        float buttonHitRadiusSqr = buttonHitRadius*buttonHitRadius;
        if (buyDynamiteButton.Checked) { // if button is checked, only checkbox is clickable
            if ((Input.GetMouseButtonUp(0) || (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Ended))) {
                BuyDynamite();
                buyDynamiteButton.Checked = false;
            } else {
                Ray ray = Camera.main.ScreenPointToRay(mousePos);
                RaycastHit hit;            
                bool newState = false;            
                if (Physics.Raycast(ray, out hit)) {
                    newState = (buyDynamiteButton.transform.position - hit.point).sqrMagnitude < dynamiteHitRadiusSqr;
                }
                buyDynamiteButton.Checked = newState;                        
            }            
        }

        bool okayToBeepToRaceOrSomething = Input.mousePosition.y > Screen.height*0.2f && Input.mousePosition.y < Screen.height;
        if (pressed && !GameScene.InputBlocked && okayToBeepToRaceOrSomething) {
            Ray ray = Camera.main.ScreenPointToRay(mousePos);
            RaycastHit hit;

            bool touchedArrow = false;

            if (Physics.Raycast(ray, out hit)) {
                if (mMode == MenuMode.Garage) {
                    ParkingSpace nearestSpace = null;                
                    float nearest = float.PositiveInfinity;
                    
                    foreach (ParkingSpace ps in mParkingSpaces) {
                        float dist = (ps.transform.position - hit.point).sqrMagnitude;
                        if (dist < nearest) {
                            nearest = dist;
                            nearestSpace = ps;
                        }
                    }
                    if (nearestSpace != null && nearest < carHitRadius * carHitRadius) {
                        UncheckAllCars();
                        nearestSpace.checkbox.SendMessage("SetChecked", true);
                        mSelectedParkingSpace = nearestSpace;                       
                    }
                } else if (mMode == MenuMode.Default) {
                    touchedArrow = true;
                    if (carUpBtn.gameObject.activeInHierarchy && (carUpBtn.position - hit.point).sqrMagnitude < buttonHitRadiusSqr  ) {
                        playerCar.gameObject.GetComponentInChildren<MaterialChanger>().StepMaterial(1);
                    } else if (carDownBtn.gameObject.activeInHierarchy && (carDownBtn.position - hit.point).sqrMagnitude < buttonHitRadiusSqr  ) {
                        playerCar.gameObject.GetComponentInChildren<MaterialChanger>().StepMaterial(-1);
                    } else if ((buyDynamiteButton.transform.position - hit.point).sqrMagnitude < buttonHitRadiusSqr) {
                        if ((buyDynamiteButton.transform.position - hit.point).sqrMagnitude < dynamiteHitRadiusSqr) {
                            buyDynamiteButton.Checked = true;
                        }
                    } else {
                        touchedArrow = false;
                    }
                }
            }
                        
            if (mMode == MenuMode.Default && !mTransitioning && !touchedArrow && !Application.isEditor) {
                StartGame();
            }
        }

        if (mMode == MenuMode.Default && !mTransitioning) {
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.W)) {
                StartGame();
            }
        }

        if (Input.GetKeyDown(KeyCode.L)) {
            MoveTo(MenuMode.Shop);
        }
        if (Input.GetKeyDown(KeyCode.H)) {
            MoveTo(MenuMode.Default);
        }
    }

    void StartGame() {
        if (mGameStarted) {
            return;
        }

        var data = new Dictionary<string, System.Object>();
        data["car"] = playerCar.modelName;
        data["num"] = (int)PlayerData.Instance.GamesPlayed.TotalValue;
        GameScene.LogEventWithArgs("game.start", data);

        PlayerVault.SetString("CarModel", playerCar.modelName);

        MaterialChanger mc = playerCar.GetComponentInChildren<MaterialChanger>();
        if (mc != null) {
            string matLastUsed = mc.MaterialName;
            if (matLastUsed != null) {
                PlayerPrefs.SetString("Color_" + playerCar.modelName, matLastUsed);
            }
        }

        mGameStarted = true;
        GameScene.MayShowInterstitial = false;

        StartCoroutine(MoveText());
        StartCoroutine(DoStartGame());
        carPark.SetActive(false);

        EveryplayManager.Instance.StartRecording();
    }
    
    IEnumerator MoveText() {        
        if (carUpBtn != null){
	        Destroy(carUpBtn.gameObject);
            carUpBtn = null;
        }
        if (carDownBtn != null){
	        Destroy(carDownBtn.gameObject);
            carDownBtn = null;
        }
        
        if (tapToRaceText != null) {
            SimpleAnimation anim = tapToRaceText.GetComponentInChildren<SimpleAnimation>();
            if (anim != null) { anim.Active = false; }
        
            yield return new WaitForSeconds(0.75f);
    
            Vector3 startPos = tapToRaceText.position;            
            Vector3 delta = Vector3.zero;

            float time = 0;
            while (time < 3f) {
                yield return null;
                
                delta.z = -15f * (time*time);
                time += Time.deltaTime;
                                
                tapToRaceText.position = startPos + delta;
            }
            Destroy(tapToRaceText.gameObject);
            tapToRaceText = null;
        }
    }
    
    IEnumerator DoStartGame() {
        AudioListener.volume = 1f;
		
        playerCar.gameStarted = true;
        playerCar.PlayStartRaceSound();
        playerCar.car.StartEngineSoundOverTime(2f);

        SplineController carController = playerCar.GetComponent<SplineController>();
        SplineController cameraController = Camera.main.GetComponent<SplineController>();
        
        cameraController.SetPath(cameraPathStart);            

        // Give start positions...
        float duration = playerCar.raceStartDuration;

        carController.Duration = duration;            
        
        autobahn.BlockLaneForPlayer(duration, 3, playerCar);
        carController.FollowSpline();

        if (cameraController.Duration < duration) {
            yield return new WaitForSeconds(duration - cameraController.Duration);
            duration = cameraController.Duration;
        }

        cameraController.FollowSpline();
        yield return new WaitForSeconds(duration);
                
        autobahn.InitPlayerCar(playerCar.gameObject, 0f, 3);
    }
    
    void OnGUI() {       	
        float width = (float)Screen.width;
        width = Mathf.Min(Screen.height*0.67f, width);
        float scale =  width / 320f;

        if (mGameStarted) {
            if (!GameOverMenu.Instance.visible && !RewardedVideoCanvas.Instance.visible) {
                float buttonSize = 64*scale;            
                float x = 0*scale;
                float pauseWidth = buttonSize; 
                float y = Screen.height-0*scale - buttonSize;
                if (GUI.Button(new Rect(x, y, pauseWidth, buttonSize), String.Empty, pauseButton)) {
                    PauseMenu.Instance.visible = true;
                }

                Pickup pickup = PlayerCar.active.GetComponent<Pickup>();
                if( (PlayerCar.active.car.HasCrashed && PlayerData.Instance.Dynamite.Count > 0)
                    || (pickup != null && PlayerCar.active.car.Autobahn != null && !PlayerCar.active.car.HasCrashed) ) {
                    float bombWidth = 48*scale;
                    float bombX = Screen.width-bombWidth-8*scale;
                
                    buttonSize = 48*scale;            
                    pauseWidth = buttonSize;
                    
                    if (GUI.Button(new Rect(bombX, y+6*scale, pauseWidth, buttonSize), String.Empty, dynamiteButton)) {
                        if (PlayerCar.active.car.HasCrashed) {
                            PlayerCar.active.SendMessage("ExplodeTNT", SendMessageOptions.DontRequireReceiver);    
                        } else {
                            PlayerCar.active.SendMessage("Explode", SendMessageOptions.DontRequireReceiver);    
                        }                        
                    }               
                } else if (PlayerCar.active.car.Autobahn != null && PlayerCar.active.hasAction) {
                    buttonSize = 48*scale;            
                    pauseWidth = buttonSize;
                    if (GUI.Button(new Rect(Screen.width - pauseWidth - 10 * scale, y+8*scale, pauseWidth, buttonSize), String.Empty, arrowButton)) {
                        PlayerCar.active.hasAction = false;
                        PlayerCar.active.SendMessage("DoAction", SendMessageOptions.DontRequireReceiver);
                    }
                }

                if (tooltip != null && tooltip.Length > 0 && PlayerCar.active.car.Autobahn != null) {
	            	tooltipTime = tooltipTime - Time.deltaTime;
	            	regularStyle.fontStyle = FontStyle.Bold;
                    regularStyle.alignment = TextAnchor.MiddleCenter;
                    regularStyle.fontSize = Mathf.RoundToInt(16*scale);
                    regularStyle.normal.textColor = new Color( 1f,1f,1f, Mathf.Min(tooltipTime*2, 1 ));
                    GUI.Label(new Rect(0f,Screen.height- 96f*scale, Screen.width, 32*scale), tooltip, regularStyle);
                    regularStyle.normal.textColor = Color.white;
                }
            }
        } else {
            float buttonHeight = 56*scale;
            float buttonWidth = buttonHeight*1.25f;

            float bottomY = Screen.height - 8*scale - buttonHeight;
            
            if (mTransitioning) {
                float prog = 1f - Mathf.Sqrt(Mathf.Abs(0.5f-mTransitionPos)*2f);
                bottomY += buttonHeight*prog*4;
            }
            
            // Show buttons on main screen
            if (mMode == MenuMode.Default && !StartQueued && PlayerData.Instance.GameTime.TotalValue > 0L) {
                float garageButtonX = 8 * scale;
                float garX = garageButtonX + buttonWidth + 2*scale;

                if (GUI.Button(new Rect(garageButtonX, bottomY, buttonWidth, buttonHeight), String.Empty, carButton)) {
                    MoveToGarage();
                }
                
                float raceButtonX = (Screen.width - 8*scale - buttonWidth);
                float goX = raceButtonX - 2*scale;
                                
                // Start button
                if (GUI.Button(new Rect(raceButtonX, bottomY, buttonWidth, buttonHeight), String.Empty, raceButton)) {
                    if (!mTransitioning) {
                        StartGame();
                    }
                }               

                if (GUI.Button(new Rect(Mathf.Lerp(garX, goX, 0.25f) - buttonWidth*0.5f, bottomY, buttonWidth, buttonHeight), String.Empty, cameraButton)) {                    
                    EveryplayManager.Instance.Show();
                }

                float trophyX = Mathf.Lerp(garX, goX, 0.75f) - buttonWidth*0.5f;

                if (GUI.Button(new Rect(trophyX, bottomY, buttonWidth, buttonHeight), String.Empty, trophyButtonGPG)) {
                    GameScene.ShowLeaderboards();
                }                   
            }
            
            if (mMode == MenuMode.Default && !StartQueued && PlayerData.Instance.GameTime.TotalValue == 0L && !SocialManager.Instance.authenticated ) {
                if (GUI.Button(new Rect(Screen.width/2 - buttonWidth*0.5f, bottomY, buttonWidth, buttonHeight), String.Empty, trophyButtonGPG)) {
                	SocialManager.Instance.Authenticate(success => {
                		if (!success) {
			                NativeDialogs.Instance.ShowMessageBox(
			                    "Google Play Games",
			                    "Login failed",
			                    new[] { "OK" },
			                    (btn) => {
			                   
			                    }
			                );               			
                		}
                	}, false);
                }
            }           
            
            // Only show on the Garage screen
            if (mMode == MenuMode.Garage) {
                buttonWidth = buttonHeight*2.75f;

                float buyButtonX = Screen.width - buttonWidth - 8*scale;

                playButton.fontStyle = FontStyle.Bold;
                playButton.fontSize = Mathf.RoundToInt(26*scale);
                playButton.alignment = TextAnchor.MiddleCenter;
                playButton.normal.textColor = Color.white;
                playButton.active.textColor = Color.white;

                if (mSelectedParkingSpace.carPrefab.IsUnlocked) {
                    playButton.contentOffset = Vector2.zero;
	                if (GUI.Button(new Rect(buyButtonX, bottomY, buttonWidth, buttonHeight), "Play".l(), playButton)) {
	                    StartQueued = true;
	                    MoveToGarage();
	                }
                } else {
                    playButton.contentOffset = new Vector2(6*scale+buttonHeight*0.125f, 0f);
	                if (GUI.Button(new Rect(buyButtonX, bottomY, buttonWidth, buttonHeight), String.Format("{0:#,0}",mSelectedParkingSpace.carPrefab.unlockPrice), playButton)) {
                        long current = PlayerData.Instance.Coins.TotalValue;
	                	if (PlayerData.Instance.UnlockItemWithCoins(mSelectedParkingSpace.carPrefab.modelName, mSelectedParkingSpace.carPrefab.unlockPrice)) {
	                        PlayerData.Instance.Synchronize();

							mSelectedParkingSpace.UpdateLock();
		                    PlayCashSound();

                            GameScene.LogEvent("car.unlocked", new object[] { "car", mSelectedParkingSpace.carPrefab.modelName, "gameTime", (int)PlayerData.Instance.GameTime.TotalValue });

                            SocialManager.Instance.UnlockAchievement(mSelectedParkingSpace.carPrefab.modelName);
	                	} else {

                            GameScene.LogEvent("car.tryunlock", new object[] { "car", mSelectedParkingSpace.carPrefab.modelName });

                            AskToBuy(mSelectedParkingSpace.carPrefab.unlockPrice-current);
                        }
	                }
	                GUI.DrawTexture(new Rect(buyButtonX + 12*scale, bottomY + (buttonHeight-(buttonHeight*0.5f))*0.5f,  buttonHeight*0.5f, buttonHeight*0.5f), coinTexture);
                }
                
                buttonWidth = buttonHeight*1.25f;
                if (GUI.Button(new Rect(8*scale, bottomY, buttonWidth, buttonHeight), "", backButton)) {
                    MoveToGarage();
                }

                if (GUI.Button(new Rect(((8*scale+buttonWidth)+(buyButtonX)-buttonWidth)*0.5f, bottomY, buttonWidth, buttonHeight), String.Empty, shopButton)) {
                    MoveTo(MenuMode.Shop);
                }                
            }
            
            if (mMode == MenuMode.Shop) {
                buttonWidth = buttonHeight*1.25f;
                
                if (GUI.Button(new Rect(8*scale, bottomY, buttonWidth, buttonHeight),String.Empty, backButton)) {
                    MoveTo(MenuMode.Garage);
                }

                regularStyle.fontStyle = FontStyle.Bold;
                regularStyle.alignment = TextAnchor.MiddleCenter;
                
                Camera cam = Camera.main;
                foreach (StoreItem si in mStoreItems) {              
                    Vector3 labelPos = cam.WorldToScreenPoint(si.transform.position + Vector3.forward*0.7f);
                    labelPos.y = Screen.height - labelPos.y;

                    buttonHeight = 18*scale;
                    buttonWidth = buttonHeight/42f*210f;
                    bottomY = labelPos.y - buttonHeight*0.5f;
                    GUI.DrawTexture(new Rect(labelPos.x-buttonWidth*0.5f, bottomY, buttonWidth, buttonHeight), storeSign);
                    
                    CoinPack pack = si.GetComponent<CoinPack>();
                    Entitlement entitlement = si.GetComponent<Entitlement>();

                    if (pack != null) {
                        float cwidth = 14*scale;
                        float cheight = 14*scale;
                        GUI.DrawTexture(new Rect(labelPos.x-buttonWidth*0.5f+12*scale - cwidth*0.5f, labelPos.y-cheight*0.5f, cwidth, cheight), coinTexture);
                        
                        string txt = String.Format("{0:#,0}",pack.coins);

                        regularStyle.fontSize = Mathf.RoundToInt(14*scale);
                        GUI.Label(new Rect(labelPos.x-buttonWidth*0.5f+12*scale, bottomY, buttonWidth-12*scale, buttonHeight), txt, regularStyle);                       
                    } else if (entitlement != null) {
                        float cwidth = 14*scale;
                        float cheight = 14*scale;
                        GUI.DrawTexture(new Rect(labelPos.x-buttonWidth*0.5f+33*scale - cwidth*0.5f, labelPos.y-cheight*0.5f, cwidth, cheight), coinTexture);
                        
                        string txt = " x 2";

                        regularStyle.fontSize = Mathf.RoundToInt(14*scale);
                        GUI.Label(new Rect(labelPos.x-buttonWidth*0.5f+12*scale, bottomY, buttonWidth-12*scale, buttonHeight), txt, regularStyle);
                    }
                    
                    buttonHeight = 29*scale;

                    buttonWidth = buttonHeight*4f;
                    bottomY = labelPos.y+6*scale;
                    
                    string btnText = "Buy".l();
                    if (entitlement == null || !entitlement.IsPurchased) {
                        if (GUI.Button(new Rect(labelPos.x-buttonWidth*0.5f, bottomY, buttonWidth, buttonHeight), String.Empty, storeButton)) {
                            GameScene.PurchaseProduct(si.itemId);
                        }
                        GameScene.ProductInfo info;
                        if (GameScene.inAppProductInfo.TryGetValue(si.itemId, out info)) {
                            btnText = info.price;
                        }
                    } else {
                        GUI.DrawTexture(new Rect(labelPos.x-buttonWidth*0.5f, bottomY, buttonWidth, buttonHeight), storeSignPurchased);
                        btnText = " " + "Purchased".l();
                    }
                    regularStyle.fontSize = Mathf.RoundToInt(14*scale);
                    GUI.Label(new Rect(labelPos.x-buttonWidth*0.5f+14*scale, bottomY, buttonWidth-14*scale, buttonHeight), btnText, regularStyle);                      
                }
            }

            if (PlayerData.Instance.GameTime.TotalValue > 0L) {
                guiStyle.normal.textColor = Color.white;
                guiStyle.fontSize = Mathf.RoundToInt(20*scale);
                
                string coinsText = PlayerData.Instance.Coins.TotalValue.ToString();
                var coinWidth = guiStyle.CalcSize(new GUIContent(coinsText)).x;            
                float x = Screen.width;
            
                GUI.DrawTexture(new Rect(x - 32*scale - coinWidth, 8*scale, 192*scale, 24*scale), roundedCorners);            
                GUI.DrawTexture(new Rect(x-21*scale, 12*scale, 16*scale, 16*scale), coinTexture);                            
                guiStyle.alignment = TextAnchor.MiddleRight;
                GUI.Label(new Rect(x-152*scale, 11*scale, 128*scale, 16*scale), coinsText , guiStyle);
            
                string dynamiteText = PlayerData.Instance.Dynamite.Count.ToString();
                var dynWidth = guiStyle.CalcSize(new GUIContent(dynamiteText)).x;
                GUI.DrawTexture(new Rect(30*scale + dynWidth - 192*scale, 8*scale, 192*scale, 24*scale), roundedCorners);            
                GUI.DrawTexture(new Rect(2*scale, 9*scale, 20*scale, 20*scale), dynamiteTexture);                                           
                guiStyle.alignment = TextAnchor.MiddleLeft;
                GUI.Label(new Rect(22*scale, 11*scale, 128*scale, 16*scale), dynamiteText, guiStyle);
            }            
        }
    }

    public void PlayCashSound() {
        MasterAudio.PlaySound(MasterAudio.SoundType.CashSound);        
    }

    void BuyDynamite() {
        long current = PlayerData.Instance.Coins.TotalValue;
        if (PlayerData.Instance.Dynamite.PurchaseItem(1,PlayerData.Instance.Coins,dynamiteCosts) == 1) {
            PlayerData.Instance.DynamiteTotal.AddAmount(1L,null);
            PlayCashSound();
        } else {
            AskToBuy(dynamiteCosts-current);
        }
    }
}
