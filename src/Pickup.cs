/*
 * Lets the player blow up their own car by double tap, upward swipe or a DoAction message. Each
 * routes to Explode, which acts only in a started, uncrashed game on a road, crashes the car,
 * attaches an explosion to it and retires the one-time tooltip.
 */
using UnityEngine;

[RequireComponent(typeof(PlayerCar))]
public class Pickup : MonoBehaviour {
	static readonly string TooltipName = "DetonateTooltip";

	private PlayerCar mPlayerCar;
	public Explosion crashExplosion;
	private bool mTooltipShown;


	void Awake() {
		mPlayerCar = GetComponent<PlayerCar>();

		if (PlayerPrefs.GetInt(TooltipName, 0) == 0) {
			MainMenu.Instance.tooltip = TooltipName.l();
			mTooltipShown = true;
		}
	}
	
	void HideTooltip() {
		if (mTooltipShown) {
			PlayerPrefs.SetInt(TooltipName, 1);
			mTooltipShown = false;
		}
	}
	
	void Explode() {
		if (!mPlayerCar.gameStarted || mPlayerCar.car.Autobahn == null || mPlayerCar.car.HasCrashed) {
			return;
		}
		
		mPlayerCar.car.Crash(0);
		Explosion e = (Explosion)Instantiate(crashExplosion, transform.position, Quaternion.identity);
		e.transform.parent = transform;
		
		HideTooltip();
	}

	void HandleDoubleTap() {
		Explode();
	}
	
	void OnSwipeUp() {
		Explode();
	}
	
	void DoAction() {
		Explode();
	}
}
