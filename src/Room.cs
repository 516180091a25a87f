using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Room {
    public List<WallSide> wallSides = new List<WallSide>();
    public List<Furniture> furnitures { get; private set; }
    public HashSet<GridPoint> gridPoints = new HashSet<GridPoint>();
    private int beauty;
    public bool isValid { get; private set; }

    public bool hasFloor;
    public House house;

    //constructionmanager only for first init
    public Room(List<WallSide> wallSides, ConstructionManager constructionManager, bool resetHouseRoof) {
        // Walls are told about this room before the neighbour search, which reads their room
        // references.
        this.wallSides = wallSides;
        foreach (WallSide w in wallSides) {
            w.wall.SetRoom(w.side, this);
        }
        // Tile search starts from the first wall side, so the list must not be empty; 1000 is
        // passed as a bound to the fill.
        constructionManager.FloodFill(wallSides[0].GetGridPoint(), out IEnumerable<GridPoint> fillTiles, 1000);
        // Joins the house of the first valid neighbour, then merges any other neighbour houses
        // into it.
        foreach (Room room in CalculateDirectlyConnectedRooms()) {
            if (room.isValid) {
                if (house == null) {
                    room.house.AddRoom(this, false);
                } else if (house != room.house) {
                    house.Merge(room.house, false);
                }
            }
        }
        if (house == null) {
            house = new House(this, false);
        }
        if (resetHouseRoof) {
            house.ResetRoof();
        }

        gridPoints = fillTiles.ToHashSet();
        furnitures = constructionManager.GetFurnitureInRoomByGridPoints(gridPoints).ToList();
        foreach (Furniture f in furnitures) {
            f.SetRoom(this);
            beauty += f.GetDescription().beauty;
        }
        isValid = true;
        UpdateFloorStatus(constructionManager);
    }



    /// <summary>
    /// Combined room takes both rooms' walls, tiles and furniture; a and b are emptied so the same
    /// furniture is not counted twice.
    /// </summary>
    public Room(Room a, Room b) { //room A is the bigger one and will stay. Room B is destroyed
        wallSides.AddRange(a.wallSides);
        wallSides.AddRange(b.wallSides);
        gridPoints.UnionWith(a.gridPoints);
        gridPoints.UnionWith(b.gridPoints);

        //Wallsides need to be updated
        foreach (WallSide w in wallSides) {
            w.wall.SetRoom(w.side, this);
        }
        //Belongings removed and collected, so we don't get double beauty for rooms
        a.wallSides.Clear();
        b.wallSides.Clear();

        furnitures = new List<Furniture>();
        furnitures.AddRange(a.furnitures);
        furnitures.AddRange(b.furnitures);
        a.furnitures.Clear();
        b.furnitures.Clear();
        //Furnitures need to be updated
        foreach (Furniture f in furnitures) {
            f.SetRoom(this);
        }

        // Beauty is summed again from the merged list rather than added from both old totals.
        beauty = furnitures.Sum(x => x.GetDescription().beauty);

        // Merged room has a floor only when both parts had one.
        hasFloor = a.hasFloor && b.hasFloor;

        // Requires a to belong to a house; its roof is rebuilt for the merged room.
        a.house.AddRoom(this, true);

        isValid = true;
    }

    //House rebuild is a fallback, when a door is built, which does not actually cut the house into two, but the game
    //still recognizes it.
    //This automatically removes anythings and rebuilds it from the door to everything inside.
    public void ResetHouse() {
        // New house pulls in every room reachable from this one through shared walls.
        House house = new House();
        house.BuildFromRoom(this);
    }

    public void AddFurniture(Furniture furniture) {
        furnitures.Add(furniture);
        beauty += furniture.GetDescription().beauty;
    }

    public void RemoveFurniture(Furniture furniture) {
        furnitures.Remove(furniture);
        beauty -= furniture.GetDescription().beauty;
    }

    public IEnumerable<Room> GetConnectedRooms() {
        return house.GetRooms();
    }
    /// <summary>
    /// Neighbours are rooms on the far side of each of this room's walls, without duplicates.
    /// </summary>
    public HashSet<Room> CalculateDirectlyConnectedRooms() {
        HashSet<Room> connectedRooms = new HashSet<Room>();
        foreach (var wallSide in wallSides) {
            Room otherRoom = wallSide.side == WallSide.Side.Right ? wallSide.wall.leftRoom : wallSide.wall.rightRoom;
            if (otherRoom != null && !connectedRooms.Contains(otherRoom)) {
                connectedRooms.Add(otherRoom);
            }
        }
        return connectedRooms;
    }

    //If a room is isolated, we use GetConnectedRoomsOld with a flood-fill type of algorithm to make sure all inside connected rooms
    //are also counted.
    public HashSet<Room> GetConnectedRoomsOld() {
        HashSet<Room> roomsWithConnection = new HashSet<Room>();
        Queue<Room> queue = new Queue<Room>();
        queue.Enqueue(this);
        roomsWithConnection.Add(this);
        while (queue.Count > 0) {
            Room current = queue.Dequeue();
            foreach (WallSide w in current.wallSides) {
                Room other = w.side == WallSide.Side.Right ? w.wall.leftRoom : w.wall.rightRoom;
                if (other != null) {
                    if (!roomsWithConnection.Contains(other)) {
                        queue.Enqueue(other);
                        roomsWithConnection.Add(other);
                    }
                }
            }
        }
        return roomsWithConnection;
    }

    public int GetBeauty() {
        return beauty;
    }

    /// <summary>
    /// Furniture is released and the room left the house, so an emptied house drops its roof.
    /// </summary>
    public void SetIsInvalid() {
        foreach (Furniture f in furnitures) {
            f.SetRoom(null);
        }
        if (house != null) {
            house.RemoveRoom(this);
        }
        this.isValid = false;
    }

    public void UpdateFloorStatus(ConstructionManager constructionManager) {
        // An empty tile set counts as fully floored.
        hasFloor = gridPoints.All(x => constructionManager.IsFloorAt(x));
    }
}
