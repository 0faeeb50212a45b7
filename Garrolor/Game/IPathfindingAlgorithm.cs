/*
 * Contract for computing a path between two world points as an array of points.
 */
using UnityEngine;

namespace Garrolor.Game
{
  public interface IPathfindingAlgorithm
  {
    Vector3[] CalcPath(Vector3 startPoint, Vector3 endPoint);
  }
}
