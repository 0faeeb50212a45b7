/*
 * Runs the world information dialog in one of two modes chosen by the push arguments. A WorldInfo
 * is required. If a UserBankInfo is also passed, OnLevelLoaded shows the play view with the
 * player's heroes and wires its close, play, hero info and hero select events; otherwise it shows
 * the read-only WorldInfoDialogBehaviour. Update refreshes the remaining time each frame through
 * whichever view exists. Playing logs the world login, hides the view, then rebuilds the stack
 * from MainMenuState with login parameters; OnPop unsubscribes the view and clears references.
 */
using Garrolor.Game.View;
using System;
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    public class WorldInfoDialogState : GarrolorState
    {
        /// <summary>
        /// Resolved in OnInitDependencies and read when building login parameters for the chosen
        /// world.
        /// </summary>
        private IServerApi _serverApi;
        private WorldInfo _worldInfo; 
        private WorldInfoDialogBehaviour _worldInfoStateBehaviour;
        private WorldInfoSubstateBehaviour _playView;
        /// <summary>
        /// Its presence selects the play mode in OnLevelLoaded; it is not cleared in OnPop.
        /// </summary>
        private UserBankInfo _userBank;

        #region public ui interface
        /// <summary>
        /// Returns false until the play view exists, then mirrors its show-animation flag; it stays
        /// false in the read-only mode.
        /// </summary>
        public bool IsShowAnimationFinished()
        {
            return _playView != null && _playView.IsShowAnimationFinished;
        }

        #endregion
        #region state interface
        public override StatePresentationModeId PresentationMode { get { return StatePresentationModeId.Dialog; } }
        #endregion
        #region GarrolorState methods
        protected override void OnPush(params object[] args)
        {
            // The screen is logged before base.OnPush and before the arguments are checked, so it
            // is recorded even when a missing WorldInfo throws.
            _analyticsGameEvents.LogScreenToGoogleAnalytics("World_info");

            base.OnPush(args);

            foreach (object arg in args)
            {
                if (arg is WorldInfo)
                {
                    // With repeated arguments of one type, the last one wins.
                    _worldInfo = (arg as WorldInfo);
                } 
                else if (arg is UserBankInfo)
                {
                    _userBank = (arg as UserBankInfo);
                }
            }

            if (_worldInfo == null)
            {
                throw new Exception("WorldInfo are expected as state arguments");
            }
        }

        protected override void OnPop()
        {
            base.OnPop();

            _worldInfo = null;
            _worldInfoStateBehaviour = null;
            _serverApi = null;

            if (_playView != null)
            {
                _playView.Close -= OnPlayViewClose;
                _playView.PlayButtonClicked -= OnPlayButtonClicked;
                _playView.HeroInfoClicked -= OnHeroInfoClicked;
                _playView.HeroSelectClicked -= OnHeroSelectClicked;
                _playView = null;
            }
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            if (_userBank == null)
            {
                ShowWolrdInfoOnly();
            }
            else
            {
                ShowPlayNewWorld();
            }
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();

            _serverApi = ResolveDependency<IServerApi>();
        }

        private void Update()
        {
            // Recomputed every frame. The read-only view also re-applies the whole WorldInfo each
            // frame, while the play view only gets the time.
            string timeToEnd = MessageHelpers.GetLocalizedTimeToEndOfWorld(_worldInfo);
            if (_playView != null)
            {
                _playView.UpdateTimeToEnd(timeToEnd);
            }
            else if (_worldInfoStateBehaviour != null)
            {
                _worldInfoStateBehaviour.UpdateTimeToEnd(timeToEnd);
                _worldInfoStateBehaviour.UpdateInfo(_worldInfo,
                    GameResources.WorldIcons[_worldInfo.IconId%GameResources.WorldIcons.Count]);
            }
        }

        #endregion

        #region private methods
        private void ShowPlayNewWorld()
        {
            _playView = ContentManager.GetComponent<WorldInfoSubstateBehaviour>();
            // The icon index wraps with modulo, as in the other views; for example, IconId 7 with
            // 5 icons picks index 2.
            _playView.Initialize(GameResources, _worldInfo,
                GameResources.WorldIcons[_worldInfo.IconId%GameResources.WorldIcons.Count], _userBank.Heroes);

            // Only the first WorldReward entry is listed: resources first, then rating and XP when
            // positive, all shown without a "+" prefix.
            if (_worldInfo.Rewards != null && _worldInfo.Rewards.Length > 0)
            {
                WorldReward reward = _worldInfo.Rewards[0];
                RewardInfo rewards = reward.Rewards;

                for (int i = 0; i < rewards.Resources.Count; i++)
                {
                    ResourceValue resource = rewards.Resources[i];
                    _playView.AddReward(GameResources.GetResourceIcon(resource.Type), resource.Value.ToString());
                }

                if (rewards.Rating > 0)
                {
                    _playView.AddReward(GameResources.RatingIcon, rewards.Rating.ToString());
                }

                if (rewards.Xp > 0)
                {
                    _playView.AddReward(GameResources.XpIcon, rewards.Xp.ToString());
                }
            }

            // Handlers are attached here and removed in OnPop, so each push wires them once.
            _playView.Close += OnPlayViewClose;
            _playView.PlayButtonClicked += OnPlayButtonClicked;
            _playView.HeroInfoClicked += OnHeroInfoClicked;
            _playView.HeroSelectClicked += OnHeroSelectClicked;

            StartCoroutine(PlayNewWorldPushAnimation());
        }

        private void ShowWolrdInfoOnly()
        {
            _worldInfoStateBehaviour = ContentManager.GetComponent<WorldInfoDialogBehaviour>();
            _worldInfoStateBehaviour.Initialize(_worldInfo,
                GameResources.WorldIcons[_worldInfo.IconId%GameResources.WorldIcons.Count]);

            // Uses the same reward listing as the play view, sent to the read-only dialog instead.
            if (_worldInfo.Rewards != null && _worldInfo.Rewards.Length > 0)
            {
                WorldReward reward = _worldInfo.Rewards[0];
                RewardInfo rewards = reward.Rewards;

                for (int i = 0; i < rewards.Resources.Count; i++)
                {
                    ResourceValue resource = rewards.Resources[i];
                    _worldInfoStateBehaviour.AddReward(GameResources.GetResourceIcon(resource.Type),
                        resource.Value.ToString());
                }

                if (rewards.Rating > 0)
                {
                    _worldInfoStateBehaviour.AddReward(GameResources.RatingIcon, rewards.Rating.ToString());
                }

                if (rewards.Xp > 0)
                {
                    _worldInfoStateBehaviour.AddReward(GameResources.XpIcon, rewards.Xp.ToString());
                }
            }

            StartCoroutine(PlayWorldInfoOnlyPushAnimation());
        }

        #region animation coroutines

        private IEnumerator PlayWorldInfoOnlyPushAnimation()
        {
            yield return _worldInfoStateBehaviour.PlayShowAnimation();
        }

        #endregion

        #region play view events

        private void OnPlayButtonClicked(int heroId)
        {
            OnButtonClick(ButtonClickId.Default);
            StartCoroutine(PlayNewWorldAnimation(heroId));
        }

        private void OnHeroInfoClicked(int heroId)
        {
            OnButtonClick(ButtonClickId.Default);
            HeroTypeId heroType = HeroTypeId.Any;
            int level = 0;
            var stats = new BattleStats();
            // The loop scans every hero without stopping, so with repeated ids the last match
            // wins; its stats are copied by Sync into a fresh BattleStats.
            foreach (HeroInfoData hero in _userBank.Heroes)
            {
                if (hero.Id == heroId)
                {
                    heroType = hero.Type;
                    level = hero.Level.Level;
                    stats.Sync(hero.Stats);
                }
            }

            // Any doubles as the not-found marker, so an id missing from the bank throws before
            // any dialog is pushed.
            if (heroType == HeroTypeId.Any)
            {
                throw new ArgumentException("Invalid heroId");
            }

            StateManager.PushState<HeroInfoDialogState>(new HeroInfoDialogStateParams(heroType, level, stats));
        }

        private void OnPlayViewClose()
        {
            StartCoroutine(PlayNewWorldPopAnimation());
        }
        #endregion
        #region animation coroutines

        private IEnumerator PlayNewWorldPopAnimation()
        {
            // The view finishes hiding before the state exits.
            yield return _playView.Hide();

            Exit();
        }

        private IEnumerator PlayNewWorldAnimation(int heroId)
        {
            // The login event is logged before the hide animation starts.
            IGameEvents gameEvents = ResolveDependency<IGameEvents>();
            gameEvents.LoginWorld(_worldInfo.Name);

            yield return _playView.Hide();


            // Login targets the current server id, with the chosen hero as the only initial hero
            // and the world's URL as the server address.
            var loginParams = new GarrolorLoginSubstate.PushParams
            {
                ServerId = _serverApi.ServerId,
                InitialHeroes = new[] {heroId},
                ServerUrl = _worldInfo.Url
            };

            // The state stack is cleared before the main menu is pushed with the login parameters.
            StateManager.PopAll();
            StateManager.PushState<MainMenuState>(new MainMenuState.PushParams {LoginParams = loginParams});
        }

        private IEnumerator PlayNewWorldPushAnimation()
        {
            yield return _playView.Show();
        }
        #endregion

        private void OnHeroSelectClicked(int heroId)
        {
            OnButtonClick(ButtonClickId.Default);
            // Only the view's selection changes; the state stores nothing.
            _playView.SelectHero(heroId);
        }
        #endregion
    }
}
