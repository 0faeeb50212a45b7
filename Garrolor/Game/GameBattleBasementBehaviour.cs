/*
 * Battle version of the tile basement that also collects battle tents, which Reset finds among the
 * children whose lowercase names contain "tent".
 */
namespace Garrolor.Game
{
    using UnityEngine;

    public class GameBattleBasementBehaviour : GameBasementBehaviour
    {
        [SerializeField]
        private Transform[] _battleTents;

        public Transform[] BattleTents
        {
            get
            {
                return _battleTents;
            }
        }

        protected override void Reset()
        {
            base.Reset();

            _battleTents = FindTransformsByName("tent");
        }
    }
}
