/*
 * Post-processes the base breadth-first path in two steps. First it drops the first waypoint when
 * going to it would double back. Then it shifts the interior points by one random offset, while
 * the start and end points stay where they are.
 */
using UnityEngine;

namespace Garrolor.Game
{
    internal class FuzzyRandomWavePathfindingAlgorithm: WavePathfindingAlgorithm
    {
        private readonly float _maxOffset;

        #region Public
        public FuzzyRandomWavePathfindingAlgorithm(Vector3[] waypoints, bool[,] adjacencyMatrix, float maxOffset = 0.05f)
            : base(waypoints, adjacencyMatrix)
        {
            _maxOffset = maxOffset;
        }

        public override Vector3[] CalcPath(Vector3 startPoint, Vector3 endPoint)
        {
            var resultPath = base.CalcPath(startPoint, endPoint);
            if (resultPath.Length > 2)
            {
                var p1 = resultPath[0];
                var p2 = resultPath[1];
                var p3 = resultPath[2];

                float length1 = (p1 - p2).sqrMagnitude;
                float length2 = (p2 - p3).sqrMagnitude;
                float length3 = (p1 - p3).sqrMagnitude;

                // By the law of cosines this is twice the dot product of (p1 - p2) and (p3 - p2),
                // so it is positive when the angle at p2 is acute and the path turns back. For
                // example, p1 (0,0,0), p2 (1,0,0) and p3 (0,0,1) give 1 + 2 - 1 = 2, so p2 is
                // removed.
                float diff = length1 + length2 - length3;

                if (diff > 0)
                {
                    var newArray = new Vector3[resultPath.Length - 1];
                    newArray[0] = p1;
                    for (int idx = 2; idx < resultPath.Length; idx++)
                    {
                        newArray[idx - 1] = resultPath[idx];
                    }
                    resultPath = newArray;
                }
            }

            // One magnitude in [0, _maxOffset] and one sign are drawn per call and applied along
            // (1, 0, -1) to every interior point, so the middle of the path moves as a whole.
            float offset = Random.Range(0, 1f) * _maxOffset;
            float sign   = Random.Range(0, 1f) > 0.5f ? 1 : -1;
            for (int idx = 1; idx < resultPath.Length - 1; idx++)
            {
                resultPath[idx] = resultPath[idx] + new Vector3(sign * offset, 0, -1 * sign * offset);
            }

            return resultPath;
        }
        #endregion
    }
}
