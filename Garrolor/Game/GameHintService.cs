/*
 * Loads the "GameHints" scene on request, finds the arrow, character, tap-waiter and mask
 * components inside it, and exposes them with a child GameObject that serves as a root for
 * tutorial scenario objects. Load runs the LoadScene coroutine on this behaviour and returns a
 * wait handle for it. The component properties stay null until that coroutine succeeds. Dispose
 * hides each found component, unloads the scene and drops all references, so a later Load loads
 * the scene again.
 */
using System;
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    public class GameHintService : UnityServiceManager, IDisposable, IGameHintService
    {
        private IUnityScene _scene;

        private HintArrow _arrow;
        private HintCharacter _character;
        private TapWaiter _tapWaiter;
        private HintMask _hintMask;
        private GameObject _tutorialScenarioRoot;

        public override string Name
        {
            get { return "GameHints"; }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
        }

        public IHintArrow Arrow { get { return _arrow; } }

        public ICharacterHint CharacterHint { get { return _character; } }

        public ITapWaiter TapWaiter { get { return _tapWaiter; } }
        public IHintMask Mask { get { return _hintMask;} }

        public GameObject ScenarioRoot { get { return _tutorialScenarioRoot; } }

        /// <summary>
        /// Callers should wait on the returned handle before reading Arrow, CharacterHint,
        /// TapWaiter, Mask or ScenarioRoot.
        /// </summary>
        public IAsyncWaitHandle Load()
        {
            return UnityUtility.CreateWaitObject(this, StartCoroutine(LoadScene()));
        }

        public void Dispose()
        {
            if (_arrow != null)
            {
                _arrow.Hide();
                _arrow = null;
            }
            if (_character != null)
            {
                _character.Hide();
                _character = null;
            }
            if (_tapWaiter != null)
            {
                _tapWaiter.Hide();
                _tapWaiter = null;
            }
            if (_hintMask != null)
            {
                _hintMask.Hide();
                _hintMask = null;
            }

            // The components are hidden first because they were found inside this scene.
            if (_scene != null)
            {
                _scene.Unload();
                _scene = null;
            }

            _tutorialScenarioRoot = null;
        }

        /// <summary>
        /// Loads only when no scene is held; a second Load while loaded just waits one frame. If
        /// loading fails, the fields stay null, only an error is logged, and the coroutine still
        /// ends normally.
        /// </summary>
        private IEnumerator LoadScene()
        {
            if (_scene == null)
            {
                var loadSceneOp = AppTools.SceneManager.LoadScene(Name);
                yield return loadSceneOp.WaitHandle;

                if (loadSceneOp.IsCompletedSuccessfully)
                {
                    _scene = loadSceneOp.Result;

                    _arrow = _scene.GetComponentRecursive<HintArrow>();
                    _character = _scene.GetComponentRecursive<HintCharacter>();
                    _tapWaiter = _scene.GetComponentRecursive<TapWaiter>();
                    _hintMask = _scene.GetComponentRecursive<HintMask>();
                    // The root is a child of this service's own GameObject, not of the loaded
                    // scene.
                    _tutorialScenarioRoot = gameObject.CreateChild("TutrialScenarioRoot");
                }
                else
                {
                    Debug.LogError(string.Format("Cannot load {0} scene", Name));
                }
            }
            else
            {
                yield return null;
            }
        }
    }
}
