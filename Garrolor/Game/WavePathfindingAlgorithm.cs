/*
 * Breadth-first search over the waypoint graph. The start and end points snap to their nearest
 * waypoints, then a queue spreads outward, marking visited waypoints and recording parents.
 * Walking the parent chain back builds a path with the fewest edges, running from the raw start
 * point through the waypoints to the raw end point. The result is empty when the end is not
 * reached.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrolor.Game
{
    internal class WavePathfindingAlgorithm: BasePathfindingAlgorithm
    {
        protected Queue<int> _wave;

        #region Public
        public WavePathfindingAlgorithm(Vector3[] waypoints, bool[,] adjacencyMatrix) 
            : base(waypoints, adjacencyMatrix)
        {
            _wave = new Queue<int>();
        }

        public override Vector3[] CalcPath(Vector3 startPoint, Vector3 endPoint)
        {
            Reset();

            int startingPoint = FindClosestWaypointToPoint(startPoint);
            int endingPoint   = FindClosestWaypointToPoint(endPoint);
            bool reachedEnd   = false;

            _visitedPoints[startingPoint] = true;
            _wave.Enqueue(startingPoint);

            // The end is detected only as a neighbour of a dequeued waypoint. So when start and
            // end snap to the same waypoint, it is found only through a self-edge in the matrix.
            while (_wave.Count > 0 && !reachedEnd)
            {
                int currPoint = _wave.Dequeue();
                // Column indexes also index _visitedPoints, so the matrix must be no wider than
                // the waypoint array.
                for (int idx = 0; idx < _adjacencyMatrix.GetLength(1); idx++)
                {
                    if (_adjacencyMatrix[currPoint, idx])
                    {
                        int neighbour = idx;
                        if (!_visitedPoints[neighbour])
                        {
                            _visitedPoints[neighbour] = true;
                            _parentsMap[neighbour]    = currPoint;
                            _wave.Enqueue(neighbour);
                        }

                        if (neighbour == endingPoint)
                        {
                            reachedEnd = true;
                            break;
                        }
                    }
                }
            }
            
            if (reachedEnd)
            {
                _resultPath.Add(endPoint);
                // For example, if waypoint 5's parent is 3 and 3's parent is the start 0, this
                // builds endPoint, w5, w3, w0, startPoint. Reverse then gives startPoint, w0, w3,
                // w5, endPoint.
                int idx = endingPoint;
                while (idx != InvalidPoint)
                {
                    _resultPath.Add(_waypoints[idx]);
                    idx = _parentsMap[idx];
                }
            
                _resultPath.Add(startPoint);
                _resultPath.Reverse();
            }

            return _resultPath.ToArray();
        }

        protected override void Reset()
        {
            base.Reset();
            _wave.Clear();
        }
        #endregion
    }
}
