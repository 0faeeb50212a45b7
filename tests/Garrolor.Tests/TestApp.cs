using System;
using System.IO;
using System.Reflection;
using Garrolor.Game;
using PrineFen.Foundation.Unity;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garrolor.Tests
{
    // Starts the program as the start example does: a fresh player, then the GameObject with AppRoot.
    internal static class TestApp
    {
        // serverUrl: the user settings that point the client at a server of the user's choice.
        public static IUnityAppServices Start(string dataPath = null, string serverUrl = null)
        {
            // Reset comes first, so everything below applies to a fresh player and not one still
            // holding the previous test's objects.
            UnityPlayer.Reset();
            // a fresh program, as a new process: the states' static cache of the resources service refers to this run's
            typeof(GarrolorState).GetField("_gameResources", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Each call gets its own empty directory unless given one. A test that needs an
            // earlier run's saved data passes that run's path.
            Application.persistentDataPath = dataPath ?? NewDataPath();
            // no test reaches the game's own servers: without a server, the login goes to a closed port on this machine
            PlayerPrefs.SetString("ServerApi.ServerId", "Custom");
            PlayerPrefs.SetString("ServerApi.ServerUrl", serverUrl ?? "http://127.0.0.1:1/api");
            // The data path and server settings are set before AppRoot is created, so its start
            // already sees them.
            new GameObject("AppRoot").AddComponent<AppRoot>();
            // A few frames run so the component's start has happened before the services are
            // resolved.
            UnityPlayer.Run(0.05);
            return UnityUtility.ResolveService<IUnityAppServices>();
        }

        /// <summary>
        /// One server is shared by every call in the test run. The assembly's disabled
        /// parallelization keeps two tests from using it at once.
        /// </summary>
        private static GameServer.GameServerHost _server;

        // The start, logged into the stand-in's world, with all its states popped: for tests of the framework's own
        // states (a login left failing would keep pushing its message box).
        public static IUnityAppServices StartWithEmptyStack()
        {
            _server = _server ?? Server.TestServer.Start();
            IUnityAppServices services = Start(serverUrl: _server.MainUrl);
            // The wait checks IsActive as well as the type, so the pop comes only after the map
            // state has finished becoming active.
            RunUntil(() => services.StateManager.ActiveState is GameMapState && services.StateManager.ActiveState.IsActive, 20);
            services.StateManager.PopAll();
            RunUntil(() => services.StateManager.ActiveState == null);
            return services;
        }

        public static string NewDataPath()
        {
            // A new GUID per call, so no two tests share saved data. The directories are not
            // removed here.
            string path = Path.Combine(Path.GetTempPath(), "garrolor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        // Runs frames until the condition holds; fails after the timeout.
        public static void RunUntil(Func<bool> condition, double timeoutSeconds = 5)
        {
            // Run can return at the timeout without the condition holding, so it is checked again.
            UnityPlayer.Run(timeoutSeconds, condition);
            Assert.True(condition(), "condition not met in time");
        }
    }
}
