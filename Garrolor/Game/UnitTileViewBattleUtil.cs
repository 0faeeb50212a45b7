/*
 * Battle-scene helper over a waypoint graph. It hands path requests to a
 * FuzzyRandomWavePathfindingAlgorithm built on the same waypoints and adjacency matrix, and it
 * picks random points lying on the graph's waypoints or edges. Two index lists serve as reusable
 * scratch space and are emptied at the end of each GetRandomGraphPoint call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrolor.Game
{
    internal sealed class UnitTileViewBattleUtil : IUnitBattleUtils
    {
        private readonly Vector3[] _waypoints;
        private readonly bool[,]   _adjacencyMatrix;
        private readonly float     _maxOffset;
        private readonly IPathfindingAlgorithm _pathfinder;

        private readonly List<int> _allowedPoints;
        private readonly List<int> _allowedEdges;
        
        #region Public
        internal UnitTileViewBattleUtil(Vector3[] waypoints, bool[,] adjacencyMatrix, float maxOffset = 0.05f)
        {
            _waypoints       = waypoints;
            _adjacencyMatrix = adjacencyMatrix;
            _maxOffset       = maxOffset;
            _pathfinder = new FuzzyRandomWavePathfindingAlgorithm(waypoints, adjacencyMatrix, maxOffset);
            _allowedPoints = new List<int>();
            _allowedEdges = new List<int>();
        }
        
        public Vector3[] CalcFuzzyRandomPath(Vector3 startPoint, Vector3 endPoint)
        {
            return _pathfinder.CalcPath(startPoint, endPoint);
        }

        /// <summary>
        /// Picks a random allowed waypoint and, if any allowed waypoint is adjacent to it, a random
        /// spot along that edge; otherwise it uses the waypoint itself. A null predicate allows
        /// every waypoint, and having none allowed throws.
        /// </summary>
        public Vector3 GetRandomGraphPoint(Predicate<Vector3> isAllowed = null)
        {
            int pointIndex = -1;
            Vector3 pointVector = Vector3.zero;

            for (int idx = 0; idx < _waypoints.Length; idx++)
            {
                if (isAllowed == null || isAllowed(_waypoints[idx]))
                {
                    _allowedPoints.Add(idx);
                }
            }
            
            if (_allowedPoints.Count == 0)
            {
                throw new Exception("There's no points satisfies condition");
            }

            // Integer Random.Range excludes the upper bound, so the index always falls inside the
            // list.
            pointIndex = UnityEngine.Random.Range(0, _allowedPoints.Count);
            foreach(int idx in _allowedPoints)
            {
                if (_adjacencyMatrix[_allowedPoints[pointIndex], idx])
                {
                    _allowedEdges.Add(idx);
                }
            }

            if (_allowedEdges.Count > 0)
            {
                int edgeIndex = UnityEngine.Random.Range(0, _allowedEdges.Count);
                Vector3 p1 = _waypoints[_allowedPoints[pointIndex]];
                Vector3 p2 = _waypoints[_allowedEdges[edgeIndex]];
                // For example, p1 (0,0,0), p2 (2,0,0) and t 0.25 give (0.5,0,0), and an offset of
                // 0.04 below then yields (0.54,0,-0.04).
                pointVector = Vector3.Lerp(p1, p2, UnityEngine.Random.Range(0, 1f));
            }
            else
            {
                pointVector = _waypoints[_allowedPoints[pointIndex]];
            }

            float offset = UnityEngine.Random.Range(0, 1f) * _maxOffset;
            // Unlike the path jitter, this offset has no random sign; it always moves toward +x
            // and -z, by up to _maxOffset on each axis.
            pointVector += new Vector3(offset, 0, -offset);
            
            _allowedPoints.Clear();
            _allowedEdges.Clear();

            return pointVector;
        }
        #endregion
    }
}
