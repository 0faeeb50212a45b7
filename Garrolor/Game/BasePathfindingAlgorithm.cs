/*
 * Holds the waypoint graph and the per-search bookkeeping that path searches share. Subclasses
 * call Reset before each search and snap the start and end to waypoints with
 * FindClosestWaypointToPoint. They then fill _parentsMap, _visitedPoints and _resultPath. The
 * graph is a waypoint array plus a boolean adjacency matrix indexed by waypoint position.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrolor.Game
{
    internal abstract class BasePathfindingAlgorithm: IPathfindingAlgorithm
    {
        /// <summary>
        /// Predecessor of each waypoint in the current search. InvalidPoint marks the start and any
        /// unreached waypoint, and it is what ends the backtrack that builds the path.
        /// </summary>
        protected int[]         _parentsMap;
        protected bool[]        _visitedPoints;
        protected List<Vector3> _resultPath;

        protected readonly Vector3[] _waypoints;
        protected readonly bool[,]   _adjacencyMatrix;

        protected const int InvalidPoint = -1;

        #region Public
        public abstract Vector3[] CalcPath(Vector3 startPoint, Vector3 endPoint);
        #endregion
        
        public BasePathfindingAlgorithm(Vector3[] waypoints, bool[,] adjacencyMatrix)
        {
            _resultPath = new List<Vector3>();

            _waypoints       = waypoints;
            _adjacencyMatrix = adjacencyMatrix;
            _visitedPoints   = new bool[_waypoints.Length];
            _parentsMap      = new int[_waypoints.Length];
        }

        protected virtual void Reset()
        {
            _resultPath.Clear();
            
            for (int idx = 0; idx < _waypoints.Length; idx++)
            {
                _visitedPoints[idx] = false;
                _parentsMap[idx]    = InvalidPoint;
            }
        }

        /// <summary>
        /// Linear scan by straight-line distance. The strict comparison keeps the lower index on
        /// ties, and an empty waypoint array returns InvalidPoint.
        /// </summary>
        protected int FindClosestWaypointToPoint(Vector3 targetPoint)
        {
            float shortestLength = float.MaxValue;
            int startingPoint    = InvalidPoint;
            
            for (int idx = 0; idx < _waypoints.Length; idx++)
            {
                float distance = Vector3.Distance(targetPoint, _waypoints[idx]);
                if (distance < shortestLength)
                {
                    startingPoint  = idx;
                    shortestLength = distance;
                }
            }

            return startingPoint;
        }
    }
}
