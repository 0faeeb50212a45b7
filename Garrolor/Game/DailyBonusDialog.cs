/*
 * Dialog state that collects the player's daily bonus from the server and then closes. OnPush
 * requires a PushParams argument. OnLevelLoaded either starts the collection, or exits at once
 * when the bonus info is missing or not available. The coroutine shows a wait box during the
 * request, applies the result to GameInfo and exits; after a failure it exits only once the error
 * box has been closed.
 */
using System;
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class DailyBonusDialog : GarrolorState
    {
        #region inner types

        public class PushParams
        {
            public readonly IDailyBonusInfo BonusInfo;
            public readonly IHudCounters HudCounters;

            public PushParams(IDailyBonusInfo bonusInfo, IHudCounters hudCounters)
            {
                BonusInfo = bonusInfo;
                HudCounters = hudCounters;
            }
        }

        #endregion inner types

        #region variables

        private IServerApi _serverApi;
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
            _serverApi = this.ResolveDependency<IServerApi>();
        }

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            foreach (var arg in args)
            {
                // Only the last PushParams among the arguments is kept, and all other arguments
                // are ignored.
                if (arg is PushParams)
                {
                    _pushParams = arg as PushParams;
                }
            }

            // A push without PushParams fails at once, so OnLevelLoaded can read _pushParams
            // without a null check.
            if (_pushParams == null)
            {
                throw new Exception("DailyBonusDialog.PushParams is expected as state argument");
            }
        }

        protected override void OnPop()
        {
            base.OnPop();
            _pushParams = null;
            _serverApi = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            if (_pushParams.BonusInfo != null && _pushParams.BonusInfo.IsAvaliable)
            {
                StartCoroutine(CollectDailyBonus());
            }
            else
            {
                Exit();
            }
        }

        #endregion GarrolorState methods

        #region methods

        private IEnumerator CollectDailyBonus()
        {
            // The wait box stays up for the whole request and is closed whatever the outcome.
            IPopupController waitBox = AppTools.WaitBox();
            var request = _serverApi.CollectDailyBonus();
            yield return request.WaitHandle;
            waitBox.Close();

            if (request.IsCompletedSuccessfully)
            {
                var gameInfo = GameInfo.Instance;
                var data = request.Result;
                if (gameInfo != null && data != null)
                {
                    // The returned user data is the player's own, so it is marked Self before it
                    // is merged into Users with the request's timestamp.
                    data.Relation = UserRelationTypeId.Self;
                    gameInfo.Users.AddOrUpdate(data, request.Timestamp);
                }

                Exit();
            }
            else
            {
                var popup = AppTools.MessageBox(request.StatusText, type: PopupMessageTypeId.Error);
                // On failure the dialog stays open until the error box is dismissed, and then
                // exits.
                popup.PopupClosed += (sender, args) => Exit();
            }
        }

        #endregion methods
    }
}
