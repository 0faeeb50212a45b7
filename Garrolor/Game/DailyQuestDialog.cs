/*
 * A dialog state that shows the daily quests and collects their rewards. OnPush takes a PushParams
 * from its arguments. OnLevelLoaded finds the view in the loaded content, fills it from the quest
 * collection and subscribes to its two reward buttons. OnPop unsubscribes and drops every
 * reference. A click starts a server command through the game commands, together with a coroutine
 * that holds a wait box until the command ends. The coroutine then plays the loot animation with
 * the HUD counters and redraws the list.
 */
using System;
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class DailyQuestDialog : GarrolorState
    {
        #region inner types

        /// <summary>
        /// Arguments of the push: the quests to show and the HUD counters handed to the loot
        /// animation.
        /// </summary>
        public class PushParams
        {
            public readonly IDailyQuestCollection DailyQuests;
            public readonly IHudCounters HudCounters;

            public PushParams(IDailyQuestCollection dailyQuests, IHudCounters hudCounters)
            {
                DailyQuests = dailyQuests;
                HudCounters = hudCounters;
            }
        }

        #endregion inner types

        #region variables

        private IGameCommands _gameCommands;
        private DailyQuestDialogBehaviour _stateBehaviour;
        private PushParams _pushParams;

        #endregion variables

        #region state interface

        public override StatePresentationModeId PresentationMode
        {
            get { return StatePresentationModeId.Dialog; }
        }

        #endregion state interface

        #region GarrolorState methods

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
            _gameCommands = this.ResolveDependency<IGameCommands>();
        }

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            // Arguments may come in any order; when several PushParams are passed, the last one
            // wins.
            foreach (var arg in args)
            {
                if (arg is PushParams)
                {
                    _pushParams = arg as PushParams;
                }
            }

            // Without parameters the dialog has nothing to show, so the push fails at once.
            if (_pushParams == null)
            {
                throw new Exception("DailyQuestDialog.PushParams is expected as state argument");
            }
        }

        protected override void OnPop()
        {
            base.OnPop();

            // Unsubscribing stops the view's buttons from reaching this state after it is popped.
            if (_stateBehaviour != null)
            {
                _stateBehaviour.TakeRewardForQuestClicked -= OnTakeRewardForQuestClicked;
                _stateBehaviour.TakeRewardForAllQuestsClicked -= OnTakeRewardForAllQuestsClicked;
            }

            _stateBehaviour = null;
            _pushParams = null;
            _gameCommands = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            // Reads _pushParams, so OnPush must have run first.
            _stateBehaviour = ContentManager.GetComponent<DailyQuestDialogBehaviour>();
            _stateBehaviour.UpdateView(_pushParams.DailyQuests, GameResources);
            _stateBehaviour.TakeRewardForQuestClicked += OnTakeRewardForQuestClicked;
            _stateBehaviour.TakeRewardForAllQuestsClicked += OnTakeRewardForAllQuestsClicked;
        }

        #endregion GarrolorState methods

        #region events handlers

        private void OnTakeRewardForQuestClicked(object sender, DataEventArgs<IDailyQuestInstance> e)
        {
            StartCoroutine(CollectReward(_gameCommands.DailyQuests.CollectDailyQuestReward(e.Value)));
        }

        private void OnTakeRewardForAllQuestsClicked(object sender, EventArgs e)
        {
            StartCoroutine(CollectReward(_gameCommands.DailyQuests.CollectDailyQuestGlobalReward()));
        }

        #endregion events handlers

        #region methods

        private IEnumerator CollectReward(IAsyncWaitHandle request)
        {
            IPopupController waitBox = AppTools.WaitBox();
            yield return request.WaitHandle;
            waitBox.Close();

            // If the dialog was popped during the wait, OnPop has cleared the view and the
            // parameters, and the update is skipped.
            if (_stateBehaviour != null)
            {
                _stateBehaviour.PlayLootAnimation(_pushParams.HudCounters);
                _stateBehaviour.UpdateView(_pushParams.DailyQuests, GameResources);
            }
        }

        #endregion methods
    }
}
