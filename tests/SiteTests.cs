using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Xunit;

namespace ShoutBox.Tests
{
    public class SiteTests
    {
        const string Site = "http://localhost:55398/";

        static HttpClient Browser()
        {
            return new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(Site) };
        }

        static async Task<HttpResponseMessage> Post(HttpClient browser, string page, params string[] fields)
        {
            var form = await browser.GetStringAsync(page);
            var values = Regex.Matches(form, "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"").Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
            for (int i = 0; i < fields.Length; i += 2)
                values[fields[i]] = fields[i + 1];
            return await browser.PostAsync(page, new FormUrlEncodedContent(values));
        }

        static HubConnection Connection(out IHubProxy chatEngine)
        {
            var connection = new HubConnection(Site);
            chatEngine = connection.CreateHubProxy("chatEngine");
            return connection;
        }

        static async Task<T> Within<T>(Task<T> task)
        {
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(15000)));
            return task.Result;
        }

        [Fact]
        public async Task RegisterTakesANewNameOnce()
        {
            var name = Guid.NewGuid().ToString("N");
            var browser = Browser();
            var first = await Post(browser, "Login.aspx", "Username", name, "Password", "secret", "RegisterButton", "Register");
            Assert.Contains("The Account " + name + " Has Been Registered Successfully", await first.Content.ReadAsStringAsync());
            var again = await Post(browser, "Login.aspx", "Username", name, "Password", "other", "RegisterButton", "Register");
            Assert.Contains("The Username " + name + " Is Currently In Use", await again.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task LoginRefusesAWrongPasswordThenSendsTheUserToTheChat()
        {
            var name = Guid.NewGuid().ToString("N");
            var browser = Browser();
            await Post(browser, "Login.aspx", "Username", name, "Password", "secret", "RegisterButton", "Register");
            var wrong = await Post(browser, "Login.aspx", "Username", name, "Password", "Secret", "LoginButton", "Login");
            Assert.Contains("Invalid Username or Password", await wrong.Content.ReadAsStringAsync());
            var right = await Post(browser, "Login.aspx", "Username", name, "Password", "secret", "LoginButton", "Login");
            Assert.Equal("/Default.aspx", right.Headers.Location.OriginalString);
            Assert.Equal("/Default.aspx", (await browser.GetAsync("Login.aspx")).Headers.Location.OriginalString);
        }

        [Fact]
        public async Task ChatPageShowsTheConnectedUsersAndTheirCountOnceAfterAPostback()
        {
            var name = Guid.NewGuid().ToString("N");
            using (var connection = Connection(out var chatEngine))
            {
                await connection.Start();
                await chatEngine.Invoke("Connect", name);
                var page = await (await Post(Browser(), "Default.aspx")).Content.ReadAsStringAsync();
                var users = Regex.Match(page, "<div id=\"ActiveUserList\">(.*?)</div>").Groups[1].Value;
                Assert.Contains("<span id=" + connection.ConnectionId + " style='color: hotpink'>" + name + "  </span>", users);
                Assert.Contains("<span id=\"ActiveUsers\">" + Regex.Matches(users, "<span").Count + "</span>", page);
                Assert.Single(Regex.Matches(users, "Visitor"));
            }
        }

        [Fact]
        public async Task MessageSentFromThePageReachesClientsAndTheNextPage()
        {
            var text = Guid.NewGuid().ToString("N");
            using (var connection = Connection(out var chatEngine))
            {
                var received = new TaskCompletionSource<string>();
                chatEngine.On<string, string, string, string>("messageReceived", (userName, color, message, timeStamp) => { if (message == text) received.TrySetResult(userName); });
                await connection.Start();
                await Post(Browser(), "Default.aspx", "MessageArea", text, "SendMessage", "Send");
                Assert.Equal("Visitor", await Within(received.Task));
                Assert.Contains("<div class='ChatMessage'>" + text + "</div>", await Browser().GetStringAsync("Default.aspx"));
            }
        }

        [Fact]
        public async Task BlankMessageIsIgnored()
        {
            var name = Guid.NewGuid().ToString("N");
            var messages = new List<string>();
            using (var connection = Connection(out var chatEngine))
            {
                chatEngine.On<string, string, string, string>("messageReceived", (userName, color, message, timeStamp) => { if (userName == name) messages.Add(message); });
                await connection.Start();
                await chatEngine.Invoke("SendMessageToAll", name, "  ");
                await chatEngine.Invoke("SendMessageToAll", name, "after");
                Assert.Equal(new[] { "after" }, messages);
            }
        }

        [Fact]
        public async Task ChatKeepsTheLastTwentyMessagesNewestFirst()
        {
            var name = Guid.NewGuid().ToString("N");
            using (var connection = Connection(out var chatEngine))
            {
                await connection.Start();
                for (int i = 0; i <= 20; i++)
                    await chatEngine.Invoke("SendMessageToAll", name, name + " " + i);
            }
            var page = await Browser().GetStringAsync("Default.aspx");
            Assert.DoesNotContain(">" + name + " 0<", page);
            Assert.InRange(page.IndexOf(">" + name + " 20<"), 0, page.IndexOf(">" + name + " 1<"));
        }

        [Fact]
        public async Task JoiningAndLeavingReachTheOtherClients()
        {
            using (var watcher = Connection(out var watched))
            using (var other = Connection(out var chatEngine))
            {
                var joined = new TaskCompletionSource<string>();
                var left = new TaskCompletionSource<string>();
                string otherId = null;
                watched.On<string, string, string, int>("onNewUserConnected", (id, userName, color, count) => { if (id == otherId) joined.TrySetResult(userName); });
                watched.On<string, string, int>("onUserDisconnected", (id, userName, count) => { if (id == otherId) left.TrySetResult(userName); });
                await watcher.Start();
                await other.Start();
                otherId = other.ConnectionId;
                await chatEngine.Invoke("Connect", "Other");
                Assert.Equal("Other", await Within(joined.Task));
                other.Stop();
                Assert.Equal("Other", await Within(left.Task));
            }
        }
    }
}
