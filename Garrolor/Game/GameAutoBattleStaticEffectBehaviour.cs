/*
 * Plays a battle effect that stays in place: it enables the Animator and then waits for the length
 * of the current state on layer 0.
 */
namespace Garrolor.Game
{
    using System.Collections;

    using UnityEngine;

    public class GameAutoBattleStaticEffectBehaviour : GameAutoBattleEffectBehaviour
    {
        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private SpriteRenderer _effectSprite;

        protected SpriteRenderer EffectSprite
        {
            get { return _effectSprite; }
        }

        public override IEnumerator PlayAnimation()
        {
            _animator.enabled = true;

            // The length is read right after enabling, so it is whatever state layer 0 reports at
            // that moment.
            float time = _animator.GetCurrentAnimatorStateInfo(0).length;

            yield return new WaitForSeconds(time);
        }
    }
}
