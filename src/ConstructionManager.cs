/*
 * Keeps the grid of walls, floors, fence posts and fortifications, and keeps the rooms they
 * enclose up to date. Every wall and floor is stored under a grid-point hash. Adding a high wall
 * (one that is neither a fence nor a fortification) flood-fills both of its sides to find enclosed
 * regions. Those regions are built into Room objects, and each enclosed grid point is mapped to
 * its room. Removing a wall merges rooms or dissolves them, and floor changes queue rooms for a
 * floor-status refresh that Update runs once per frame along with the wall updater and the roof
 * fade. Roof materials are static per-season copies whose alpha fades with camera height.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The floor create and destroy methods call FoliageManager through GetComponent without a null
/// check, so this attribute is what keeps those calls valid.
/// </summary>
[RequireComponent(typeof(FoliageManager))]
public class ConstructionManager : MonoBehaviour, SeasonChangeObserver
{
    public Sprite constructionIconBackground;

    public ParticleSystem wallBuildParticleSystem;
    public Camera gameCamera;

    /// <summary>
    /// Shared by every instance because they are static. The first roof fetch fills them, and the
    /// alpha changes in UpdateRoofs and SeasonUpdated are written to them.
    /// </summary>
    static Material roofSummerMaterial;
    static Material roofWinterMaterial;
    static Material roofRidgeSummerMaterial;
    static Material roofRidgeWinterMaterial;

    /// <summary>
    /// Both seasons are loaded together the first time, guarded only by the summer slot.
    /// Instantiate gives runtime copies, so later alpha edits change those copies and not the
    /// loaded assets. Any season other than Winter gets the summer material.
    /// </summary>
    public static Material GetRoofMaterial (Season season) {
        if (roofSummerMaterial == null) {
            roofSummerMaterial = Instantiate(Resources.Load<Material>("Construction/Materials/roof0Summer"));
            roofWinterMaterial = Instantiate(Resources.Load<Material>("Construction/Materials/roof0Winter"));
        }

        if (season == Season.Winter) {
            return roofWinterMaterial;
        }

        return roofSummerMaterial;
    }

    /// <summary>
    /// Uses the same lazy pairing and Winter-versus-everything-else choice as GetRoofMaterial, but
    /// for the ridge pieces of a roof.
    /// </summary>
    public static Material GetRoofRidgeMaterial (Season season) {
        if (roofRidgeSummerMaterial == null) {
            roofRidgeSummerMaterial = Instantiate(Resources.Load<Material>("Construction/Materials/roof0RidgeSummer"));
            roofRidgeWinterMaterial = Instantiate(Resources.Load<Material>("Construction/Materials/roof0RidgeWinter"));
        }

        if (season == Season.Winter) {
            return roofRidgeWinterMaterial;
        }

        return roofRidgeSummerMaterial;
    }


    /// <summary>
    /// Keyed by the grid point's hash, plus 1 when the wall runs in the x direction. Fortification
    /// walls are stored here and also in their own subset below.
    /// </summary>
    private Dictionary<ulong, Wall> walls = new Dictionary<ulong, Wall>();
    private Dictionary<ulong, Wall> fortificationWalls = new Dictionary<ulong, Wall>();
    /// <summary>
    /// Holds the keys of room-bounding walls only (not fences, not fortifications). Flood fill,
    /// room wall lists and the house walk all consult this set, so fences never enclose a room.
    /// </summary>
    private HashSet<ulong> highWalls = new HashSet<ulong>();

    private Dictionary<ulong, Floor> floors = new Dictionary<ulong, Floor>();

    private List<Room> rooms = new List<Room>();
    /// <summary>
    /// Maps each grid point inside an enclosed room to that room. A point with no entry is
    /// outdoors, which is how IsInRoom decides.
    /// </summary>
    private Dictionary<GridPoint, Room> roomsByGridPoint = new Dictionary<GridPoint, Room>(new GridPointComparer());

    public WallUpdater wallUpdater = new WallUpdater();

    /// <summary>
    /// Walls destroyed elsewhere are not removed here; GetSeasonalWalls prunes them through Unity's
    /// null check for destroyed objects.
    /// </summary>
    private List<Wall> seasonalWalls = new List<Wall>();
    private Dictionary<GridPoint, FencePost> fencePosts = new Dictionary<GridPoint, FencePost>();
    private Dictionary<GridPoint, Fortification> fortifications = new Dictionary<GridPoint, Fortification>();

    private List<GameObject> roofs = new List<GameObject>();

    /// <summary>
    /// Collects rooms whose floors changed. Being a set, several floor edits in one room during a
    /// frame lead to a single UpdateFloorStatus call in Update.
    /// </summary>
    private HashSet<Room> roomsToUpdateFloorStatus = new HashSet<Room>();


    /// <summary>
    /// Registers for season callbacks only when a SeasonManager sits on the same GameObject;
    /// without one, SeasonUpdated is never called from here.
    /// </summary>
    void Awake () {
        if (this.GetComponent<SeasonManager>() != null) {
            this.GetComponent<SeasonManager>().seasonChangeObservers.Add(this);
        }
    }

    /// <summary>
    /// Returns null without side effects if a wall already occupies the slot. Otherwise it creates
    /// and registers the wall and sorts it into the subsets by its description. For a high wall it
    /// then recomputes rooms on both sides, and it adds fence posts or refreshes fortification
    /// nodes as the description requires.
    /// </summary>
    public Wall CreateWallAt(GridPoint gridPoint, bool xDirection, ConstructionDescription constructionDesc, long ID = -1) {
        // This key must match wall.getHash(), which is used when storing the wall below. If the
        // two differ, the duplicate check misses.
        ulong key = gridPoint.getHash();
        if (xDirection) {
            key++;
        }
        if (walls.ContainsKey(key)) {
            return null;
        }

        Wall wall = new GameObject("wall").AddComponent<Wall>();
        wall.Init(gridPoint, xDirection, constructionDesc, this, ID);

        walls.Add(wall.getHash(), wall);
        if (constructionDesc.isFortification) {
            fortificationWalls.Add(wall.getHash(), wall);
        }
        if (!constructionDesc.isFence && !constructionDesc.isFortification) {
            highWalls.Add(wall.getHash());
        }
        if (constructionDesc.seasonalDescription != null) {
            seasonalWalls.Add(wall);
        }

        // Only high walls can change rooms, so fences and fortifications skip the flood fill
        // entirely.
        if (!constructionDesc.isFence && !constructionDesc.isFortification) {
            wallUpdater.AddWall(wall);

            List<WallSide> leftRoomWall;
            List<WallSide> rightRoomWall;

            IEnumerable<GridPoint> leftFloodFill;
            IEnumerable<GridPoint> rightFloodFill;

            // Each side is flood-filled on its own. A side counts as in a room only if its fill
            // stops before the step cap, meaning high walls close it in.
            GridPoint leftGridPoint = wall.GetLeftGridPoint();
            bool isInLeftRoom = CalculateIsInRoom(leftGridPoint, out leftRoomWall, out leftFloodFill);

            GridPoint rightGridPoint = wall.GetRightGridPoint();
            bool isInRightRoom = CalculateIsInRoom(rightGridPoint, out rightRoomWall, out rightFloodFill);

            // CalculateIsInRoom records a wall once for each enclosed neighbouring point. If the
            // left fill already contains this wall's Right side, both sides lie in one connected
            // region, so nothing was split and the existing rooms stay. Otherwise the region
            // changed and rooms are rebuilt.
            if (!isInLeftRoom || !isInRightRoom || !leftRoomWall.Contains(new WallSide(wall, WallSide.Side.Right))) {
                // When a room is split, the old room covering the left point is dropped from the
                // list and marked invalid before the replacement rooms overwrite its grid-point
                // entries.
                if (roomsByGridPoint.ContainsKey(leftGridPoint)) {
                    rooms.Remove(roomsByGridPoint[leftGridPoint]);
                    roomsByGridPoint[leftGridPoint].SetIsInvalid();
                }

                if (isInLeftRoom) {
                    Room left = new Room(leftRoomWall, this, false);
                    foreach (GridPoint gridPoint2 in left.gridPoints) {
                        roomsByGridPoint[gridPoint2] = left;
                    }

                    rooms.Add(left);
                }

                if (isInRightRoom) {
                    Room right = new Room(rightRoomWall, this, false);
                    foreach (GridPoint gridPoint2 in right.gridPoints) {
                        roomsByGridPoint[gridPoint2] = right;
                    }

                    rooms.Add(right);
                }

                // Only one roof reset is issued, and the left room's house comes first. The right
                // room's house is reset only when there is no left room.
                if (wall.leftRoom != null) {
                    wall.leftRoom.house.ResetRoof();
                }

                if (wall.rightRoom != null && wall.leftRoom == null) {
                    wall.rightRoom.house.ResetRoof();
                }
            }
        }
        
        // A fence wall asks for posts at its front and back points and at the next grid point
        // along its own direction (+x or +z). TryMakeFencePost settles which description wins each
        // point.
        if (constructionDesc.isFence) {
            TryMakeFencePost(wall.GetFrontGridPoint(), constructionDesc);
            TryMakeFencePost(wall.GetBackGridPoint(), constructionDesc);
            if (xDirection) {
                TryMakeFencePost(gridPoint.Added(1, 0, 0), constructionDesc);
            } else {
                TryMakeFencePost(gridPoint.Added(0, 0, 1), constructionDesc);
            }
        }

        // Each end of a fortification wall has a node whose shape depends on the fortification
        // walls meeting there, so both ends are recomputed.
        if (constructionDesc.isFortification) {
            UpdateFortification(wall.GetBackGridPoint());
            UpdateFortification(wall.GetFrontGridPoint());
        }

        return wall;
    }

    /// <summary>
    /// Serves both adding and removing. The node is created if missing, recomputed from every
    /// fortification wall, and dropped again once it reports empty. After a wall's removal this
    /// clears nodes with nothing left attached.
    /// </summary>
    public void UpdateFortification (GridPoint gp) {
        if (!fortifications.ContainsKey(gp)) {
            fortifications[gp] = new Fortification(gp);
        }

        fortifications[gp].UpdateWalls(fortificationWalls);
        if (fortifications[gp].isEmpty) {
            fortifications.Remove(gp);
        }
    }


    /// <summary>
    /// Does nothing for descriptions without a post name. An existing post is replaced only by a
    /// strictly higher priority: an existing post of priority 1 yields to a new one of priority 2,
    /// while priority 2 against a new 1, or equal priorities, keeps the existing post.
    /// </summary>
    void TryMakeFencePost (GridPoint gridPoint, ConstructionDescription desc) {
        if (desc.fencePostName == null) return;

        if (fencePosts.ContainsKey(gridPoint) && fencePosts[gridPoint].desc.fencePostPriority < desc.fencePostPriority) {
            Destroy(fencePosts[gridPoint].gameObject);
            fencePosts.Remove(gridPoint);
        }

        if (!fencePosts.ContainsKey(gridPoint)) {
            GameObject fencePost = new GameObject();

            string modelSuffix = "";
            // Random.Range with int bounds excludes the maximum, so a count of 3 picks a suffix of
            // "_0", "_1" or "_2". A count of zero leaves the suffix empty and loads the plain
            // name.
            if (desc.fencePostMultipleModelCount > 0) {
                modelSuffix = "_" + Random.Range(0, desc.fencePostMultipleModelCount);
            }


            string path = "Construction/FencePosts/" + desc.fencePostName + modelSuffix;
            GameObject fencePostObject = Resources.Load<GameObject>(path);

            if (fencePostObject == null) {
                throw new System.Exception("Couldn't find fence post model at '" + path + "'");
            }

            GameObject model = Instantiate(fencePostObject, fencePost.transform);

            fencePost.AddComponent<GhostRepresentation>().Init(model);
            fencePost.transform.position = gridPoint.worldPos();

            fencePosts[gridPoint] = new FencePost(fencePost, desc);
        }

        // Runs for new and kept posts alike, so a post begins as a ghost or as a visible object
        // according to whether matching walls are built.
        UpdateFencePost(gridPoint);
    }

    /// <summary>
    /// Decides from the walls touching a grid point whether its post stays, and whether it is shown
    /// as a ghost. When the post's own description no longer has a wall there, the post is rebuilt
    /// from another fence meeting at that point.
    /// </summary>
    public void UpdateFencePost (GridPoint gridPoint) {
        if (!fencePosts.ContainsKey(gridPoint)) return;
        // A post whose GameObject was destroyed elsewhere compares equal to null in Unity, and its
        // stale entry is discarded.
        if (fencePosts[gridPoint].gameObject == null) {
            fencePosts.Remove(gridPoint);
            return;
        }

        // These are the four wall slots meeting at this point: the z and x walls keyed at the
        // point itself, the z wall keyed one step back in z and the x wall keyed one step back in
        // x.
        var relFencePostCords = new List<ulong>(){
            Wall.GetHash(gridPoint, false),
            Wall.GetHash(gridPoint, true),
            Wall.GetHash(gridPoint.Added(0, 0, -1), false),
            Wall.GetHash(gridPoint.Added(-1, 0, 0), true)
        };

        // The post stays while any touching wall shares its description. It becomes solid once at
        // least one of those walls is built, and only then is it given the current season, with
        // the indoor flag taken from the room map.
        if (relFencePostCords.Any(x => walls.ContainsKey(x) && walls[x].GetDescription() == fencePosts[gridPoint].desc)) {
            bool isVisible = relFencePostCords.Any(x => walls.ContainsKey(x) && walls[x].GetDescription() == fencePosts[gridPoint].desc && walls[x].IsBuilt());

            if (fencePosts[gridPoint].gameObject == null) {
                throw new System.Exception("Fence post shouldn't be null here.");
            }

            fencePosts[gridPoint].gameObject.GetComponent<GhostRepresentation>().SetIsGhost(!isVisible);
            if (isVisible) {
                Helper.SetSeasonToObject(fencePosts[gridPoint].gameObject.GetComponent<GhostRepresentation>().normalObject, fencePosts[gridPoint].desc.seasonalDescription, SeasonManager.GetCurrentSeason(), IsInRoom(gridPoint));
            }
        } else {
            // No wall of this post's type remains, so the post goes. Every fence with a post name
            // still touching the point then gets a chance to place its own post. Each of those
            // calls finds its matching wall in UpdateFencePost, so the recursion ends after one
            // level.
            Destroy(fencePosts[gridPoint].gameObject);
            fencePosts.Remove(gridPoint);

            List<Wall> walls = relFencePostCords.Where(x => this.walls.ContainsKey(x) && this.walls[x].GetDescription().isFence && this.walls[x].GetDescription().fencePostName != null).Select(x => this.walls[x]).ToList();
            foreach (Wall wall in walls) {
                TryMakeFencePost(gridPoint, wall.GetDescription());
            }
        }
    }

    /// <summary>
    /// Restores a saved wall with its stored ID and built state, reusing CreateWallAt so rooms,
    /// posts and fortifications are rebuilt just as they are for a newly placed wall.
    /// </summary>
    public Wall CreateWall(Wall.Serializable serial) {
        var wall = CreateWallAt(serial.gridPoint, serial.xDirection, ConstructionDescription.GetDescription(serial.buildName), serial.ID);
        wall.SetIsBuilt(serial.isBuilt);
        return wall;
    }

    /// <summary>
    /// Returns null when no wall is at the slot. Otherwise it returns the description's resource
    /// costs when the wall was still unbuilt, and null for a built one.
    /// </summary>
    public IEnumerable<ResourceCost> DestroyWallAt(GridPoint gridPoint, bool xDirection) {
        Wall wall;
        ulong key = gridPoint.getHash();
        if (xDirection) {
            key++;
        }
        walls.TryGetValue(key, out wall);
        if (wall == null) {
            return null;
        }

        IEnumerable<ResourceCost> ret = null;
        if (!wall.IsBuilt()) {
            ret = wall.GetDescription().GetResourceCosts();
        }

        // The wall leaves the lookups before posts and fortifications are refreshed, so those
        // refreshes no longer see it.
        walls.Remove(key);
        fortificationWalls.Remove(key);

        highWalls.Remove(key);


        // Unity's Destroy takes effect at the end of the frame, so the wall's description and room
        // references below remain readable.
        Destroy(wall.gameObject);


        if (wall.GetDescription().isFence) {
            UpdateFencePost(wall.GetFrontGridPoint());
            UpdateFencePost(wall.GetBackGridPoint());
        }

        if (wall.GetDescription().isFortification) {
            UpdateFortification(wall.GetFrontGridPoint());
            UpdateFortification(wall.GetBackGridPoint());
        }


        // Rooms are settled from the two sides. One side outdoors means the other room is no
        // longer closed and is dissolved. Two different rooms are merged into one. The same room
        // on both sides means the wall stood inside it and only its entries are dropped. Two null
        // sides need nothing.
        Room left = wall.leftRoom;
        Room right = wall.rightRoom;

        if (left != right) {
            if (left == null) {
                DestroyRoom(right);
            } else if (right == null) {
                DestroyRoom(left);
            } else {
                // The removed wall's sides come out of both lists before merging, so the new room
                // does not list a wall that no longer exists.
                left.wallSides.RemoveAll(x => x.wall == wall);
                right.wallSides.RemoveAll(x => x.wall == wall);

                Room newRoom = new Room(left, right);

                rooms.Remove(left);
                rooms.Remove(right);

                left.SetIsInvalid();
                right.SetIsInvalid();

                foreach (GridPoint gridPoint2 in newRoom.gridPoints) {
                    roomsByGridPoint[gridPoint2] = newRoom;
                }

                rooms.Add(newRoom);
            }
        } else {
            if (left != null && left == right) {
                left.wallSides.RemoveAll(x => x.wall == wall);
            }
        }

        return ret;
    }

    /// <summary>
    /// Unlinks the room from its walls and grid points, then breaks up its house. Every room is
    /// removed from the house, and each remaining room left without a house calls ResetHouse to
    /// regroup. One roof is then reset, on the first of these rooms that ends up in a house.
    /// </summary>
    void DestroyRoom (Room room) {
        foreach (WallSide wall in room.wallSides) {
            wall.wall.SetRoom(wall.side, null);
        }

        foreach (GridPoint gridPoint2 in room.gridPoints) {
            roomsByGridPoint.Remove(gridPoint2);
        }

        List<Room> rooms2 = room.house.GetRooms().ToList();
        if (rooms2.Count > 0) {
            House house = room.house;
            foreach (Room room2 in rooms2) {
                house.RemoveRoom(room2);
            }

            // The room being destroyed is excluded because it is about to be marked invalid.
            foreach (Room room2 in rooms2.Where(x => x.house == null && x != room)) {
                room2.ResetHouse();
            }
        }

        if (rooms2.Any(x => x.house != null)) {
            rooms2.First(x => x.house != null).house.ResetRoof();
        }

        rooms.Remove(room);
        room.SetIsInvalid();
    }

    public bool DoesFloorExistAt(GridPoint gridPoint) {
        return floors.ContainsKey(gridPoint.getHash());
    }

    /// <summary>
    /// Uses the dictionary indexer, so it throws KeyNotFoundException for an empty slot. Callers
    /// check DoesHighWallExistAt or DoesWallExistAt first.
    /// </summary>
    public Wall GetWallAt(GridPoint gridPoint, bool wallXDirection) {
        return walls[gridPoint.getHash() + (ulong)(wallXDirection ? 1 : 0)];
    }

    public bool DoesWallExistAt(GridPoint gridPoint, bool wallXDirection) {
        return walls.ContainsKey(gridPoint.getHash() + (ulong)(wallXDirection ? 1 : 0));
    }

    public bool DoesHighWallExistAt(GridPoint gridPoint, bool wallXDirection) {
        return highWalls.Contains(gridPoint.getHash() + (ulong)(wallXDirection ? 1 : 0));
    }

    /// <summary>
    /// Counts a wall as finished only when it is built and is not a fence, so fortification walls
    /// can qualify.
    /// </summary>
    public bool DoesFinishedWallExistAt(GridPoint gridPoint, bool wallXDirection) {
        ulong key = gridPoint.getHash() + (ulong)(wallXDirection ? 1 : 0);
        if (!walls.ContainsKey(key)) {
            return false;
        }
        Wall wall = walls[key];
        return wall.IsBuilt() && !wall.GetDescription().isFence;
    }

    public bool IsFloorAt(GridPoint gridPoint) {
        return floors.ContainsKey(gridPoint.getHash());
    }

    /// <summary>
    /// Returns null if a floor already exists. Otherwise it queues the enclosing room, if there is
    /// one, for a floor-status refresh in the next Update, and tells foliage that ground cover at
    /// this point changed.
    /// </summary>
    public Floor CreateFloorAt(GridPoint gridPoint, ConstructionDescription constructionDesc, long ID = -1) {
        ulong key = gridPoint.getHash();
        if (floors.ContainsKey(key)) {
            return null;
        }

        Floor floor = new GameObject("floor").AddComponent<Floor>();
        floor.Init(gridPoint, constructionDesc, ID);

        floors.Add(floor.getHash(), floor);

        if (roomsByGridPoint.ContainsKey(gridPoint)) {
            roomsToUpdateFloorStatus.Add(roomsByGridPoint[gridPoint]);
        }

        this.GetComponent<FoliageManager>().InvalidateObstructionAtGridPoint(gridPoint);

        return floor;
    }

    public Floor CreateFloor(Floor.Serializable serial) {
        var floor = CreateFloorAt(serial.gridPoint, ConstructionDescription.GetDescription(serial.buildName), serial.ID);
        floor.SetIsBuilt(serial.isBuilt);
        return floor;
    }

    /// <summary>
    /// Returns null when there is no floor. Otherwise it returns the costs when the floor was
    /// unbuilt, and it makes the same room queueing and foliage invalidation as CreateFloorAt.
    /// </summary>
    public IEnumerable<ResourceCost> DestroyFloorAt(GridPoint gridPoint) {
        ulong key = gridPoint.getHash();
        Floor floor;
        floors.TryGetValue(key, out floor);
        if (floor == null) {
            return null;
        }

        floors.Remove(key);

        Destroy(floor.gameObject);

        IEnumerable<ResourceCost> ret = null;
        if (!floor.IsBuilt()) {
            ret = floor.GetDescription().GetResourceCosts();
        }

        if (roomsByGridPoint.ContainsKey(gridPoint)) {
            roomsToUpdateFloorStatus.Add(roomsByGridPoint[gridPoint]);
        }

        this.GetComponent<FoliageManager>().InvalidateObstructionAtGridPoint(gridPoint);

        return ret;
    }

    /// <summary>
    /// Runs the wall updater first, then the floor-status refreshes batched during the frame, then
    /// the roof fade. The set is cleared only after its loop, since clearing it during enumeration
    /// would throw.
    /// </summary>
    void Update () {
        wallUpdater.CustomUpdate();

        foreach (Room room in roomsToUpdateFloorStatus) {
            room.UpdateFloorStatus(this);
        }
        roomsToUpdateFloorStatus.Clear();

        UpdateRoofs();
    }

    public IEnumerable<Wall> GetWalls() {
        return walls.Values;
    }

    public IEnumerable<Floor> GetFloors () {
        return floors.Values;
    }

    /// <summary>
    /// Returns the live list after pruning destroyed walls, so callers see only walls that still
    /// exist.
    /// </summary>
    public List<Wall> GetSeasonalWalls () {
        seasonalWalls.RemoveAll(x => x == null);

        return seasonalWalls;
    }

    /// <summary>
    /// A lazy iterator: furniture lookups happen only while the caller enumerates, one grid point
    /// at a time, and only furniture whose description can belong to a room is yielded.
    /// </summary>
    public IEnumerable<Furniture> GetFurnitureInRoomByGridPoints(IEnumerable<GridPoint> gridPoints) {
        foreach (GridPoint gridPoint in gridPoints) {
            IEnumerable<Furniture> furnitures = FurnitureFactory.GetFurnitureOnGridPoint(gridPoint);

            if (furnitures != null) {
                foreach (Furniture furniture in furnitures.Where(x => x.GetDescription().CanBePartOfRoom())) {
                    yield return furniture;
                }
            }
        }
    }

    public Room GetRoomOfPoint(GridPoint point) {
        if (roomsByGridPoint.ContainsKey(point)) {
            return roomsByGridPoint[point];
        }

        return null;
    }

    public bool IsInRoom (Vector3 point) {
        return IsInRoom(new GridPoint(point, true));
    }

    public bool IsInRoom (GridPoint point) {
        return roomsByGridPoint.ContainsKey(point);
    }

    /// <summary>
    /// Returns false when the flood fill escapes. Otherwise it lists every high-wall side facing
    /// the filled region. A wall between two filled points is listed twice, once from each side,
    /// which is what the split test in CreateWallAt relies on.
    /// </summary>
    public bool CalculateIsInRoom (GridPoint originalPoint, out List<WallSide> wallSides, out IEnumerable<GridPoint> roomPoints) {
        wallSides = new List<WallSide>();


        if (!FloodFill(originalPoint, out roomPoints)) {
            return false;
        }

        // For a point p, the z wall at p is its Right face, the x wall at p its Left face, the z
        // wall at p+x its Left face, and the x wall at p+z its Right face. A single enclosed cell
        // therefore yields four entries.
        foreach (var roomPoint in roomPoints) {
            if (DoesHighWallExistAt(roomPoint, false)) {
                wallSides.Add(new WallSide(walls[Wall.GetHash(roomPoint, false)], WallSide.Side.Right));
            }
            if (DoesHighWallExistAt(roomPoint, true)) {
                wallSides.Add(new WallSide(walls[Wall.GetHash(roomPoint, true)], WallSide.Side.Left));
            }
            if (DoesHighWallExistAt(roomPoint.Added(1, 0, 0), false)) {
                wallSides.Add(new WallSide(walls[Wall.GetHash(roomPoint.Added(1, 0, 0), false)], WallSide.Side.Left));
            }
            if (DoesHighWallExistAt(roomPoint.Added(0, 0, 1), true)) {
                wallSides.Add(new WallSide(walls[Wall.GetHash(roomPoint.Added(0, 0, 1), true)], WallSide.Side.Right));
            }
        }

        return true;
    }

    /// <summary>
    /// A wall-following search. It first steps +z, up to 40 times, until an x wall lies ahead. It
    /// then traces the boundary and records each wall side it passes.
    /// </summary>
    public bool CalculateIsInRoomOld (GridPoint originalPoint, out List<WallSide> wallSides) {
        wallSides = new List<WallSide>();

        // Caps the first +z search at 40 steps; with no x wall ahead by then, the point is treated
        // as not enclosed.
        int loopCatcher = 0;
        while (!DoesHighWallExistAt(originalPoint.Added(0, 0, 1), true)) {
            originalPoint.z++;
            loopCatcher++;

            if (loopCatcher > 40) {
                return false;
            }
        }

        loopCatcher = 0;
        int current = 0; // 0 = top, 1 = right, 2 = bottom, 3 = left

        GridPoint currentPoint = originalPoint;

        // Net turn count. A quarter turn one way adds 1, the other way subtracts 1, and a reversal
        // subtracts 2. The walk succeeds only when it returns to its start with a total of 4.
        int checkDirection = 0;
        do {
            int lastCurrent = current;


            switch (current) {
                case 0: // Right
                    if (loopCatcher > 0 && currentPoint == originalPoint) {
                        return checkDirection == 4;
                    }

                    if (DoesHighWallExistAt(currentPoint.Added(1, 0, 0), false)) {
                        wallSides.Add(new WallSide(GetWallAt(currentPoint.Added(1, 0, 0), false), WallSide.Side.Left));
                        current = 1;
                    } else if (DoesHighWallExistAt(currentPoint.Added(1, 0, 1), true)) {
                        wallSides.Add(new WallSide(GetWallAt(currentPoint.Added(1, 0, 1), true), WallSide.Side.Right));
                        currentPoint = currentPoint.Added(1, 0, 0);
                        current = 0;
                    } else if (DoesHighWallExistAt(currentPoint.Added(1, 0, 1), false)) {
                        wallSides.Add(new WallSide(GetWallAt(currentPoint.Added(1, 0, 1), false), WallSide.Side.Right));
                        currentPoint = currentPoint.Added(1, 0, 1);
                        current = 3;
                    } else {
                        wallSides.Add(new WallSide(GetWallAt(currentPoint.Added(0, 0, 1), true), WallSide.Side.Left));
                        currentPoint = currentPoint.Added(0, 0, 1);
                        current = 2;
                    }
                    break;
                case 1: // Top
                    if (DoesHighWallExistAt(currentPoint.Added(0, 0, 0), true)) {
                        wallSides.Add(new WallSide(GetWallAt(currentPoint, true), WallSide.Side.Left));
                        current = 2;
                    } else if (DoesHighWallExistAt(currentPoint.Added(1, 0, -1), false)) {
                        wallSides.Add(new WallSide(GetWallAt(currentPoint.Added(1, 0, -1), false), WallSide.Side.Left));
                        currentPoint = currentPoint.Added(0, 0, -1);
                        current = 1;
                    } else if (DoesHighWallExistAt(currentPoint.Added(1, 0, 0), true)) {
                        wallSides.Add(new WallSide(GetWallAt(currentPoint.Added(1, 0, 0), true), WallSide.Side.Right));
                        currentPoint = currentPoint.Added(1, 0, -1);
                        current = 0;
                    } else {
                        wallSides.Add(new WallSide(GetWallAt(currentPoint.Added(1, 0, 0), false), WallSide.Side.Left));
                        currentPoint = currentPoint.Added(1, 0, 0);
                        current = 3;
                    }
                    break;
                case 2: // Left
                    if (DoesHighWallExistAt(currentPoint.Added(0, 0, 0), false)) {
                        wallSides.Add(new WallSide(GetWallAt(currentPoint, false), WallSide.Side.Right));
                        current = 3;
                    } else if (DoesHighWallExistAt(currentPoint.Added(-1, 0, 0), true)) {
                        wallSides.Add(new WallSide(GetWallAt(currentPoint.Added(-1, 0, 0), true), WallSide.Side.Left));
                        currentPoint = currentPoint.Added(-1, 0, 0);
                        current = 2;
                    } else if (DoesHighWallExistAt(currentPoint.Added(0, 0, -1), false)) {
                        wallSides.Add(new WallSide(GetWallAt(currentPoint.Added(0, 0, -1), false), WallSide.Side.Left));
                        currentPoint = currentPoint.Added(-1, 0, -1);
                        current = 1;
                    } else {
                        wallSides.Add(new WallSide(GetWallAt(currentPoint, true), WallSide.Side.Right));
                        currentPoint = currentPoint.Added(0, 0, -1);
                        current = 0;
                    }
                    break;
                case 3: // Bottom
                    if (DoesHighWallExistAt(currentPoint.Added(0, 0, 1), true)) {
                        wallSides.Add(new WallSide(GetWallAt(currentPoint.Added(0, 0, 1), true), WallSide.Side.Right));
                        current = 0;
                    } else if (DoesHighWallExistAt(currentPoint.Added(0, 0, 1), false)) {
                        wallSides.Add(new WallSide(GetWallAt(currentPoint.Added(0, 0, 1), false), WallSide.Side.Right));
                        currentPoint = currentPoint.Added(0, 0, 1);
                        current = 3;
                    } else if (DoesHighWallExistAt(currentPoint.Added(-1, 0, 1), true)) {
                        wallSides.Add(new WallSide(GetWallAt(currentPoint.Added(-1, 0, 1), true), WallSide.Side.Left));
                        currentPoint = currentPoint.Added(-1, 0, 1);
                        current = 2;
                    } else {
                        wallSides.Add(new WallSide(GetWallAt(currentPoint, false), WallSide.Side.Left));
                        currentPoint = currentPoint.Added(-1, 0, 0);
                        current = 1;
                    }
                    break;
            }


            // Directions are numbered 0 to 3 in cyclic order, so modulo 4 tells a quarter turn one
            // way, a quarter turn the other way, a reversal and going straight apart. Going
            // straight does not change the count.
            if ((lastCurrent + 1) % 4 == current) {
                checkDirection++;
            } else if ((lastCurrent + 2) % 4 == current) {
                checkDirection -= 2;
            } else if ((lastCurrent - 1 + 4) % 4 == current) {
                checkDirection--;
            }

            loopCatcher++;
        } while (loopCatcher <= 300);

        MonoBehaviour.print("Couldn't find solution!");


        return false;
    }


    /// <summary>
    /// Walks around the outer boundary of a house, starting from a wall that has a room on one side
    /// only. It collects the walls it passes and returns true once it is back at the starting point
    /// and direction with four net turns. It throws if no continuing wall fits, and returns false
    /// after 1000 steps.
    /// </summary>
    public bool WalkAlongOutsideOfHouse (Wall startingWall, House house, out List<Wall> walls) {
        walls = new List<Wall>();

        bool overrideHouse = false;

        int loopCatcher = 0;
        int current = 0; // 0 = top, 1 = right, 2 = bottom, 3 = left

        GridPoint currentPoint = startingWall.gridPoint;

        // The starting direction comes from the wall's orientation and which of its sides is
        // empty. Directions 1 and 0 also shift the start point back one cell in x or z so the walk
        // begins on the outer side.
        current = startingWall.xDirection ? (startingWall.leftRoom == null ? 0 : 2) : (startingWall.leftRoom == null ? 3 : 1);

        if (current == 1) {
            currentPoint = currentPoint.Added(-1, 0, 0);
        } else if (current == 0) {
            currentPoint = currentPoint.Added(0, 0, -1);
        }

        walls.Add(startingWall);


        GridPoint startPoint = currentPoint;
        int startCurrent = current;


        const int maxLoops = 1000;

        int checkDirection = 0;
        do {
            int lastCurrent = current;

            // Closure requires both the same point and the same heading, so passing through the
            // start while heading another way does not end the walk. For example, an L-shaped
            // outline makes five turns one way and one the other: 5 - 1 = 4.
            if (loopCatcher > 0 && currentPoint == startPoint && current == startCurrent) {
                return checkDirection == 4;
            }

            switch (current) {
                case 0: // Right
                    if (CheckHouseWall(currentPoint.Added(1, 0, 1), false, leftRoom => leftRoom == null, rightRoom => (rightRoom != null && rightRoom.house == house) || overrideHouse)) {
                        walls.Add(GetWallAt(currentPoint.Added(1, 0, 1), false));

                        current = 3;
                        currentPoint = currentPoint.Added(1, 0, 1);
                    } else if (CheckHouseWall(currentPoint.Added(1, 0, 1), true, leftRoom => leftRoom == null, rightRoom => (rightRoom != null && rightRoom.house == house) || overrideHouse)) {
                        walls.Add(GetWallAt(currentPoint.Added(1, 0, 1), true));

                        currentPoint = currentPoint.Added(1, 0, 0);
                        current = 0;
                    } else if (CheckHouseWall(currentPoint.Added(1, 0, 0), false, leftRoom => (leftRoom != null && leftRoom.house == house) || overrideHouse, rightRoom => rightRoom == null)) {
                        walls.Add(GetWallAt(currentPoint.Added(1, 0, 0), false));

                        current = 1;
                    } else {
                        throw new System.Exception("wall walking algorithm is stuck");
                    }
                    break;
                case 1: // Top
                    if (CheckHouseWall(currentPoint.Added(1, 0, 0), true, leftRoom => leftRoom == null, rightRoom => (rightRoom != null && rightRoom.house == house) || overrideHouse)) {
                        walls.Add(GetWallAt(currentPoint.Added(1, 0, 0), true));

                        currentPoint = currentPoint.Added(1, 0, -1);
                        current = 0;
                    } else if (CheckHouseWall(currentPoint.Added(1, 0, -1), false, leftRoom => (leftRoom != null && leftRoom.house == house) || overrideHouse, rightRoom => rightRoom == null)) {
                        walls.Add(GetWallAt(currentPoint.Added(1, 0, -1), false));

                        currentPoint = currentPoint.Added(0, 0, -1);
                        current = 1;
                    } else if (CheckHouseWall(currentPoint.Added(0, 0, 0), true, leftRoom => (leftRoom != null && leftRoom.house == house) || overrideHouse, rightRoom => rightRoom == null)) {
                        walls.Add(GetWallAt(currentPoint.Added(0, 0, 0), true));

                        current = 2;
                    } else {
                        throw new System.Exception("wall walking algorithm is stuck");
                    }
                    break;
                case 2: // Left
                    if (CheckHouseWall(currentPoint.Added(0, 0, -1), false, leftRoom => (leftRoom != null && leftRoom.house == house) || overrideHouse, rightRoom => rightRoom == null)) {
                        walls.Add(GetWallAt(currentPoint.Added(0, 0, -1), false));

                        currentPoint = currentPoint.Added(-1, 0, -1);
                        current = 1;
                    } else if (CheckHouseWall(currentPoint.Added(-1, 0, 0), true, leftRoom => (leftRoom != null && leftRoom.house == house) || overrideHouse, rightRoom => rightRoom == null)) {
                        walls.Add(GetWallAt(currentPoint.Added(-1, 0, 0), true));

                        currentPoint = currentPoint.Added(-1, 0, 0);
                        current = 2;
                    } else if (CheckHouseWall(currentPoint.Added(0, 0, 0), false, leftRoom => leftRoom == null, rightRoom => (rightRoom != null && rightRoom.house == house) || overrideHouse)) {
                        walls.Add(GetWallAt(currentPoint.Added(0, 0, 0), false));

                        current = 3;
                    } else {
                        throw new System.Exception("wall walking algorithm is stuck");
                    }
                    break;
                case 3: // Bottom
                    if (CheckHouseWall(currentPoint.Added(-1, 0, 1), true, leftRoom => (leftRoom != null && leftRoom.house == house) || overrideHouse, rightRoom => rightRoom == null)) {
                        walls.Add(GetWallAt(currentPoint.Added(-1, 0, 1), true));

                        currentPoint = currentPoint.Added(-1, 0, 1);
                        current = 2;
                    } else if (CheckHouseWall(currentPoint.Added(0, 0, 1), false, leftRoom => leftRoom == null, rightRoom => (rightRoom != null && rightRoom.house == house) || overrideHouse)) {
                        walls.Add(GetWallAt(currentPoint.Added(0, 0, 1), false));

                        currentPoint = currentPoint.Added(0, 0, 1);
                        current = 3;
                    } else if (CheckHouseWall(currentPoint.Added(0, 0, 1), true, leftRoom => leftRoom == null, rightRoom => (rightRoom != null && rightRoom.house == house) || overrideHouse)) {
                        walls.Add(GetWallAt(currentPoint.Added(0, 0, 1), true));

                        current = 0;
                    } else {
                        throw new System.Exception("wall walking algorithm is stuck");
                    }
                    break;
            }


            // Turns are counted the same way as in CalculateIsInRoomOld, so a completed loop in
            // one rotational sense gives 4 and concave corners cancel out.
            if ((lastCurrent + 1) % 4 == current) {
                checkDirection++;
            } else if ((lastCurrent + 2) % 4 == current) {
                checkDirection -= 2;
            } else if ((lastCurrent - 1 + 4) % 4 == current) {
                checkDirection--;
            }

            loopCatcher++;
        } while (loopCatcher <= maxLoops);

        MonoBehaviour.print("Couldn't find solution!");


        return false;
    }

    /// <summary>
    /// True only for a high wall whose left and right rooms each pass the given test. The walk uses
    /// it to accept walls with this house on one side and no room on the other.
    /// </summary>
    bool CheckHouseWall(GridPoint gp, bool xDirection, System.Func<Room, bool> leftRoomCondition, System.Func<Room, bool> rightRoomCondition) {
        if (!DoesHighWallExistAt(gp, xDirection)) {
            return false;
        }

        var wall = GetWallAt(gp, xDirection);

        return leftRoomCondition(wall.leftRoom) && rightRoomCondition(wall.rightRoom);
    }

    public bool IsInRoomOld (GridPoint point) {
        IEnumerable<GridPoint> r;
        return FloodFill(point, out r);
    }

    const int maxFloodFillSteps = 1000;

    /// <summary>
    /// A breadth-first fill over the four neighbours, blocked only by high walls. It returns true
    /// only when the queue drains, meaning the region is closed. An enclosed 3x3 area drains after
    /// 9 steps, while an open area reaches the cap and returns false with a partial set. Regions
    /// larger than the cap therefore count as not enclosed.
    /// </summary>
    public bool FloodFill (GridPoint point, out IEnumerable<GridPoint> flodded, int maxSteps = maxFloodFillSteps) {
        Queue<GridPoint> queue = new Queue<GridPoint>();
        queue.Enqueue(point);

        HashSet<GridPoint> floodedPoints = new HashSet<GridPoint>();
        // Points are marked when queued, not when processed, so no point is queued twice even when
        // several neighbours reach it in the same wave.
        HashSet<GridPoint> enqueuedPoints = new HashSet<GridPoint>();
        enqueuedPoints.Add(point);
        
        int steps = 0;
        while (queue.Count > 0) {
            if (steps >= maxSteps) {
                break;
            }
            steps++;

            GridPoint gp = queue.Dequeue();


            if (!DoesHighWallExistAt(gp, true)) {
                GridPoint checkGp = gp.Added(0, 0, -1);
                if (!enqueuedPoints.Contains(checkGp) && !floodedPoints.Contains(checkGp)) {
                    queue.Enqueue(checkGp);
                    enqueuedPoints.Add(checkGp);
                }
            }
            if (!DoesHighWallExistAt(gp.Added(0, 0, 1), true)) {
                GridPoint checkGp = gp.Added(0, 0, 1);
                if (!enqueuedPoints.Contains(checkGp) && !floodedPoints.Contains(checkGp)) {
                    queue.Enqueue(checkGp);
                    enqueuedPoints.Add(checkGp);
                }
            }
            if (!DoesHighWallExistAt(gp, false)) {
                GridPoint checkGp = gp.Added(-1, 0, 0);
                if (!enqueuedPoints.Contains(checkGp) && !floodedPoints.Contains(checkGp)) {
                    queue.Enqueue(checkGp);
                    enqueuedPoints.Add(checkGp);
                }
            }
            if (!DoesHighWallExistAt(gp.Added(1, 0, 0), false)) {
                GridPoint checkGp = gp.Added(1, 0, 0);
                if (!enqueuedPoints.Contains(checkGp) && !floodedPoints.Contains(checkGp)) {
                    queue.Enqueue(checkGp);
                    enqueuedPoints.Add(checkGp);
                }
            }

            floodedPoints.Add(gp);
        }

        flodded = floodedPoints;

        // Hitting the step cap breaks out with points still queued, which reports the region as
        // open.
        return queue.Count == 0;
    }


    /// <summary>
    /// Pushes the season to surviving seasonal walls, then moves the roofs onto the current
    /// season's materials. The current fade alpha is copied first, so switching materials does not
    /// make the roofs flash.
    /// </summary>
    public void SeasonUpdated (Season season, bool changed) {
        foreach (Wall wall in GetSeasonalWalls()) {
            wall.SetSeason(season);
        }

        {
            // The alpha is clamped because AddRoof can leave it at -1.
            Material mat = GetRoofMaterial(SeasonManager.GetCurrentSeason());
            Material mat2 = GetRoofRidgeMaterial(SeasonManager.GetCurrentSeason());
            Color matCol = mat.color;
            matCol.a = Mathf.Clamp01(previousRoofAlpha);
            mat.color = matCol;
            Color mat2Col = mat2.color;
            mat2Col.a = Mathf.Clamp01(previousRoofAlpha);
            mat2.color = mat2Col;
            foreach (GameObject roof in roofs) {
                foreach (GameObject g2 in Helper.GetAllChildren(roof)) {
                    MeshRenderer meshRenderer = g2.GetComponent<MeshRenderer>();
                    if (meshRenderer == null) {
                        continue;
                    }

                    // A renderer on the roof object itself takes the roof material, and any
                    // renderer on its descendants takes the ridge material.
                    if (g2 == roof) {
                        meshRenderer.material = mat;
                    } else {
                        meshRenderer.material = mat2;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A single fade level shared by all roofs and all instances, written only when UpdateRoofs
    /// applies a change.
    /// </summary>
    static float previousRoofAlpha;

    public void AddRoof (GameObject roof) {
        roofs.Add(roof);

        // Setting -1 guarantees the next UpdateRoofs sees a difference and applies it. For
        // example, with a frame time of 0.016, -1 ± 0.048 clamps to 0, so the new roof starts
        // hidden and then fades normally.
        previousRoofAlpha = -1;
    }

    public void RemoveRoof (GameObject roof) {
        roofs.Remove(roof);
    }

    /// <summary>
    /// Fades roofs in when the camera is above height 22 and out otherwise, at 3 alpha per second.
    /// Unscaled time keeps the fade moving while the game's time scale is zero, so a full fade
    /// takes about a third of a second.
    /// </summary>
    public void UpdateRoofs () {
        roofs.RemoveAll(x => x == null);

        float targetAlpha;
        if (gameCamera.transform.position.y > 22) {
            targetAlpha = previousRoofAlpha + Time.unscaledDeltaTime * 3;
        } else {
            targetAlpha = previousRoofAlpha - Time.unscaledDeltaTime * 3;
        }

        targetAlpha = Mathf.Clamp01(targetAlpha);

        // Changes smaller than 0.001 skip the material writes, except the final steps that land on
        // exactly 0 or reach at least 0.999. This way roofs end fully hidden or fully opaque, then
        // stay idle frame after frame.
        if (Mathf.Abs(previousRoofAlpha - targetAlpha) < 0.001f) {
            if (targetAlpha == 0 && previousRoofAlpha != 0 || targetAlpha >= 0.999f && previousRoofAlpha < 0.999f) {

            } else {
                return;
            }
        }

        previousRoofAlpha = targetAlpha;

        foreach (GameObject roof in roofs) {
            // Roofs at zero alpha are deactivated rather than drawn invisibly, and they come back
            // as soon as the alpha rises above zero.
            roof.SetActive(targetAlpha > 0);
        }

        Season season = SeasonManager.GetCurrentSeason();

        Color col = GetRoofMaterial(season).color;
        col.a = targetAlpha;
        GetRoofMaterial(season).color = col;

        Color col2 = GetRoofRidgeMaterial(season).color;
        col2.a = targetAlpha;
        GetRoofRidgeMaterial(season).color = col2;
    }
}
