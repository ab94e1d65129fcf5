/*
 * Keeps the cars and collectables of one traffic lane, each in an EntryList ordered by position
 * along the lane, and answers range queries against them. EntryList holds entries in a List for
 * binary search and also links each entry to its neighbours so callers can walk forward and back.
 * Entries come from a pool: SpawnEntry, then Init, then Insert, while Remove unlinks them and
 * hands them back. Lane also carries per-lane state that other code sets: speed, offset, blocked
 * and crash flags, a spawn counter and two spawn queues.
 */
using System.Collections.Generic;

public class Lane {
	private int mLaneId;
	private float mLaneSpeed;
	private float mLaneOffset;
	private bool mBlocked;
	private int mSpawnCounter;
	private EntryList<Car, CarEntry> mEntries = new EntryList<Car, CarEntry>();
	private EntryList<Collectable, Entry<Collectable>> mCollectables = new EntryList<Collectable, Entry<Collectable>>();
	public bool Crashed;
	public int CrashCounter;
	private SpawnQueue mQueueAhead = new SpawnQueue();
	private SpawnQueue mQueueBehind = new SpawnQueue();

	public Lane(int laneId, float laneSpeed) {
		mLaneId = laneId;
		mLaneSpeed = laneSpeed;
		mLaneOffset = 0f;
	}

	public EntryList<Collectable, Entry<Collectable>> Collectables {
		get { return mCollectables; }
	}

	public void Crash() {
		// Repeat crashes leave CrashCounter untouched, so only the first call sets it to 2.
		if( Crashed ) // Already crashed
			return;

		CrashCounter = 2;
		Crashed = true;
	}

	public CarEntry First {
		get { return mEntries.First; }
	}

	public CarEntry Last {
		get { return mEntries.Last; }
	}

	public bool Blocked {
		get { return mBlocked; }
		set { mBlocked = value; }
	}

	public int SpawnCounter {
		get { return mSpawnCounter; }
		set { mSpawnCounter = value; }
	}

	public CarEntry GetNext(float pos)
	{
		return mEntries.GetNext(pos);
	}

	public bool HasCarInRange(float lo, float hi)
	{
		CarEntry entry = GetNext(lo);
		if(entry == null)
			return false;
		// True when the first car whose far end lies past lo starts before hi; e.g. a car at 20
		// with length 4 starts at 18, so the range 11..19 counts.
		return entry.Position - (entry.Length*0.5f) < hi;
	}

	public Car GetNextCar(float pos)
	{
		CarEntry entry = GetNext(pos);
		if( entry == null )
			return null;
		return entry.Car;
	}

	public CarEntry InsertCarEntry(Car car)
	{
		var entry = mEntries.SpawnEntry();
		entry.Init(this, car);
		mEntries.Insert(entry);
		return entry;
	}

	public void UpdateCars(float time)
	{
		CarEntry entry = mEntries.First;
		while( entry != null )
		{
			var car = entry.Car;
			// The next entry is read before DoUpdate so the walk does not rely on this entry's
			// links after the car's update has run.
			entry = entry.Next;
			car.DoUpdate(time);
		}
	}

	public int IndexOfCarEntry(CarEntry entry)
	{
		return mEntries.IndexOf(entry);
	}

	public bool RemoveCarEntry(CarEntry entry)
	{
		return mEntries.Remove(entry);
	}

	public int RemoveCollectablesInRange(float lo, float hi)
	{
		// Starts at the first collectable reaching past lo and stops at the first one starting at
		// or after hi; entries are not taken out of the list here, only collected and counted.
		IEntry<Collectable> entry = mCollectables.GetNext(lo);
		int removed = 0;
		while( entry != null )
		{
			if(entry.Position - (entry.Length*0.5f) < hi)
			{
				entry.Value.DoCollect();
				++removed;
				entry = entry.NextEntry;
			}
			else
				entry = null;
		}
		return removed;
	}

	public int LaneId {
		get { return mLaneId; }
	}
	public float LaneSpeed {
		get { return mLaneSpeed; }
	}
	public float LaneOffset { 
		get { return mLaneOffset; } 
		set { mLaneOffset = value; } 
	}

	public SpawnQueue QueueAhead {
		get { return mQueueAhead; }
	}
	public SpawnQueue QueueBehind {
		get { return mQueueBehind; }
	}

	/// <summary>
	/// Entry for values that carry their own position and length, fixed at Init.
	/// </summary>
	public class Entry<T> : IEntry<T>, IReusable {
		private Lane mLane;
		private float mPosition;
		private float mLength;
		private T mValue;

		internal Entry<T> mNext;
		internal Entry<T> mPrev;

		public Entry() {}

		public void Init(Lane lane, float pos, float length, T value)
		{
			mLane = lane;
			mPosition = pos;
			mLength = length;
			mValue = value;
		}

		public void Reset()
		{
			mLane = null;
			mPosition = mLength = 0f;
			mValue = default(T);
			mNext = null;
			mPrev = null;
		}

		public Lane Lane { get { return mLane; } }

		public T Value { get { return mValue; } }
		public IEntry<T> NextEntry { get { return mNext; } }
		public IEntry<T> PrevEntry { get { return mPrev; } }

		public void _SetNext(IEntry<T> e) { mNext = (Entry<T>)e; }
		public void _SetPrev(IEntry<T> e) { mPrev = (Entry<T>)e; }

