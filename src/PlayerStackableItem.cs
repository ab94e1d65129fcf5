/*
 * Wraps one stackable item held in a player data container: the constructor normalizes the id and
 * registers the item, and the count, purchase and use calls are all passed to the container by
 * that id.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class PlayerStackableItem {

	private PlayerDataContainer mContainer;
	private string mItemId;
	private int mStartBalance;

	public PlayerStackableItem(PlayerDataContainer container, string key, int startBalance) {
		Assert.IsNotNull(container);
		Assert.IsFalse(string.IsNullOrEmpty(key));
		
		// Ids end up lowercase with a leading dollar sign, for example "Gold" and "$Gold" both
		// become "$gold".
		if (!key.StartsWith("$")) {
			key = "$" + key;
		}
		key = key.ToLower();

		mContainer = container;
		mItemId = key;
		mStartBalance = startBalance;
		mContainer.AddStackableItem(this);
	}

	public string itemId { get { return mItemId; } }
	public int startBalance { get { return mStartBalance; } }

	/// <summary>
	/// The transaction reuses the item id as its transaction id and leaves the balance id empty.
	/// </summary>
	public PlayerDataContainer.ItemTransaction CreateStartBalanceTransaction(string deviceId) {
		return new PlayerDataContainer.ItemTransaction() {
			txId = itemId,
			itemId = itemId,
			quantity = startBalance,
			balanceId = string.Empty,
			deviceId = deviceId,
		};
	}

	public int Count { get { return mContainer.GetStackableItemCount(mItemId); } }
	public UniRx.IObservable<int> CountAsObservable { get { return mContainer.GetStackableItemCountAsObservable(mItemId); } }

	public int PurchaseItem(int quantity, PlayerBalance currency, long price) {
		return mContainer.PurchaseStackableItem(mItemId, quantity, currency, price);
	}

	public int UseItem(int quantity) {
		return mContainer.UseStackableItem(mItemId, quantity);
	}
}
