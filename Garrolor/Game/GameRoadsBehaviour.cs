/*
 * Tile roads resource that holds a center road at index 0 and six side roads at indices 1 to 6.
 * Callers switch sides on or off by side index, swap the material of every road piece, or reset
 * the tile so only the center road is shown.
 */
namespace Garrolor.Game
{
    using global::Garrolor.Game.Resources;

    using UnityEngine;

    public class GameRoadsBehaviour : GameResourceBehaviour, ITileRoadsResource
    {
        [SerializeField]
        private GameObject[] _roads;
        
        /// <summary>
        /// Side index maps to array slot sideIndex + 1, so side 0 is slot 1. Returns true only when
        /// the active state actually changed, and false when the slot is past the end or the state
        /// is unchanged.
        /// </summary>
        public bool SetSideEnabled(int sideIndex, bool enabled)
        {
            if (_roads != null)
            {
                var roadIndex = sideIndex + 1;
                if (roadIndex < _roads.Length)
                {
                    var sideBehaviour = _roads[roadIndex];
                    
                    var roadEnabled = sideBehaviour.activeSelf;
                    if (roadEnabled != enabled)
                    {
                        sideBehaviour.SetActive(enabled);

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Road pieces that have no Renderer are skipped.
        /// </summary>
        public void SetMaterial(Material m)
        {
            foreach (var o in _roads)
            {
                var r = o.GetComponent<Renderer>();
                if (r != null)
                {
                    r.material = m;
                }
            }
        }

        public override string TypeName
        {
            get { return "TileRoads"; }
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            // ReSharper disable once PossibleNullReferenceException
            if (_roads != null && _roads.Length > 0)
            {
                // By default only the center road is shown, and every side is hidden.
                _roads[0].SetActive(true);
                for (var i = 1; i < _roads.Length; i++)
                {
                    _roads[i].SetActive(false);
                }
            }
        }

        private void Reset()
        {
            // Side slots are filled in a fixed order that does not follow the numbers in the child
            // names. Slot 1 is side 04, slot 4 is side 01, slot 5 is side 06 and slot 6 is side
            // 05.
            _roads = new GameObject[7];
            _roads[0] = FindGameObjectByName("center_road");
            _roads[1] = FindGameObjectByName("road_side_04");
            _roads[2] = FindGameObjectByName("road_side_03");
            _roads[3] = FindGameObjectByName("road_side_02");
            _roads[4] = FindGameObjectByName("road_side_01");
            _roads[5] = FindGameObjectByName("road_side_06");
            _roads[6] = FindGameObjectByName("road_side_05");
        }
    }
}
