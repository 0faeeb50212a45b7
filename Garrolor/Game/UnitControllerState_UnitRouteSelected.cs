/*
 * Handles a selected group with a planned route shown on the map. Tapping a tile replans the
 * route, and tapping the route's end tile again confirms it and starts the move. Tapping a group
 * or deselecting leaves the state. Successful unit commands return to the selected-group state.
 * Per-frame UI updates drop the route once the group has moved off its start tile or received a
 * task. The route and the group are set only between OnActivate and OnDeactivate.
 */
namespace Garrolor.Game
{
    using System;
    using PrineFen.Foundation;
    using PrineFen.Foundation.Unity;

    internal class UnitControllerState_UnitRouteSelected : UnitControllerState
    {
        private UnitRoute _route;
        private UnitGroup _selectedGroup;

        public UnitControllerState_UnitRouteSelected(IFsmStateSwitcher parentFsm, GameInfo gameInfo, UnitControllerData data) : base(parentFsm, gameInfo, data)
        {
        }
        
        public override void TileTapped(TileId tileId)
        {
            // The selected group may have been removed or emptied since the route was drawn.
            if (!_viewManager.Model.Groups.Contains(_selectedGroup) || _selectedGroup.IsEmpty)
            {
                Deselect();
                return;
            }
            
            // A second tap on the end tile acts as confirmation.
            if (tileId == _route.EndTile)
            {
                TryMove();
                return;
            }

            var path = _gameCommands.Pathfinder.GetPath(_selectedGroup, tileId);
            // A null or empty path keeps the current route.
            if (path != null && path.Length > 0)
            {
                ResetRoute(path);
            }
        }
        
        public override void UnitGroupTapped(UnitGroup group)
        {
            if (group != _selectedGroup)
            {
                // The tapped group is selected in the plain selected state; the route is hidden by
                // OnDeactivate.
                _fsm.SetState<UnitControllerState_UnitSelectedDefault>(group);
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

        public override void Merge(UnitGroup group)
        {
            if (Merge(_selectedGroup, group))
            {
                _fsm.SetState<UnitControllerState_UnitSelectedDefault>(_selectedGroup);
            }
        }

        public override void Attack(UnitGroup group)
        {
            if (Attack(_selectedGroup, group))
            {
                _fsm.SetState<UnitControllerState_UnitSelectedDefault>(_selectedGroup);
            }
        }

        public override void Move(TileId position)
        {
            if (_route == null)
                throw new System.InvalidOperationException("This state cannot exist without route.");
            
            // Only the route's end tile is accepted. A busy group leaves the state unchanged,
            // because the base Move refuses it.
            if (position == _route.EndTile)
            {
                if (Move(_selectedGroup, _route.Path))
                {
                    _fsm.SetState<UnitControllerState_UnitSelectedDefault>(_selectedGroup);
                }
            }
            else
            {
                throw new System.ArgumentException(nameof(position));
            }
        }

        public override void Stop()
        {
            if (Stop(_selectedGroup))
            {
                _fsm.SetState<UnitControllerState_UnitSelectedDefault>(_selectedGroup);
            }
        }

        public override void Capture()
        {
            if (Capture(_selectedGroup))
            {
                _fsm.SetState<UnitControllerState_UnitSelectedDefault>(_selectedGroup);
            }
        }
        
        public override void UpdateUiFrames()
        {
            UpdateUiFrames(_selectedGroup);
            
            if (_route != null && _selectedGroup != null)
            {
                // The route no longer starts where the group stands, or the group is busy, so the
                // plan is stale.
                if (_route.StartTile != _selectedGroup.Position || _selectedGroup.IsTaskAssigned)
                {
                    _viewManager.RouteView.Enabled = false;
                    _fsm.SetState<UnitControllerState_UnitSelectedDefault>(_selectedGroup);
                }
            }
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

        public override void OnActivate(object[] args)
        {
            base.OnActivate(args);

            TileId[] path = null;
            // Arguments may come in any order, and the last path and the last group found win. The
            // group is read before ResetRoute so that the time estimate uses it.
            foreach (var arg in args)
            {
                if (arg is TileId[])
                {
                    path = arg as TileId[];
                }
                else if (arg is UnitGroup)
                {
                    _selectedGroup = arg as UnitGroup;
                }
            }
            
            ResetRoute(path);

            if (_route == null)
                throw new System.ArgumentException("Invalid path specified", nameof(args));

            _data.UiManager.Visible = true;
        }
        
        public override void OnDeactivate()
        {
            if (_selectedGroup != null)
            {
                _viewManager.RouteView.Enabled = false;
            }

            _selectedGroup = null;
            _route = null;

            base.OnDeactivate();
        }
        
        private void ResetRoute(TileId[] path)
        {
            var rules = _gameInfo.Rules;
            var realmInfo = _gameInfo.Player.Realm;
            var estimatedTime = rules.GetRouteEstimatedTime(realmInfo, _selectedGroup, path, _gameInfo.Map);
            
            // Replaces the route and shows it with the time the rules estimate for the player's
            // realm, the group, the path and the map.
            _route = new UnitRoute(path);
            _viewManager.RouteView.SetRoute(_route, estimatedTime);
        }
        
        private void TryMove()
        {
            var path = _route.Path;
            // A battle on the destination blocks the move and only shows a notice.
            var hasBattle = _gameInfo.TaskManager.Battles.ContainsTile(_route.EndTile);
            var moveDirectly = !hasBattle;
            
            if (hasBattle)
            {
                _data.Notifications.ShowNotification("battles.battle_on_tile".Localized(), NotificationScreenPositionId.Top);
            }
            else
            {
                // The loop starts at index 1, so for a path [A, B, C] it checks B and C. The first
                // tile with a battle, or the first attackable tile, stops the scan.
                for (int i = 1; i < path.Length; i++)
                {
                    var tileId = path[i];
                    var tileInfo = _gameInfo.Map[tileId];
                
                    if (_gameInfo.TaskManager.Battles.ContainsTile(tileId))
                    {
                        moveDirectly = false;
                        _data.Notifications.ShowNotification("battles.battle_on_tile".Localized(), NotificationScreenPositionId.Top);
                        break;
                    }
                    else if (_gameInfo.Rules.CanTileBeAttacked(_gameInfo.Users, tileInfo))
                    {
                        moveDirectly = false;
                        // The move waits for confirmation: a path of length 2 attacks that tile
                        // directly, while a longer one moves along the whole route.
                        _appTools.AskForAttack(_selectedGroup, tileId, () =>
                        {
                            if (path.Length == 2)
                            {
                                _gameCommands.Units.Attack(_selectedGroup, tileId, false);
                            }
                            else Move(_route.EndTile);
                        });
                        break;
                    }
                }
            }

            if (moveDirectly)
            {
                Move(_route.EndTile);
            }
        }
    }
}
