/*
 * Controller for the world list: on push it reads optional arguments, loads the worlds and the
 * user's bank from the server, and fills the view with the worlds the player may enter. Picking a
 * world can report that it has ended, or ask to play and then go to the login substate for worlds
 * that are neither Arena nor Release. Otherwise it pushes WorldInfoDialogState with the world and
 * the bank. Closing returns to the start substate with the stored game resources.
 */
using System;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using System.Collections;
using static Garrolor.Game.ServerApiData;

namespace Garrolor.Game
{
    public class GarrolorWorldSelectionSubstate : GarrolorSubstate<GarrolorWorldSelectionBehaviour>
    {
        IServerApi _serverApi;
        IGameSettings _gameSettings;
        IGameResources _gameResources;
        UserBankInfo _userBank;
        WorldInfo[] _worldInfos;

        protected override void OnClose()
        {
            StateManager.SetState<GarrolorStartSubstate>(_gameResources);
        }

        protected override void OnPush(params object[] args)
        {
            _analyticsGameEvents.LogScreenToGoogleAnalytics("Choose_worlds");
            base.OnPush(args);

            OnButtonClick(ButtonClickId.WindowOpen);

            // Arguments are matched by type. A bool decides whether the list is reloaded (default
            // true), while a UserBankInfo and an IGameResources are stored. If a type appears
            // twice the later one wins, and other arguments are ignored. Passing false keeps
            // whatever the view already shows.
            bool resetWorldList = true;
            SubstateBehaviour.WorldSelected += OnWorldSelected;
            foreach (var arg in args)
            {
                if(arg is bool)
                {
                   resetWorldList = Convert.ToBoolean(arg);
                }
                else
                if(arg is UserBankInfo)
                {
                    _userBank = arg as UserBankInfo;
                }
                else
                if(arg is IGameResources)
                {
                    _gameResources = arg as IGameResources;
                }
            }
            if(resetWorldList)
            {
                TryLoadWorldList();
            }
        }

        protected override void OnPop()
        {
            base.OnPop();

            SubstateBehaviour.WorldSelected -= OnWorldSelected;

            OnButtonClick(ButtonClickId.WindowClose);

            // OnInitDependencies is the only place shown that sets these two again.
            _serverApi = null;
            _gameSettings = null;
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
            _serverApi = this.ResolveDependency<IServerApi>();
            _gameSettings = this.ResolveDependency<IGameSettings>();
        }

        /// <summary>
        /// Both requests run one after the other, and the wait box stays up until both have
        /// answered. The list is shown only when both succeed, and the world-list error wins when
        /// both fail. Any failure leaves the view empty, because TryLoadWorldList cleared it first.
        /// </summary>
        IEnumerator GetWorldListRequest()
        {
            var waitBox = AppTools.WaitBox();
            var worldsRequest = _serverApi.GetWorlds();
            yield return worldsRequest.WaitHandle;
            var userBankRequest = _serverApi.GetUserBank();
            yield return userBankRequest.WaitHandle;
            waitBox.Close();
            if (worldsRequest.IsCompletedSuccessfully)
            {
                if (userBankRequest.IsCompletedSuccessfully)
                {
                    _userBank = userBankRequest.Result;
                    _worldInfos = worldsRequest.Result.Objects;
                    OnWorldListLoaded(_worldInfos);
                }
                else
                {
                    AppTools.MessageBox("Can't get user bank!", "Error", PopupMessageTypeId.OK);
                }
            }
            else
            {
                AppTools.MessageBox("Can't get world list!", "Error", PopupMessageTypeId.OK);
            }
        }
      
        void OnRetry(object sender, PopupEventArgs args)
        {
            if(args.Command == PopupCommandId.Yes)
            {
                TryLoadWorldList();
            }
        }

        void TryLoadWorldList()
        {
            // The view is cleared before the request starts, so a reload never appends to an old
            // list.
            SubstateBehaviour.ClearAll();
            StartCoroutine(GetWorldListRequest());
        }

        void OnWorldListLoaded(WorldInfo[] worldList)
        {
            for(int i = 0; i < worldList.Length; ++i)
            {
                var worldInfo = worldList[i];
                // Arena worlds are listed only in debug mode, and finished worlds never are. The
                // icon index wraps with modulo, so IconId 7 with 5 icons picks icon 2, and
                // tutorial progress is always passed as 0.
                var isWorldAvaliable = _gameSettings.IsDebugMode || (worldInfo.Type != WorldTypeId.Arena);
                if(!worldInfo.IsFinished && isWorldAvaliable)
                {
                    SubstateBehaviour.AddWorldInfo(worldInfo, 
                        _gameResources.WorldIcons[worldInfo.IconId % _gameResources.WorldIcons.Count], 0);
                }
            }
        }

        void OnWorldSelected(WorldInfo worldInfo)
        {
            long secondsToEnd = GameHelpers.GetTimeToEndOfWorld(worldInfo);
            //Пока сервер не шлет информацию о мирах, в которые можно войти, доп. проверка времени:
            if(secondsToEnd == 0 || worldInfo.IsClosed)
            {
                AppTools.MessageBox("new_world.world_over", "new_world.title");
            }
            else
            if(worldInfo.Type != WorldTypeId.Arena && worldInfo.Type != WorldTypeId.Release)
            {
                // Worlds that are neither Arena nor Release go straight to login after a yes. The
                // hero list is filled only for Tutorial worlds.
                var confirm = AppTools.ConfirmationBox("tutorial.main_menu.play_question".Localized(), "tutorial.main_menu.play_caption".Localized());
                confirm.PopupClosed += (object sender, PopupEventArgs args)=> 
                {
                    if (args.Command == PopupCommandId.Yes)
                    {
                        StateManager.SetState<GarrolorLoginSubstate>(new GarrolorLoginSubstate.PushParams
                            {
                                ServerUrl = worldInfo.Url,
                                ServerId = _serverApi.ServerId,
                                InitialHeroes = GetHeroForTutorialWorld(worldInfo.Type)
                            }, 
                            _gameResources);
                    }
                };
          
            }else
            {
                // Arena and Release worlds open the info dialog, which receives the bank loaded
                // with the list or passed as an argument.
                AppTools.StateManager.PushState<WorldInfoDialogState>(worldInfo, _userBank);
            }
        }

        [Tutorial]
        int[] GetHeroForTutorialWorld(WorldTypeId worldType)
        {
            // Returns the Id of the first Tutorial-type hero in the bank as a one-element array.
            // It returns null when the world is not Tutorial or no such hero exists.
            if(worldType == WorldTypeId.Tutorial)
            {
                foreach (var info in _userBank.Heroes)
                {
                    if(info.Type == HeroTypeId.Tutorial)
                    {
                        return new int[] { info.Id };
                    }
                }
            }
            return null;
        }

    }
}
