using System;
using System.Collections.Generic;

/// <summary>
/// Values ordered by priority, lowest first; values of equal priority leave in the order they came.
/// </summary>
public class PriorityQueue<TPriority, TValue> {

	private List<KeyValuePair<TPriority, TValue>> mItems = new List<KeyValuePair<TPriority, TValue>>();
	private IComparer<TPriority> mComparer = Comparer<TPriority>.Default;

	public bool IsEmpty { get { return mItems.Count == 0; } }

	public void Enqueue(TPriority priority, TValue value) {
		// Binary search for the first item with a higher priority, so equal priorities keep their order.
		int left = 0;
		int right = mItems.Count;
		while (left < right) {
			int mid = (left + right) / 2;
			if (mComparer.Compare(mItems[mid].Key, priority) <= 0) {
				left = mid + 1;
			} else {
				right = mid;
			}
		}
		mItems.Insert(left, new KeyValuePair<TPriority, TValue>(priority, value));
	}

	public KeyValuePair<TPriority, TValue> Peek() {
		if (mItems.Count == 0) {
			throw new InvalidOperationException("Queue is empty");
		}
		return mItems[0];
	}

	public TValue DequeueValue() {
		KeyValuePair<TPriority, TValue> item = Peek();
		mItems.RemoveAt(0);
		return item.Value;
	}
}
