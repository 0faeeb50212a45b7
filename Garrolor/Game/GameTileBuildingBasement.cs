/*
 * Tile basement that holds a single building pivot. ResetToDefaults puts each direct child on
 * layer 0. Dispose first disposes the first resource found under the building pivot. Reset finds
 * the pivot as the first child whose lowercase name contains "pivot".
 */
namespace Garrolor.Game
{
    using PrineFen.Foundation.Unity;

    using UnityEngine;

    public class GameTileBuildingBasement : GameResourceBehaviour, ITileBuildingBasement
    {
        [SerializeField]
        private Transform _buildingPivot;

        public Transform BuildingPivot
        {
            get
            {
                return _buildingPivot;
            }
        }

        public override string TypeName
        {
            get { return "TileBuildingBasement"; }
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            for (var i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i)
                         .gameObject.SetLayer(0);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The single pivot is wrapped in an array so the shared release helper can be reused.
            ReleasePivotResources(new[]
                                  {
                                      BuildingPivot
                                  });

            base.Dispose(disposing);
        }

        protected virtual void Reset()
        {
            _buildingPivot = FindTransformByName("pivot");
        }
    }
}
