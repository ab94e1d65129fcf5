/*
 * Builds an endless road out of pooled segments that LateUpdate appends ahead of the player car
 * and retires behind it, and fills six lanes with traffic and the road with collectables. Segments
 * live in mParts, sorted by start position and linked through Prev and Next. Removed segments
 * linger in a short despawn queue, and two stretched pieces extend the road at both ends so a
 * crash scene shows no gaps. Start needs the named spawn pools and lays the first road.
 * InitPlayerCar must then register the player before road generation, traffic balancing and pickup
 * placement follow it. Update moves lane traffic and road labels each frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class Autobahn : MonoBehaviour
{
    /// <summary>
    /// Awake sets this to the newest instance. OnDestroy clears it only if it still points at the
    /// object being destroyed, so a newer instance is not unset.
    /// </summary>
    private static Autobahn msInstance = null;

    public static Autobahn Instance
    {
        get { return msInstance; }
    }

    public Transform partOpen;
    public Transform partOpenToBase;
    public Transform partBase;
    public Transform partBaseStretched;
    public Transform partCurve15;
    public Transform partParkingSpace;
    public float partLength = 15f;

    public PostGameRocketStrike postGameRocketStrike;

    /// <summary>
    /// Active road parts in increasing Start order, each starting where the previous one ends.
    /// GetPart binary-searches this list, so parts may only be added at the end and removed from
    /// the front.
    /// </summary>
    private List<AutobahnPart> mParts = new List<AutobahnPart>();

    public Car car;
    public Car truck;
    public List<Collectable> collectables = new List<Collectable>();

    /// <summary>
    /// Cursor for the next appended part: its id, its start along the road, its world position and
    /// its yaw in degrees. Start sets the offset to -240 so the parking space ends at 0.
    /// </summary>
    private int mNextPartId = 0;
    private float mNextPartOffset = 0;
    private Vector3 mNextPartPosition = Vector3.zero;
    private float mNextPartRotation = 0;

    /// <summary>
    /// Coin placement state. It holds the last rolled coin lane, where 0 means no coin, and the
    /// road position of the next coin slot, starting at 50. It also holds the side coins use: +1
    /// for positive lane ids, -1 for negative ones, 0 for none. mLastOpenCoinLaneSign flips at each
    /// open stretch so the coin side alternates.
    /// </summary>
    private int mLastCoinLane = 0;
    private float mNextCoin = 50f;
    private int mCoinLaneSign = 1;
    private int mLastOpenCoinLaneSign = 1;
    
    /// <summary>
    /// Weights for picking collectables: the sum of all distributionFact values and its reciprocal,
    /// which scales them to probabilities. The next collectable is picked ahead of time so its
    /// length is known when checking whether a slot is free.
    /// </summary>
    private float mCollectableDistributionSum = 0;
    private float mCollectableDistributionFact = 1;
    private Collectable mNextCollectable = null;

    private Car mPlayerCar = null;
    
    public GameObject cameraObj;
    public GameObject backgroundPlane;
    public TextMesh infoTextPrefab;

    /// <summary>
    /// Counts cars created after the player crashed; CreateCar refuses new cars once the count
    /// exceeds mMaxCarsAfterCrash.
    /// </summary>
    private int mCarsAfterCrash = 0;

    /// <summary>
    /// Number of parts appended since the road last switched between closed and open layouts;
    /// LateUpdate uses it to time curves, openings and coin sides.
    /// </summary>
    private int mRoadTypeCounter = 0;
    private bool mRoadOpen = false;

    private Pool<AutobahnPart> mAutobahnPartPool = new Pool<AutobahnPart>();
    /// <summary>
    /// Parts already taken out of mParts but still shown. Up to mDespawnQueueMax of them are kept,
    /// oldest first, so the road behind the player stays visible and can still be reached through
    /// Prev links.
    /// </summary>
    private List<AutobahnPart> mDespawnQueue = new List<AutobahnPart>();
    private List<AutobahnLabel> mLabels = new List<AutobahnLabel>();

    /// <summary>
    /// Collectables waiting to be placed, keyed by road position; LateUpdate places those whose key
    /// falls before the car spawn line.
    /// </summary>
    private PriorityQueue<float, QueuedCollectable> mCollectableSpawnQueue
        = new PriorityQueue<float, QueuedCollectable>();

    /// <summary>
    /// Lanes by index: 0 to 2 hold ids -3 to -1 with speed -35, and 3 to 5 hold ids 1 to 3 with
    /// speed 35. GetLane converts an id to its index.
    /// </summary>
    private Lane[] mLanes = new Lane[6];

    /// <summary>
    /// Distances used for the road. The road is kept 60 behind the player and generated 250 ahead
    /// of it. The car spawn line stays 10 before the last part's start. After a crash, cars may
    /// spawn up to 50 further.
    /// </summary>
    private float mRoadBehind = 60f;
    private float mRoadAhead = 250f;
    private float mRoadAheadSpawnBuffer = 10f;
    private float mRoadExtraCrashed = 50f;

    /// <summary>
    /// Spawn point far above the road, used by CreateCar when no part covers the requested
    /// position.
    /// </summary>
    private Vector3 objectSpawnPos = new Vector3(0f, 1000f, 0f);

    private SpawnPool mBahnPool;
    private SpawnPool mVehiclesPool;
    private SpawnPool mCollectablesPool;
    private SpawnPool mParticlesPool;
    private SpawnPool mDecorPool;
    private SpawnPool mSoundEffectsPool;

    public SpawnPool VehiclesPool
    {
        get { return mVehiclesPool; }
    }

    public SpawnPool CollectablesPool
    {
        get { return mCollectablesPool; }
    }

    public SpawnPool ParticlesPool
    {
        get { return mParticlesPool; }
    }

    public SpawnPool DecorPool
    {
        get { return mDecorPool; }
    }

    public SpawnPool SoundEffectsPool
    {
        get { return mSoundEffectsPool; }
    }

    /// <summary>
    /// Two stretched road pieces, instantiated once and then moved. mStretchedPart continues past
    /// the last part, with mStretchedPartInfo as its dummy record of length 100000.
    /// mStretchedPartBack points backwards from the start of the oldest part still shown.
    /// </summary>
    private Transform mStretchedPartBack;
    private Transform mStretchedPart;
    private AutobahnPart mStretchedPartInfo;

    private int mMaxCarsAfterCrash = int.MaxValue;

    /// <summary>
    /// Decides whether something at road position bahnPos may go. Before a crash, or while no
    /// stretched part exists, it always may. After a crash a forward-moving object must be more
    /// than mRoadExtraCrashed past the stretched part's start: with start 900 and extra 50 it may
    /// go past 950. A reversed object must be that far before the oldest kept part, which is taken
    /// from the despawn queue first. With no parts at all it may go.
    /// </summary>
    public bool CanDespawn(AutobahnPart oldPart, AutobahnPart newPart, bool reversed, float bahnPos)
    {
        if (mPlayerCar == null || !mPlayerCar.HasCrashed || mStretchedPartInfo == null)
        {
            return true;
        }  

        if (!reversed)
        {
            return bahnPos > mStretchedPartInfo.Start + mRoadExtraCrashed;
        }
        else
        {
            float startPos;
            if (mDespawnQueue.Count > 0)
            {
                startPos = mDespawnQueue[0].Start;
            }
            else if (mParts.Count > 0)
            {
                startPos = mParts[0].Start;
            }
            else
            {
                return true;
            }

            return bahnPos < startPos - mRoadExtraCrashed;
        }
    }

    private int mDespawnQueueMax = 8;

    /// <summary>
    /// Sums the collectable weights and picks the first collectable, so mNextCollectable is already
    /// set when coins are placed during Start.
    /// </summary>
    void Awake()
    {
        msInstance = this;

        mCollectableDistributionSum = 0;

        foreach (Collectable collectable in collectables)
        {
            mCollectableDistributionSum += collectable.distributionFact;
        }

        mCollectableDistributionFact = 1f / mCollectableDistributionSum;

        ChooseNextCollectable();
    }

    void OnDestroy()
    {
        if (msInstance == this)
        {
            msInstance = null;
        }
    }

    /// <summary>
    /// Roulette-wheel pick: it adds the scaled weights in list order until the running total
    /// reaches a random roll in [0,1]. With weights 3 and 1 the scaled values are 0.75 and 0.25, so
    /// a roll of 0.6 picks the first and 0.8 the second. The idx bound stops at the last entry if
    /// rounding leaves the total just below the roll.
    /// </summary>
    private void ChooseNextCollectable()
    {
        if (collectables.Count == 0)
        {
            return;
        }

        float roll = Random.value;
        int idx = 0;
        float collectableDistribution = 0;
        Collectable cur = null;

        do
        {
            cur = collectables[idx];
            collectableDistribution += cur.distributionFact * mCollectableDistributionFact;
            idx++;
        }
        while (collectableDistribution < roll && idx < collectables.Count);

        mNextCollectable = cur;
    }

    /// <summary>
    /// Looks up the named pools, which must exist in PoolManager, then creates the six lanes and
    /// lays the initial road. That road is a 240-long parking space from -240 to 0, followed by ten
    /// 15-long base parts covering 0 to 150.
    /// </summary>
    void Start()
    {
        mBahnPool = PoolManager.Pools["Bahn"];
        mVehiclesPool = PoolManager.Pools["Vehicles"];
        mCollectablesPool = PoolManager.Pools["Collectables"];
        mParticlesPool = PoolManager.Pools["Particles"];
        mDecorPool = PoolManager.Pools["Decor"];
        mSoundEffectsPool = PoolManager.Pools["SoundEffects"];

        for (int i = 0; i < mLanes.Length; i++)
        {
            // Maps index 0, 1, 2 to ids -3, -2, -1 and 3, 4, 5 to ids 1, 2, 3, skipping 0;
            // negative ids run at -35.
            int laneId = (i < 3) ? (-3 + i) : (1 + (i - 3));
            float laneSpeed = (laneId > 0) ? (35f) : (-35f);

            mLanes[i] = new Lane(laneId, laneSpeed);
        }

        backgroundPlane.SetActive(true);

        mNextPartOffset = -240f;
        mNextPartPosition = new Vector3(0f, 0f, mNextPartOffset);
        AppendPart(partParkingSpace, 240f, 0f);
        

        for (int i = 0; i < 10; i++)
        {
            AppendPart(partBase, 15f, 0f);
        }        
    }

    /// <summary>
    /// Reverses the mapping in Start: id -3 gives index 0, id 1 gives index 3 and id 3 gives index
    /// 5. Id 0 or any id outside -3 to 3 returns null, which the neighbour lookups in LateUpdate
    /// rely on at the outer lanes and the centre.
    /// </summary>
    public Lane GetLane(int laneId)
    {
        if (laneId < -3 || laneId == 0 || laneId > 3)
        {
            return null;
        }

        return (laneId < 0) ? (mLanes[laneId + 3]) : (mLanes[laneId + 2]);
    }

    /// <summary>
    /// Registers the player car, which switches LateUpdate into road generation and traffic
    /// balancing. The car starts without a part. UnblockLane clears the spawn queues of the
    /// player's lane and resets that lane's speeds.
    /// </summary>
    public void InitPlayerCar(GameObject playerCar, float bahnPos, int lane)
    {
        Car carScript = playerCar.GetComponent<Car>();

        mPlayerCar = carScript;
        carScript.Init(this, null);
        carScript.BahnPosition = bahnPos;
        carScript.Lane = lane;

        UnblockLane(lane);

        // The best distance is marked on the road; passing it shows the label's "NEW BEST!".
        long best = PlayerData.Instance.Best.ValueLong;
        if (best > 0)
        {
            mLabels.Add(new AutobahnLabel(best, "BEST"));
        }

        //Set road extra back to zero because the pixel crash mode will not use it.
        //It looks nicer without it, because we want to start with all obstacles next to the player.
        if (mPlayerCar.GetComponent<PlayerCar>().crashGameMode)
        {
            mRoadExtraCrashed = 0.0f;
        }
    }

    /// <summary>
    /// Type id 0 gives the car prefab; every other id gives the truck.
    /// </summary>
    public Car GetCarTypeFromTypeId(int type)
    {
        return type == 0 ? car : truck;
    }

    /// <summary>
    /// Queue positions are stored relative to the lane's LaneOffset, which moves at lane speed each
    /// frame, so adding the offset turns a queued element into a road position. SpawnCounter only
    /// counts once a player exists, for the outlier balance in LateUpdate.
    /// </summary>
    public Car CreateCarFromQueueElement(SpawnQueue.Element e, Lane l)
    {
        if (mPlayerCar != null)
        {
            l.SpawnCounter++;
        }

        return CreateCar(GetCarTypeFromTypeId(e.type), e.pos + l.LaneOffset, l.LaneId);
    }

    /// <summary>
    /// Queues a removed part instead of despawning it at once. If the queue already holds
    /// mDespawnQueueMax parts, the oldest is really despawned. Its road object goes back to the
    /// Bahn pool and its collectables are despawned. The back stretched piece moves to the start of
    /// the following part. That part's Prev link is cut, so backward walks in GetPart stop at the
    /// parts still shown.
    /// </summary>
    private void DespawnPart(AutobahnPart removedPart)
    {
        if (removedPart == null)
        {
            return;
        }

        if (mDespawnQueue.Count >= mDespawnQueueMax)
        {
            AutobahnPart part = mDespawnQueue[0];
            mDespawnQueue.RemoveAt(0);

            if (part.Object != null)
            {
                mBahnPool.Despawn(part.Object.transform);
            }

            part.DespawnCollectables();

            UpdateStretchedPartBack(part.Next);

            if (part.Next != null)
            {
                part.Next.Prev = null;
            }
            
            mAutobahnPartPool.Despawn(part);
        }

        mDespawnQueue.Add(removedPart);
    }

    /// <summary>
    /// Spacing multiplier for generated traffic. LateUpdate lowers it by
    /// trafficDistanceFactLossPerMinute per minute, down to 1, so traffic gets denser over time,
    /// and resets it to 3 after a crash. From 3 with the default loss it reaches 1 after two
    /// minutes.
    /// </summary>
    public float trafficDistanceFact = 3f;
    public float trafficDistanceFactLossPerMinute = 1f;

    /// <summary>
    /// Advances every lane's cars, then keeps road labels in step with the road that currently
    /// exists.
    /// </summary>
    void Update()
    {
        // These defaults put start above end, so the label pass is skipped when no parts exist.
        float firstPartStart = 1f;
        float lastPartEnd = 0f;

        for (int i = 0; i < mLanes.Length; i++)
        {
            mLanes[i].UpdateCars(Time.deltaTime);
        }

        if (mParts.Count > 0)
        {
            firstPartStart = mParts[0].Start;
            lastPartEnd = mParts[mParts.Count - 1].Start + mParts[mParts.Count - 1].Length;
        }
        

        // A label that has started following the player is kept ahead of the player's real
        // position. The lead eases from 0 to 27 units over the first 0.25 seconds of StickyTime.
        float labelLeadDistance = 27.0f;
        float playerBahnPosition = 0.0f;
        float playerScoredBahnPosition = 0.0f;

        if (mPlayerCar != null)
        {
            if (mPlayerCar.AutobahnPart != null)
            {
                playerScoredBahnPosition = mPlayerCar.ScoredBahnPosition;

                float dummy;
                playerBahnPosition = mPlayerCar.AutobahnPart.GetBahnPosition(mPlayerCar.transform.position, out dummy);
            }          
        }

        if (firstPartStart < lastPartEnd)
        {
            for (int i = 0; i < mLabels.Count; i++)
            {
                AutobahnLabel label = mLabels[i];

                // Until a label sticks, it is compared with the scored position. Once the score
                // passes it, for example best 1200 and score 1201, Update moves the label and it
                // starts following.
                float labelPos = playerScoredBahnPosition;

                if (label.Sticked)
                {
                    labelPos = playerBahnPosition + labelLeadDistance * Mathf.Min(label.StickyTime * 4.0f, 1.0f);
                }

                // Labels only move forward, and only while a player exists and following is
                // enabled.
                if (label.StickToPlayer && mPlayerCar != null && labelPos > label.Position)
                {
                    label.Update(GetPart(labelPos), labelPos);
                }
                
                // A label outside the road, from the first part's start to the last part's end,
                // loses its text meshes and gets them back once the road covers it again.
                if (label.Position < firstPartStart || label.Position >= lastPartEnd)
                {
                    label.Despawn();
                }
                else if (!label.Spawned)
                {
                    label.Spawn(GetPart(label.Position), infoTextPrefab);
                }
            }
        }
    }

    /// <summary>
    /// Runs after the frame's Updates. It adjusts traffic spacing, advances lane offsets and moves
    /// the camera and background with the player. It retires old parts and appends at most one new
    /// one. Then it turns spawn queues into real cars and places queued collectables.
    /// </summary>
    void LateUpdate()
    {
        float playerSpeed = 0f;
        float playerBahnPos = 0f;
        float playerAcceleration = 0f;

        if (mPlayerCar != null)
        {
            trafficDistanceFact -= trafficDistanceFactLossPerMinute * Time.deltaTime / 60f;
            if (trafficDistanceFact <= 1f)
            {
                trafficDistanceFact = 1f;
            }

            playerSpeed = mPlayerCar.speed;
            playerBahnPos = mPlayerCar.BahnPosition;
            playerAcceleration = mPlayerCar.acceleration;

            if (mPlayerCar.HasCrashed)
            {
                trafficDistanceFact = 3f;
            }
        }

        for (int i = 0; i < mLanes.Length; i++)
        {
            Lane lane = mLanes[i];
            // Offsets grow with lane speed, so queue elements stored relative to them travel with
            // the lane; the offsets of negative lanes shrink.
            lane.LaneOffset = lane.LaneOffset + Time.deltaTime * lane.LaneSpeed;
        }
        
        if (mPlayerCar != null)
        {
            Car player = mPlayerCar;

            player.UpdateCamera(cameraObj);

            if (backgroundPlane != null)
            {
                Vector3 pos = player.transform.position;
                // Snaps the background to a 40-unit grid, so x 95 becomes 80 and x -5 becomes -40;
                // the background follows the player in steps.
                float x = Mathf.Floor(pos.x / 40f) * 40f;
                float z = Mathf.Floor(pos.z / 40f) * 40f;

                backgroundPlane.transform.position = new Vector3(x, backgroundPlane.transform.position.y, z);
            }
       


            // Keeps at least one part and drops front parts whose end lies more than mRoadBehind
            // behind the player. Removed marks them before they go into the despawn queue.
            while (mParts.Count > 1 && (mParts[0].Start + mParts[0].Length) < player.BahnPosition - mRoadBehind)
            {
                AutobahnPart oldPart = mParts[0];

                mParts.RemoveAt(0);
                oldPart.Removed = true;

                DespawnPart(oldPart);
            }

            // Appends at most one part per frame while the road ahead ends within mRoadAhead of
            // the player.
            if (mNextPartOffset < player.BahnPosition + mRoadAhead)
            {
                // An open stretch is 15 open parts, counted by mRoadTypeCounter from 0, followed
                // by a transition back. While the count is 4 to 10, coins are suppressed. At 11,
                // coins return on the side opposite the previous open stretch; the first stretch
                // gets -1, since mLastOpenCoinLaneSign starts at 1.
                if (mRoadOpen)
                {
                    if (mRoadTypeCounter >= 4)
                    {
                        if (mRoadTypeCounter < 11)
                        {
                            mCoinLaneSign = 0;
                        }
                        else if (mRoadTypeCounter == 11)
                        {
                            mCoinLaneSign = -mLastOpenCoinLaneSign;
                            mLastOpenCoinLaneSign = mCoinLaneSign;
                        }
                    }

                    if (mRoadTypeCounter < 15)
                    {
                        AutobahnPart openPart = AppendPart(partOpen, 15f, 0f);
                        openPart.centerHeight = 0;
                        openPart.isOpen = true;
                        mRoadTypeCounter++;
                    }
                    else
                    {
                        // The transition part closes the stretch. The count restarts at 0, so the
                        // closed road must reach 10 parts before another opening.
                        AppendPart(partOpenToBase, 15f, 0f).centerHeight = 0;
                        mRoadOpen = false;
                        mRoadTypeCounter = 0;
                    }
                }
                else
                {
                    // The closed road rolls out of 100. A roll of 0 to 4 gives a -15 degree curve
                    // and 5 to 9 a +15 degree curve. A roll of 10 to 12 opens the road if at least
                    // 10 parts have passed since the last switch. Every other roll, including 10
                    // to 12 when too early, gives a straight base part.
                    int roll = UnityEngine.Random.Range(0, 100);

                    if (roll < 5)
                    {
                        AppendCurve(partCurve15, 74.0f, 6.0f, 180.0f, -15.0f);
                        mRoadTypeCounter++;
                    }
                    else if (roll < 10)
                    {
                        AppendCurve(partCurve15, 74.0f, 6.0f, 180.0f, 15.0f);
                        mRoadTypeCounter++;
                    }
                    else if (roll < 13 && mRoadTypeCounter >= 10)
                    {
                        // The same transition piece, turned 180 degrees, leads into the open
                        // stretch.
                        AppendPart(partOpenToBase, 15f, 180f).centerHeight = 0;
                        mRoadOpen = true;
                        mRoadTypeCounter = 0;
                    }
                    else
                    {
                        AppendPart(partBase, 15f, 0f);
                        mRoadTypeCounter++;
                    }
                }
            }
        }


        // spawn cars
        float spawnPartStart = 1f;
        // Cars from behind enter at the first part's start, cars from ahead 10 before the last
        // part's start, and oncoming cars at the middle of the last part. Start above end skips
        // spawning when no parts exist.
        float spawnPartEnd = 0f;
        float spawnCollectableEnd = 0f;

        if (mParts.Count > 0)
        {
            spawnPartStart = mParts[0].Start;
            spawnPartEnd = mParts[mParts.Count - 1].Start - mRoadAheadSpawnBuffer;
            spawnCollectableEnd = mParts[mParts.Count - 1].Start + mParts[mParts.Count - 1].Length * 0.5f;
        }

        if (spawnPartStart < spawnPartEnd)
        {
            // After a crash, the spawn range is stretched by mRoadExtraCrashed toward where the
            // camera looks. It stretches backwards when the flattened view direction points
            // against the road at the player and removed parts still show road there. Otherwise it
            // stretches forwards.
            if (mPlayerCar != null && mPlayerCar.HasCrashed && mPlayerCar.AutobahnPart != null)
            {
                Vector3 cameraPos = Camera.main.transform.position;
                Vector3 playerPos = mPlayerCar.transform.position;
                Vector3 viewDir = Camera.main.transform.TransformDirection(Vector3.forward);
                viewDir.y = 0;
                viewDir.Normalize();

                Vector3 bahnDir = mPlayerCar.AutobahnPart.GetCarDirection(mPlayerCar.BahnPosition);

                float dot = Vector3.Dot(viewDir, bahnDir);

                if (dot < 0.0f && mDespawnQueue.Count > 0)
                {
                    spawnPartStart -= mRoadExtraCrashed;
                }
                else
                {
                    spawnPartEnd += mRoadExtraCrashed;
                    spawnCollectableEnd += mRoadExtraCrashed;
                }
            }

            // Lanes are processed from index 5 down to 0. Each lane keeps one spawn queue of
            // planned cars, positioned relative to its LaneOffset, and turns elements into cars
            // once they cross its spawn line.
            for (int i = 5; i >= 0; i--)
            {
                Lane l = mLanes[i];
                SpawnQueue queue;
                float spawnLine;
                float priorDir;
                float minLine;
                // A lane faster than the player gets its cars from behind: they enter at the road
                // start and are queued backwards (priorDir 1). Otherwise cars come from ahead
                // (priorDir -1), as they do in every lane once the player exceeds 35. The unused
                // queue is cleared. Without a player, new elements start from the far end instead,
                // so the first pass fills the whole road with traffic.
                if (l.LaneSpeed > playerSpeed)
                {
                    queue = l.QueueBehind;
                    l.QueueAhead.Clear();
                    spawnLine = spawnPartStart;
                    priorDir = 1;

                    minLine = ((mPlayerCar == null) ? spawnPartEnd : spawnLine) - l.LaneOffset;
                }
                else
                {
                    queue = l.QueueAhead;
                    l.QueueBehind.Clear();
                    spawnLine = spawnPartEnd;
                    if (l.LaneSpeed < 0)
                    {
                        spawnLine = spawnCollectableEnd;
                    }
                    priorDir = -1;

                    minLine = ((mPlayerCar == null) ? spawnPartStart : spawnLine) - l.LaneOffset;
                }
                // Spacing multiplier for this lane: negative-id lanes never go below 3, and the
                // others follow trafficDistanceFact. distanceFrontBack, 75 units per unit of
                // factor, is the stretch over which neighbouring lanes are checked.
                int allowOutlier = 2;
                float trafficDistanceFactLocal = 1f;
                if (i < 3)
                {
                    trafficDistanceFactLocal = 3f;
                }
                trafficDistanceFactLocal = Mathf.Max(trafficDistanceFact, trafficDistanceFactLocal);
                float distanceFrontBack = 75f * trafficDistanceFactLocal;

                while (true)
                {
                    bool repeat = false;

                    if (!queue.Empty)
                    {
                        SpawnQueue.Element first = queue.First;

                        // True once the element's edge nearest the spawn line has crossed it in
                        // the lane's direction, so the whole car is on the road. That edge, as a
                        // lane-relative value, becomes minLine, from which the next element is
                        // spaced.
                        if (priorDir * (first.pos + l.LaneOffset - first.length * 0.5f * priorDir) > priorDir * spawnLine)
                        {
                            minLine = first.pos - first.length * 0.5f * priorDir;
                            bool blocked = l.Blocked;

                            // A crashed lane lets CrashCounter more checks through and then
                            // blocks. With a counter of 2, the checks at 2 and 1 pass and the one
                            // at 0 blocks.
                            if (!blocked && l.Crashed)
                            {
                                blocked = (l.CrashCounter--) <= 0;
                            }

                            bool spawnOutlier = false;
                            float futurePos = first.pos + l.LaneOffset;
                            float futureLength = distanceFrontBack + first.length;

                            Lane nextLaneLeft = GetLane(l.LaneId - 1);
                            Lane nextLaneRight = GetLane(l.LaneId + 1);

                            // These balancing rules apply only until the player crashes.
                            if (mPlayerCar == null || !mPlayerCar.HasCrashed)
                            {
                                // An element is an outlier when its lane has spawned more than
                                // allowOutlier cars beyond an adjacent lane of the same direction.
                                // Ids 0 and 4 or -4 have no lane, so the outer and inner lanes
                                // compare with one neighbour only.
                                spawnOutlier = spawnOutlier || ((nextLaneLeft != null && (l.SpawnCounter > nextLaneLeft.SpawnCounter + allowOutlier)));
                                spawnOutlier = spawnOutlier || ((nextLaneRight != null && (l.SpawnCounter > nextLaneRight.SpawnCounter + allowOutlier)));

                                if (!blocked)
                                {
                                    // Without a player, a car is held if either adjacent lane has
                                    // a car within distanceFrontBack plus its length, centred on
                                    // where the car would appear.
                                    if (mPlayerCar == null)
                                    {
                                        blocked = ((nextLaneLeft != null && nextLaneLeft.HasCarInRange(futurePos - futureLength * 0.5f, futurePos + futureLength * 0.5f)) || 
                                                    (nextLaneRight != null && nextLaneRight.HasCarInRange(futurePos - futureLength * 0.5f, futurePos + futureLength * 0.5f)));
                                    }
                                    else
                                    {
                                        // With a player, the check uses the other two lanes of the
                                        // same three-lane group, wrapping within the group: for
                                        // index 0 they are 2 and 1. The half-range checked is 0.75
                                        // times half of futureLength per lane of distance: 0.75
                                        // for the next lane, 1.5 for the lane two away. The car is
                                        // held only if both lanes have traffic in range.
                                        int group = (i / 3);
                                        int leftIndex = group * 3 + ((i + 3 - 1) % 3);
                                        int rightIndex = group * 3 + ((i + 3 + 1) % 3);

                                        Lane laneA = mLanes[leftIndex];
                                        Lane laneB = mLanes[rightIndex];

                                        float leftBackReq = futureLength * 0.5f * (1f + (0.75f * Mathf.Abs(i - leftIndex) - 1f));
                                        float rightBackReq = futureLength * 0.5f * (1f + (0.75f * Mathf.Abs(i - rightIndex) - 1f));

                                        blocked = laneA.HasCarInRange(futurePos - leftBackReq, futurePos + leftBackReq) &&
                                                  laneB.HasCarInRange(futurePos - rightBackReq, futurePos + rightBackReq);
                                    }
                                }
                            }

                            // A free element becomes a car and the loop repeats for the next
                            // element. An outlier is dropped without a car. A held element is
                            // pinned to the spawn line, so it waits at the road's edge instead of
                            // moving on with the lane offset.
                            if (!blocked && !spawnOutlier)
                            {
                                CreateCarFromQueueElement(first, l);
                                queue.RemoveFirst();
                                repeat = true;
                            }
                            else if (spawnOutlier)
                            {
                                queue.RemoveFirst();
                            }
                            else
                            {
                                first.pos = spawnLine - l.LaneOffset;
                            }
                        }
                    }

                    // An empty queue gets a new element beyond minLine. Indexes 2 and 3, the lanes
                    // with ids -1 and 1, only get cars. The other lanes get a car or a truck,
                    // since the integer Random.Range excludes its maximum. The gap is (15 plus 0
                    // to 50) times the spacing factor, for example 15 to 65 units with factor 1,
                    // placed away from the road according to priorDir.
                    if (queue.Empty)
                    {
                        //spawn

                        int type = (i == 2 || i == 3) ? (0) : Random.Range(0, 2);

                        float nextCarLength = GetCarTypeFromTypeId(type).length;
                        float carForwardOffset = Random.Range(0.0f, 2.0f);

                        float nextPos = minLine - 15.0f * priorDir * trafficDistanceFactLocal - carForwardOffset * 25.0f * priorDir * trafficDistanceFactLocal;

                        SpawnQueue.Element e = SpawnQueue.Element.Spawn();
                        e.Init(nextPos, nextCarLength, type, Random.Range(0, SemiRandom.MaxSeed));

                        queue.AddFirst(e);

                        repeat = true;
                    }

                    // The loop ends only when an element was neither spawned nor newly queued. An
                    // empty queue always gets another element, so each lane leaves with at least
                    // one element waiting.
                    if (!repeat)
                    {
                        break;
                    }
                }
            }

            // spawn collectables
            while (!mCollectableSpawnQueue.IsEmpty && mCollectableSpawnQueue.Peek().Key < spawnPartEnd)
            {
                // Entries whose position falls before the car spawn line are taken in position
                // order and placed on the part that covers them. Entries with no covering part are
                // dropped.
                float pos = mCollectableSpawnQueue.Peek().Key;
                QueuedCollectable qc = mCollectableSpawnQueue.DequeueValue();

                AutobahnPart part = GetPart(pos);

                if (part != null)
                {
                    part.SpawnCollectable(qc.prefab, pos, qc.lane);
                }
            }
        }
    }

    /// <summary>
    /// Binary search over mParts for the part whose range [Start, Start+Length) contains pos; with
    /// parts starting at 0, 15 and 30, position 20 falls in the second. Outside the generated road
    /// it returns null, except after a crash. Then a position past the end gets the stretched dummy
    /// part. A position before the start walks Prev through the despawn queue to the part covering
    /// it, or to the oldest part.
    /// </summary>
    public AutobahnPart GetPart(float pos)
    {
        int left = 0;
        int right = mParts.Count - 1;
        int mid = -1;
        while (right >= left)
        {
            mid = left + (right - left) / 2;
            AutobahnPart part = mParts[mid];

            if (pos < part.Start)
            {
                right = mid - 1;
            }
            else if (pos >= part.Start + part.Length)
            {
                left = mid + 1;
            }
            else
            {
                return part;
            }
        }

        if (mParts.Count > 0)
        {
            if (mPlayerCar != null && mPlayerCar.HasCrashed)
            {
                // right ends at -1 only when pos lies before the first part.
                if (right != -1)
                {
                    return mStretchedPartInfo;
                }
                else
                {
                    AutobahnPart cur = mParts[0];
                    while (pos < cur.Start && cur.Prev != null)
                    {
                        cur = cur.Prev;
                    }
                    return cur;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Walks the Prev or Next links from a nearby part, which takes few steps when pos is close to
    /// cur, and falls back to the binary search when a link runs out.
    /// </summary>
    public AutobahnPart GetPart(float pos, AutobahnPart cur)
    {
        if (cur == null)
        {
            return GetPart(pos);
        }
        if (pos < cur.Start)
        {
            return GetPart(pos, cur.Prev);
        }
        else if (pos >= cur.Start + cur.Length)
        {
            return GetPart(pos, cur.Next);
        }
        else
        {
            return cur;
        }
    }

    /// <summary>
    /// Moves the end piece to the new road end and swaps its record for a fresh pooled one starting
    /// where prev ends. The record is 100000 long, so any position beyond the generated road maps
    /// to it. It is flagged dummy, linked only backwards to prev, and not added to mParts.
    /// </summary>
    private void MoveStretchedPartTo(AutobahnPart prev, Vector3 pos, Quaternion rot)
    {
        if (mStretchedPart == null)
        {
            mStretchedPart = ((GameObject)Instantiate(partBaseStretched.gameObject, pos, rot)).transform;
        }
        else
        {
            mStretchedPart.position = pos;
            mStretchedPart.rotation = rot;
        }

        mAutobahnPartPool.Despawn(mStretchedPartInfo);
        mStretchedPartInfo = mAutobahnPartPool.Spawn();

        mStretchedPartInfo.Init(prev.Id + 1, prev.Start + prev.Length, 100000f, pos, rot,
                         mStretchedPart.gameObject);
        mStretchedPartInfo.dummy = true;
        mStretchedPartInfo.Prev = prev;
    }

    /// <summary>
    /// Turns the back piece 180 degrees at nextPart's start, so it runs backwards from the oldest
    /// part still shown.
    /// </summary>
    private void UpdateStretchedPartBack(AutobahnPart nextPart)
    {      
        Vector3 pos = nextPart.StartPos;
        Quaternion rot = Quaternion.Euler(0f, 180f, 0f) * nextPart.Rotation;

        if (mStretchedPartBack == null)
        {
            mStretchedPartBack = ((GameObject)Instantiate(partBaseStretched.gameObject, pos, rot)).transform;
        }
        else
        {
            mStretchedPartBack.position = pos;
            mStretchedPartBack.rotation = rot;
        }
    }

    /// <summary>
    /// Adds a straight part of length len at the road end, centred half a length ahead along the
    /// current heading. rot only turns the object, as for the 180-degree transition, while the
    /// record keeps the road heading. At the origin with heading 0 and len 15, the object sits at z
    /// 7.5 and the next part starts at z 15. Then the end piece moves and coins are placed for the
    /// new range.
    /// </summary>
    private AutobahnPart AppendPart(Transform baseObj, float len, float rot)
    {
        Vector3 pos = mNextPartPosition;
        Quaternion spawnRot = Quaternion.Euler(0f, mNextPartRotation, 0f);
        Quaternion startRot = spawnRot;

        pos += spawnRot * new Vector3(0f, 0f, len * 0.5f);

        spawnRot = Quaternion.Euler(0f, rot, 0f) * spawnRot;

        GameObject newObj = mBahnPool.Spawn(baseObj, pos, spawnRot).gameObject;

        AutobahnPart info = mAutobahnPartPool.Spawn();
        info.Init(mNextPartId++, mNextPartOffset, len, mNextPartPosition, startRot, newObj);

        //CONNECT PREV PART
        if (mParts.Count > 0)
        {
            info.Prev = mParts[mParts.Count - 1];
            info.Prev.Next = info;
        }

        mParts.Add(info);

        mNextPartOffset += len;
        mNextPartPosition += startRot * new Vector3(0, 0, len);

        MoveStretchedPartTo(info, mNextPartPosition, Quaternion.Euler(0f, mNextPartRotation, 0f));

        SpawnCollectables(info);

        return info;
    }

    /// <summary>
    /// Time to cover distance s from speed v with constant acceleration a, from s = v*t + a*t*t/2,
    /// giving t = (sqrt(2as + v*v) - v) / a. With s 100, v 10 and a 2 this is about 6.18 s; without
    /// positive acceleration it is s / v.
    /// </summary>
    private static float GetTimeForDistance(float s, float v, float a)
    {
        if (a > float.Epsilon)
        {
            return (Mathf.Sqrt(2.0f * a * s + v * v) - v) / a;
        }
        else
        {
            return s / v;
        }
    }

    /// <summary>
    /// Places coins in slots every 15 units from mNextCoin up to the end of the new part. Each slot
    /// rolls a lane from downLanes to 3. A negative roll repeats the previous lane, which makes
    /// stripes; 0 leaves a gap; 1 to 3 picks a lane on the current coin side. With -5, five of nine
    /// rolls repeat. On the negative side after a coin, -10 makes it ten of fourteen.
    /// </summary>
    private void SpawnCollectables(AutobahnPart newPart)
    {
        float newPartEnd = newPart.Start + newPart.Length;

        while (mNextCoin < newPartEnd)
        {
            bool longerStripes = mCoinLaneSign == -1 && mLastCoinLane != 0;
            int downLanes = longerStripes ? -10 : -5; //negative numbers increase stripe length
            int lane = UnityEngine.Random.Range(downLanes, 4);
            if (lane < 0)
            {
                lane = mLastCoinLane;
            }

            if (lane > 0)
            {
                bool isOccupied = false;
                if (lane * mCoinLaneSign > 0 && mPlayerCar != null)
                {
                    Lane pickupLane = GetLane(lane * mCoinLaneSign);

                    // Checks whether a car in that lane will cover the slot when the player
                    // reaches it. The player's arrival time comes from GetTimeForDistance, and the
                    // code finds where a car must be now to reach the slot at that time. With a
                    // coin 100 ahead, player speed 30 and no acceleration, arrival is at 3.33 s,
                    // so in a 35-speed lane a car about 16.7 behind the player would cover it.
                    float relativePos = mNextCoin - mPlayerCar.BahnPosition;
                    float ownSpeed = mPlayerCar.speed;
                    float acceleration = mPlayerCar.acceleration;

                    float secondsToPickup = GetTimeForDistance(relativePos, ownSpeed, acceleration);
                    float coveringCarPos = mNextCoin - pickupLane.LaneSpeed * secondsToPickup;
                    float halfCollectableLength = mNextCollectable.length * 0.5f;

                    isOccupied = pickupLane.HasCarInRange(coveringCarPos - halfCollectableLength, coveringCarPos + halfCollectableLength);
                }
                else
                {
                    // With no player yet, or no coin side on an open stretch, no pickups are placed.
                    isOccupied = true;
                }

                if (!isOccupied)
                {
                    // The part for the slot is found by walking from newPart. The next collectable
                    // is re-picked only after one has been placed.
                    AutobahnPart part = GetPart(mNextCoin, newPart);
                    part.SpawnCollectable(mNextCollectable, mNextCoin, GetLane(lane * mCoinLaneSign));
                    ChooseNextCollectable();
                }
            }
            // The rolled lane is kept even when the slot stayed empty, so a stripe continues
            // across occupied or suppressed slots.
            mLastCoinLane = lane;
            mNextCoin += 15f;
        } 
    }

    /// <summary>
    /// Spawns a pooled car of carType at road position pos in lane, registers it with the lane and
    /// returns it. After a crash it returns null once more than mMaxCarsAfterCrash cars have been
    /// made. Negative lane ids mark oncoming cars, which get the reversed model rotation and
    /// Reversed set. Speed is stored as the magnitude of the lane speed.
    /// </summary>
    public Car CreateCar(Car carType, float pos, int lane)
    {
        if (mPlayerCar != null && mPlayerCar.HasCrashed)
        {
            if (++mCarsAfterCrash > mMaxCarsAfterCrash)
            {
                return null;
            }
        }

        AutobahnPart part = GetPart(pos);
        Vector3 newSpawnpos = objectSpawnPos;
        Quaternion newSpawnrot = Quaternion.identity;

        if (part != null)
        {
            newSpawnpos = part.GetCarPosition(pos, lane);
            newSpawnrot = part.GetCarRotation(pos);

            newSpawnrot = newSpawnrot * ((lane >= 0) ? carType.modelRotation : carType.modelRotationReversed);
        }

        Lane l = GetLane(lane);
        GameObject carObj = mVehiclesPool.Spawn(carType.transform, newSpawnpos, newSpawnrot).gameObject;
        Car carInfo = carObj.GetComponent<Car>();

        carInfo.Init(this, part);
        carInfo.BahnPosition = pos;
        carInfo.Lane = lane;
        carInfo.Reversed = lane < 0;
        carInfo.speed = Mathf.Abs(l.LaneSpeed);

        carInfo.LaneEntry = l.InsertCarEntry(carInfo);

        // For an oncoming car, it predicts where the car meets the player, closing at the player
        // speed minus the lane speed, and clears that lane's collectables over the car's length
        // there. A gap of 200 with player speed 30, lane speed -35 and no acceleration closes in
        // about 3.08 s, so the meeting point is about pos minus 107.7.
        if (mPlayerCar != null && lane < 0)
        {
            float time = GetTimeForDistance(pos - mPlayerCar.BahnPosition, mPlayerCar.speed - l.LaneSpeed, mPlayerCar.acceleration);
            float endPos = pos + l.LaneSpeed * time;

            l.RemoveCollectablesInRange(endPos - carInfo.length * 0.5f, endPos + carInfo.length * 0.5f);
        }    

        return carInfo;
    }

    /// <summary>
    /// Adds a curved part turning by curveDegree over arc length len. The object is centred (len +
    /// posExtra) / 2 ahead and mirrored on x for negative angles; scale is set in both cases so the
    /// mirroring matches this curve. Coins are placed for the part's range, then the road end,
    /// offset and heading advance along the arc.
    /// </summary>
    private void AppendCurve(Transform baseObj, float len, float posExtra, float rot, float curveDegree)
    {
        Vector3 pos = mNextPartPosition;
        Quaternion spawnRot = Quaternion.Euler(0f, mNextPartRotation, 0f);
        Quaternion startRot = spawnRot;

        pos += spawnRot * new Vector3(0f, 0f, (len + posExtra) * 0.5f);

        spawnRot = Quaternion.Euler(0f, rot, 0f) * spawnRot;

        GameObject newObj = mBahnPool.Spawn(baseObj, pos, spawnRot).gameObject;

        if (curveDegree < 0.0f)
        {
            newObj.transform.localScale = new Vector3(-1f, 1f, 1f);
        }
        else
        {
            newObj.transform.localScale = Vector3.one;
        }

        AutobahnPart info = mAutobahnPartPool.Spawn();
        info.Init(mNextPartId++, mNextPartOffset, len, mNextPartPosition, startRot, newObj);

        //CONNECT PREV PART
        if (mParts.Count > 0)
        {
            info.Prev = mParts[mParts.Count - 1];
            info.Prev.Next = info;
        }
               

        info.curved = true;
        info.curveDegree = curveDegree;
        mParts.Add(info);

        SpawnCollectables(info);


        // The radius is len divided by the angle in radians. For len 74 and 15 degrees it is about
        // 282.7, which puts the end about 9.6 to the side and 73.2 ahead in the starting frame. A
        // negative angle gives a negative radius, which mirrors the side offset.
        float radius = Mathf.Rad2Deg / curveDegree * len;

        mNextPartOffset += len;
        mNextPartPosition += startRot * new Vector3((1.0f - Mathf.Cos(curveDegree * Mathf.Deg2Rad)) * radius, 0.0f, Mathf.Sin(curveDegree * Mathf.Deg2Rad) * radius);
        mNextPartRotation += curveDegree;

        MoveStretchedPartTo(info, mNextPartPosition, Quaternion.Euler(0f, mNextPartRotation, 0f));
    }

    /// <summary>
    /// Coroutine that lowers each car's speed by a per second until duration has passed; the last
    /// frame may run slightly past duration.
    /// </summary>
    private IEnumerator DecelerateCars(IList<Car> cars, float a, float duration)
    {
        float time = 0.0f;
        while (time < duration)
        {
            float dt = Time.deltaTime;
            time += dt;

            foreach (Car c in cars)
            {
                c.speed -= dt * a;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Blocks spawning in lane and slows cars so they stop short of the range from -4 to +4
    /// player-car lengths, in the same coordinates as BahnPosition. Each car is projected dist
    /// ahead at lane speed, walking from First and stopping at the first car wholly past the range.
    /// The last car that overlaps the range is the one that must brake; it and the cars from First
    /// up to it are slowed.
    /// </summary>
    public void BlockLaneForPlayer(float duration, int lane, PlayerCar playerCar)
    {
        Lane l = GetLane(lane);
        l.Blocked = true;

        float dist = l.LaneSpeed * duration;
        float leftX = -playerCar.car.length * 4;
        float rightX = playerCar.car.length * 4;

        Car carAfterCrash = null;

        Lane.CarEntry e = l.First;

        while (e != null)
        {
            float pos = e.Car.BahnPosition + dist;
            float radius = e.Car.length * 0.5f;

            if (pos + radius > leftX && pos - radius < rightX)
            {
                carAfterCrash = e.Car;
            }
            else if (pos - radius > rightX)
            {
                break;
            }

            e = e.Next;
        }


        if (carAfterCrash != null)
        {
            float targetPos = leftX - carAfterCrash.length * 0.5f;
            float actualDist = targetPos - carAfterCrash.BahnPosition;

            // Constant deceleration that makes the car cover actualDist instead of dist in
            // duration, ending half its length before the range: from s = v*t - a*t*t/2. At speed
            // 35 over 2 s, dist is 70. A 4-long car at -60 with a 4-long player aims at -18, so
            // actualDist is 42 and a is 14.
            float a = 2.0f * (dist - actualDist) / (duration * duration);

            List<Car> cars = new List<Car>();

            e = l.First;

            while (e != null)
            {
                cars.Add(e.Car);

                if (e.Car == carAfterCrash)
                {
                    break;
                }

                e = e.Next;
            }

            StartCoroutine(DecelerateCars(cars, a, duration));
        }
    }

    /// <summary>
    /// Returns at once for an invalid id. Clearing both spawn queues drops elements that were held
    /// at the spawn line while the lane was blocked.
    /// </summary>
    public void UnblockLane(int lane)
    {
        Lane l = GetLane(lane);
        if (l == null)
        {
            return;
        }

        l.QueueAhead.Clear();
        l.QueueBehind.Clear();
        l.Blocked = false;


        for (Lane.CarEntry entry = l.First; entry != null; entry = entry.Next)
        {
            // Speeds are absolute, as in CreateCar; Reversed gives oncoming cars their direction.
            entry.Car.speed = Mathf.Abs(l.LaneSpeed);
        }
    }

    /// <summary>
    /// Entry of mCollectableSpawnQueue: the collectable prefab and the lane it goes into.
    /// </summary>
    struct QueuedCollectable
    {
        public Lane lane;
        public Collectable prefab;

        public QueuedCollectable(Collectable prefab, Lane lane)
        {
            this.prefab = prefab;
            this.lane = lane;
        }
    }
}
