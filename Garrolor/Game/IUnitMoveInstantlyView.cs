/*
 * Game view contract that receives a UnitMoveInstantly task through one setter.
 */
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
  public interface IUnitMoveInstantlyView : IUnityGameView
  {
    void SetMoveInstantlyTask(UnitMoveInstantly task);
  }
}
