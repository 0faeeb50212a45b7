// Plain stand-in for the game's advertising service (rewarded ads in the store), not an ads SDK: the game's
// IAdsManager had no implementation. No ad network is reached from here: no ad is ever ready, and Show reports
// Fail. Compiled into the game's assembly (Garrolor/Garrolor.csproj) because it implements the game's own interface.
using System;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    internal class AdsManager : UnityServiceManager, IAdsManager
    {
        private const string NoAds = "No advertisement is available";

        private IConsole _console;

        public event EventHandler Success;
        public event EventHandler<DataEventArgs<string>> Fail;

        protected override void OnInitialize()
        {
            base.OnInitialize();
            _console = ResolveDependency<IConsole>();
        }

        public override string Name
        {
            get { return "Ads"; }
        }

        public bool IsReady
        {
            get { return false; }
        }

        public void Show(string productId)
        {
            _console.LogWarning(this, "Show {0}: {1}", productId, NoAds);
            if (Fail != null)
            {
                Fail(this, new DataEventArgs<string>(NoAds));
            }
        }
    }
}
