/*
 * Contract for randomized paths and random graph points, with an optional predicate filter.
 */
using UnityEngine;

namespace Garrolor.Game
{
  public interface IUnitBattleUtils
  {
    Vector3[] CalcFuzzyRandomPath(Vector3 startPoint, Vector3 endPoint);
    Vector3 GetRandomGraphPoint(System.Predicate<Vector3> isAllowed = null);
  }
}
