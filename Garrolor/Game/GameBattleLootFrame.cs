/*
 * Shows a looted resource amount that drifts upward from its anchor while fading, then disposes
 * itself. Initialize sets up the base frame, fills in the value with no target and no delay, and
 * starts the fade. OnUpdate runs each frame after that, moving the frame upward until the fade
 * reports it has finished.
 */
using System;
using Garrolor.Game;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;
using Animation = PrineFen.Foundation.Unity.Animation;

namespace Garrolor.Game
{
    class GameBattleLootFrame : GameMapLootFrame
    {
        [SerializeField]
        private FadeUiAnimation _fadeAnimation;

        private Vector3 _animationOffset;

        [SerializeField]
        [Range(0f, 1f)]
        private float _animationSpeed = 0.5f;
        
        public override float Duration
        {
            get { return _animationSpeed; }
        }

        public override void Initialize(GameUiController uiManager, Transform parent, Transform anchor, Sprite resourceImage, int resourceCount)
        {
            base.Initialize(uiManager, parent, anchor, resourceImage, resourceCount);
            // Passing a zero delay and a null target makes the base class show the value right
            // away.
            Initialize(null, resourceImage, resourceCount, 0f);
            _fadeAnimation.Play();
        }

        protected override void OnUpdate()
        {
            if (_fadeAnimation.IsFinished)
            {
                Dispose();
                return;
            }

            // The offset grows every frame, so at the default 0.5 the frame rises 0.5 world units
            // per second. The anchor's position is read again each frame, so the frame follows an
            // anchor that moves.
            _animationOffset += Vector3.up * Time.deltaTime * _animationSpeed;
            SetAnchorPosition(Anchor.position + _animationOffset);
        }

        /// <summary>
        /// Left empty because OnUpdate does the positioning.
        /// </summary>
        protected override void OnUpdateFrame(Transform anchorTransform)
        {
        }
    }
}
