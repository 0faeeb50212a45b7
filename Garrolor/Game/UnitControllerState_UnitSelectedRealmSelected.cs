/*
 * Handles hero placement while the player chooses a realm. The unit UI stays hidden, tile taps
 * move the hero instantly when the rules allow, and creating the realm ends the selection.
 */
namespace Garrolor.Game
{
    using PrineFen.Foundation;

    internal class UnitControllerState_UnitSelectedRealmSelected : UnitControllerState_UnitSelectBase
    {
        public UnitControllerState_UnitSelectedRealmSelected(IFsmStateSwitcher parentFsm, GameInfo gameInfo, UnitControllerData data) 
            : base(parentFsm, gameInfo, data)
        {
        }
        
        public override void OnActivate(object[] args)
        {
            base.OnActivate(args);
            
            _data.UiManager.Visible = false;
        }
        
        
        public override void TileTapped(TileId tileId)
        {
            base.TileTapped(tileId);
            
            if (IsActive && MoveImmediately(_selectedGroup, tileId))
            {
                _viewManager.UpdateView();
            }
        }

        public override IAsyncWaitHandle CreateRealm()
        {
            // The command is issued before deselecting, since deactivation clears the selected
            // group.
            var asyncOp = CreateRealm(_selectedGroup);
            Deselect();
            return asyncOp;
        }
    }
}
