/*
 * Supplies the shared base for the unit controller's states. Every public command is a no-op by
 * default, so a state only overrides what it supports. The protected helpers check the game rules
 * before issuing unit commands and return whether a command was sent, so the caller can decide
 * whether to change state. The UI helpers derive button visibility and the army label from the
 * selected group. IsActive follows OnActivate and OnDeactivate, so overrides must call the base
 * versions.
 */
namespace Garrolor.Game
{
    using System;
    using GameViewCommon;
    using PrineFen.Foundation;
    using PrineFen.Foundation.Unity;

    internal abstract class UnitControllerState : IFsmState, INamedContext, IUnitControllerCommands
    {
        protected readonly IFsmStateSwitcher _fsm;
        protected readonly IGameCommands _gameCommands;
        protected readonly GameInfo _gameInfo;
        protected readonly UnitControllerData _data;
        protected readonly IUnitMapViewManager _viewManager;
        protected readonly IGameAppTools _appTools;
        /// <summary>
        /// True between OnActivate and OnDeactivate; it lets a handler notice that an earlier step
        /// already switched the machine away from this state.
        /// </summary>
        private bool _active;
        
        protected UnitControllerState(IFsmStateSwitcher parentFsm, GameInfo gameInfo, UnitControllerData data)
        {
            _fsm = parentFsm;
            _gameInfo = gameInfo;
            _data = data;
            _gameCommands = _data.UnitCommands;
            _viewManager = data.UnitViewManager;
            _appTools = data.AppTools;
        }

        public bool IsActive { get { return _active; } }

        public string Name
        {
            get
            {
                // Keeps the text after the last underscore, so
                // UnitControllerState_UnitRouteSelected gives UnitRouteSelected. A name without an
                // underscore is returned whole, because LastIndexOf yields -1.
                string name = this.GetType().Name;
                return name.Substring(name.LastIndexOf('_') + 1);
            }
        }
        
        //Commands
        public virtual void TileTapped(TileId tileId)
        {
        }

        public virtual void UnitGroupTapped(UnitGroup unitId)
        {
        }

        public virtual void Deselect()
        {
        }

        public virtual void Merge(UnitGroup group)
        {
        }

        public virtual void Attack(UnitGroup group)
        {
        }

        public virtual void Move(TileId position)
        {
        }

        public virtual void Stop()
        {
        }

        public virtual void Capture()
        {
        }

        /// <summary>
        /// Null means no realm creation was started in this state.
        /// </summary>
        public virtual IAsyncWaitHandle CreateRealm()
        {
            return null;
        }

        public virtual void UpdateUiFrames()
        {
        }
        
        public virtual void GroupRemoved(int groupId)
        {
        }

        public virtual UnitGroup SelectedGroup()
        {
            return null;
        }

        public virtual void OnActivate(object[] args)
        {
            _active = true;
        }

        public virtual void OnDeactivate()
        {
            _active = false;
        }
        
        //Implementation
        protected void Deselect(int groupId)
        {
            // A zero id leaves the state unchanged; any other id returns to the default state.
            if (groupId != 0)
            {
                _fsm.SetState<UnitControllerState_Default>();
            }
        }
        
        protected bool Merge(UnitGroup selectedGroup, UnitGroup targetGroup)
        {
            // Requires two distinct, non-null groups on adjacent tiles, that is, at a tile
            // distance of exactly 1.
            if (selectedGroup != targetGroup && selectedGroup != null && targetGroup != null && 
                _gameInfo.Map.CalcTileDistance(targetGroup.Position, selectedGroup.Position) == 1)
            {
                _data.UnitCommands.Units.Merge(selectedGroup, targetGroup);
                return true;
            }
            return false;
        }

        protected bool Move(UnitGroup group, TileId[] path)
        {
            // A group already running a task is not given a new path; the group itself must not be
            // null.
            if (!group.IsTaskAssigned)
            {
                _data.UnitCommands.Units.Move(group, path);
                return true;
            }
            return false;
        }

        protected bool MoveImmediately(UnitGroup group, TileId targetTile)
        {
            var targetTileInfo = _gameInfo.Map[targetTile];
            if (targetTileInfo == null) return false;
            
            bool isTilePassable = _gameInfo.Rules.IsTilePassable(_gameInfo, targetTileInfo);
            bool isHeroGroup = group.Hero != null && group.IsTaskAssigned == false;
            bool noBonus = targetTileInfo.BonusChest == null;
            // The tile counts as empty only when it is not the group's current tile, is neutral
            // and holds no bonus chest.
            bool tileIsEmpty = group.Position != targetTile && targetTileInfo.IsNetural && noBonus;

            // Instant placement is only allowed during realm selection, for an idle hero group,
            // onto a passable empty tile.
            if (_gameInfo.Player.State == UserStateId.RealmSelection && isHeroGroup && isTilePassable && tileIsEmpty)
            {
                _data.UnitCommands.Units.MoveImmediately(group, targetTile);
                return true;
            }

            return false;
        }
        
