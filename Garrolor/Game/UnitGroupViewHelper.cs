using UnityEngine;

namespace Garrolor.Game
{
    /// <summary>
    /// Tile and rotation math in the holder's local space, measured from a pivot tile.
    /// </summary>
    internal static class UnitGroupViewHelper
    {
        /// <summary>
        /// Get target rotation to move from localPosition to targetPosition
        /// </summary>
        /// <param name="localPosition">Source unit position in holders local space</param>
        /// <param name="targetPosition">Target unit position in holders local space. By default will use holder pivot</param>
        /// <param name="rotation">Calced rotation of the unit to move from local to target</param>
        /// <returns>true if rotation is successfuly calced</returns>
        public static bool GetTargetRotation(Vector3 localPosition, Vector3 targetPosition, out Quaternion rotation)
        {
            // LookRotation needs a non-zero direction. Below a squared distance of 1e-5 (about
            // 0.003 units), identity is returned and the method returns false.
            bool createRotation = (targetPosition - localPosition).sqrMagnitude > .00001f;

            rotation = Quaternion.identity;

            if (createRotation)
            {
                rotation = Quaternion.LookRotation(targetPosition - localPosition, Vector3.up);
            }

            return createRotation;
        }

        public static bool GetTargetRotation(Vector3 localPosition, TileId targetTile, Transform holder, TileId pivotTileId, out Quaternion rotation)
        {
            Vector3 localTarget = GetTileLocalPosition(targetTile, holder, pivotTileId);
            return GetTargetRotation(localPosition, localTarget, out rotation);
        }

        /// <summary>
        /// Subtracts the map parent's offset with y flattened, so tiles follow the map's position
        /// but stay on the ground. holder.parent must exist.
        /// </summary>
        public static Vector3 GetTileLocalPosition(TileId tile, Transform holder, TileId pivotTileId)
        {
            Vector3 pos = CalcTilePosition3d(tile, pivotTileId);

            // setup maps positon (-0.5 ~ +0.5)
            Vector3 mapPos = holder.parent.localPosition;
            mapPos.y = 0;

            // move unit relative to viewport center
            Vector3 globalPos = pos - mapPos;

            return globalPos;
        }

        /// <summary>
        /// Returns an offset, not a position. Only the attacker moves, and only after preparation
        /// ends, halfway toward the defender. For example, tiles at x = 0 and x = 2 give (1, 0, 0).
        /// </summary>
        public static Vector3 GetAttackPosition(TileId attackerPosition, TileId defenderPosition, bool isAttacker, bool isPreparationEnded, TileId pivotTileId)
        {
            if (isPreparationEnded)
            {
                if (isAttacker)
                {
                    Vector3 attackerPos = CalcTilePosition3d(attackerPosition, pivotTileId);
                    Vector3 defenderPos = CalcTilePosition3d(defenderPosition, pivotTileId);

                    return (defenderPos - attackerPos) / 2f;
                }
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Each side faces the other: the attacker looks toward the defender, and the defender
        /// looks back.
        /// </summary>
        public static bool GetAttackRotation(TileId attackerPosition, TileId defenderPosition, bool isAttacker, TileId pivotTileId, out Quaternion rotation)
        {
            Vector3 attackerPos = CalcTilePosition3d(attackerPosition, pivotTileId);
            Vector3 defenderPos = CalcTilePosition3d(defenderPosition, pivotTileId);

            if (isAttacker)
            {
                return GetTargetRotation(attackerPos, defenderPos, out rotation);
            }

            return GetTargetRotation(defenderPos, attackerPos, out rotation);
        }

        /// <summary>
        /// Tile offset from the pivot tile, placed at height 0.
        /// </summary>
        public static Vector3 CalcTilePosition3d(TileId tile, TileId pivotTileId)
        {
            Vector2 pos;

            TileHelpers.GetTilePosition2d(tile, pivotTileId, out pos.x, out pos.y);

            // unit is corrected down at -.5f => cell + ~.5 units, just to be at second floor
            return UnityTileHelpers.Tile2UnityPosition(pos, 0);
        }
    }
}
