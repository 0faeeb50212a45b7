/*
 * States of the user image picker: Undefined, Avatars or Coats. None is an alias of Undefined, the
 * zero default.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Garrolor.Game
{
    public enum SelectUserImageStateId
    {
        Undefined,
        Avatars,
        Coats,

        // Other versions' names.
        None = Undefined
    }
}
