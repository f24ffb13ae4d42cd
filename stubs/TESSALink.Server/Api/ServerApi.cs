// Part of the stand-in for the app's backend: the Web API routes that 027/src/Http calls, each
// answered by the same-named member of the project's own local domain service (027) over the
// server's local database.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PribeVio.Ignite;
using PribeVio.Ignite.Extensions;
using PribeVio.TESSALink.Domain;
using TESSALink.Server.SignIn;

namespace TESSALink.Server
{
    /// <summary>
    /// The route table (Api/routes.txt: method, path, query, interface, member, arguments) is served
    /// generically: each argument of the member is taken from the path, then the query, then the
    /// body; a tenant id the route does not carry is the signed-in user's. The answer is the
    /// member's result as JSON (the 032 messages have the models' JSON names), bytes as they are.
    /// </summary>
    public static class ServerApi
    {
        private static readonly Assembly DomainAssembly = typeof(ITenantDomainService).Assembly;

        private static readonly Assembly ModelAssembly = typeof(PribeVio.TESSALink.Model.Tenants.Tenant).Assembly;

        public static void ConfigureServices(IServiceCollection services, IConfiguration configuration, ServerSettings settings)
        {
            // The domain's Auth0 provider is pointed at this server's own sign-in service.
            configuration["Auth0AuthenticationProviderOptions:Domain"] = settings.Domain;
            configuration["Auth0AuthenticationProviderOptions:ClientId"] = settings.ClientId;
            ApplicationConfiguration.ConfigurationRoot = configuration;
            services.AddFrameworkServices();
            services.AddDomainServices();
            services.AddTransient<IEmailDomainService, EmailDomainService>();
            services.AddScoped<Sync.IServerCustomSynchronization, DomainSynchronization>();
            // As the app's bootstrap (026 ApplicationInitializer) registers them.
            services.AddSingleton<IApplicationContext, DefaultApplicationContext>();
            services.AddSingleton<IApplicationMode, DefaultApplicationMode>();
            PribeVio.Ignite.AuthenticationProviders.Auth0.ServiceCollectionExtensions.AddAuth0AuthenticationServices(services, configuration);
            services.AddSingleton<PribeVio.Ignite.Jobs.Reporting.IReport, ServerReport>();
            // E-mail goes out through SMTP only when EmailServerOptions enable it (off by default).
            PribeVio.Ignite.Services.EmailService.ServiceCollectionExtensions.AddEmailServices(services, configuration);
            services.AddSingleton<IHttpRepository, PribeVio.Ignite.Repositories.Http.HttpRepository>();
            services.AddTransient<IRepository<PribeVio.Ignite.Jobs.Job>, DummyRepository<PribeVio.Ignite.Jobs.Job>>();
            services.AddTransient<IRepository<PribeVio.TESSALink.Model.CustomReports.CustomReport>, DummyRepository<PribeVio.TESSALink.Model.CustomReports.CustomReport>>();
            Data.ServerRepositories.Registered.Add((typeof(PribeVio.Ignite.Jobs.Job), typeof(PribeVio.Ignite.Jobs.Job)));
            Data.ServerRepositories.Registered.Add((typeof(PribeVio.TESSALink.Model.CustomReports.CustomReport), typeof(PribeVio.TESSALink.Model.CustomReports.CustomReport)));
        }

        public static void Map(WebApplication app, ServerSettings settings)
        {
            string table = Path.Combine(AppContext.BaseDirectory, "Api", "routes.txt");
            ILogger logger = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("TESSALink.Server.Api");

            foreach (string line in File.ReadAllLines(table).Where(x => !string.IsNullOrWhiteSpace(x) && !x.StartsWith("#")))
            {
                string[] cells = line.Split('\t');
                var route = new Route(cells[0], cells[1], cells[2], cells[3], cells[4], cells[5]);
                if (route.Method == null)
                {
                    logger.LogWarning("No member {Interface}.{Member} for {Path}", cells[3], cells[4], cells[1]);
                    continue;
                }

                try
                {
                    app.MapMethods(ServerHost.ApiPath + route.Template, new[] { route.Verb }, context => Handle(context, route));
                }
                catch (Exception exception)
                {
                    logger.LogWarning("Route {Verb} {Path} not served: {Message}", route.Verb, route.Template, exception.Message);
                }
            }
        }

