/*
 * Handles the no-selection state. Tapping a group selects it, entering hero placement during realm
 * selection and the normal selected state otherwise. Activation clears the map selection and hides
 * the unit UI.
 */
namespace Garrolor.Game
{
    using PrineFen.Foundation;

    internal class UnitControllerState_Default : UnitControllerState
    {
        public UnitControllerState_Default(IFsmStateSwitcher parentFsm, GameInfo gameInfo, UnitControllerData data) : base(parentFsm, gameInfo, data)
        {
        }

        public override void UnitGroupTapped(UnitGroup group)
        {
            // The view is fetched before the switch, and the selection id is set only for groups
            // that have a map view.
            var view = _viewManager.GetView(group.Id);
            
            if (_gameInfo.Player.State == UserStateId.RealmSelection) {
                _fsm.SetState<UnitControllerState_UnitSelectedRealmSelected>(group);
            } else {
                _fsm.SetState<UnitControllerState_UnitSelectedDefault>(group);
            }
            
            if (view != null) {
                _viewManager.SelectedGroupId = group.Id;
            }
        }

        public override void OnActivate(object[] args)
        {
            base.OnActivate(args);
            
            _data.UnitViewManager.SelectedGroupId = 0;
            _data.UiManager.Visible = false;
        }
    }
}
