using UnityEngine;

namespace Garrolor.Game
{
    /// <summary>
    /// Base of the UI animations: changes its values from the start to the end over Duration, frame by frame.
    /// Plays when Play() is called, or by itself as its start mode says (on enable, with or after another animation).
    /// </summary>
    public abstract class UiAnimation : MonoBehaviour
    {
        [SerializeField]
        private float _duration = 0.3f;

        [SerializeField]
        private UiAnimatinStartId _startId = UiAnimatinStartId.Manually;

        [SerializeField]
        [Tooltip("The animation that WithAnimation and AfterAnimation start modes follow")]
        private UiAnimation _previousAnimation;

        [SerializeField]
        private bool _isLooped;

        [SerializeField]
        [Tooltip("A looped animation goes back and forth")]
        private bool _isPingPong;

        private float _time;
        private bool _isStarted;
        private bool _isFinished;
        private bool _isReversed;

        /// <summary>Seconds from the start to the end.</summary>
        public float Duration
        {
            get { return _duration; }
            protected set { _duration = value; }
        }

        /// <summary>True while the animation plays.</summary>
        public bool IsStarted
        {
            get { return _isStarted; }
        }

        /// <summary>True once the animation has played to its end (a looped one never ends).</summary>
        public bool IsFinished
        {
            get { return _isFinished; }
        }

        /// <summary>
        /// Calling this while playing restarts from the start, running forward. Animate(0) applies
        /// the start values in the same frame.
        /// </summary>
        public void Play()
        {
            _time = 0f;
            _isReversed = false;
            _isStarted = true;
            _isFinished = false;
            OnPlay();
            Animate(0f);
        }

        /// <summary>Stops the animation where it is.</summary>
        public void Stop()
        {
            _isStarted = false;
        }

        /// <summary>Stops the animation and puts its values back to the start.</summary>
        public void ResetToStartPosition()
        {
            Stop();
            _isFinished = false;
            Animate(0f);
        }

        /// <summary>Called when the animation starts, before its first frame.</summary>
        protected virtual void OnPlay()
        {
        }

        /// <summary>Applies the values at the given progress, 0 (start) to 1 (end).</summary>
        protected abstract void Animate(float progress);

        private void OnEnable()
        {
            if (_startId == UiAnimatinStartId.Imidiatly)
            {
                Play();
            }
        }

        private void Update()
        {
            if (!_isStarted)
            {
                // Finished animations are skipped, so an AfterAnimation one plays once until
                // ResetToStartPosition clears the flag.
                if (!_isFinished && _previousAnimation != null &&
                    ((_startId == UiAnimatinStartId.WithAnimation && _previousAnimation.IsStarted) ||
                     (_startId == UiAnimatinStartId.AfterAnimation && _previousAnimation.IsFinished)))
                {
                    Play();
                }
                return;
            }

            _time += Time.deltaTime;
            // With a duration of 0.3 and 0.15 seconds elapsed, progress is 0.5. A zero or negative
            // duration jumps straight to the end.
            float progress = _duration > 0f ? Mathf.Clamp01(_time / _duration) : 1f;
            Animate(_isReversed ? 1f - progress : progress);

            if (progress >= 1f)
            {
                if (_isLooped)
                {
                    // The time restarts at zero, so the time beyond the end is dropped. Ping-pong
                    // flips the direction on each pass.
                    _time = 0f;
                    if (_isPingPong)
                    {
                        _isReversed = !_isReversed;
                    }
                }
                else
                {
                    _isStarted = false;
                    _isFinished = true;
                }
            }
        }
    }
}
