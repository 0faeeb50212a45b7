/*
 * Tile basement resource that exposes the pivot transforms where a building, props of three sizes
 * and units are placed. Reset fills the pivot arrays from child names through the base class's
 * name search, so the naming of children decides what is found. ResetToDefaults puts every direct
 * child back on layer 0. Dispose first disposes the first resource found under each prop pivot and
 * then runs the base disposal.
 */
namespace Garrolor.Game
{
    using PrineFen.Foundation.Unity;

    using Resources;

    using UnityEngine;


    public class GameBasementBehaviour : GameResourceBehaviour, ITileBasementResource
    {
        [SerializeField]
        private Transform _buildingPivot;

        [SerializeField]
        private Transform[] _propPivotsSmall;

        [SerializeField]
        private Transform[] _propPivotsMedium;

        [SerializeField]
        private Transform[] _propPivotsLarge;

        [SerializeField]
        private Transform[] _unitPivots;


        public Transform BuildingPivot
        {
            get
            {
                return _buildingPivot;
            }
        }
        public Transform[] PropPivotsSmall
        {
            get
            {
                return _propPivotsSmall;
            }
        }
        public Transform[] PropPivotsMedium
        {
            get
            {
                return _propPivotsMedium;
            }
        }
        public Transform[] PropPivotsLarge
        {
            get
            {
                return _propPivotsLarge;
            }
        }

        public Transform[] UnitPivots
        {
            get
            {
                return _unitPivots;
            }
        }
        public override string TypeName
        {
            get { return "TileBasement"; }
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
        /// <summary>
        /// Only the prop pivots are released here; the building and unit pivots are not.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            ReleasePivotResources(_propPivotsSmall);
            ReleasePivotResources(_propPivotsMedium);
            ReleasePivotResources(_propPivotsLarge);

            base.Dispose(disposing);
        }

        /// <summary>
        /// Unity calls Reset in the editor. Matching is a lowercase substring test on direct
        /// children, so "pivot" returns the first child whose name contains it anywhere.
        /// </summary>
        protected virtual void Reset()
        {
            _buildingPivot = FindTransformByName("pivot");
            // Example: a child named "Prop_Small_01" contains both "prop" and "small", so it goes
            // into the small array. A child named "Prop_Big_01" does not.
            _propPivotsSmall = FindTransformsByName("prop", "small");
            _propPivotsMedium = FindTransformsByName("prop", "mid");
            _propPivotsLarge = FindTransformsByName("prop", "big");
            _unitPivots = FindTransformsByName("unit");
        }
    }
}
