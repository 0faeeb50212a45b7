/*
 * Shoots arrow rounds from buildings rather than unit groups. On each pass, every archer, tower or
 * archer-tower building fires once per unit of its Count, replacing the base per-group loop.
 */
namespace Garrolor.Game
{
    class UnitAutoBattleBuildingArrowEffect: UnitAutoBattleArrowEffect
    {
        protected override void SpawnEffects()
        {
            var army = Army;
            foreach (var building in army.Buildings) {
                var buildingPoition = building.Position;

                if (building.Type == TileBuildingId.Archer || building.Type == TileBuildingId.Tower || building.Type == TileBuildingId.ArcherTower) {
                    
                    for (int i = 0; i < building.Count; i++) {
                        // A standing wall not owned by this army is shot first. Otherwise a random
                        // front-line enemy group is shot, and the shot is skipped while that
                        // group's view is moving.
                        if (TryGetWallAsTarget(out var wallPosition)) {
                            SpawnEffect(buildingPoition, wallPosition);
                        }
                        else if (TryFindClosestGroup(buildingPoition, out var targetGroup)) {
                            var targetView = UnitViewManager[targetGroup.Id];
                            if (targetView.IsMoving)
                                continue;
                            
                            SpawnEffect(buildingPoition, targetView);
                        }
                    }
                }
            }
        }
    }
}
