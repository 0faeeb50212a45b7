/*
 * View for the server picker: shows the four server URLs in text fields and forwards each button
 * click to the matching login method of SelectServerState, which performs the switch.
 */
namespace Garrolor.Game
{
    using UnityEngine;
    using UnityEngine.UI;

    public class SelectServerStateBehaviour : GarrolorBehaviour<SelectServerState>
    {
        [SerializeField] private Text _productionServerUrl;
        [SerializeField] private Text _developmentServerUrl;
		[SerializeField] private Text _developmentServerUrlAlternative;
        [SerializeField] private Text _customServerUrl;

        /// <summary>
        /// The URLs are only displayed; the login methods pass a server id and do not read these
        /// fields.
        /// </summary>
        public void Initialize(string productionServerUrl, string developmentServerUrl,  string developmentServerUrlAlternative, string customServerUrl)
        {
            _productionServerUrl.text = productionServerUrl;
            _developmentServerUrl.text = developmentServerUrl;
            _customServerUrl.text = customServerUrl;
			_developmentServerUrlAlternative.text = developmentServerUrlAlternative;
		}

        public void OnProductionButtonClicked()
        {
            ParentState.LoginToProductionServer();
        }

        public void OnDevelopmentButtonClicked()
        {
            ParentState.LoginToDevelopmentServer();
        }

		public void OnDevelopmentAlternativeButtonClicked()
		{
			ParentState.LoginToDevelopmentAlternative();
		}

		public void OnCustomButtonClicked()
        {
            ParentState.LoginToCustomServer();
        }

    }

}
