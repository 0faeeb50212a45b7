/*
 * Maintenance substate that pairs the base substate logic with GarrolorMaintenanceBehaviour and
 * adds nothing of its own.
 */
using PrineFen.Foundation;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class GarrolorMaintenanceSubstate : GarrolorSubstate<GarrolorMaintenanceBehaviour>
    {
        public GarrolorMaintenanceSubstate() : base()
        {
        }
    }
}
