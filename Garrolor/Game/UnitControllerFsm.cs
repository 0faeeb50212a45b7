/*
 * Routes player input on the unit map through one active state object at a time. Callers send taps
 * and unit commands to the machine, which forwards each one to the current state. The states call
 * SetState back through IFsmStateSwitcher to move between no selection, a selected group, a
 * planned route and hero placement during realm selection. All four states are built once in the
 * constructor and share the same UnitControllerData, so the command, view and UI objects are
 * common to them. Every switch raises SelectedUnitGroupChanged and SetStateEvent with the group
 * that the new state reports as selected.
 */
namespace Garrolor.Game
{
    using System;
    using System.Collections.Generic;
    using PrineFen.Foundation;

    /// <summary>
    /// Bundle of services and views handed to every state; each state reads its command, view and
    /// UI objects from here.
    /// </summary>
    internal class UnitControllerData
    {
        public IGameCommands UnitCommands;
        public IUnitMapViewManager UnitViewManager;
        public IGarrolorMapView MapViewManager;
        public IGameUi_UnitView UiManager;
        public INotificationService Notifications;
        public IGameAppTools AppTools;

        public UnitGroup SelectedGroup;
    }

    internal class UnitControllerFsm : IFsmStateSwitcher, IUnitControllerCommands
    {
        private readonly IGameCommands _gameCommands;

        private readonly GameInfo _gameInfo;
        private readonly UnitControllerData _data;

        private UnitControllerState _currentState;

        private EventHandler<GameViewEventArgs<UnitGroup>> _unitGroupSelectionChaged;
        private event Action<UnitGroup> _setStateEvent;
        private event Action<UnitGroup> _tileTappedEvent;
        private event Action<UnitGroup> _unitGroupTappedEvent;
        private event Action<UnitGroup> _deselectEvent;
        private event Action<UnitGroup> _mergeEvent;
        private event Action<UnitGroup> _attackEvent;
        private event Action<UnitGroup> _stopEvent;
        private event Action<UnitGroup> _captureEvent;

        public event EventHandler<GameViewEventArgs<UnitGroup>> SelectedUnitGroupChanged
        {
            add { _unitGroupSelectionChaged += value; }
            remove { _unitGroupSelectionChaged -= value; }
        }

        public event Action<UnitGroup> SetStateEvent
        {
            add { _setStateEvent += value; }
            remove { _setStateEvent -= value; }
        }


        public event Action<UnitGroup> TileTappedEvent
        {
            add { _tileTappedEvent += value; }
            remove { _tileTappedEvent -= value; }
        }

        public event Action<UnitGroup> UnitGroupTappedEvent
        {
            add { _unitGroupTappedEvent += value; }
            remove { _unitGroupTappedEvent -= value; }
        }

        public event Action<UnitGroup> DeselectEvent
        {
            add { _deselectEvent += value; }
            remove { _deselectEvent -= value; }
        }

        public event Action<UnitGroup> MergeEvent
        {
            add { _mergeEvent += value; }
            remove { _mergeEvent -= value; }
        }

        public event Action<UnitGroup> AttackEvent
        {
            add { _attackEvent += value; }
            remove { _attackEvent -= value; }
        }

        public event Action<UnitGroup> StopEvent
        {
            add { _stopEvent += value; }
            remove { _stopEvent -= value; }
        }

        public event Action<UnitGroup> CaptureEvent
        {
            add { _captureEvent += value; }
            remove { _captureEvent -= value; }
        }

        /// <summary>
        /// Holds one instance per state type for SetState to look up; asking for a type not added
        /// in the constructor makes SetState throw KeyNotFoundException.
        /// </summary>
        private Dictionary<Type, UnitControllerState> _states = new Dictionary<Type, UnitControllerState>(3);

        public UnitControllerFsm(GameInfo gameInfo, IGameCommands gameCommands, IUnitMapViewManager groupViewManager, UnitControllerData data)
        {
            _gameInfo = gameInfo;
            _gameCommands = gameCommands;
            _data = data;

            _states.Add(typeof(UnitControllerState_Default), new UnitControllerState_Default(this, _gameInfo, data));
            _states.Add(typeof(UnitControllerState_UnitSelectedDefault), new UnitControllerState_UnitSelectedDefault(this, _gameInfo, data));
            _states.Add(typeof(UnitControllerState_UnitRouteSelected), new UnitControllerState_UnitRouteSelected(this, _gameInfo, data));
            _states.Add(typeof(UnitControllerState_UnitSelectedRealmSelected), new UnitControllerState_UnitSelectedRealmSelected(this, _gameInfo, data));
            // Starts in the default state without calling its OnActivate; the following
            // RealmSelectionState call may then switch straight to hero placement.
            _currentState = _states[typeof(UnitControllerState_Default)];

            RealmSelectionState();
        }

