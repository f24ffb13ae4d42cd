// Stands in for the app's own backend (sign-in, Web API, synchronization hub and pull), which is
// not in the tree. Started by scripts/start-server.sh.
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

namespace TESSALink.Server
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            ServerSettings settings = ServerSettings.FromArgs(args);
            WebApplication app = await ServerHost.BuildAsync(settings);
            await app.StartAsync();
            Console.WriteLine($"TESSALink server ready on {settings.BaseUrl}");
            await app.WaitForShutdownAsync();
        }
    }
}
