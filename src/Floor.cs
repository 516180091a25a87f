/*
 * Builds and tracks one floor tile on a grid point. Init loads the model prefab twice: once as the
 * visible floor and once with every material replaced by the ghost material. SetIsBuilt then shows
 * exactly one of the two copies and passes the built flag on to the tile's FloorInteractable. Init
 * must run before SetIsBuilt, because both child objects are created there. The nested
 * Serializable class copies the ID, grid point, build name and built flag into plain fields.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.UI;

public class Floor : MonoBehaviour, Referenceable, InteractableHolder {
    private long ID = -1;
    private GameObject normalFloor;
    private GameObject ghostFloor;
    public GridPoint gridPoint;
    private bool isBuilt;
    public string buildName { get; private set; }
    private FloorInteractable interactable;

    private void Start() {
        // Init keeps a passed ID only when it is greater than zero. A floor created with the
        // default -1, or with 0, still has -1 here, so it draws a fresh ID from GameState when
        // Unity starts it.
        if (ID < 0) {
            ID = GameState.Instance.GetNextID();
        }
        SetupInteractable();
    }

    private void OnDestroy() {
        // Expects interactable to exist already: Start creates it, and Init creates it through
        // SetIsBuilt calling GetInteractable.
        interactable.GameObjectDestroyed();
    }

    public ConstructionDescription GetDescription() {
        return ConstructionDescription.GetDescription(buildName);
    }

    public void Init(GridPoint gridPoint, ConstructionDescription constructionDesc, long ID = -1) {
        if (ID > 0) {
            this.ID = ID;
        }
        this.gridPoint = gridPoint;
        this.buildName = constructionDesc.name;

        gameObject.AddComponent<BoxCollider>().size = new Vector3(1, 0.1f, 1);
        gameObject.GetComponent<BoxCollider>().isTrigger = true;

        string modelPath = constructionDesc.GetModelPathFloor(gridPoint);
        GameObject prefab = (GameObject)Resources.Load(modelPath);
        if (prefab == null) {
            throw new Exception("Couldn't load floor model from path 'Resources/Construction/" + modelPath);
        }

        this.normalFloor = Instantiate(prefab);
        normalFloor.name = "floor";
        normalFloor.transform.SetParent(transform);

        foreach (GameObject child in normalFloor.GetAllChildren()) {
            if (child.GetComponent<MeshRenderer>() != null) {
                child.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            }
        }

        this.ghostFloor = Instantiate(prefab);
        ghostFloor.name = "floorGhost";
        ghostFloor.transform.SetParent(transform);
        //Move it down a bit, so the normal floor is on top of it.
        ghostFloor.transform.position -= Vector3.up * 0.01f;

        // Each renderer's material array is filled slot by slot, so meshes with several materials
        // become fully ghosted. The changed array is then assigned back to the renderer.
        Material ghostMaterial = Resources.Load<Material>("Furniture/Materials/GhostMaterial");
        foreach (GameObject child in ghostFloor.GetAllChildren()) {
            if (child.GetComponent<MeshRenderer>() != null) {
                Material[] mats = child.GetComponent<MeshRenderer>().materials;
                for (int i = 0; i < mats.Length; ++i) {
                    mats[i] = ghostMaterial;
                }
                child.GetComponent<MeshRenderer>().materials = mats;

                child.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }

        // The 0.5 offsets centre the tile in its grid cell, and the y offset works out to 0.25 /
        // 100 = 0.0025 units.
        transform.position = gridPoint.worldPos() + new Vector3(0.5f, 0.25f / 100f, 0.5f); //Avoid flickering by disallowing exactly 0 height floors.
        SetIsBuilt(false);
    }

    public bool IsBuilt() {
        return isBuilt;
    }

    public void SetIsBuilt(bool isBuilt) {
        this.isBuilt = isBuilt;
        normalFloor.SetActive(isBuilt);
        ghostFloor.SetActive(!isBuilt);

        (GetInteractable() as FloorInteractable).SetIsBuilt(isBuilt);
    }

    public ulong getHash() {
        return gridPoint.getHash();
    }

    public long GetID() {
        return ID;
    }

    public Interactable GetInteractable() {
        // Creates the interactable on first use, so this works even before Start has run.
        SetupInteractable();
        return interactable;
    }

    private void SetupInteractable() {
        if (interactable == null) {
            interactable = new FloorInteractable(this);
        }
    }

    [System.Serializable]
    public class Serializable {
        public long ID;
        public GridPoint gridPoint;
        public string buildName;
        public bool isBuilt;

        public Serializable(Floor floor) {
            this.ID = floor.GetID();
            this.gridPoint = floor.gridPoint;
            this.buildName = floor.buildName;
            this.isBuilt = floor.isBuilt;
        }
    }
}
