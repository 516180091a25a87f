/*
 * Groups rooms into one house and rebuilds the house's roof. Room links are kept on both sides:
 * the list here and each room's house field. ResetRoof finds an outside wall and has
 * ConstructionManager walk the outer wall loop. It turns the loop into a corner polygon, makes
 * that polygon clockwise and spawns a roof from it. Merge and RemoveRoom destroy a house's roof
 * once that house is absorbed or left empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//House class is for color tinting of the top of our roof.
public class House {
    private GameObject roof;
    private List<Room> rooms = new List<Room>();

    public House() {

    }

    public House(Room initialRoom, bool resetRoof) {
        rooms.Add(initialRoom);
        initialRoom.house = this;
        if (resetRoof) {
            ResetRoof();
        }
    }

    public void BuildFromRoom(Room initialRoom) { //Only used for house rebuild on construction
        //This has to be a flood fill, not a call to initialRoom.GetConnectedRoomsOld() since all rooms inside can be already
        //disconnected from initialRoom (e.g. in a door block)
        Queue<Room> queue = new Queue<Room>();
        // A breadth-first walk over rooms that share walls. The visited set is filled at enqueue
        // time, so each room is added to this house once.
        HashSet<Room> wentThrough = new HashSet<Room>() { initialRoom };
        queue.Enqueue(initialRoom);
        while (queue.Count > 0) {
            Room room = queue.Dequeue();
            AddRoom(room, false);
            foreach (Room connectedRoom in room.CalculateDirectlyConnectedRooms()) {
                if (!wentThrough.Contains(connectedRoom)) {
                    queue.Enqueue(connectedRoom);
                    wentThrough.Add(connectedRoom);
                }
            }
        }

        ResetRoof();
    }

    public void Merge(House otherHouse, bool resetRoof) {
        // All rooms of the other house are repointed and taken over before its roof is removed.
        foreach (Room room in otherHouse.rooms) {
            room.house = this;
        }
        this.rooms.AddRange(otherHouse.rooms);
        otherHouse.HouseDestroyed();
        if (resetRoof) {
            ResetRoof();
        }
    }

    public void AddRoom(Room room, bool resetRoof) {
        rooms.Add(room);
        room.house = this;
        if (resetRoof) {
            ResetRoof();
        }
    }

    public void RemoveRoom(Room room) {
        rooms.Remove(room);
        room.house = null;
        // Removing the last room also removes and destroys the roof.
        if (rooms.Count() == 0) {
            HouseDestroyed();
        }
    }

    public IEnumerable<Room> GetRooms() {
        return rooms;
    }

    private void HouseDestroyed() {
        if (roof != null) {
            GameObject.FindWithTag("WorldScripts").GetComponent<ConstructionManager>().RemoveRoof(roof);
            GameObject.Destroy(roof);
        }
    }

    public void ResetRoof() {
        if (roof != null) {
            GameObject.FindWithTag("WorldScripts").GetComponent<ConstructionManager>().RemoveRoof(roof);
            GameObject.Destroy(roof);
        }

        List<GridPoint> outlinePoints = new List<GridPoint>();
        Wall wallOutside = null;
        // Looks for an outside wall: a wall whose room on the side facing away from the house's
        // room is null.
        foreach (Room room in rooms) {
            foreach (WallSide w in room.wallSides) {
                if ((w.side == WallSide.Side.Left ? w.wall.rightRoom : w.wall.leftRoom) == null) {
                    wallOutside = w.wall;
                    break;
                }
            }
            if (wallOutside != null) {
                break;
            }
        }

        ConstructionManager constructionManager = GameObject.FindWithTag("WorldScripts").GetComponent<ConstructionManager>();
        // On failure the problem is logged and the house is left without a new roof, because the
        // old one was already destroyed above.
        if (!constructionManager.WalkAlongOutsideOfHouse(wallOutside, this, out List<Wall> wallCircle)) {
            ExceptionReporter.LogException("Couldn't find walls outside of house", Environment.StackTrace.ToString());
            return;
        }
        // Starts the outline at the endpoint that wall 0 shares with wall 1, so the loop below
        // continues the walk from wall 1. For example, if wall 0 is (0,0)-(1,0) and wall 1 is
        // (1,0)-(1,1), the start is (1,0) and the next point is (1,1).
        if (wallCircle[1].GetFrontGridPoint() == wallCircle[0].GetFrontGridPoint()
            || wallCircle[1].GetBackGridPoint() == wallCircle[0].GetFrontGridPoint()) {
            outlinePoints.Add(wallCircle[0].GetFrontGridPoint());
        } else {
            outlinePoints.Add(wallCircle[0].GetBackGridPoint());
        }
        GridPoint lastPoint = outlinePoints[0];
        for (int i = 1; i < wallCircle.Count(); ++i) {
            // Each wall adds its endpoint opposite lastPoint. A wall touching neither endpoint
            // adds nothing.
            if (wallCircle[i].GetFrontGridPoint() == lastPoint) {
                lastPoint = wallCircle[i].GetBackGridPoint();
                outlinePoints.Add(lastPoint);
            } else if (wallCircle[i].GetBackGridPoint() == lastPoint) {
                lastPoint = wallCircle[i].GetFrontGridPoint();
                outlinePoints.Add(lastPoint);
            }
        }
        //Remove collinear points
        bool removedPoints = true;
        while (removedPoints) {
            removedPoints = false;
            // A point whose neighbours share x or z lies on a straight run and is removed. For
            // example, in (0,0),(1,0),(2,0),(2,2) the point (1,0) goes. Passes repeat until one
            // removes nothing.
            for (int i = 0; i < outlinePoints.Count; ++i) {
                int prevIndex = (i == 0 ? outlinePoints.Count - 1 : i - 1);
                int nextIndex = (i == outlinePoints.Count - 1 ? 0 : i + 1);
                GridPoint prev = outlinePoints[prevIndex];
                GridPoint next = outlinePoints[nextIndex];
                if (prev.x == next.x || prev.z == next.z) {
                    outlinePoints.RemoveAt(i);
                    removedPoints = true;
                }

            }
        }

        //Test for clockwise: Find direction of lines from point n to n+1. Add one to sum when sum of direction of first and last point is correct. Otherwise, subtract one.
        int sum = 0;
        // Directions are 0 for +x, 1 for -z, 2 for -x and 3 for +z. A turn from direction d to
        // (d+1) mod 4 adds one, and any other turn subtracts one. For example, a rectangle traced
        // +x, -z, -x, +z gives +4.
        int lastDirection = GetDirection(outlinePoints[outlinePoints.Count - 1], outlinePoints[0]);
        for (int i = 0; i < outlinePoints.Count; ++i) {
            int direction = GetDirection(outlinePoints[i], outlinePoints[(i + 1) % outlinePoints.Count]);
            if (direction == ((1 + lastDirection) % 4)) {
                sum += 1;
            } else {
                sum -= 1;
            }
            lastDirection = direction;
        }
        //sum is positive for clockwise orientation, negative for counter-clockwise.
        var listOfVector2 = outlinePoints.Select(x => new Vector2(x.x, x.z)).ToList();
        // A negative sum is reversed, so the roof spawner always receives the points in the same
        // winding.
        if (sum < 0) {
            listOfVector2.Reverse();
        }
        roof = StraightSkeletonTest.SpawnRoof(listOfVector2);
        // The new roof starts inactive and is registered with ConstructionManager.
        roof.SetActive(false);
        GameObject.FindWithTag("WorldScripts").GetComponent<ConstructionManager>().AddRoof(roof);
    }

    static int GetDirection(GridPoint from, GridPoint to) {
        // Checks x before z. Points after collinear removal differ along one axis, and two equal
        // points throw.
        if (to.x > from.x) {
            return 0;
        }
        if (to.z < from.z) {
            return 1;
        }
        if (to.x < from.x) {
            return 2;
        }
        if (to.z > from.z) {
            return 3;
        }
        throw new Exception("couldn't calculate roof polygon direction");
    }
}
