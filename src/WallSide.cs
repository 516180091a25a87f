/// <summary>
/// Pairs a wall with one of its two sides. GetGridPoint returns the wall's grid point on that side.
/// </summary>
public struct WallSide {
    public Wall wall;
    public WallSide.Side side;
    public WallSide(Wall wall, WallSide.Side side) {
        this.wall = wall;
        this.side = side;
    }
    public GridPoint GetGridPoint() {
        if (side == WallSide.Side.Right) {
            return wall.GetRightGridPoint();
        } else {
            return wall.GetLeftGridPoint();
        }
    }

    public enum Side {
        Left, Right
    }
}
