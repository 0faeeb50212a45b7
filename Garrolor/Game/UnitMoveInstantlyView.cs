/*
 * Shows one marker object at the target tile of an instant unit move task while the player is in
 * the SelectRealmPosition state. Setting a different task releases the old marker and creates a
 * new one. A null task hides the view, and the per-frame Update hides it once the player state
 * changes.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    internal class UnitMoveInstantlyView : UnityGameViewBehaviour, IUnitMoveInstantlyView
    {
        /// <summary>
        /// Y lift of 0.05 applied above the tile basement point where the marker is placed.
        /// </summary>
        private static readonly Vector3 _tileOffset = new Vector3(0.0f, 0.05f);

        private GameInfo              _gameInfo;
        private IGameResources        _gameResources;
        private UnitMoveInstantly     _task;

        private IUnityResource _targetPointResource;


        #region Initialization
        internal void Initialize(GameInfo gameInfo, IGameResources gameResources)
        {
            _gameInfo     = gameInfo;
            _gameResources = gameResources;
        }
        #endregion

        #region Public
        public void SetMoveInstantlyTask(UnitMoveInstantly task)
        {
            // The marker is rebuilt only when a different task object arrives; passing the same
            // task again only refreshes the active state.
            if(!ReferenceEquals(_task, task))
            {
                _task = task;
                DisposePoints();
                
                if (!ReferenceEquals(_task, null))
                {
                    CreateTileView();
                }
            }
            
            gameObject.SetActive(!ReferenceEquals(_task, null));
        }

        public void UpdateView()
        {
        }
        #endregion

        #region Cleanup

        protected override void Dispose(bool disposing)
        {
            DisposePoints();
            _task = null;
        }

        #endregion
        
        #region Helpers

        private void Update()
        {
            // Once the object is inactive, Unity stops calling Update, so only a later
            // SetMoveInstantlyTask call shows the view again.
            if (_gameInfo != null && _gameInfo.Player.State != UserStateId.SelectRealmPosition)
                gameObject.SetActive(false);
        }

        private void DisposePoints()
        {
            if (!ReferenceEquals(_targetPointResource, null))
            {
                _targetPointResource.Dispose();
                _targetPointResource = null;
            }
        }

        private void CreateTileView()
        {
            Vector3 tileBasementSpot = UnityTileHelpers.CalcTileBasementPosition3d(_gameInfo.Map, _task.TargetTile);
            // The basement position is treated as local to this view's parent and converted to
            // world space, so the view needs a parent transform.
            Vector3 pos = transform.parent.TransformPoint(tileBasementSpot + _tileOffset);

            var targetPointResourceId = _gameResources.GetObjectTypeId(ObjectTypeId.ForwardRushTeleport);
            _targetPointResource = _gameResources.GetResource(targetPointResourceId);

            _targetPointResource.ParentTransform = gameObject.transform;
            _targetPointResource.RootTransform.position = pos;
        }
        #endregion
    }
}
