using UnityEngine;
/// <summary>
/// The responding subject for collision being taken place in the body collider of a car prefab.
/// </summary>
public class CarBodyDelegate : MonoBehaviour
{
    /// <summary>
    /// The car, to which the event is delegated to.
    /// </summary>
    public Car Delegate;

    /// <summary>
    /// Forwards a collision event that was recently taking place in the attached collider to the car.
    /// </summary>
        /// <param name="collision">The collision that accurs for the collider on which the hook is set up.</param>
    public void OnCollisionEnter(Collision collision)
    {
        // Delegate is set by hand in the inspector; until it is assigned, collisions on the body
        // are dropped instead of raising a null reference.
        if(Delegate != null)
        {
            Delegate.OnCollisionEnter(collision);
        }
    }
    /// <summary>
        /// Forwards a trigger event that was recently taking place in the attached collider to the car.
        /// </summary>
    /// <param name="other">The collider on which the car has triggered is</param>
    public void OnTriggerEnter(Collider other)
    {
        // Triggers get the same null guard, so a body without an assigned car ignores pickups and
        // trigger zones.
        if(Delegate!=null)
        {
          Delegate.OnTriggerEnter(other);
        }
    }
}
