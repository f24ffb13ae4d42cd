// Part of the stand-in for the app's backend: the Web API routes that 027/src/Http calls.
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace TESSALink.Server
{
    public static class ServerApi
    {
        public static void ConfigureServices(IServiceCollection services, IConfiguration configuration, ServerSettings settings)
        {
        }

        public static void Map(WebApplication app, ServerSettings settings)
        {
        }
    }
}
