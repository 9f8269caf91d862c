// Stand-in for OWIN and the SignalR 2 server: the members that Startup.cs and ChatEngine.cs use, and an HTTP module that
// runs the OwinStartup class and serves the hubs at /signalr/ over the long-polling transport of the SignalR 2 client.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Compilation;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.Owin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Owin;

namespace Owin
{
    public interface IAppBuilder
    {
    }

    public static class OwinExtensions
    {
        public static void MapSignalR(this IAppBuilder app)
        {
            SignalRModule.MapHubs();
        }
    }
}

namespace Microsoft.Owin
{
    public class OwinStartupAttribute : Attribute
    {
        public OwinStartupAttribute(Type startupType)
        {
            StartupType = startupType;
        }

        public Type StartupType { get; private set; }
    }
}

namespace Microsoft.AspNet.SignalR.Hubs
{
    public class HubNameAttribute : Attribute
    {
        public HubNameAttribute(string hubName)
        {
            HubName = hubName;
        }

        public string HubName { get; private set; }
    }
}

namespace Microsoft.AspNet.SignalR
{
    public abstract class Hub
    {
        public HubCallerContext Context { get; internal set; }

        public HubConnectionContext Clients { get; internal set; }

        public virtual Task OnDisconnected(bool stopCalled)
        {
            return Task.FromResult(0);
        }
    }

    public class HubCallerContext
    {
        public string ConnectionId { get; internal set; }
    }

    public class HubConnectionContext
    {
        internal string HubName;
        internal string ConnectionId;

        public dynamic Caller
        {
            get { return new ClientProxy { HubName = HubName, To = id => id == ConnectionId }; }
        }

        public dynamic All
        {
            get { return new ClientProxy { HubName = HubName, To = id => true }; }
        }

        public dynamic AllExcept(params string[] excludeConnectionIds)
        {
            return new ClientProxy { HubName = HubName, To = id => !excludeConnectionIds.Contains(id) };
        }
    }

    class ClientProxy : DynamicObject
    {
        internal string HubName;
        internal Func<string, bool> To;

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            SignalRModule.Deliver(To, JObject.FromObject(new { H = HubName, M = binder.Name, A = args }));
            result = Task.FromResult(0);
            return true;
        }
    }

    class Connection
    {
        public List<JObject> Messages = new List<JObject>();
        public SemaphoreSlim Ready = new SemaphoreSlim(0);
        public int Cursor;
    }

    public class SignalRModule : IHttpModule, IAppBuilder
    {
        static Dictionary<string, Connection> Connections = new Dictionary<string, Connection>();
        static Dictionary<string, Type> Hubs;
        static Type Startup;

        public void Init(HttpApplication app)
        {
            lock (Connections)
            {
                if (Startup == null)
                {
                    Startup = BuildManager.GetReferencedAssemblies().Cast<Assembly>().Select(a => a.GetCustomAttribute<OwinStartupAttribute>()).First(a => a != null).StartupType;
                    ((dynamic)Activator.CreateInstance(Startup)).Configuration(this);
                }
            }
            app.AddOnBeginRequestAsync((sender, e, callback, state) =>
            {
                var task = Serve(app);
                task.ContinueWith(callback.Invoke, TaskContinuationOptions.ExecuteSynchronously);
                return task;
            }, result => ((Task)result).Wait());
        }

        public void Dispose()
        {
        }

        internal static void MapHubs()
        {
            Hubs = Startup.Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Hub))).ToDictionary(t => t.GetCustomAttribute<HubNameAttribute>()?.HubName ?? t.Name, StringComparer.OrdinalIgnoreCase);
        }

        internal static void Deliver(Func<string, bool> to, JObject message)
        {
            lock (Connections)
            {
                foreach (var connection in Connections.Where(c => to(c.Key)).Select(c => c.Value))
                {
                    connection.Messages.Add(message);
                    connection.Ready.Release();
                }
            }
        }

        static Hub CreateHub(string hubName, string connectionId)
        {
            var hub = (Hub)Activator.CreateInstance(Hubs[hubName]);
            hub.Context = new HubCallerContext { ConnectionId = connectionId };
            hub.Clients = new HubConnectionContext { HubName = hubName, ConnectionId = connectionId };
            return hub;
        }

        static async Task Serve(HttpApplication app)
        {
            var request = app.Request;
            if (Hubs == null || !request.Path.StartsWith("/signalr/"))
                return;

            var id = request.QueryString["connectionToken"];
            object answer = null;
            switch (request.Path.Substring(9))
            {
                case "negotiate":
                    id = Guid.NewGuid().ToString();
                    answer = new { ConnectionId = id, ConnectionToken = id, ProtocolVersion = "2.1", DisconnectTimeout = 30, TransportConnectTimeout = 5 };
                    break;
                case "connect" when request.QueryString["transport"] == "longPolling":
                    lock (Connections)
                        Connections[id] = new Connection();
                    answer = new { C = 0, S = 1, M = new object[0] };
                    break;
                case "start":
                    answer = new { Response = "started" };
                    break;
                case "poll":
                    Connection connection;
                    lock (Connections)
                        connection = Connections[id];
                    await connection.Ready.WaitAsync(10000);
                    lock (Connections)
                    {
                        answer = new { C = ++connection.Cursor, M = connection.Messages.ToArray() };
                        connection.Messages.Clear();
                    }
                    break;
                case "send":
                    var call = JObject.Parse(HttpUtility.UrlDecode(new StreamReader(request.InputStream).ReadToEnd().Substring(5)));
                    var hubName = (string)call["H"];
                    var method = Hubs[hubName].GetMethod((string)call["M"], BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
                    var args = method.GetParameters().Select((p, i) => call["A"][i].ToObject(p.ParameterType)).ToArray();
                    lock (Connections)
                    {
                        method.Invoke(CreateHub(hubName, id), args);
                        Deliver(c => c == id, new JObject { { "I", call["I"] } });
                    }
                    break;
                case "abort":
                    lock (Connections)
                    {
                        Connections.Remove(id);
                        foreach (var name in Hubs.Keys)
                            CreateHub(name, id).OnDisconnected(true);
                    }
                    break;
                default:
                    app.Response.StatusCode = 400;
                    break;
            }
            if (answer != null)
                app.Response.Write(JsonConvert.SerializeObject(answer));
            app.CompleteRequest();
        }
    }
}
