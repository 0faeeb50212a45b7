/*
 * Contract the view manager uses to drive one unit group's view: switching to a new model, hit
 * feedback and the death animation.
 */
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    internal interface IUnitAutoBattleGroupView: IMvcView<UnitBattleGroup>, IUnityGameView
    {
        bool IsLocked { get; }
        bool IsMoving { get; }
        void Reset(UnitBattleGroup battleGroup);
        void TakeHit();
        IEnumerator PlayDeathAnimation(bool isAllUnitsDead);
    }
}
