/*
 * Shows the end-of-world reward dialog and decides what happens when the player collects. OnPush
 * requires a PushParams among the arguments. OnLevelLoaded turns its rewards into rows on
 * WorldFinishDialogBehaviour and then sets the caption. ResetWorld either rebuilds the state stack
 * from the main menu or just exits this dialog. OnPop clears both references, so OnLevelLoaded and
 * ResetWorld only work between push and pop.
 */
using System;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    public class WorldFinishDialogState : GarrolorState
    {
        #region inner types

        /// <summary>
        /// Comes in two forms: a ranked finish, whose caption formats the rank into a localized
        /// header, and a win that unlocks a hero, with an uppercased caption and an optional
        /// tutorial screen name for analytics.
        /// </summary>
        public class PushParams
        {
            public readonly string Caption;
            public readonly RewardInfo Rewards;
            //  reload game if rewards collected
            public readonly bool ReloadGameAfterRewardsCollected;
            public readonly HeroTypeId UnlockedHero;
            public readonly string TutorialAnalyticScreenName;

            /// <summary>
            /// Leaves TutorialAnalyticScreenName null and UnlockedHero as Any, so no hero row is
            /// added and ResetWorld logs no tutorial screen.
            /// </summary>
            public PushParams(int rank, RewardInfo rewards, bool reloadGameAfterRewardsCollected = true)
            {
                Caption = string.Format("world_finish.main_header".Localized(), rank); ;
                Rewards = rewards;
                ReloadGameAfterRewardsCollected = reloadGameAfterRewardsCollected;
                UnlockedHero = HeroTypeId.Any;
            }

            public PushParams(RewardInfo rewards, HeroTypeId unlockedHero, string tutorialAnalyticScreenName = "")
            {
                Rewards = rewards;
                // This form always reloads; only the ranked constructor lets the caller turn
                // reload off.
                ReloadGameAfterRewardsCollected = true;
                UnlockedHero = unlockedHero;
                Caption = "world_finish.you_win".Localized().ToUpper();
                TutorialAnalyticScreenName = tutorialAnalyticScreenName;
            }
        }

        #endregion

        private WorldFinishDialogBehaviour _behaviour;
        private PushParams _pushParams;

        #region ui interface

        public void ResetWorld()
        {
            // With reload, the whole state stack is cleared and MainMenuState is pushed fresh;
            // otherwise only this dialog exits.
            if (_pushParams.ReloadGameAfterRewardsCollected)
            {
                StateManager.PopAll();
                StateManager.PushState<MainMenuState>();
            }
            else
            {
                Exit();
            }

            if (!String.IsNullOrEmpty(_pushParams.TutorialAnalyticScreenName))
            {
                _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics(_pushParams.TutorialAnalyticScreenName);
            }
        }

        #endregion

        #region state interface

        public override StatePresentationModeId PresentationMode { get { return StatePresentationModeId.Dialog; } }

        #endregion

        #region GarrolorState methods

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            foreach (var arg in args)
            {
                // If several PushParams are passed, the last one wins.
                if (arg is PushParams)
                {
                    _pushParams = arg as PushParams;
                }
            }

            if (_pushParams == null)
            {
                throw new Exception("WorldFinishDialogState.PushParams is expected as state argument");
            }
        }

        protected override void OnPop()
        {
            base.OnPop();

            _behaviour = null;
            _pushParams = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            _behaviour = ContentManager.GetComponent<WorldFinishDialogBehaviour>();

            // Rows are added in a fixed order: every resource, then rating, then XP, then the
            // unlocked hero. Rating and XP appear only when positive and get a "+" prefix (for
            // example, Xp 250 shows "+250"), while resource amounts are shown bare.
            ResourceArray resources = _pushParams.Rewards.Resources;
            for (int i = 0; i < resources.Count; i++)
            {
                ResourceValue resource = resources[i];
                _behaviour.AddReward(GameResources.GetResourceIcon(resource.Type), resource.Value.ToString(), false);
            }

            if (_pushParams.Rewards.Rating > 0)
            {
                _behaviour.AddReward(GameResources.RatingIcon, string.Format("+{0}", _pushParams.Rewards.Rating), false);
            }

            if (_pushParams.Rewards.Xp > 0)
            {
                _behaviour.AddReward(GameResources.XpIcon, string.Format("+{0}", _pushParams.Rewards.Xp), false);
            }

            // Any and None both mean no hero was unlocked. The hero row is the only one added with
            // the last argument true.
            if (_pushParams.UnlockedHero != HeroTypeId.Any && _pushParams.UnlockedHero != HeroTypeId.None)
            {
                _behaviour.AddReward(GameResources.GetHeroIcon(_pushParams.UnlockedHero),
                    MessageHelpers.GetHeroLocalizedDescription(_pushParams.UnlockedHero).Name, true);
            }

            // The caption is applied after all reward rows are in place.
            _behaviour.Initialize(_pushParams.Caption);
        }
        #endregion
    }
}
