/*
 * Hero dialog view, which uses the shared info-dialog behaviour as it is.
 */
using UnityEngine;

namespace Garrolor.Game
{
    public class HeroInfoDialogStateBehaviour : InfoDialogStateBehaviour<HeroInfoDialogState>
    {

    } 
}
