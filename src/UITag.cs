/*
 * Marker component whose clickable flag, true by default, other code can read.
 */
using UnityEngine;

public class UITag : MonoBehaviour
{
    public bool clickable = true;

}
