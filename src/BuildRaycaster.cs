/*
 * Turns the mouse position into a point on a horizontal plane and snaps it to build-grid
 * coordinates. Each method casts a ray from the main camera and finds where it meets the plane at
 * the given height. The methods differ only in how they snap that point.
 */
using UnityEngine;

public class BuildRaycaster
{
  /// <summary>
  /// Returns the unsnapped plane hit, shifted by half a unit on x and z when a wall grid is
  /// requested.
  /// </summary>
  public static Vector3 GetRayHitPosition(bool wallGrid, float heightFromGround)
  {
    var ray = Camera.main.ScreenPointToRay((Input.mousePosition));
    // Solves origin.y + t * direction.y = heightFromGround for t, so the ray reaches the plane at
    // that height.
    float t = (ray.origin.y - heightFromGround) / -ray.direction.y;
    var initialPosition = ray.origin + ray.direction * t;

    var offSet = wallGrid ? 0.5f : 0;
    return initialPosition + new Vector3(offSet, 0, offSet);
  }

  /// <summary>
  /// Floors to an integer cell; the half-unit wall offset makes points snap to the nearest grid
  /// line instead, e.g. x 1.7 + 0.5 = 2.2 floors to 2.
  /// </summary>
  public static GridPoint GetBuildPosition(bool wallGrid, float heightFromGround, bool xOffset = false, bool zOffset = false, Vector3 grabDiff = new Vector3())
  {
    var ray = Camera.main.ScreenPointToRay((Input.mousePosition));
    float t = (ray.origin.y - heightFromGround) / -ray.direction.y;
    var initialPosition = ray.origin + ray.direction * t + grabDiff + new Vector3(xOffset ? 0.5f : 0, 0, zOffset ? 0.5f : 0);

    var offSet = wallGrid ? 0.5f : 0;
    return new GridPoint(
      Mathf.FloorToInt(initialPosition.x + offSet),
      0,
      Mathf.FloorToInt(initialPosition.z + offSet));
  }

  public static Vector3 GetBuildPositionVector(bool wallGrid, float heightFromGround, bool xOffset = false, bool zOffset = false, bool halfGrid = false, Vector3 grabDiff = new Vector3())
  {
    var ray = Camera.main.ScreenPointToRay((Input.mousePosition));
    float t = (ray.origin.y - heightFromGround) / -ray.direction.y;
    var initialPosition = ray.origin + ray.direction * t + grabDiff + new Vector3(xOffset ? 0.5f : 0, 0, zOffset ? 0.5f : 0);

    // In half-grid mode the wall offset is dropped, because the rounding below already snaps to
    // half units.
    var offSet = wallGrid && !halfGrid ? 0.5f : 0;

    if (halfGrid)
    {
      // Rounds to the nearest half unit, e.g. x 1.3 gives Floor(2.6 + 0.5) = 3, times 0.5 = 1.5.
      return new Vector3(
        Mathf.Floor(2 * (initialPosition.x + offSet) + 0.5f) * 0.5f,
        0,
        Mathf.Floor(2 * (initialPosition.z + offSet) + 0.5f) * 0.5f);
    }
    else
    {
      // Returns the cell centre, e.g. x 1.3 floors to 1 and yields 1.5.
      return new Vector3(
      Mathf.Floor(initialPosition.x + offSet) + 0.5f,
      0,
      Mathf.Floor(initialPosition.z + offSet) + 0.5f);
    }
  }
}
