/*
 * Boots the example with a fixed random seed, drives whole races with scripted keys and an
 * automatic steering helper, then checks the road geometry, the sorted car lists of lanes and part
 * lookup before and after a crash. It also covers spawn queues and pools, lane changes and crash
 * damage. Private Autobahn members (AppendPart, AppendCurve, mCoinLaneSign) are reached by
 * reflection to grow the road or stop coin placement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The race of the example's scene and the road, lane and pool rules it rests on.
public class RaceTests
{
	static Autobahn Ab { get { return Autobahn.Instance; } }
	/// <summary>
	/// This non-public instance method is looked up once; invoked with a part prefab and two
	/// numbers, it adds a part at the road's end.
	/// </summary>
	static readonly MethodInfo AppendPart = typeof(Autobahn).GetMethod("AppendPart", BindingFlags.NonPublic | BindingFlags.Instance);

	// The example booted in that data folder, with a fixed seed for the traffic, and run to the main menu.
	static void Boot(string folder)
	{
		UnityEngine.Random.seed = 3;
		SceneBuilder.Boot(folder);
		Program.Frames(30);
	}

	// The race started frames ago (90: the car is on the road).
	static Car StartRace(int frames = 90)
	{
		Boot(TestEnv.Fresh());
		Program.Run("key Space");
		Program.Frames(frames);
		return PlayerCar.active.car;
	}

	// A new user's steering in lanes 1..3, a lane at a time: around the car close ahead, else toward the nearest coin.
	static void Steer(Car car)
	{
		float pos = car.BahnPosition, coinPos = float.MaxValue;
		// A lane is free when it is one of 1..3 and no car lies between 6 behind and 30 ahead of
		// the car.
		Func<int, bool> free = id => id >= 1 && id <= 3 && !Ab.GetLane(id).HasCarInRange(pos - 6f, pos + 30f);
		int target = 0;
		for (int id = 1; id <= 3; id++) {
			Lane.IEntry<Collectable> e = Ab.GetLane(id).Collectables.GetNext(pos);
			while (e != null && !e.Value.gameObject.activeSelf) e = e.NextEntry;
			// Collected coins are inactive and skipped, so the first active coin ahead counts; the
			// nearest of the three lanes becomes the target.
			if (e != null && e.Position < coinPos) { coinPos = e.Position; target = id; }
		}
		// A blocked lane steps left when lane - 1 is free, else right; a free lane steps one
		// toward the coin lane. In lane 2 with lane 2 blocked and lane 1 free, the step is -1 and
		// key A is pressed.
		int step = !free(car.Lane) ? (free(car.Lane - 1) ? -1 : 1) : target == 0 ? 0 : Math.Sign(target - car.Lane);
		if (step != 0 && car.ChangingLane == 0 && free(car.Lane + step)) Program.Run(step < 0 ? "key A" : "key D");
	}

	static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 0.01f, expected + " != " + actual);

	// Jobs

	[Fact]
	public void ARaceStartsDrivesChangesLaneCollectsACoinCrashesAndGameOverSavesBestCrashAndCoins()
	{
		// The start path at an even pace while the engine sound rises, then the road in lane 3.
		Car car = StartRace(10);
		PlayerCar player = PlayerCar.active;
		long coinsBefore = PlayerData.Instance.Coins.TotalValue;
		List<Vector3> path = new List<Vector3>();
		for (int i = 0; i < 5; i++, Program.Frames(15)) path.Add(car.transform.position);
		for (int i = 2; i < 5; i++) Assert.InRange((path[i] - path[i - 1]).magnitude / (path[1] - path[0]).magnitude, 0.9f, 1.1f);
		Assert.Equal(1f, car.engineSound.volume);
		Program.Frames(5);
		Assert.True(car.BahnPosition > 0f);
		// x 12.15 is lane 3; after key A, ten frames bring the car to 8.5, lane 2.
		Assert.Equal(12.15f, car.transform.position.x, 0.01);
		Program.Run("key A");
		Program.Frames(10);
		Assert.Equal(8.5f, car.transform.position.x, 0.01);

		// Steering stops after the first coin, so the car runs on until it crashes, within 1800
		// frames.
		for (int i = 0; i < 1800 && !car.HasCrashed; i++, Program.Frames(1)) {
			if (player.coinsCollected == 0) Steer(car);
		}
		Assert.True(player.coinsCollected > 0 && car.HasCrashed && player.damageCaused > 0f);
		for (int i = 0; i < 900 && !GameOverMenu.Instance.visible; i++) Program.Frames(1);
		Assert.True(GameOverMenu.Instance.visible);
		long damage = (long)player.damageCaused, coins = coinsBefore + player.coinsCollected;
		Assert.Equal(new[] { damage, coins }, new[] { PlayerData.Instance.BestCrash.ValueLong, PlayerData.Instance.Coins.TotalValue });
		Assert.Equal(string.Format("{0:#,0} $", damage), Engine.Find("DamageCausedLabel").First().GetComponent<UnityEngine.UI.Text>().text);

		string folder = Engine.DataFolder;
		TestEnv.Fresh();
		Boot(folder);
		Assert.Equal(string.Format("Best: {0:#,0}$", damage), MainMenu.Instance.bestScoreLabel.text);
		Assert.Contains(GUI.LastFrame, r => r.Kind == "Label" && r.Text == coins.ToString());
	}

	// Rules

	[Fact]
	public void CarPositionsOnStraightAndCurvedPartsJoinAndGetBahnPositionInvertsThem()
	{
		TestEnv.Boot();
		AutobahnPart first = Ab.GetPart(0f);
		// Lane 2 at 7.5 lies at x 8.5 and lane -3 at 15 lies at x -12.15: negative lanes are on
		// the other side.
		Near(new Vector3(8.5f, 0f, 7.5f), first.GetCarPosition(7.5f, 2f));
		Near(new Vector3(-12.15f, 0f, 15f), first.GetCarPosition(15f, -3f));

		// Curves to both sides, each followed by a straight part, at the end of the road (150).
		MethodInfo curve = typeof(Autobahn).GetMethod("AppendCurve", BindingFlags.NonPublic | BindingFlags.Instance);
		foreach (float degree in new[] { 15f, -15f, -15f }) {
			curve.Invoke(Ab, new object[] { Ab.partCurve15, 74f, 6f, 180f, degree });
			AppendPart.Invoke(Ab, new object[] { Ab.partBase, 15f, 0f });
		}
		Near(Quaternion.Euler(0f, 15f, 0f) * Vector3.forward, Ab.GetPart(150f).GetCarDirection(224f));
		for (AutobahnPart p = first; p.Next != null; p = p.Next) {
			foreach (float lane in new[] { -3f, -1f, 0.5f, 2f, 3f }) {
				// At every joint, the position at a part's end must equal the next part's start
				// for each of the five lateral positions, and the directions must match too.
				Near(p.GetCarPosition(p.Start + p.Length, lane), p.Next.GetCarPosition(p.Next.Start, lane));
				foreach (float f in new[] { 0f, 0.3f, 0.95f }) {
					float pos = p.Start + p.Length * f, relX;
					// GetBahnPosition inverts GetCarPosition at 0, 0.3 and 0.95 of each part, and
					// its relX equals GetRelPosX of the lane.
					Assert.Equal(pos, p.GetBahnPosition(p.GetCarPosition(pos, lane), out relX), 0.01);
					Assert.Equal(p.GetRelPosX(lane), relX, 0.01);
				}
			}
			Near(p.GetCarDirection(p.Start + p.Length), p.Next.GetCarDirection(p.Next.Start));
		}
	}

	[Fact]
	public void LaneKeepsItsCarsSortedForGetNextHasCarInRangeAndRemove()
	{
		TestEnv.Fresh();
		Lane lane = new Lane(1, 35f);
		Car[] cars = new[] { 30f, 10f, 20f, 40f }.Select(pos => { Car c = new GameObject().AddComponent<Car>(); c.BahnPosition = pos; return c; }).ToArray();
		Lane.CarEntry[] entries = cars.Select(lane.InsertCarEntry).ToArray();
		Func<string> order = () => {
			List<float> fwd = new List<float>(), back = new List<float>();
			for (Lane.CarEntry e = lane.First; e != null; e = e.Next) fwd.Add(e.Position);
			for (Lane.CarEntry e = lane.Last; e != null; e = e.Prev) back.Insert(0, e.Position);
			Assert.Equal(fwd, back);
			return string.Join(",", fwd);
		};
		Assert.Equal("10,20,30,40", order());

		// Length 4.5: the car at 10 reaches from 7.75 to 12.25.
		Assert.Equal(new[] { cars[1], cars[1], cars[2], null }, new[] { 0f, 12.2f, 12.25f, 42.25f }.Select(lane.GetNextCar));
		// The car at 20 reaches back to 17.75, so 12.5 to 17.8 overlaps it, while 12.5 to 17.75
		// only touches it and counts as free; 12.25, the front of the car at 10, already finds the
		// car at 20.
		Assert.True(lane.HasCarInRange(11f, 11.5f) && lane.HasCarInRange(12.5f, 17.8f));
		Assert.False(lane.HasCarInRange(12.5f, 17.75f) || lane.HasCarInRange(43f, 100f));

		Assert.True(lane.RemoveCarEntry(entries[2]));
		Assert.Equal("10,30,40", order());
		Assert.True(lane.RemoveCarEntry(entries[1]) && lane.RemoveCarEntry(entries[3]));
		Assert.Equal("30", order());
		// Freed entries are reused last-removed first: after removing 2, 1 and 3, the next
		// insertion hands back entry 3.
		Assert.Same(entries[3], lane.InsertCarEntry(cars[1]));
		Assert.Equal("10,30", order());
	}

	[Fact]
	public void GetPartFindsPartsAtTheirEdgesAndAfterACrashTheStretchedEndAndTheHeldPartsBehind()
	{
		Car car = StartRace(240);
		// On open pieces 4 to 10 no side takes coins, so none is placed.
		typeof(Autobahn).GetField("mCoinLaneSign", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Ab, 0);
		int coins = Engine.Live<Collectable>().Count();
		for (int i = 0; i < 6; i++) AppendPart.Invoke(Ab, new object[] { Ab.partOpen, 15f, 0f });
		Assert.Equal(coins, Engine.Live<Collectable>().Count());
		AutobahnPart part = Ab.GetPart(car.BahnPosition), oldest = part, last = part;
		while (oldest.Prev != null) oldest = oldest.Prev;
		while (last.Next != null) last = last.Next;
		float end = last.Start + last.Length;
		// Parts cover [Start, Start + Length): the exact end belongs to the next part, and with
		// the oldest part as starting point the last part is still found.
		Assert.Equal(new[] { part, part, part.Next, last }, new[] { Ab.GetPart(part.Start), Ab.GetPart(part.Start + part.Length - 0.01f), Ab.GetPart(part.Start + part.Length), Ab.GetPart(end - 1f, oldest) });
		// Before a crash, the oldest part in the chain is already removed, and positions at it or
		// past the road's end find nothing.
		Assert.True(!car.HasCrashed && oldest.Removed && Ab.GetPart(oldest.Start) == null && Ab.GetPart(end) == null);

		car.Crash(1);
		// After the crash, a position past the end gets a dummy part starting at the old end, even
		// 5000 beyond it, and positions at or behind the oldest part get that part.
		Assert.True(Ab.GetPart(end).dummy);
		Assert.Equal(end, Ab.GetPart(end + 5000f).Start);
		Assert.Equal(new[] { oldest, oldest }, new[] { Ab.GetPart(oldest.Start + 1f), Ab.GetPart(oldest.Start - 1000f) });

		// Oncoming traffic stays on the held parts and despawns once it has passed the oldest.
		Car traffic = Ab.CreateCar(Ab.car, oldest.Start + 5f, -1);
		// After 0.1 s the car created 5 past the oldest part's start is still on it and in a lane;
		// 0.2 s more take it past the oldest part, so it is despawned and leaves its lane.
		traffic.DoUpdate(0.1f);
		Assert.True(traffic.AutobahnPart == oldest && traffic.LaneEntry != null);
		traffic.DoUpdate(0.2f);
		Assert.True(!traffic.gameObject.activeSelf && traffic.LaneEntry == null);
	}

	[Fact]
	public void ABestOnTheEndOfTheLoadedRoadIsMarkedOnceAPartHoldsItWithoutAnException()
	{
		Boot(TestEnv.Fresh());
		PlayerData.Instance.Best.Value = 165;
		Assert.DoesNotContain("[exception]", TestEnv.Output(() => { Program.Run("key Space"); Program.Frames(150); }));
		Assert.Contains(Engine.Live<TextMesh>(), t => t.text == "- BEST -");
	}

	[Fact]
	public void SpawnQueuesAndPoolsHandBackTheirElementsResetAndTrafficIsReusedClean()
	{
		TestEnv.Boot();
		SpawnQueue queue = new SpawnQueue();
		SpawnQueue.Element a = SpawnQueue.Element.Spawn(), b = SpawnQueue.Element.Spawn();
		b.Init(20f, 10f, 0, 9);
		queue.AddLast(a);
		queue.AddFirst(b);
		// RemoveFirst hands b back: the next Spawn returns it with pos reset to 0, and Clear hands
		// a back the same way.
		queue.RemoveFirst();
		Assert.Same(a, queue.First);
		Assert.True(SpawnQueue.Element.Spawn() == b && b.pos == 0f);
		queue.Clear();
		Assert.True(queue.Empty && SpawnQueue.Element.Spawn() == a);

		Pool<AutobahnPart> pool = new Pool<AutobahnPart>();
		AutobahnPart part = pool.Spawn();
		part.curved = true;
		pool.Despawn(part);
		Assert.True(pool.Spawn() == part && !part.curved && pool.Spawn() != part);

		// A wreck back in the Vehicles pool is the next car of its kind, joined to the road clean.
		Car wreck = Ab.CreateCar(Ab.car, 140f, 1);
		wreck.Crash(1);
		wreck.spinning = true;
		Ab.VehiclesPool.Despawn(wreck.transform);
		// The wreck comes back as the next car with crash and spin cleared, reversed for the
		// negative lane and kinematic; once lane -2 is unblocked it drives at the lane's speed at
		// x -8.5, the mirror of lane 2.
		Assert.Same(wreck, Ab.CreateCar(Ab.car, 60f, -2));
		Assert.False(wreck.HasCrashed || wreck.spinning);
		Assert.True(wreck.Reversed && wreck.rigidbody.isKinematic);
		Ab.UnblockLane(-2);
		Assert.Equal(Mathf.Abs(Ab.GetLane(-2).LaneSpeed), wreck.speed);
		Assert.Equal(-8.5f, wreck.transform.position.x, 0.01);

		// A car that drives off the road's end (150) leaves its lane and goes back to the pool.
		Car driving = Ab.CreateCar(Ab.car, 149.9f, 1);
		// 0.1 s carries the car at 149.9 past the road's end at 150, so it leaves lane 1 and is
		// the next car handed out.
		driving.DoUpdate(0.1f);
		Assert.True(!driving.gameObject.activeSelf && Ab.GetLane(1).GetNextCar(145f) == null);
		Assert.Same(driving, Ab.CreateCar(Ab.car, 20f, 2));
	}

	[Fact]
	public void LaneChangesSkipLaneZeroSpinningSkipsTheCrashAndOnlyWrecksAfterThePlayersCrashCountAsDamage()
	{
		Car car = StartRace();
		PlayerCar player = PlayerCar.active;
		// In lane 3 a change to the right is refused; from lane 1 a change left skips lane 0 and
		// ends in lane -1 at x -4.85, between the two lanes after three frames.
		car.ChangeLane(1);
		Assert.Equal(0, car.ChangingLane);
		car.Lane = 1;
		car.ChangeLane(-1);
		car.ChangeLane(-1);
		Program.Frames(3);
		Assert.InRange(car.transform.position.x, -4.8f, 4.8f);
		Program.Frames(6);
		Assert.Equal(-4.85f, car.transform.position.x, 0.01);

		// Wrecks before the player's crash cost nothing; a spinning player does not crash.
		Car ahead = Ab.CreateCar(Ab.car, car.BahnPosition + 3f, -1);
		// The player has not crashed yet, so the trigger crash between wreck and truck adds no
		// damage, and a spinning player does not crash with the car 3 ahead.
		Car wreck = Ab.CreateCar(Ab.car, car.BahnPosition + 40f, 1), touched = Ab.CreateCar(Ab.truck, car.BahnPosition + 60f, 1);
		wreck.Crash(1);
		touched.OnTriggerEnter(wreck.GetComponentInChildren<Collider>());
		car.spinning = true;
		car.CheckCrashWithNextCar(ahead);
		Assert.True(touched.HasCrashed && !car.HasCrashed && player.damageCaused == 0f);

		car.spinning = false;
		// Not spinning, the player crashes with the car ahead; from then on wrecks count, here the
		// car ahead and the truck it hits, times the multiplier.
		car.CheckCrashWithNextCar(ahead);
		Car hit = Ab.CreateCar(Ab.truck, car.BahnPosition + 80f, 2);
		hit.OnTriggerEnter(ahead.GetComponentInChildren<Collider>());
		Assert.True(car.HasCrashed && hit.HasCrashed && ahead.LaneEntry == null && player.DamageMultiplicator > 1f);
		Assert.Equal((ahead.damage + hit.damage) * player.DamageMultiplicator, player.damageCaused, 0.01);
		car.ChangeLane(1);
		Assert.True(player.crashesTotal == 2 && car.Lane == -1);
	}
}
