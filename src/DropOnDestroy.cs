using UnityEngine;

public class DropOnDestroy : MonoBehaviour
{
    // this game object will be dropped
    public GameObject dropped;

    /// <summary>
    /// Unity also calls OnDestroy when a scene unloads, so a drop is spawned then too.
    /// </summary>
    void OnDestroy()
    {
        // if there is an object to drop, drop it
        if (dropped != null)
        {
            GameObject.Instantiate(dropped, transform.position, Quaternion.identity);
        }
    }
}
