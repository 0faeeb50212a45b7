/*
 * UnityAppState loads its scenes one after another into its content manager, running per-scene
 * hooks as each arrives. After all scenes it runs the camera and level hooks, then starts each
 * scene's behaviour. It creates child objects for its content and its substate stack only when
 * they are first used. A UnityAppSubstate has no content of its own and reads its parent state's
 * content manager, so Initialize must set the parent before that property is read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PrineFen.Foundation.Unity.Dependency;

namespace PrineFen.Foundation.Unity
{
    // A state on the root stack: loads its scenes as its content and keeps a stack of substates.
    public abstract class UnityAppState : UnityAppStateBase
    {
        #region Data

        private UnityAppStateContentManager _contentManager;
        private UnityAppSubstateManager _substateManager;
        private readonly DependencyContainer _dependencyContainer = new DependencyContainer();

        #endregion

        #region Properties

        internal override UnityAppStateContentManager ContentManagerInternal
        {
            // The "Content" child object and its manager are created on first access, and later
            // reads reuse them.
            get { return _contentManager ?? (_contentManager = new UnityAppStateContentManager(gameObject.CreateChild("Content"))); }
        }

        public IAppStateManager SubstateManager
        {
            get
            {
                if (_substateManager == null)
                {
                    _substateManager = gameObject.CreateChild("Substates").AddComponent<UnityAppSubstateManager>();
                    // The manager is initialized with this state before it is first returned.
                    _substateManager.Initialize(this);
                }
                return _substateManager;
            }
        }

        /// <summary>
        /// Each state has its own container. UnityMonoBehaviour.ResolveDependency finds it by
        /// walking up the transforms, so objects under this state see what is registered here.
        /// </summary>
        public DependencyContainer DependencyContainer { get { return _dependencyContainer; } }

        #endregion

        #region Hooks

        protected virtual string GetLevelName()
        {
            return Name;
        }

        protected virtual string[] GetSceneNames()
        {
            // By default a state loads one scene named after Name, which is the runtime type name.
            // For example, a MenuState class loads the scene "MenuState".
            return new string[] { GetLevelName() };
        }

        protected virtual void OnLevelRootLoaded(IUnityScene scene)
        {
        }

        protected virtual void OnSceneLoaded(IUnityScene scene)
        {
        }

        protected virtual void OnAddContent(GameObject go)
        {
        }

        protected virtual void OnLevelLoaded()
        {
        }

        protected virtual void OnInitMainCamera(Camera camera)
        {
        }

        public virtual Vector3 GetLevelSize()
        {
            return Vector3.zero;
        }

        #endregion

        #region Called by the state manager

        // Loads the state's scenes through the scene manager with the state as their owner.
        internal override IEnumerator LoadContentInternal()
        {
            var scenes = new List<IUnityScene>();
            foreach (string sceneName in GetSceneNames())
            {
                // Scenes load one at a time in array order, and the next load starts only after
                // this one's wait handle finishes.
                IAsyncOperation<IUnityScene> op = AppTools.SceneManager.LoadScene(sceneName, this);
                yield return op.WaitHandle;

                // A failed load is skipped: it gets no hooks and is not added to the list, and the
                // remaining scene names still load.
                if (op.IsCompletedSuccessfully)
                {
                    IUnityScene scene = op.Result;
                    ContentManagerInternal.Add(scene);
                    // The level root is the first scene that loaded successfully. If scene 0 fails
                    // and scene 1 loads, scene 1 gets OnLevelRootLoaded.
                    if (scenes.Count == 0)
                    {
                        OnLevelRootLoaded(scene);
                    }
                    OnSceneLoaded(scene);
                    foreach (GameObject go in scene.Content)
                    {
                        OnAddContent(go);
                    }
                    scenes.Add(scene);
                }
            }

            // Camera.main can be null, and then OnInitMainCamera is not called.
            if (MainCamera != null)
            {
                OnInitMainCamera(MainCamera);
            }

            OnLevelLoaded();

            // Scene behaviours are started only after every scene has loaded and OnLevelLoaded has
            // run, so OnStart can rely on the whole level being present.
            foreach (IUnityScene scene in scenes)
            {
                UnitySceneBehaviour behaviour = UnityAppScene.GetBehaviour(scene.Content);
                if (behaviour != null)
                {
                    behaviour.OnStart();
                }
            }
        }

        internal override void Pop()
        {
            base.Pop();
            // The content is removed after base.Pop has deactivated the state and run OnPop, so
            // OnPop still sees the loaded scenes and objects.
            ContentManagerInternal.RemoveAll();
        }

        internal override void DeactivateSubstates()
        {
            // Nothing happens if the state never read SubstateManager, because no manager exists
            // then.
            if (_substateManager != null)
            {
                _substateManager.DeactivateTopState();
            }
        }

        // The counterpart of DeactivateSubstates: the state activated again activates its top substate.
        internal override void ActivateSubstates()
        {
            if (_substateManager != null)
            {
                _substateManager.ActivateTopState();
            }
        }

        internal override IEnumerator PopAllSubstates()
        {
            // A state that never created substates returns null instead of an enumerator.
            return _substateManager != null ? _substateManager.PopAllEx() : null;
        }

        #endregion
    }

    // A state on a state's substate stack; it shares its parent state's content.
    public abstract class UnityAppSubstate : UnityAppStateBase
    {
        /// <summary>
        /// Set by Initialize. ContentManagerInternal dereferences it, so it must be set before the
        /// content is read.
        /// </summary>
        private UnityAppState _parentState;

        internal void Initialize(UnityAppSubstateManager stateManager, int stackIndex, UnityAppState parentState)
        {
            // The base call records the manager and stack index; the parent is stored after it.
            Initialize(stateManager, stackIndex);
            _parentState = parentState;
        }

        internal override UnityAppStateContentManager ContentManagerInternal
        {
            get { return _parentState.ContentManagerInternal; }
        }

        // The parent's content is shown or hidden by the parent's own stack, not by the substates above this one.
        internal override void SetEnabled(bool enabled)
        {
        }
    }
}
