/*
 * Keeps one group view per battle group id in step with the auto-battle model. UpdateView first
 * starts a death-and-dispose coroutine for each view whose group is in neither army. It then goes
 * through every group in the attacker and defender armies, creating a view if needed, resetting it
 * to the current model and refreshing it. Disposed views remove themselves from the map through
 * ReleaseView, so values are copied into _tmpViews before any disposal.
 */
using PrineFen.Foundation.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Garrolor.Game
{
    internal class UnitAutoBattleViewManager : UnityDisposableBehaviour, IMvcView<UnitAutoBattle>
    {
        private GameInfo                    _gameInfo;
        private IGameResources              _gameResources;
        private IAutoBattleSceneObjectManager _sceneObjectsManager;
        private UnitAutoBattle              _unitAutoBattle;
        private GridMap                     _gridMap;

        /// <summary>
        /// Keyed by group id with the id type's own comparer; the indexer throws for an id that has
        /// no view.
        /// </summary>
        private Dictionary<UnitBattleGroupId, IUnitAutoBattleGroupView> _views = new Dictionary<UnitBattleGroupId,IUnitAutoBattleGroupView>(16, UnitBattleGroupId.EqualityComparer);
        /// <summary>
        /// Reused scratch list that collects views before they are disposed, since disposal removes
        /// entries from _views.
        /// </summary>
        private List<IUnitAutoBattleGroupView> _tmpViews = new List<IUnitAutoBattleGroupView>(16);

        #region Public methods

        public void Initialize(GameInfo gameInfo, UnitAutoBattle autoBattle, GridMap gridMap, IGameResources gameResources, IAutoBattleSceneObjectManager sceneObjectsManager)
        {
            _unitAutoBattle = autoBattle;
            _gameResources = gameResources;
            _gridMap = gridMap;
            _sceneObjectsManager = sceneObjectsManager;
            _gameInfo = gameInfo;
        }

        #endregion Public methods

        internal IUnitAutoBattleGroupView this[UnitBattleGroupId groupId] => _views[groupId];
        /// <summary>
        /// Called from a view's Dispose; it removes the entry by reading view.Model.Id, so the
        /// view's model must be set.
        /// </summary>
        internal void ReleaseView(IUnitAutoBattleGroupView view)
        {
            if (view != null)
            {
                UnitBattleGroup unitGroup = view.Model;
                _views.Remove(unitGroup.Id);
            }
        }

        public bool Enabled
        {
            get
            {
                return this.enabled;
            }

            set
            {
                this.enabled = value;
            }
        }

        #region IMvcView

        public UnitAutoBattle Model => _unitAutoBattle;

        public void UpdateView()
        {
            ReleaseDeadGroups();
            AddOrUpdateGroups();
        }

        #endregion IMvcView

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            // The model reference acts as a guard, so views are released only once; each view's
            // Dispose removes it from _views.
            if (_unitAutoBattle != null)
            {
                StopAllCoroutines();
                ReleaseAllViews();
                _unitAutoBattle = null;
            }

            if (_gridMap != null)
            {
                _gridMap = null;
            }
        }

        #endregion IDisposable

        #region Private methods

        private void AddOrUpdateGroups()
        {
            foreach (var group in _unitAutoBattle.AttackerArmy)
            {
                AddOrUpdateView(group);
            }
            foreach (var group in _unitAutoBattle.DefenderArmy)
            {
                AddOrUpdateView(group);
            }
        }

        private void ReleaseDeadGroups()
        {
            _tmpViews.Clear();

            foreach (IUnitAutoBattleGroupView view in _views.Values)
            {
                UnitBattleGroup group = view.Model;

                // A group's view is kept as long as either army contains the group's id.
                if (!_unitAutoBattle.AttackerArmy.ContainsGroup(group.Id) && !_unitAutoBattle.DefenderArmy.ContainsGroup(group.Id))
                {
                    _tmpViews.Add(view);
                }
            }

            foreach (var view in _tmpViews)
            {
                // Each dead view gets its own coroutine; a view that is already locked is disposed
                // at once, inside StartCoroutine, because the coroutine runs up to its first yield
                // right away.
                StartCoroutine(DisposeGroup(view));
            }
        }

        private void AddOrUpdateView(UnitBattleGroup unitGroup)
        {
            IUnitAutoBattleGroupView view;
            if (!_views.TryGetValue(unitGroup.Id, out view))
            {
                // CreateView registers the new view in _views before its first Reset.
                view = CreateView(unitGroup);
            }

            // Reset must come before UpdateView, because the resources and frame are built from
            // the model and targets that Reset sets.
            view.Reset(unitGroup);
            view.UpdateView();
        }

        private IUnitAutoBattleGroupView CreateView(UnitBattleGroup unitGroup)
        {
            // The object is named after the group id and starts at the scene root; the view
            // reparents itself under UnitsRoot on its first UpdateView.
            var groupObject = new GameObject(unitGroup.Id.ToString());
            var component = groupObject.AddComponent<UnitAutoBattleGroupView>();
            component.Initialize(_gameInfo, _sceneObjectsManager, this, _gridMap, _gameResources);

            _views.Add(unitGroup.Id, component);
            return component;
        }

        private void ReleaseAllViews()
        {
            _tmpViews.Clear();
            _tmpViews.AddRange(_views.Values);
            foreach (var view in _tmpViews)
            {
                view.Dispose();
            }
        }

        private IEnumerator DisposeGroup(IUnitAutoBattleGroupView view)
        {
            // if unit is alive it can play "death" animation
            if (!view.IsLocked)
            {
                // Plays the animation as if all units were dead and waits for it to finish before
                // disposing.
                yield return view.PlayDeathAnimation(true);
            }
            view.Dispose();
        }

        #endregion Private methods
    }
}
