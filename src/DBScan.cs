/*
 * Groups 2D points into density-based clusters. Cluster visits each unlabelled point and finds its
 * neighbours. A point with too few neighbours is marked noise, and any other point starts a
 * cluster that ExpandCluster grows through the neighbours of neighbours. A shared label array
 * records which points are already claimed. Points still labelled noise at the end appear in no
 * returned cluster.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class DBScan
{
  public struct Point
  {
    public float x { get; private set; }
    public float y { get; private set; }
    public long id { get; private set; }

    public Point(float x, float y, long id)
    {
      this.x = x;
      this.y = y;
      this.id = id;
    }
    public float DistanceSquared(Point other)
    {
      return (x - other.x) * (x - other.x) + (y - other.y) * (y - other.y);
    }
  }

  private enum Label
  {
    Undefined,
    Noise,
    Cluster
  }

  /// <summary>
  /// The neighbour count excludes the point itself, so minPoints 2 needs two other points strictly
  /// closer than distance. Each of the n neighbour queries scans all points, so the cost grows with
  /// n squared.
  /// </summary>
  public static List<List<Point>> Cluster(List<Point> points, float distance, int minPoints)
  {
    var clusters = new List<List<Point>>();
    var labels = new Label[points.Count];
    // Comparing squared distances avoids a square root for each pair.
    float squaredDistance = distance * distance;

    for (int i = 0; i < points.Count; i++)
    {
      if (labels[i] != Label.Undefined)
        continue;

      var neighborhood = GetNeighbors(points, i, squaredDistance);
      if (neighborhood.Count < minPoints)
      {
        labels[i] = Label.Noise;
      }
      else
      {
        var cluster = ExpandCluster(points, i, neighborhood, labels, squaredDistance, minPoints);
        clusters.Add(cluster);
      }
    }

    return clusters;
  }

  /// <summary>
  /// The neighborhood set doubles as a work queue, and handled holds every index ever queued, so no
  /// index is queued twice.
  /// </summary>
  private static List<Point> ExpandCluster(List<Point> points, int index, HashSet<int> neighborhood, Label[] labels, float distanceSquared, int minPoints)
  {
    var cluster = new List<Point>() { points[index] };
    labels[index] = Label.Cluster;
    var handled = new HashSet<int>(neighborhood);

    while (neighborhood.Count != 0)
    {
      int indexOfNeighbor = neighborhood.First();
      neighborhood.Remove(indexOfNeighbor);

      // Only points not yet visited have their own neighbours searched; noise points are still
      // added below as border points, but they do not extend the cluster.
      if (labels[indexOfNeighbor] == Label.Undefined)
      {
        var nextNeighborHood = GetNeighbors(points, indexOfNeighbor, distanceSquared).ToHashSet();
        if (nextNeighborHood.Count >= minPoints)
        {
          neighborhood.UnionWith(nextNeighborHood.Except(handled));
          handled.UnionWith(nextNeighborHood);
        }
      }

      // The label check keeps the seed point, which can return through a neighbour's
      // neighbourhood, from being added twice.
      if (labels[indexOfNeighbor] != Label.Cluster)
      {
        cluster.Add(points[indexOfNeighbor]);
        labels[indexOfNeighbor] = Label.Cluster;
      }
    }

    return cluster;
  }

  private static HashSet<int> GetNeighbors(List<Point> points, int index, float distanceSquared)
  {
    var neighbors = new HashSet<int>();
    for (int i = 0; i < points.Count; i++)
    {
      if (i == index) continue;

      if (points[index].DistanceSquared(points[i]) < distanceSquared)
      {
        neighbors.Add(i);
      }
    }

    return neighbors;
  }
}
