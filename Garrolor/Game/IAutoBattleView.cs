/*
 * A disposable view with Enabled whose model is a UnitBattle; it adds no members.
 */
using System;

namespace Garrolor.Game
{
    public interface IAutoBattleView : IMvcView<UnitBattle>, IMvcView, IDisposable
    {
    }
}
