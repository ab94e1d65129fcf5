/*
 * Shows one car slot. Start spawns the normal and locked car meshes as children at this transform
 * and hides the locked one. UpdateLock then sets the padlock, both meshes and the car's material
 * brightness from the car prefab's unlock state.
 */
using UnityEngine;

public class ParkingSpace : MonoBehaviour {
	public GameObject checkbox;
	public GameObject padlock;
	public PlayerCar carPrefab;
	public GameObject carMeshPrefab;
	public GameObject carLockedMeshPrefab;
	public float carScale = 1;

	private GameObject mCar;
	private GameObject mCarLocked;

	void Start() {
		if (carMeshPrefab != null) {
			mCar = (GameObject)Instantiate(carMeshPrefab, transform.position, transform.rotation);
			mCar.transform.localScale *= carScale;
			mCar.transform.parent = transform;
		}

		if (carLockedMeshPrefab != null) {
			mCarLocked = (GameObject)Instantiate(carLockedMeshPrefab, transform.position, transform.rotation);
			mCarLocked.transform.parent = transform;
			mCarLocked.SetActive(false);
		}

		UpdateLock();
	}

	public void UpdateLock() {
		if (carPrefab != null)
		{
			if (padlock != null) {
				padlock.SetActive(!carPrefab.IsUnlocked);
			}
			carPrefab.UpdateMaterial();

			if (mCar != null) {
				// The normal mesh stays visible for a locked car when no locked mesh exists.
				mCar.SetActive(carPrefab.IsUnlocked || mCarLocked == null);
			}
			if (mCarLocked != null) {
				mCarLocked.SetActive(!carPrefab.IsUnlocked);
			}
		}
	}
}
