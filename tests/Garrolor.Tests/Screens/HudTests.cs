using System.IO;
using Garrolor.Game;
using Garrolor.GameServer;
using Garrolor.Tests.Server;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Garrolor.Tests.Screens
{
    // The realm map's HUD and the world map, from the start: the HUD's counters, its buttons, the world map.
    public class HudTests
    {
        private static GameMapState _map;

        // Starts the program into the realm map; returns its HUD (the state's game UI, as it registers it).
        private static GameHud StartMap(GameServerHost server)
        {
            _map = StartTests.StartUntil<GameMapState>(server);
            return (GameHud)_map.DependencyContainer.Resolve<IGameUi>().Hud;
        }

        // The text of the HUD's value shown under the child named after its field.
        private static string Shown(Component hud, string field)
        {
            foreach (Text text in hud.GetComponentsInChildren<Text>(true))
            {
                if (text.transform.parent.name == field || text.name == field)
                {
                    return text.text;
                }
            }
            return null;
        }

        // The toast shown by the notifications' middle (default) place.
        private static string Toast()
        {
            GameObject root = UnityEngine.SceneManagement.SceneManager.GetSceneByName("GameNotifications").GetRootGameObjects()[0];
            foreach (Text text in root.GetComponentsInChildren<Text>(true))
            {
                if (text.name == "_notificationText" && text.transform.parent.parent.name == "_middleRightNotificationManager")
                {
                    return text.text;
                }
            }
            return null;
        }

        private static void RunUntilActive<T>() where T : class, IAppState
        {
            TestApp.RunUntil(() => _map.StateManager.ActiveState is T && _map.StateManager.ActiveState.IsActive, 10);
        }

        [Fact]
        public void TheRealmMapAfterLoginShowsThePlayersCountersOnItsHud()
        {
            using (GameServerHost server = TestServer.Start())
            {
                GameHud hud = StartMap(server);

                RealmStatistics stats = GameInfo.Instance.RealmStats;
                TestApp.RunUntil(() => Shown(hud, "_storage") == stats.StorageFilling + "/" + stats.TotalStorageCapacity);
                Assert.Equal(stats.AvailableBuilders + "/" + stats.TotalBuilders, Shown(hud, "_builders"));
                Assert.Equal(stats.Count + "/" + stats.Limit, Shown(hud, "_limit"));
                Assert.Equal(GameInfo.Instance.Player.Level.Level.ToString(), Shown(hud, "_levelText"));
            }
        }

        [Fact]
        public void CollectAllOnTheHudEmptiesTheStoragesIntoTheRealmAndTheHudFollows()
        {
            JSONNode world = JSON.Parse(File.ReadAllText(GameServerHost.DefaultWorldFile));
            world["statistics"]["storage"] = JSON.Parse("[{\"position\":{\"x\":11,\"y\":10},\"resources\":{\"Wood\":300}}]");
            string file = Path.Combine(TestApp.NewDataPath(), "world.json");
            File.WriteAllText(file, world.ToString());
            using (GameServerHost server = TestServer.Start(file))
            {
                GameHud hud = StartMap(server);
                RealmStatistics stats = GameInfo.Instance.RealmStats;
                TestApp.RunUntil(() => Shown(hud, "_storage") == "21500/50000");

                hud.GetCollectAllResourcesButton().onClick.Invoke();

                TestApp.RunUntil(() => Shown(hud, "_storage") == "21800/50000");
                UnityPlayer.Run(1);
                Assert.Equal("21800/50000", Shown(hud, "_storage"));
                Assert.Equal(5300, stats.Resources[ResourceTypeId.Wood]);
                Assert.Empty(stats.GetAllStoragesPositions());
            }
        }

        [Fact]
        public void AMessageFromANeighbourReachesTheMapAsAToastAndOnTheHudsCounter()
        {
            using (GameServerHost server = TestServer.Start())
            {
                GameHud hud = StartMap(server);

                server.Push("MessagesAddedOrUpdated", "{\"messages\":[{\"id\":7,\"version\":1,\"text\":\"new_message\",\"senderUserId\":2,\"recipientUserId\":1}]}");

                TestApp.RunUntil(() => Shown(hud, "_unreadMessageCountText") == "3"); // the world's offer and message, and this one
                TestApp.RunUntil(() => Toast()?.EndsWith("new_message") == true);
            }
        }
    }
}
