/*
 * Exercises the app state manager's stack: the order of lifecycle hooks and events through push,
 * pop and set; a state's scene being loaded as its content and unloaded when the state is popped;
 * and a message box popup reporting the command it was closed with. The TestState subclasses write
 * to the shared static Log, and the ordering test clears it right after startup and compares the
 * full sequence. Each test starts from an empty stack and advances frames until the expected state
 * is active.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine.SceneManagement;
using Xunit;

namespace Garrolor.Tests.Framework
{
    public class StateManagerTests
    {
        /// <summary>
        /// Static, so the states created by the manager can write to it without holding a reference
        /// to the test; the ordering test clears it before pushing anything.
        /// </summary>
        internal static readonly List<string> Log = new List<string>();

        /// <summary>
        /// Every hook records "Name.Hook"; OnActivate appends "First" on a state's first
        /// activation, which lets the expected log tell a new state apart from a resumed one.
        /// </summary>
        public class TestState : UnityAppState
        {
            protected override void OnPush(object[] args) { Log.Add(Name + ".Push"); }
            protected override void OnActivate(bool firstActivate) { Log.Add(Name + ".Activate" + (firstActivate ? "First" : "")); }
            protected override void OnDeactivate() { Log.Add(Name + ".Deactivate"); }
            protected override void OnPop() { Log.Add(Name + ".Pop"); }
            protected override void OnLevelLoaded() { Log.Add(Name + ".Loaded"); }
        }

        public class MenuState : TestState { }

        public class DialogState : TestState
        {
            /// <summary>
            /// Shown as a popup on top of the menu; the expected log shows MenuState deactivated,
            /// though not popped, while it is open.
            /// </summary>
            public override StatePresentationModeId PresentationMode { get { return StatePresentationModeId.Popup; } }
        }

        public class MapState : TestState
        {
            protected override void OnPush(object[] args)
            {
                base.OnPush(args);
                // Registered during push, so that the scene test can later resolve it through the
                // state's scene behaviour.
                DependencyContainer.Register<IFormatProvider>(CultureInfo.InvariantCulture);
            }
        }

        [Fact]
        public void PushSetAndPopRunTheStatesInOrder()
        {
            IAppStateManager manager = TestApp.StartWithEmptyStack().StateManager;
            Log.Clear();
            manager.StatePushed += (s, e) => Log.Add("Pushed " + e.State.Name + " " + e.OpType);
            manager.StatePopped += (s, e) => Log.Add("Popped " + e.State.Name + " " + e.OpType);

            manager.PushState<MenuState>();
            // The wait covers both type and IsActive, because in the expected log activation comes
            // only after the state's scene reports Loaded.
            TestApp.RunUntil(() => manager.ActiveState is MenuState && manager.ActiveState.IsActive);
            manager.PushState<DialogState>();
            TestApp.RunUntil(() => manager.ActiveState is DialogState && manager.ActiveState.IsActive);
            // Exiting the dialog pops it, and MenuState then activates again without "First".
            manager.ActiveState.Exit();
            TestApp.RunUntil(() => manager.ActiveState is MenuState && manager.ActiveState.IsActive);
            manager.SetState<MapState>();
            TestApp.RunUntil(() => manager.ActiveState is MapState && manager.ActiveState.IsActive);

            // With Set the order differs from Push: MapState is pushed and loaded first, MenuState
            // is popped next, and MapState activates last; the StatePushed and StatePopped events
            // report Push, Pop or Set as OpType.
            Assert.Equal(new[]
            {
                "MenuState.Push", "Pushed MenuState Push", "MenuState.Loaded", "MenuState.ActivateFirst",
                "MenuState.Deactivate", "DialogState.Push", "Pushed DialogState Push", "DialogState.Loaded", "DialogState.ActivateFirst",
                "DialogState.Deactivate", "DialogState.Pop", "Popped DialogState Pop", "MenuState.Activate",
                "MenuState.Deactivate", "MapState.Push", "Pushed MapState Set", "MapState.Loaded",
                "MenuState.Pop", "Popped MenuState Set", "MapState.ActivateFirst",
            }, Log);
        }

        [Fact]
        public void AStateLoadsItsSceneAsItsContentAndUnloadsItOnPop()
        {
            IAppStateManager manager = TestApp.StartWithEmptyStack().StateManager;
            manager.PushState<MapState>();
            TestApp.RunUntil(() => manager.ActiveState is MapState && manager.ActiveState.IsActive);

            var state = (MapState)manager.ActiveState;
            // Exactly one scene is expected, named after the state class and owned by the state
            // itself.
            IUnityScene scene = Assert.Single(state.ContentManager.Scenes);
            Assert.Equal("MapState", scene.Name);
            Assert.Same(state, scene.Owner);
            // the scene's behaviour resolves what its owner state registered
            var behaviour = state.ContentManager.GetComponent<UnitySceneBehaviour>();
            Assert.Same(CultureInfo.InvariantCulture, behaviour.ResolveDependency<IFormatProvider>());

            manager.PopAll();
            TestApp.RunUntil(() => manager.ActiveState == null);
            // The scene is checked only after one further 0.05 s run beyond the point where the
            // stack becomes empty.
            UnityEngine.UnityPlayer.Run(0.05);
            Assert.False(SceneManager.GetSceneByName("MapState").isLoaded);
        }

        [Fact]
        public void AMessageBoxReportsTheCommandItWasClosedWith()
        {
            IUnityAppServices services = TestApp.StartWithEmptyStack();
            var appServices = (UnityAppServices)services;
            // The message box type is set to the plain UnityPopupState, so the test can close it
            // directly through Exit with a command.
            appServices.MessageBoxType = typeof(UnityPopupState);

            IPopupController box = services.MessageBox("buttons.ok", "title");
            // The wait handle is taken straight away, before the popup becomes the active state,
            // and is read after the box has closed.
            IPopupWaitHandle wait = box.WaitOp;
            TestApp.RunUntil(() => services.StateManager.ActiveState is UnityPopupState);
            ((UnityPopupState)services.StateManager.ActiveState).Exit(PopupCommandId.Yes);
            TestApp.RunUntil(() => wait.IsCompleted);

            Assert.Equal(PopupCommandId.Yes, wait.Result);
            // Closing the box leaves the stack empty again, since nothing else had been pushed.
            Assert.Null(services.StateManager.ActiveState);
        }
    }
}
