using UnityEngine;

/// <summary>
/// Store item kind that delivers a number of coins each time its product is bought.
/// </summary>
public class CoinPack : MonoBehaviour
{
	public int coins;

	/// <summary>
	/// Sent by GameScene after a validated purchase; the coins are saved at once.
	/// </summary>
	private void Consume(string token)
	{
		PlayerData.Instance.Coins.CreditAmount(coins);
		PlayerData.Instance.CoinsPurchased.AddAmount(coins);
		PlayerData.Instance.Synchronize();
	}
}
