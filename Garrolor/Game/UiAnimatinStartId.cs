/*
 * Serializable option for when a UI animation begins; Imidiatly is the zero default.
 */
using System;

namespace Garrolor.Game
{
    [Serializable]
    public enum UiAnimatinStartId
    {
        Imidiatly,
        WithAnimation,
        AfterAnimation,
        Manually
    }
}
