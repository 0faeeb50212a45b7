/*
 * Base view managers for unit groups. The non-generic class holds the UnitManager model, keys each
 * view by its group's Id, and places active views and pooled views under two child transforms of
 * the manager. The generic subclass adds typed lookup and enumeration by casting the stored views
 * to T.
 */
using UnityEngine;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System.Collections.Generic;

namespace Garrolor.Game
{
  /// <summary>
  /// Base class of the Unit Manager.
  /// </summary>
  public abstract class UnitViewManager : GameViewManager, IUnitViewManager
  {
    private UnitManager _unitManager;

    ////- Public -/////

    protected void Initialize(UnitManager unitManager)
    {
      // Base initialization runs before the model is stored, so Model is null until this method
      // returns.
      Initialize();
      _unitManager = unitManager;
    }

    protected void AddOrUpdateView(UnitGroup group)
    {
      AddOrUpdateView(group.Id, group);
    }

    protected override Transform CreateViewsRoot()
    {
      var transform = new GameObject("Units").transform;
      // Passing false keeps the new child's local transform at identity under the manager instead
      // of preserving its world position.
      transform.SetParent(this.transform, false);
      return transform;
    }

    protected override Transform CreateViewsPool()
    {
      var transform = new GameObject("UnitsPool").transform;
      transform.SetParent(this.transform, false);
      return transform;
    }

    protected override GameObject CreateViewGameObject()
    {
      // Views start with an empty name on the "Unit" layer.
      return new GameObject(string.Empty)
      {
        layer = LayerMask.NameToLayer("Unit")
      };
    }

    ////- IUnitViewManager -/////

    public UnitManager Model => _unitManager;
  }

  public abstract class UnitViewManager<T> : UnitViewManager, IUnitViewManager<T> where T : class, IUnitView
  {
    /// <summary>
    /// The as cast yields null when the stored view is not a T.
    /// </summary>
    public T this[int groupId] => GetViewUnsafe(groupId) as T;

    public T GetView(int groupId)
    {
      if (TryGetView(groupId, out var view))
      {
        return view as T;
      }
      return null;
    }

    public IEnumerator<T> GetEnumerator()
    {
      var views = GetViews();
      foreach (var view in views)
      {
        // Views of another type are yielded as null rather than skipped.
        yield return view as T;
      }
    }
  }
}
