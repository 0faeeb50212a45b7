/*
 * Implements the two states in which a single group is selected. The base class keeps the group
 * and switches to another tapped group in place. It returns to the default state when the group is
 * tapped again, disappears or becomes empty. The derived class shows the unit UI and turns a tap
 * on another tile into a planned route. It also issues merge, attack, stop and capture without
 * leaving the state.
 */
namespace Garrolor.Game
{
    using System;
    using PrineFen.Foundation;

    internal class UnitControllerState_UnitSelectBase : UnitControllerState
    {
        protected UnitGroup _selectedGroup;
        
        public UnitControllerState_UnitSelectBase(IFsmStateSwitcher parentFsm, GameInfo gameInfo, UnitControllerData data) 
            : base(parentFsm, gameInfo, data)
        {
        }
        
        public override void TileTapped(TileId tileId)
        {
            // After this deselect the state is no longer active; the derived TileTapped overrides
            // check this through IsActive.
            if (!_viewManager.Model.Groups.Contains(_selectedGroup) || _selectedGroup.IsEmpty)
            {
                Deselect();
            }
        }
        
        public override void UnitGroupTapped(UnitGroup group)
        {
            if (group != _selectedGroup)
            {
                // The group is switched in place, because asking the machine for the same state
                // type would be ignored.
                ResetActiveGroup(group);
            }
            else
            {
                Deselect();
            }
        }
        
        public override void Deselect()
        {
            _fsm.SetState<UnitControllerState_Default>();
        }
        
        public override void UpdateUiFrames()
        {
            UpdateUiFrames(_selectedGroup);
        }
        
        public override void OnActivate(object[] args) 
        {
            base.OnActivate(args);
            
            foreach (var arg in args)
            {
                // Only the first group argument is used; activating without one throws.
                if (arg is UnitGroup)
                {
                    ResetActiveGroup(arg as UnitGroup);
                    break;
                }
            }
            
            if (_selectedGroup == null)
                throw new System.ArgumentException("Invalid unit group specified", nameof(args));

            _viewManager.UpdateView();
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            _selectedGroup = null;
        }

        public override void GroupRemoved(int groupId)
        {
            if (_selectedGroup == null || _selectedGroup.Id == groupId)
            {
                Deselect();
            }
        }

        public override UnitGroup SelectedGroup()
        {
            return _selectedGroup;
        }
        
        private void ResetActiveGroup(UnitGroup group)
        {
            // The field is set before UpdateButtons, which reads it through SelectedGroup.
            _selectedGroup = group;
            _data.UnitViewManager.SelectedGroupId = group.Id;
            
            UpdateButtons();
        }
    }
    
    internal class UnitControllerState_UnitSelectedDefault : UnitControllerState_UnitSelectBase
    {
        public UnitControllerState_UnitSelectedDefault(IFsmStateSwitcher parentFsm, GameInfo gameInfo, UnitControllerData data) : base(parentFsm, gameInfo, data)
        {
        }

        public override void OnActivate(object[] args)
        {
            base.OnActivate(args);
            
            _data.UiManager.Visible = true;
        }

        public override void TileTapped(TileId tileId)
        {
            base.TileTapped(tileId);
            
            // A route is only planned for the player's own idle group and a tile other than its
            // own; any other tap deselects. Deselecting again is harmless if the base call already
            // did so, because switching to the active state type is ignored.
            if (IsActive && _selectedGroup.UserId == _gameInfo.Player.Id && !_selectedGroup.IsTaskAssigned && tileId != _selectedGroup.Position)
            {
                var path = _gameCommands.Pathfinder.GetPath(_selectedGroup, tileId);
                // A null or empty path leaves the selection unchanged.
                if (path != null && path.Length > 0)
                {
                    _fsm.SetState<UnitControllerState_UnitRouteSelected>(path, _selectedGroup);
                }
            }
            else
            {
                Deselect();
            }
        }

        public override void Merge(UnitGroup group)
        {
            // The result is ignored, so the group stays selected whether or not the command was
            // sent.
            Merge(_selectedGroup, group);
        }

        public override void Attack(UnitGroup group)
        {
            Attack(_selectedGroup, group);
        }

        public override void Stop()
        {
            Stop(_selectedGroup);
        }

        public override void Capture()
        {
            Capture(_selectedGroup);
        }
    }
}
