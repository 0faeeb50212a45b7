/*
 * Base for full-screen states: it fixes the presentation mode, resolves the audio manager with the
 * other dependencies and parents the audio listener to the main camera when that camera is set up,
 * releasing it again on pop.
 */
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    public abstract class GarrolorFullscreenState : GarrolorState
    {
        #region variables

        private IUnityAudioManager _audioManager;

        #endregion variables

        #region ui screens methods

        public sealed override PrineFen.Foundation.StatePresentationModeId PresentationMode
        {
            get { return PrineFen.Foundation.StatePresentationModeId.Fullscreen; }
        }

        #endregion ui screens methods

        #region UnityAppState methods

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();

            _audioManager = ResolveDependency<IUnityAudioManager>();
        }

        protected override void OnPop()
        {
            // Detaches the listener before base.OnPop runs; this relies on OnInitDependencies
            // having set _audioManager.
            _audioManager.ListenerParentGo = null;
            _audioManager = null;

            base.OnPop();
        }

        #endregion UnityAppState methods

        #region components methods

        protected override void OnInitMainCamera(Camera mainCamera)
        {
            base.OnInitMainCamera(mainCamera);

            _audioManager.ListenerParentGo = mainCamera.gameObject;
        }

        #endregion components methods

    }
}