        private static async Task Handle(HttpContext context, Route route)
        {
            var user = (RequestUser)context.RequestServices.GetRequiredService<ICurrentUser>();
            string body = await new StreamReader(context.Request.Body, Encoding.UTF8).ReadToEndAsync();

            // Two members send the bearer token as a JSON string body instead of the header.
            if (user.Account == null && body.StartsWith("\"Bearer ", StringComparison.Ordinal))
            {
                string token = JsonConvert.DeserializeObject<string>(body).Substring("Bearer ".Length).Trim();
                Account account = context.RequestServices.GetRequiredService<AccountStore>().FindByToken(token);
                if (account != null)
                {
                    user.SignIn(account, token);
                }
            }

            if (user.Account == null)
            {
                await SignInEndpoints.Unauthorized(context);
                return;
            }

            object service = context.RequestServices.GetRequiredService(route.Interface);
            object[] arguments;
            try
            {
                arguments = route.Bind(context, user, body);
            }
            catch (Exception exception) when (exception is JsonException || exception is FormatException)
            {
                context.Response.StatusCode = 400;
                await context.Response.WriteAsync("Invalid request: " + exception.Message);
                return;
            }

            object result;
            try
            {
                object returned = route.Method.Invoke(service, arguments);
                if (returned is Task task)
                {
                    await task;
                    PropertyInfo resultProperty = task.GetType().GetProperty("Result");
                    result = route.Method.ReturnType.IsGenericType ? resultProperty?.GetValue(task) : null;
                }
                else
                {
                    result = returned;
                }
            }
            catch (Exception exception)
            {
                Exception error = exception is TargetInvocationException invocation ? invocation.InnerException : exception;
                context.RequestServices.GetRequiredService<ILoggerFactory>().CreateLogger("TESSALink.Server.Api")
                    .LogWarning(error, "{Verb} {Path} failed", route.Verb, context.Request.Path);
                context.Response.StatusCode = error is IgniteNotFoundException ? 404 : error is IgniteException ? 400 : 500;
                await context.Response.WriteAsync(error.Message);
                return;
            }

            if (route.Member == "SwitchIdentity" && result != null)
            {
                context.RequestServices.GetRequiredService<AccountStore>().SwitchTenant(user.Account, (string)context.Request.RouteValues["newTenantId"]);
            }

            await Write(context, route, result);
        }

        private static async Task Write(HttpContext context, Route route, object result)
        {
            if (result is byte[] bytes)
            {
                context.Response.ContentType = "application/octet-stream";
                await context.Response.Body.WriteAsync(bytes);
                return;
            }

            if (result is string text && route.Template.Contains("/base64/"))
            {
                context.Response.ContentType = "text/plain";
                await context.Response.WriteAsync(text);
                return;
            }

            if (result == null && context.Request.Method == "GET")
            {
                // An empty body is how a GET says "none" to the app.
                return;
            }

            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(JsonConvert.SerializeObject(result));
        }

        private sealed class Route
        {
            public Route(string verb, string path, string query, string interfaceName, string member, string arguments)
            {
                Verb = verb;
                Template = path;
                Member = member;
                QueryNames = query.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split('=')[0]).ToArray();
                Interface = DomainAssembly.GetType("PribeVio.TESSALink.Domain." + interfaceName)
                            ?? DomainAssembly.GetTypes().FirstOrDefault(x => x.IsInterface && x.Name == interfaceName)
                            ?? typeof(IgniteException).Assembly.GetTypes().FirstOrDefault(x => x.IsInterface && x.Name == interfaceName);
                string[] argumentNames = arguments.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
                Method = Interface == null ? null : FindMethod(Interface, member, argumentNames);
                IsRecursive = path.EndsWith("/recursive", StringComparison.Ordinal);
            }

            public string Verb { get; }

            public string Template { get; }

            public string Member { get; }

            public string[] QueryNames { get; }

            public Type Interface { get; }

            public MethodInfo Method { get; }

            public bool IsRecursive { get; }

            public object[] Bind(HttpContext context, RequestUser user, string body)
            {
                ParameterInfo[] parameters = Method.GetParameters();
                var arguments = new object[parameters.Length];
                bool bodyUsed = string.IsNullOrWhiteSpace(body) || body.StartsWith("\"Bearer ", StringComparison.Ordinal);

