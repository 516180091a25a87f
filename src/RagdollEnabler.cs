/*
 * Turns on this object's ragdoll through its Ragdoll component when the object starts.
 */
using UnityEngine;

public class RagdollEnabler : MonoBehaviour
{
    void Start()
    {
        GetComponent<Ragdoll>().SetupRagdoll(gameObject, true);
    }
}
