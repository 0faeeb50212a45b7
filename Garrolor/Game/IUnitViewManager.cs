using System.Collections.Generic;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
  /// <summary>
  /// Base class of the Unit Manager.
  /// </summary>
  public interface IUnitViewManager<T> : IUnitViewManager, IEnumerable<T> where T : IUnitView
  {
    T this[int groupId] { get; }

    /// <summary>
    /// The UnitViewManager&lt;T&gt; implementation returns null when no view is registered for the
    /// id.
    /// </summary>
    T GetView(int groupId);
  }
}
