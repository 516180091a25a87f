/*
 * Places fortification wall pieces at one grid point, chosen from the walls that meet there.
 * UpdateWalls looks up the four walls around the point and groups them by build name. For each
 * name it builds two four-bit masks: walls present, and walls present and built. It then destroys
 * the previously spawned pieces and spawns a new set from those masks. Each mask picks one piece
 * shape (end, straight, corner, T-joint or cross) and a rotation. Unbuilt parts are spawned as
 * ghost copies. UpdateWalls has to be called again whenever a neighbouring wall appears,
 * disappears or changes its built state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

//Fortification means wall object placement around a single gridpoint.
public class Fortification {
    public bool isEmpty { get; private set; } = true;
    /// <summary>
    /// Copies of the masks from the last UpdateWalls call, keyed by wall build name.
    /// </summary>
    private Dictionary<string, int> previousSituation = new Dictionary<string, int>();
    private Dictionary<string, int> previousBuiltSituation = new Dictionary<string, int>();
    private GridPoint gridPoint;
    public GameObject frontObject;
    public GameObject backObject;
    public GameObject leftObject;
    public GameObject rightObject;
    public List<GameObject> middleObjects = new List<GameObject>();
    /// <summary>
    /// Scratch dictionaries cleared and refilled by each UpdateWalls call, so no new dictionaries
    /// are allocated per update.
    /// </summary>
    private Dictionary<string, int> tempSituation = new Dictionary<string, int>();
    private Dictionary<string, int> tempBuiltSituation = new Dictionary<string, int>();

    public Fortification(GridPoint gridPoint) {
        this.gridPoint = gridPoint;
    }

    public void UpdateWalls(Dictionary<ulong, Wall> walls) {
        // Two lookups use this point's hash with the false and true flags. The other two use the
        // neighbours one step back in z and one step back in x, so all four walls meeting at this
        // point are covered. A missing wall becomes null.
        Wall wallLeft = walls.GetValue(Wall.GetHash(gridPoint, false), null);
        Wall wallFront = walls.GetValue(Wall.GetHash(gridPoint.Added(0, 0, -1), false), null);
        Wall wallRight = walls.GetValue(Wall.GetHash(gridPoint, true), null);
        Wall wallBack = walls.GetValue(Wall.GetHash(gridPoint.Added(-1, 0, 0), true), null);

        //First foreach wallbrand
        HashSet<string> names = new HashSet<string>();
        if (wallLeft != null) {
            names.Add(wallLeft.buildName);
        }
        if (wallFront != null) {
            names.Add(wallFront.buildName);
        }
        if (wallRight != null) {
            names.Add(wallRight.buildName);
        }
        if (wallBack != null) {
            names.Add(wallBack.buildName);
        }

        // Each build name gets its own masks, so walls of different names at one point produce
        // separate pieces rather than one joined piece.
        tempSituation.Clear();
        tempBuiltSituation.Clear();
        foreach (string name in names) {
            InitSituationForWallName(name, tempSituation, tempBuiltSituation, wallLeft, wallFront, wallRight, wallBack);
        }

        // No neighbouring walls means no names, so both dictionaries stay empty and the point is
        // marked empty.
        this.isEmpty = tempSituation.Count == 0;

        // All old pieces are destroyed before respawning. Otherwise stale pieces would stay behind
        // after a neighbouring wall changed.
        middleObjects.ForEach(x => GameObject.Destroy(x));
        middleObjects.Clear();

        GameObject.Destroy(frontObject);
        GameObject.Destroy(backObject);
        GameObject.Destroy(leftObject);
        GameObject.Destroy(rightObject);

        //Instantiate new objects
        foreach (string name in names) {
            // Every name in the set was given entries by InitSituationForWallName, so both
            // indexers find a key.
            SpawnWallsForWallName(name, tempSituation[name], tempBuiltSituation[name]);
        }

        previousSituation.Clear();
        previousBuiltSituation.Clear();
        foreach (var pair in tempSituation) {
            previousSituation.Add(pair.Key, pair.Value);
        }
        foreach (var pair in tempBuiltSituation) {
            previousBuiltSituation.Add(pair.Key, pair.Value);
        }
    }

    /// <summary>
    /// UpdateWalls passes its walls in the order left, front, right, back. So inside this method
    /// rightWall holds the front wall and frontWall holds the right wall, and the bits are set
    /// accordingly.
    /// </summary>
    private void InitSituationForWallName(string wallName, Dictionary<string, int> tempSituation, Dictionary<string, int> tempBuiltSituation,
        Wall leftWall, Wall rightWall, Wall frontWall, Wall backWall) {

        // Walls of any other build name are dropped, so this name's masks show only its own walls.
        if (leftWall != null && leftWall.buildName != wallName) {
            leftWall = null;
        }
        if (rightWall != null && rightWall.buildName != wallName) {
            rightWall = null;
        }
        if (frontWall != null && frontWall.buildName != wallName) {
            frontWall = null;
        }
        if (backWall != null && backWall.buildName != wallName) {
            backWall = null;
        }

        // Sets bit 0b1 for the first wall argument, 0b10 for the second, 0b100 for the third and
        // 0b1000 for the fourth. For example, a first and a third wall give 0b101.
        tempSituation[wallName] =
            (leftWall != null ? 0b1 : 0) +
            (rightWall != null ? 0b10 : 0) +
            (frontWall != null ? 0b100 : 0) +
            (backWall != null ? 0b1000 : 0);

        bool leftWallValid = (leftWall != null && leftWall.IsBuilt());
        bool rightWallValid = (rightWall != null && rightWall.IsBuilt());
        bool frontWallValid = (frontWall != null && frontWall.IsBuilt());
        bool backWallValid = (backWall != null && backWall.IsBuilt());

        // A wall counts here only if it is present and built, so this mask is always a subset of
        // the presence mask above.
        tempBuiltSituation[wallName] =
            (leftWallValid ? 0b1 : 0) +
            (rightWallValid ? 0b10 : 0) +
            (frontWallValid ? 0b100 : 0) +
            (backWallValid ? 0b1000 : 0);
    }

    private void SpawnWallsForWallName(string wallName, int situation, int builtSituation) {

        // Splits the walls into a built part and an unbuilt part. For example, a presence mask of
        // 0b111 with a built mask of 0b011 spawns a built piece for 0b11 and a ghost piece for
        // 0b100. A part equal to 0 matches no case and spawns nothing.
        SpawnWallsForSituation(situation & builtSituation, wallName, true);
        SpawnWallsForSituation(situation & ~builtSituation, wallName, false);
    }

    private void SpawnWallsForSituation(int situation, string wallName, bool isBuilt) {
        // A single-bit mask gives an end piece stored in the matching side field. Any other mask
        // adds a joint piece to middleObjects. Each bit belongs to one wall, under one name, in
        // only one of the two parts, so each side field is set at most once per update.
        switch (situation) {
            case 0b1: //Left
                leftObject = GetPiece(wallName, PieceType.End, 0, isBuilt);
                break;
            case 0b10: //Right
                rightObject = GetPiece(wallName, PieceType.End, 180, isBuilt);
                break;
            case 0b11: //LeftRight
                middleObjects.Add(GetPiece(wallName, PieceType.Straight, 90, isBuilt));
                break;
            case 0b100: //Front
                frontObject = GetPiece(wallName, PieceType.End, 90, isBuilt);
                break;
            case 0b101: //LeftFront
                middleObjects.Add(GetPiece(wallName, PieceType.Corner, 0, isBuilt));
                break;
            case 0b110: //RightFront
                middleObjects.Add(GetPiece(wallName, PieceType.Corner, 90, isBuilt));
                break;
            case 0b111: //LeftFrontRight
                middleObjects.Add(GetPiece(wallName, PieceType.TJoint, 90, isBuilt));
                break;
            case 0b1000: //Back
                backObject = GetPiece(wallName, PieceType.End, 270, isBuilt);
                break;
            case 0b1001: //LeftBack
                middleObjects.Add(GetPiece(wallName, PieceType.Corner, 270, isBuilt));
                break;
            case 0b1010: //RightBack
                middleObjects.Add(GetPiece(wallName, PieceType.Corner, 180, isBuilt));
                break;
            case 0b1011: //LeftRightBack
                middleObjects.Add(GetPiece(wallName, PieceType.TJoint, 270, isBuilt));
                break;
            case 0b1100: //FrontBack
                middleObjects.Add(GetPiece(wallName, PieceType.Straight, 180, isBuilt));
                break;
            case 0b1101: //LeftFrontBack
                middleObjects.Add(GetPiece(wallName, PieceType.TJoint, 0, isBuilt));
                break;
            case 0b1110: //RightFrontBack
                middleObjects.Add(GetPiece(wallName, PieceType.TJoint, 180, isBuilt));
                break;
            case 0b1111: //LeftRightFrontBack
                middleObjects.Add(GetPiece(wallName, PieceType.Cross, 0, isBuilt));
                break;
        }
    }

    private enum PieceType {
        End, Straight, Corner, TJoint, Cross
    }

    private GameObject GetPiece(string wallName, PieceType pieceType, float rotation, bool isBuilt) { //Rotation is in degrees.
        // Only straight pieces vary: an index from 0 up to, but not including, the description's
        // straight variation count. Every other piece uses variation 0.
        int variation = 0;
        if (pieceType == PieceType.Straight) {
            variation = UnityEngine.Random.Range(0, ConstructionDescription.GetDescription(wallName).fortificationStraightVariationCount);
        }

        // The resource name joins the wall name, the piece type and the variation. For example,
        // name X, a straight piece and variation 1 give
        // Construction/FortificationWalls/XStraight1.
        GameObject piece = GameObject.Instantiate(Resources.Load<GameObject>("Construction/FortificationWalls/" + wallName + pieceType.ToString() + variation));
        piece.transform.position = gridPoint.worldPos();
        if (pieceType == PieceType.Straight) {
            // Flips half of the straight pieces by 180 degrees at random, which varies their look
            // along a wall.
            if (UnityEngine.Random.Range(0, 2) < 1) {
                rotation += 180;
            }
        }
        piece.transform.rotation = Quaternion.Euler(0, rotation, 0);
        piece.name = "fortification" + wallName + pieceType.ToString();

        if (!isBuilt) {
            //Convert to ghost
            Material ghostMaterial = Resources.Load<Material>("Furniture/Materials/GhostMaterial");
            foreach (GameObject child in piece.GetAllChildren()) {
                if (child.GetComponent<MeshRenderer>() != null) {
                    // A new array the length of the renderer's material list, with every slot set
                    // to the ghost material.
                    Material[] mats = new Material[child.GetComponent<MeshRenderer>().materials.Length];
                    for (int i = 0; i < mats.Length; ++i) {
                        mats[i] = ghostMaterial;
                    }
                    child.GetComponent<MeshRenderer>().materials = mats;
                }
            }
        }

        foreach (GameObject child in piece.GetAllChildren()) {
            if (child.GetComponent<MeshRenderer>() != null) {
                child.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            }
        }


        return piece;
    }
}
