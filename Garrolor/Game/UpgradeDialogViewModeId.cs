/*
 * Upgrade dialog modes: info only, or upgrade.
 */
using PrineFen.Foundation.Unity;
using PrineFen.Foundation;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public enum UpgradeDialogViewModeId
    {
        Info,
        Upgrade
    }
}