		public float Position { get { return mPosition; } }
		public float Length { get { return mLength; } }
	}

	public class CarEntry : IEntry<Car>
	{
		private Lane mLane;
		private Car mCar;
		
		internal CarEntry mNext;
		internal CarEntry mPrev;

		public CarEntry() {}

		public void Init(Lane lane, Car car)
		{
			mLane = lane;
			mCar = car;
		}

		public void Reset()
		{
			mLane = null;
			mCar = null;
			mNext = null;
			mPrev = null;
		}

		public Lane Lane { get { return mLane; } }

		public Car Value { get { return mCar; } }
		public Car Car { get { return mCar; } }
		public IEntry<Car> NextEntry { get { return mNext; } }
		public IEntry<Car> PrevEntry { get { return mPrev; } }

		public void _SetNext(IEntry<Car> e) { mNext = (CarEntry)e; }
		public void _SetPrev(IEntry<Car> e) { mPrev = (CarEntry)e; }

		public CarEntry Next { get { return mNext; } }
		public CarEntry Prev { get { return mPrev; } }

		/// <summary>
		/// Position and length are read live from the car, so the list stays ordered only while
		/// cars keep the order they had when inserted, and the binary searches rely on that order.
		/// </summary>
		public float Position { get { return mCar.BahnPosition; } }
		public float Length { get { return mCar.length; } }
	}

	public interface IEntry<T> : IReusable {
		Lane Lane { get; }
		T Value { get; }

		IEntry<T> NextEntry { get; }
		IEntry<T> PrevEntry { get; }

		void _SetNext(IEntry<T> e);
		void _SetPrev(IEntry<T> e);

		float Position { get; }
		float Length { get; }
	}

	public class EntryList<T, TEntry> where TEntry : IEntry<T>, new()
	{
		private List<TEntry> mEntries = new List<TEntry> ();
		private Pool<TEntry> mPool = new Pool<TEntry> ();

		public TEntry SpawnEntry()
		{
			return mPool.Spawn();
		}

		public int Count { get { return mEntries.Count; } }
		/// <summary>
		/// Both return default, which is null for class entries, when the list is empty.
		/// </summary>
		public TEntry First { get { return (mEntries.Count != 0) ? mEntries[0] : default(TEntry); } }
		public TEntry Last { get { return (mEntries.Count != 0) ? mEntries[mEntries.Count - 1] : default(TEntry); } }

		//query function based on binary search
		public TEntry GetNext(float pos) {
			int lo = 0, hi = mEntries.Count - 1;
			while( hi >= lo ) {
				int mid = lo + (hi - lo) / 2;
				TEntry e = mEntries[mid];
				// Finds the first entry whose far end, Position + Length/2, lies beyond pos; e.g.
				// with entries at 10 and 20, both of length 4, pos 11 gives the one at 10 (far end
				// 12), pos 13 gives the one at 20, and pos 23 gives default.
				if(pos < e.Position + (e.Length*0.5f)) {
					hi = mid - 1;
				} else {
					lo = mid + 1;
				}
			}

			if( hi+1 < mEntries.Count )
				return mEntries[hi+1];
			return default(TEntry);
		}
		
		public void Insert(TEntry entry) {
			int index = 0;
			for( index = 0; index <= mEntries.Count ; ++index ) {
				// Inserts before the first entry with a strictly greater position, so equal
				// positions keep insertion order; the scan is linear, and index == Count appends
				// at the end.
				if (index == mEntries.Count || entry.Position < mEntries[index].Position) {
					mEntries.Insert(index, entry);

					// Links are patched on both sides so the list order and the Next/Prev chain
					// match.
					if( index > 0 ) {
						mEntries[index - 1]._SetNext(entry);
						entry._SetPrev(mEntries[index - 1]);
					}

					if( index+1 < mEntries.Count ) {
						mEntries[index + 1]._SetPrev(entry);
						entry._SetNext(mEntries[index + 1]);
					}
					break;
				}
			}
		}
		
		public int IndexOf(TEntry entry) {
			//Perform a binary search to find the appropriate place for deletion
			if( entry == null )
				return -1;

			// Searches by Position and returns -1 when the entry is null or not found; a tie with
			// a different entry falls back to a full linear IndexOf.
			int lo = 0, hi = mEntries.Count - 1;
			while( hi >= lo ) {
				int mid = lo + (hi - lo) / 2;
				TEntry e = mEntries[mid];
				if( object.ReferenceEquals(entry, e) ) {
					return mid;
				}
				else if( entry.Position == e.Position ) {
					// Entries of equal position lie side by side in either direction.
					return mEntries.IndexOf(entry);
				}
				else {
					if( entry.Position < e.Position) {
						hi = mid - 1;
					} else {
						lo = mid + 1;
					}
				}
			}
			return -1;
		}

		public bool Remove(TEntry entry) {
			int index = IndexOf(entry);
			if(index == -1)
				return false;

			// Neighbours are joined around the entry before it leaves the list and goes back to
			// the pool.
			if(entry.PrevEntry != null)
				entry.PrevEntry._SetNext(entry.NextEntry);
			if(entry.NextEntry != null)
				entry.NextEntry._SetPrev(entry.PrevEntry);

			mEntries.RemoveAt(index);
			mPool.Despawn(entry);
			return true;
		}
	}
}
