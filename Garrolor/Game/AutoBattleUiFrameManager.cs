/*
 * Builds auto-battle unit frames from a prefab; each copy goes into the upper UI layer and follows
 * the anchor transform it is given.
 */
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    public class AutoBattleUiFrameManager : UnityUiController
    {
        [SerializeField]
        [Header("AutoBattle")]
        private AutoBattleUnitFrame _unitFrame;

        public IUiAutoBattleUnitFrame CreateUnitFrame(Transform anchor, bool leftSide)
        {
            var unitFrame = Instantiate(_unitFrame);
            unitFrame.Initialize(this, GetLayerRoot(UiLayerId.Upper), anchor, leftSide);
            return unitFrame;
        }
    }
}
