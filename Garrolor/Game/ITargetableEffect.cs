/*
 * Declares an auto-battle effect that has settable start and target positions.
 */
using UnityEngine;

namespace Garrolor.Game {

    public interface ITargetableEffect : IAutoBattleEffect {

        Vector3 StartPosition { get; set; }

        Vector3 TargetPosition { get; set; }

    }

}