        protected bool Attack(UnitGroup group, UnitGroup targetGroup)
        {
            // Works like Merge, but the attacking group must also be idle, and the attack targets
            // the other group's tile rather than the group itself.
            if (group != targetGroup && group != null && targetGroup != null && 
                _gameInfo.Map.CalcTileDistance(targetGroup.Position, group.Position) == 1 && !group.IsTaskAssigned)
            {
                _data.UnitCommands.Units.Attack(group, targetGroup.Position, false);
                return true;
            }
            return false;
        }

        protected bool Stop(UnitGroup group)
        {
            if (group != null)
            {
                _data.UnitCommands.Units.Stop(group);
                return true;
            }
            return false;
        }

        protected bool Capture(UnitGroup group)
        {
            // Capture is checked for the tile the group is standing on.
            if (group != null && _gameInfo.Rules.CanTileBeCapturedByGroup(group, group.Position, _gameInfo.Map, _gameInfo.RealmStats))
            {
                _data.UnitCommands.Units.CaptureTile(group);
                return true;
            }
            return false;
        }

        protected IAsyncWaitHandle CreateRealm(UnitGroup group)
        {
            // Forwards the request without any checks.
            return _data.UnitCommands.Realm.CreateRealm(group);
        }
        
        protected virtual void UpdateUiFrames(UnitGroup selectedGroup)
        {
            // Comparing a null group's UserId yields false, so a null selection counts as not
            // belonging to the player.
            bool isUsersGroup = selectedGroup?.UserId == _gameInfo.Player.Id;
            bool isSelectedGroupBusy = selectedGroup != null && selectedGroup.IsTaskAssigned;
            _data.UiManager.ShowStopButton = isUsersGroup && isSelectedGroupBusy;

            // EnableStopButton is only written for the player's busy groups; otherwise it keeps
            // its previous value while the button is hidden.
            if (isUsersGroup && isSelectedGroupBusy)
            {
                var task = selectedGroup.Task;
                if (selectedGroup.Task.Status == TaskStatusId.InProgress)
                {
                    switch (task.Type)
                    {
                        case UnitTaskTypeId.Battle:
                            var battle = selectedGroup.Task as UnitBattle;
                            var isAttacker = battle.GetAttackerUserId() == selectedGroup.UserId;
                            // Only the attacker of an in-progress, non-suspended battle may stop
                            // it, and only while preparation is running or when the estimate is 0.
                            // With PreparationTime 10, ElapsedTime 4 enables the button, while
                            // ElapsedTime 12 disables it unless EstimatedTime is 0.
                            _data.UiManager.EnableStopButton = isAttacker && !selectedGroup.IsSuspended &&
                                (battle.EstimatedTime == 0 || battle.ElapsedTime < battle.PreparationTime);
                            break;
                        default:
                            _data.UiManager.EnableStopButton = false;
                            break;
                    }
                }
                else
                {
                    _data.UiManager.EnableStopButton = false;
                }
            }
            
            TileInfo selectedGroupTile;
            // With no selection, TileId.Invalid is looked up; a failed lookup leaves the tile
            // null, which hides the garrison button.
            _gameInfo.Map.TryGetValue(selectedGroup?.Position ?? TileId.Invalid, out selectedGroupTile);
            // Shows the garrison button only for the player's idle group standing on a built
            // garrison, with a level above 0.
            _data.UiManager.ShowGarrisonButton = isUsersGroup && !isSelectedGroupBusy && selectedGroupTile != null &&
                selectedGroupTile.BuildingType == TileBuildingId.Garrison && selectedGroupTile.Building.Level > 0;
        }

        protected virtual void UpdateArmyManagementButtons(UnitGroup selectedGroup)
        {
            bool isUsersGroup = selectedGroup?.UserId == _gameInfo.Player.Id;
            // The management button is also shown for other players' groups when the rules allow
            // seeing their army details.
            _data.UiManager.ShowArmyManagementButton = isUsersGroup || _gameInfo.Rules.CanSeeArmyDetails(selectedGroup, _gameInfo);
            // Label priority is the player's own army name, then the bandits label, then the
            // owning user's name; if none applies, the label is hidden.
            if (isUsersGroup)
            {
                _data.UiManager.ShoweArmyName = true;
                _data.UiManager.ArmyName = selectedGroup.GetLocalizedArmyName();
            }
            else if (selectedGroup != null && selectedGroup.IsBandits)
            {
                _data.UiManager.ShoweArmyName = true;
                _data.UiManager.ArmyName = "users.bandits".Localized();
            }
            else
            {
                IUserInfo userInfo;
                if (selectedGroup != null && _gameInfo.Users.TryGetValue(selectedGroup.UserId, out userInfo))
                {
                    _data.UiManager.ShoweArmyName = true;
                    _data.UiManager.ArmyName = userInfo.Name;
                }
                else
                {
                    _data.UiManager.ShoweArmyName = false;
                }
            }
        }

        public virtual void UpdateButtons()
        {
            // Uses the virtual SelectedGroup, so each state labels the group it holds.
            UpdateArmyManagementButtons(SelectedGroup());
        }
    }
}
