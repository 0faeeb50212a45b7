/*
 * Shared base for the popup that confirms cancelling or destroying something on a tile.
 * OnInitDependencies resolves the command interface and the game info, and OnPush takes the
 * TileInfo from the push arguments. OnLevelLoaded finds the view, sets the fixed captions and
 * wires its buttons; OnPop unwires them before clearing all state. Subclasses fill in the main
 * caption and the resource lists through SetResources and decide what confirming does.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System;
using UnityEngine;

namespace Garrolor.Game
{
    public abstract class CancelOrDestroyDialog : GarrolorState
    {
        private GameInfo _gameInfo;
        private IGameCommands _gameCommands;
        private TileInfo _tile;
        private CancelOrDestroyDialogBehaviour _stateBehaviour;

        protected TileInfo Tile { get { return _tile; } }
        protected GameInfo GameInfo { get { return _gameInfo; } }
        protected IGameCommands GameCommnads { get { return _gameCommands; } }
        protected CancelOrDestroyDialogBehaviour StateBehaviour{ get { return _stateBehaviour; } }

        /// <summary>
        /// Adds every received resource, then every lost one, with icons looked up by type. Only
        /// then does it call UpdateSize, which sizes the dialog from the child counts these calls
        /// create.
        /// </summary>
        protected void SetResources(ResourceArray receivedResources, ResourceArray lostResources)
        {
            for (int i = 0; i < receivedResources.Count; i++ )
            {
                ResourceValue resourceValue = receivedResources[i];
                Sprite icon = GameResources.GetResourceIcon (resourceValue.Type);

                _stateBehaviour.AddReceivedResource(icon, resourceValue.Value );
            }

            for (int i = 0; i < lostResources.Count; i++)
            {
                ResourceValue resourceValue = lostResources[i];
                Sprite icon = GameResources.GetResourceIcon(resourceValue.Type);

                _stateBehaviour.AddLostResource(icon, resourceValue.Value);
            }

            _stateBehaviour.UpdateSize();
        }

        public sealed override StatePresentationModeId PresentationMode
        {
            get { return StatePresentationModeId.PopupDialog; }
        }

        /// <summary>
        /// Sealed and shared, so the building and road dialogs report the same state name.
        /// </summary>
        public sealed override String Name
        {
            get { return "CancelOrDestroyDialog"; }
        }

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            // If several TileInfo arguments are passed, the last one is kept.
            foreach (object arg in args)
            {
                if (arg is TileInfo)
                {
                    _tile = (TileInfo)arg;
                }
            }

            // Also requires _gameCommands, so OnInitDependencies must have run before OnPush.
            if (_tile == null || _gameCommands == null)
            {
                throw new Exception("TileInfo is expected as state arguments");
            }
        }

        protected override void OnPop()
        {
            base.OnPop();

            // Unsubscribes from the same view instance that OnLevelLoaded wired before the
            // references are dropped, so later clicks on that view no longer reach this state.
            _stateBehaviour.ConfirButtonClciked -= OnConfirButtonClciked;
            _stateBehaviour.CloseButtonClicked -= OnCloseButtonClicked;

            _gameInfo = null;
            _stateBehaviour = null;
            _gameCommands = null;
            _tile = null;
        }

        protected abstract void OnConfirButtonClciked();

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            _stateBehaviour = ContentManager.GetComponent<CancelOrDestroyDialogBehaviour>();
            _stateBehaviour.SetUpperCaption("destroy_building_confirm.receive".Localized());
            _stateBehaviour.SetBottomCaption("destroy_building_confirm.lost".Localized());
            _stateBehaviour.ConfirButtonClciked += OnConfirButtonClciked;
            _stateBehaviour.CloseButtonClicked += OnCloseButtonClicked;
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();

            _gameCommands = ResolveDependency<IGameCommands>();
            _gameInfo = GameInfo.Instance;
        }

        /// <summary>
        /// The default close just exits; the road dialog overrides it to reopen its parent state.
        /// </summary>
        protected virtual void OnCloseButtonClicked()
        {
            Exit ();
        }
    }
}
