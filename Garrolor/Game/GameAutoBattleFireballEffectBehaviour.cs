/*
 * Moves a fireball sprite from StartPosition to TargetPosition along the inherited animation
 * curve. It keeps the sprite turned toward the target and fades it out over the later part of its
 * flight.
 */
namespace Garrolor.Game
{
    using global::Garrolor.Game.Config;
    using global::Garrolor.Game.Resources;

    using PrineFen.Foundation.Unity;

    using UnityEngine;

    public class GameAutoBattleFireballEffectBehaviour : GameAutoBattleTargetableEffectBehaviour, IFireballEffect
    {
        
        protected override void UpdateMovement(float time)
        {
            // The curve output is clamped to 0..1, so a curve that overshoots cannot place the
            // fireball past either end point.
            var normalizedTime = Mathf.Clamp01(AnimationCurve.Evaluate(time));
            transform.localPosition = Vector3.Lerp(StartPosition, TargetPosition, normalizedTime);
            transform.localRotation = Quaternion.Euler(0, 0, UnitRotationHelper.LookAtOX(StartPosition, TargetPosition));

            // From a normalized time of 0.4 onward, alpha equals 1 - time, for example 0.6 at 0.4
            // and 0 at 1. Before that, alpha is left as it was.
            if (time >= 0.4f)
            {
                var color = SpriteRenderer.color;
                color.a = 1 - time;
                SpriteRenderer.color = color;
            }
        }
    }
}
