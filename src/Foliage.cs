/*
 * Holds a foliage name and an update hook that does nothing.
 */
using UnityEngine;

public class Foliage : MonoBehaviour
{
    public string foliageName;

    public void CustomUpdate()
    {
    }
}
