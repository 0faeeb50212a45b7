/*
 * Puts localized texts into the maintenance screen's two text fields once, in Awake.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class GarrolorMaintenanceBehaviour : GarrolorSubstateBehaviour
    {
        [SerializeField]
        private Text _maintenanceMessage;

        [SerializeField]
        private Text _bottomMessage;

        private void Awake ()
        {
            _maintenanceMessage.text = UnityExtensions.Localized("main_menu.maintenance.maintenance_message");
            _bottomMessage.text = UnityExtensions.Localized("main_menu.maintenance.making_game_better");
        }
    }
}
