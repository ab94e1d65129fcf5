using UnityEngine;

/// <summary>
/// Describes a collectable object along the road.
/// </summary>
/// <description>
/// Collectbales are spawned by an AutobahnPart instance and need a reference to
/// it in order to implement its functionality properly.
/// </description>
public class Collectable : MonoBehaviour 
{
    /// <summary>
    /// The length along which the collectable is placed.
    /// </summary>
    public float length = 30.0f;

    /// <summary>
    /// Describes the distribution factor of collectables over all lanes of an autobahn part.
    /// </summary>
    /// <description>
    /// If this value is e.g. 5, collectables will be spawned only every 5th time on any lane.
    /// </description>
    public float distributionFact = 1f;
	
	private AutobahnPart mPart;
	private Lane.Entry<Collectable> mEntry;
    private bool mCollected = false;

    //    Methods
    private void OnSpawned()
    {
        // Pooled instances are reused, so the collected flag must be cleared or a respawned pickup
        // could never be collected again.
        mCollected = false;
    }
	
    /// <summary>
    /// Gets called when this instance is despawned.
    /// </summary>
	
	private void OnDespawned()
	{
		if(mPart!=null)
		{
			// The part is told first so it stops tracking this instance; clearing the reference
			// afterwards keeps a second despawn from removing it twice.
			mPart.RemoveCollectable(this);
			mPart = null;
		}
		if(mEntry != null)
		{
			// The entry keeps its own lane, so the lane is reached through it and the entry is
			// dropped from that lane's list.
			mEntry.Lane.Collectables.Remove(mEntry);
			mEntry = null;
		}
	}
	
    /// <summary>
    /// Initializes this instance.
    /// </summary>
    /// <param name="part">The part, this collectable belongs to.</param>
    /// <param name="entry">The lane on which the collectable is located on and its text file entry.</param>
	public void Init(AutobahnPart part, Lane.Entry<Collectable> entry)
	{
		mPart = part;
		mEntry = entry;
	}
	
	/// <summary>
	/// Releases this instance from its part.
	/// </summary>
	/// <description>
	/// This should only be called by the part, to which this instance belongs to.
	/// </description>
	public void ReleaseFromPart()
	{
		// Only the part reference is cleared; the lane entry stays and is still removed on
		// despawn.
		mPart = null;
	}

    /// <summary>
    /// Marks this collectable as collected.
    /// </summary>
    /// <description>
    /// This method gets invoked if the collectable touches a player car.
    /// </description>
    public void DoCollect ()
    {
        gameObject.SetActive(false);
        mCollected = true;
    }

    /// <summary>
    /// is invoked whenever a trigger was entered for another collider.
    /// </summary>
    /// <param name="other">Other.</param>
    public void OnTriggerEnter(Collider other)
    {
        // don not collect if we are already collected
        if (mCollected)
            return;

        // first, check if this is a player player car.
        PlayerCar player = other.GetComponent<PlayerCar>();
        // Only objects carrying a PlayerCar component collect; traffic cars pass through.
        if (player == null)
            return; // other cars are not allowed to collect any collectables

        // send a message to anybody listening
        gameObject.SendMessage("OnCollected", player, SendMessageOptions.DontRequireReceiver);

        // and mark as collected
        DoCollect();
    }
}