                for (int i = 0; i < parameters.Length; i++)
                {
                    ParameterInfo parameter = parameters[i];
                    string routeValue = context.Request.RouteValues.FirstOrDefault(x => string.Equals(x.Key, parameter.Name, StringComparison.OrdinalIgnoreCase)).Value as string;
                    string queryValue = context.Request.Query.FirstOrDefault(x => string.Equals(x.Key, parameter.Name, StringComparison.OrdinalIgnoreCase)).Value.ToString();

                    if (routeValue != null)
                    {
                        arguments[i] = Convert(Uri.UnescapeDataString(routeValue), parameter.ParameterType);
                    }
                    else if (!string.IsNullOrEmpty(queryValue))
                    {
                        arguments[i] = Convert(queryValue, parameter.ParameterType);
                    }
                    else if (parameter.Name == "recursive" && IsRecursive)
                    {
                        arguments[i] = true;
                    }
                    else if (!bodyUsed && (!IsSimple(parameter.ParameterType) || parameter.ParameterType == typeof(string) && body.TrimStart().StartsWith("\"")))
                    {
                        arguments[i] = JsonConvert.DeserializeObject(body, Concrete(parameter.ParameterType));
                        bodyUsed = true;
                    }
                    else if (parameter.ParameterType == typeof(string) && (parameter.Name == "tenantId" || parameter.Name == "tenatId"))
                    {
                        arguments[i] = user.TenantId;
                    }
                    else if (parameter.Name == "accessToken")
                    {
                        arguments[i] = user.AccessToken;
                    }
                    else
                    {
                        arguments[i] = parameter.HasDefaultValue ? parameter.DefaultValue : (parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null);
                    }
                }

                return arguments;
            }

            private static MethodInfo FindMethod(Type type, string name, string[] argumentNames)
            {
                IEnumerable<MethodInfo> methods = type.GetMethods().Concat(type.GetInterfaces().SelectMany(x => x.GetMethods()))
                    .Where(x => x.Name == name && !x.IsGenericMethodDefinition);
                return methods
                    .OrderByDescending(x => x.GetParameters().Count(p => argumentNames.Contains(p.Name)))
                    .ThenBy(x => Math.Abs(x.GetParameters().Length - argumentNames.Length))
                    .FirstOrDefault();
            }

            private static bool IsSimple(Type type)
            {
                Type underlying = Nullable.GetUnderlyingType(type) ?? type;
                return underlying.IsPrimitive || underlying.IsEnum || underlying == typeof(string) || underlying == typeof(DateTime) || underlying == typeof(decimal) || underlying == typeof(Guid);
            }

            private static object Convert(string value, Type type)
            {
                Type underlying = Nullable.GetUnderlyingType(type) ?? type;
                if (underlying == typeof(string))
                {
                    return value;
                }

                if (underlying.IsEnum)
                {
                    return string.IsNullOrEmpty(value) ? Activator.CreateInstance(underlying) : Enum.Parse(underlying, value, true);
                }

                if (underlying == typeof(string[]))
                {
                    return value.Split(',');
                }

                return JToken.FromObject(value).ToObject(underlying);
            }

            /// <summary>
            /// The class to read a body into: an interface of the model or domain (IAsset,
            /// ISearchCriteria&lt;T&gt;) is read as its class of the same name without the I.
            /// </summary>
            private static Type Concrete(Type type)
            {
                if (type.IsArray)
                {
                    return Concrete(type.GetElementType()).MakeArrayType();
                }

                if (!type.IsInterface)
                {
                    return type;
                }

                if (type.IsGenericType)
                {
                    Type definition = type.GetGenericTypeDefinition();
                    if (definition == typeof(IEnumerable<>) || definition == typeof(IList<>) || definition == typeof(ICollection<>))
                    {
                        return Concrete(type.GetGenericArguments()[0]).MakeArrayType();
                    }

                    string genericName = definition.Name.Substring(1);
                    Type genericClass = definition.Assembly.GetTypes().FirstOrDefault(x => x.IsClass && x.IsGenericTypeDefinition && x.Name == genericName && x.Namespace == definition.Namespace);
                    return genericClass == null ? type : genericClass.MakeGenericType(type.GetGenericArguments().Select(Concrete).ToArray());
                }

                string name = type.Name.Substring(1);
                return new[] { type.Assembly, ModelAssembly, DomainAssembly }.Distinct()
                           .SelectMany(x => x.GetTypes())
                           .FirstOrDefault(x => x.IsClass && !x.IsAbstract && x.Name == name && type.IsAssignableFrom(x))
                       ?? type;
            }
        }
    }
}
