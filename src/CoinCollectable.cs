using UnityEngine;

/// <summary>
/// Receives Collectable's OnCollected on the coin: the coin counts for the player, doubled with the
/// coin doubler.
/// </summary>
public class CoinCollectable : MonoBehaviour {
	void OnCollected(PlayerCar player) {
		player.coinsCollected += player.CoinsFact;
	}
}
