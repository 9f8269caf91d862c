/*
 * Maps SignalR's default route at startup, found through the assembly's OwinStartup attribute.
 */
using Microsoft.Owin;
using Owin;

[assembly: OwinStartupAttribute(typeof(ShoutBox.Startup))]
namespace ShoutBox
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            app.MapSignalR();
        }
    }
}
