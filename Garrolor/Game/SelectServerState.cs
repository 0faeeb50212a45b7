/*
 * Server picker popup. OnInitDependencies reads the URL of each of the four servers from
 * IServerApi, and OnLevelLoaded shows them through SelectServerStateBehaviour. Each login method
 * clears the whole state stack and pushes the main menu with login required for the chosen server.
 */
namespace Garrolor.Game
{
    using PrineFen.Foundation;
    using PrineFen.Foundation.Unity;

    public class SelectServerState : GarrolorState
    {
        private string _productionServerUrl;
        private string _developmentServerUrl;
        private string _developmentServerUrlAlternative;
        private string _customServerUrl;

        public SelectServerState()
        {

        }

        public void LoginToProductionServer()
        {
            LoginToServer(ServerId.Production);
        }

        public void LoginToDevelopmentServer()
        {
            LoginToServer(ServerId.Development);
        }

		public void LoginToDevelopmentAlternative()
		{
			LoginToServer(ServerId.DevelopmentAlternative);
		}

		public void LoginToCustomServer()
        {
            LoginToServer(ServerId.Custom);
        }

        public override PrineFen.Foundation.StatePresentationModeId PresentationMode
        {
            get { return PrineFen.Foundation.StatePresentationModeId.PopupNotOverlapped; }
        }

        protected override void OnPop()
        {
            base.OnPop();

            _productionServerUrl = null;
            _developmentServerUrl = null;
            _customServerUrl = null;
            _developmentServerUrlAlternative = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            SelectServerStateBehaviour behaviour = ContentManager.GetComponent<SelectServerStateBehaviour>();
            // The argument order is production, development, development alternative, custom,
            // matching the parameters of the behaviour's Initialize.
            behaviour.Initialize(_productionServerUrl, _developmentServerUrl, _developmentServerUrlAlternative, _customServerUrl);
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();

            IServerApi serverApi = this.ResolveDependency<IServerApi>();
            _productionServerUrl = serverApi.GetServerUrl(ServerId.Production);
            _developmentServerUrl = serverApi.GetServerUrl(ServerId.Development);
            _developmentServerUrlAlternative = serverApi.GetServerUrl(ServerId.DevelopmentAlternative);
            _customServerUrl = serverApi.GetServerUrl(ServerId.Custom);
        }

        private void LoginToServer(ServerId serverId)
        {
            // PopAll runs before the push, so no earlier state, this popup included, is left
            // beneath the main menu.
            StateManager.PopAll();
            StateManager.PushState<MainMenuState>(new MainMenuState.PushParams()
            {
                IsLoginRequired = true,
                ServerId = serverId
            });
        }

    }

}
