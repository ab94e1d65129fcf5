using UnityEngine;

/// <summary>
/// Store item kind that unlocks an item once for good, e.g. "CoinDoubler".
/// </summary>
public class Entitlement : MonoBehaviour
{
	public string itemId;

	public bool IsPurchased
	{
		get { return PlayerData.Instance.IsItemUnlocked(itemId); }
	}

	/// <summary>
	/// Sent by GameScene after a validated purchase; the unlock is free and saved at once.
	/// </summary>
	private void Consume(string token)
	{
		PlayerData.Instance.UnlockItemWithCoins(itemId, 0L);
		PlayerData.Instance.Synchronize();
	}
}
