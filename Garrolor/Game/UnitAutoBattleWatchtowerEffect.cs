/*
 * For each watchtower in the army, spawns arrow effects once per unit of the building's count,
 * aiming at a wall rect when one is offered and otherwise at the nearest battle group's view.
 */
using UnityEngine;

namespace Garrolor.Game
{
    internal class UnitAutoBattleWatchtowerEffect : UnitAutoBattleArrowEffect
    {
        protected override void SpawnEffects()
        {
            var buildings = Army.Buildings;
            foreach (var building in buildings)
            {
                var origin = building.Position;

                // 監視塔
                if (building.Type == TileBuildingId.Watchtower)
                {
                    // 監視塔を複数建設していた場合に、
                    // 対象が１区画 * 常に建設状態の数になる可能性がある。
                    // データ上は最大１つしか被ることが無いため考慮しない。
                    for (int i = 0; i < building.Count; i++)
                    {
                        // Each iteration looks up its target again, so a count of 2 fires two
                        // arrows, possibly at the same wall or group.
                        Rect wall;
                        if (TryGetWallAsTarget(out wall))
                        {
                            SpawnEffect(origin, wall);
                        }
                        else if (TryFindClosestGroup(origin, out UnitBattleGroup target))
                        {
                            var view = UnitViewManager[target.Id];
                            // A group whose view is moving gets no arrow, and that iteration ends
                            // without trying another target.
                            if (!view.IsMoving)
                            {
                                SpawnEffect(origin, view);
                            }
                        }
                    }
                }
            }
        }

    }
}
