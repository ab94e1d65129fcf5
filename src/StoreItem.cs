/*
 * Consume unlocks an item at zero coins and clears the game scene's interstitial flag.
 */
using UnityEngine;

public class StoreItem : MonoBehaviour
{
    public string itemId;
    public bool consumable = true;
    
    private void Consume( string token )
    {
        PlayerData.Instance.UnlockItemWithCoins( "pu", 0L );
        GameScene.MayShowInterstitial = false;
    }
}
