// Smoke test of the plain game-server stand-in (not the real server): a login POST and a socket frame.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SimpleJSON;
using Xunit;

namespace Garrolor.Tests.Server
{
    public class GameServerSmokeTests
    {
        [Fact]
        public async Task LoginAnswersTheEnvelopeAndTheChatSocketAnswersARequest()
        {
            using (var host = TestServer.Start())
            using (var http = new HttpClient())
            {
                var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "token", "t" }, { "jsonData", "{\"apiAccessToken\":\"t\",\"deviceId\":\"d\"}" } });
                var answer = JSON.Parse(await (await http.PostAsync(host.MainUrl + "/main/main/login", form)).Content.ReadAsStringAsync());
                Assert.Equal("true", answer["success"].Value);
                Assert.True(long.Parse(answer["timestamp"].Value) > 0);
                Assert.Equal(host.MainUrl, answer["data"]["user"]["realmInfo"]["worldUrl"].Value);
                Assert.Equal(host.ChatPort.ToString(), answer["data"]["wsChatInfo"]["wsPort"].Value);

                using (var socket = new ClientWebSocket())
                using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
                {
                    await socket.ConnectAsync(new Uri("ws://127.0.0.1:" + host.ChatPort + "/?t"), timeout.Token);
                    var request = "{\"url\":\"" + host.MainUrl + "/game/chat/online\",\"requestId\":7,\"token\":\"t\"}";
                    await socket.SendAsync(Encoding.UTF8.GetBytes(request), WebSocketMessageType.Text, true, timeout.Token);
                    var buffer = new byte[65536];
                    var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), timeout.Token);
                    var frame = JSON.Parse(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    Assert.Equal("7", frame["requestId"].Value);
                    Assert.Equal("true", frame["success"].Value);
                    Assert.Equal("2", frame["data"]["users"][0]["userId"].Value);
                }

                host.LoginError = "error.login_refused";
                answer = JSON.Parse(await (await http.PostAsync(host.MainUrl + "/main/main/login", new FormUrlEncodedContent(new Dictionary<string, string>()))).Content.ReadAsStringAsync());
                Assert.Equal("false", answer["success"].Value);
                Assert.Equal("error.login_refused", answer["message"].Value);
            }
        }
    }
}
