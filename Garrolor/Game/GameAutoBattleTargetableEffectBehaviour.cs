/*
 * Base for battle effects that travel from a start position to a target position. PlayAnimation
 * sets the started flag, draws the first frame and waits for the configured duration. Meanwhile
 * Update adds up elapsed time and passes its fraction of the duration to the subclass's
 * UpdateMovement. Dispose clears that state and restores full sprite alpha, so a reused instance
 * begins again from zero.
 */
namespace Garrolor.Game
{
    using System.Collections;

    using UnityEngine;

    public abstract class GameAutoBattleTargetableEffectBehaviour : GameAutoBattleEffectBehaviour, ITargetableEffect
    {
        [SerializeField]
        private AnimationCurve _animationCurve;

        [SerializeField]
        private SpriteRenderer _effectSprite;

        /// <summary>
        /// The Range attribute keeps the inspector value above zero, which matters because
        /// NormalizedTime divides by it.
        /// </summary>
        [SerializeField]
        [Range(0.01f, float.MaxValue)] 
        private float _duration;

        [SerializeField]
        private Vector3 _startPosition;

        [SerializeField]
        private Vector3 _targetPosition;

        private float _timeAccumulator;
        private bool _isStarted;

        /// <summary>
        /// Receives elapsed time as a fraction of the duration, starting at 0.
        /// </summary>
        protected abstract void UpdateMovement(float time);


        protected SpriteRenderer SpriteRenderer
        {
            get { return _effectSprite; }
        }

        protected AnimationCurve AnimationCurve
        {
            get { return _animationCurve; }
        }

        protected void StartMovement()
        {
            _isStarted = true;
        }

        public override IEnumerator PlayAnimation()
        {
            _isStarted = true;

            UpdateMovement(0);
            
            yield return new WaitForSeconds(_duration);
        }
        
        public Vector3 StartPosition
        {
            get
            {
                return _startPosition;
            }
            set
            {
                _startPosition = value;
            }
        }

        public Vector3 TargetPosition
        {
            get
            {
                return _targetPosition;
            }
            set
            {
                _targetPosition = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            Color colorPrimary = _effectSprite.color;
            
            colorPrimary.a = 1;
            _isStarted = false;
            _timeAccumulator = 0;
            
            _effectSprite.color = colorPrimary;
        }

        /// <summary>
        /// Update keeps running while accumulated time is at most the duration, so the last call
        /// can pass a fraction slightly above 1, for example 0.516 s of 0.5 s gives 1.032. Time is
        /// added after the call, so the first Update after start passes 0 again.
        /// </summary>
        private void Update()
        {
            if (_isStarted && (_timeAccumulator <= _duration))
            {
                UpdateMovement(NormalizedTime);
                _timeAccumulator += Time.deltaTime;
            }
        }

        private float NormalizedTime
        {
            get
            {
                // Example: 0.25 s accumulated against a 0.5 s duration gives 0.5.
                return _timeAccumulator/_duration;
            }
        }
    }
}
