/*
 * Builds the application's services once at startup and releases them when the root object is
 * destroyed. Awake adds the framework services to this persistent object through CreateService,
 * and registers with UnityUtility the ones made another way. It then creates the game services in
 * an order that makes the cryptographic service before the server API that receives it. Start
 * pushes the first state, and OnDestroy removes the trace hook and clears the registered services.
 */
using System.Diagnostics;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    // The behaviour the Unity player creates first: creates and registers the application services.
    public class AppRoot : MonoBehaviour
    {
        private static bool _reloadOnPauseLocked;
        /// <summary>
        /// Kept so that OnDestroy can remove from the process-wide Trace.Listeners the same
        /// listener that Awake added.
        /// </summary>
        private UnityTraceListener _traceListener;

        // While locked (login, purchases), a return from pause does not reload the application.
        public static void LockReloadOnPause(bool locked)
        {
            _reloadOnPauseLocked = locked;
        }

        private void Awake()
        {
            // Keeps this object, and every service component added to it, alive across scene
            // loads.
            DontDestroyOnLoad(gameObject);

            // The services container is added and registered first, because the steps below fill
            // in its properties.
            var services = gameObject.AddComponent<UnityAppServices>();
            UnityUtility.RegisterService(services);

            services.Console = CreateService<UnityConsole>();
            // The console has to exist before this listener, which is built around it; Trace
            // output written after the next line reaches the listener.
            _traceListener = new UnityTraceListener(services.Console);
            Trace.Listeners.Add(_traceListener);

            services.UserSettings = CreateService<UnityUserSettings>();
            // The file system is a plain object rooted at the streaming assets folder, so it is
            // registered by hand rather than through CreateService.
            services.FileSystem = new UnityFileSystem(Application.streamingAssetsPath);
            UnityUtility.RegisterService(services.FileSystem);
            services.ThreadManager = CreateService<UnityThreadManager>();
            services.InputManager = CreateService<UnityInputManager>();
            services.LocalizationManager = CreateService<UnityLocalizationManager>();
            services.AudioManager = CreateService<UnityAudioManager>();
            services.ResourceManager = CreateService<UnityResourceManager>();
            services.SceneManager = CreateService<UnityAppSceneManager>();

            // The state manager lives on its own child object named StateManager, and it is
            // registered and logged by hand.
            var stateManager = gameObject.CreateChild("StateManager").AddComponent<UnityAppStateManager>();
            UnityUtility.RegisterService(stateManager);
            services.StateManager = stateManager;
            services.Console.Log("Service created: {0}", stateManager.Name);

            // the game services
            CreateService<GoogleAnalyticsGameEvents>();
            Created(GameLogicRoot.InitializeGameSettings(gameObject));
            // Created and registered before InitializeServerApi, which receives it together with
            // the device's unique id.
            var cryptographicService = new CryptographicService();
            UnityUtility.RegisterService(cryptographicService);
            Created(ServerApiRoot.InitializeServerApi(gameObject, DeviceInfoProvider.DeviceUniqueId, cryptographicService));
            Created(GameLogicRoot.InitializeGameCommands(gameObject));
            CreateService<GameResources>();
            CreateService<AudioService>();
            CreateService<GameHintService>();
            CreateService<GameNotificationService>();
            CreateService<PurchaseManager>();
            CreateService<PushNotificationServiceManager>();
            CreateService<FacebookController>();
            CreateService<AdsManager>();
            CreateService<DebugStatistics>();

            // the framework's popups: one state shows message, confirmation and wait boxes
            services.MessageBoxType = typeof(MessageBoxState);
            services.ConfirmationBoxType = typeof(MessageBoxState);
            services.WaitBoxType = typeof(MessageBoxState);
        }

        // The first state: the main menu, which logs in.
        private void Start()
        {
            UnityUtility.ResolveService<IAppStateManager>().PushState<MainMenuState>(new MainMenuState.PushParams { IsLoginRequired = true });
        }

        private static void Created(IServiceManager service)
        {
            UnityUtility.ResolveService<IConsole>().Log("Service created: {0}", service.Name);
        }

        private T CreateService<T>() where T : UnityServiceManager
        {
            T service = UnityUtility.CreateServiceManager<T>(gameObject, true);
            Created(service);
            return service;
        }

        private void OnDestroy()
        {
            Trace.Listeners.Remove(_traceListener);
            UnityUtility.ClearServices();
        }
    }
}
