using UnityEngine;

/// <summary>
/// Class that handles if the fork has been hit while falling, for triggering sound if so.
/// </summary>
public class ToeneFindenStimmgabelCollider : MonoBehaviour
{
    /// <summary>
    /// Manager class, gets called if the assigned fork has hit the floor.
    /// </summary>
    internal TonFindenStimmgabel stimmgabel;

    /// <summary>
    /// If a floor has been hit, inform its manager.
    /// </summary>
    /// <param name="collision"></param>
    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Any 2D trigger contact counts, with no check of what was hit. Without an assigned
        // stimmgabel the contact is ignored.
        if (stimmgabel != null)
            stimmgabel.TriggerHit();
    }
}