        public void Reset()
        {
            // Prefers hero placement while the player is still choosing a realm; otherwise it
            // returns to no selection, which does nothing if that state is already active.
            if (!RealmSelectionState())
            {
                SetState<UnitControllerState_Default>();
            }
        }

        public bool CanSwitchState { get { return true; } }

        public IFsmState ActiveState { get { return _currentState; } }

        public void SetState(Type stateType, params object[] args)
        {
            // A request for the active state's own type is ignored, arguments included, so a state
            // cannot be re-entered with a different group through this method.
            if (stateType != _currentState.GetType())
            {
                // The old state deactivates before the new one activates, so cleanup such as
                // hiding the route view happens before the new state sets up its UI.
                _currentState.OnDeactivate();

                _currentState = _states[stateType];
                _currentState.OnActivate(args);
                
                // Both notifications run after activation and carry the new state's selected
                // group, which is null for the default state.
                _unitGroupSelectionChaged?.Invoke(this, new GameViewEventArgs<UnitGroup>(SelectedGroup()));
                _setStateEvent?.Invoke(SelectedGroup());
            }
        }

        public void SetState<T>(params object[] args) where T : class, IFsmState
        {
            SetState(typeof(T), args);
        }
        

        /// <summary>
        /// Returns true when the player is in realm selection and hero placement is already active
        /// or was just entered. Returns false outside realm selection, or when no group owned by
        /// the player has a hero.
        /// </summary>
        public bool RealmSelectionState()
        {
            if (_gameInfo.Player.State == UserStateId.RealmSelection)
            {
                if (ActiveState is UnitControllerState_UnitSelectedRealmSelected)
                {
                    return true;
                }
                
                UnitGroup hero = null;
                int playerId = _gameInfo.Player.Id;
                // Takes the first owned group with a hero, in the model's enumeration order.
                foreach (var g in _data.UnitViewManager.Model.Groups)
                {
                    if (g.UserId == playerId && g.Hero != null)
                    {
                        hero = g;
                        break;
                    }
                }
                
                if (hero != null)
                {
                    SetState<UnitControllerState_UnitSelectedRealmSelected>(hero);
                    return true;
                }
            }
            return false;
        }

        public void TileTapped(TileId tileId)
        {
            // Taps notify after the state has handled them, so listeners receive the selection
            // that results from the tap, which may come from a different state.
            _currentState.TileTapped(tileId);
            _tileTappedEvent?.Invoke(SelectedGroup());
        }

        public void UnitGroupTapped(UnitGroup group)
        {
            _currentState.UnitGroupTapped(group);
            _unitGroupTappedEvent?.Invoke(SelectedGroup());
        }

        public void Deselect()
        {
            // Unlike taps, these commands notify before the state acts, passing the group that was
            // selected when the command was given.
            _deselectEvent?.Invoke(SelectedGroup());
            _currentState.Deselect();
        }

        public void Merge(UnitGroup group)
        {
            _mergeEvent?.Invoke(SelectedGroup());
            _currentState.Merge(group);
        }

        public void Attack(UnitGroup group)
        {
            _attackEvent?.Invoke(SelectedGroup());
            _currentState.Attack(group);
        }

        public void Move(TileId position)
        {
            _currentState.Move(position);
        }

        public void Stop()
        {
            _stopEvent?.Invoke(SelectedGroup());
            _currentState.Stop();
        }

        public void Capture()
        {
            _captureEvent?.Invoke(SelectedGroup());
            _currentState.Capture();
        }

        public IAsyncWaitHandle CreateRealm()
        {
            return _currentState.CreateRealm();
        }

        public void UpdateUiFrames()
        {
            _currentState.UpdateUiFrames();
        }

        public virtual void UpdateButtons()
        {
            _currentState.UpdateButtons();
        }

        public void GroupRemoved(int groupId)
        {
            _currentState.GroupRemoved(groupId);
        }

        /// <summary>
        /// Delegates to the active state; the default state returns null.
        /// </summary>
        public UnitGroup SelectedGroup()
        {
            return _currentState.SelectedGroup();
        }
    }
}
