/*
 * Keeps a normal object and a lazily created ghost copy of it, and shows one of the two. Init must
 * store the normal object before SetIsGhost is called.
 */
using System;
using UnityEngine;

public class GhostRepresentation : MonoBehaviour {
    public GameObject normalObject { get; private set; }
    public GameObject ghostObject { get; private set; }

    public void Init(GameObject normalObject) {
        this.normalObject = normalObject;
    }

    public void SetIsGhost(bool isGhost) {
        // The ghost copy is cloned as a child of this object on the first call that asks for a
        // ghost. Until that happens, calling this with false does nothing, so the normal object
        // keeps whatever active state it had.
        if (isGhost && ghostObject == null) {
            ghostObject = Instantiate(normalObject, gameObject.transform);
            //Convert to ghost
            Material ghostMaterial = Resources.Load<Material>("Furniture/Materials/GhostMaterial");
            foreach (GameObject child in ghostObject.GetAllChildren()) {
                if (child.GetComponent<MeshRenderer>() != null) {
                    Material[] mats = new Material[child.GetComponent<MeshRenderer>().materials.Length];
                    for (int i = 0; i < mats.Length; ++i) {
                        mats[i] = ghostMaterial;
                    }
                    child.GetComponent<MeshRenderer>().materials = mats;
                }
            }
        }
        if (ghostObject != null) {
            ghostObject.SetActive(isGhost);
            normalObject.SetActive(!isGhost);
        }
    }
}
