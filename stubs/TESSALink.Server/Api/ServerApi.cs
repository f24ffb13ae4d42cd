// Part of the stand-in for the app's backend: the Web API routes that PribeVio.TESSALink.Domain/src/Http calls, each
// answered by the same-named member of the project's own local domain service (PribeVio.TESSALink.Domain) over the
// server's local database.
using System;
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
    /// member's result as JSON (the PribeVio.TESSALink.WebApi.Messages messages have the models' JSON names), bytes as they are.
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
            // Only the server itself holds the secret that the management API's token needs.
            configuration["Auth0AuthenticationProviderOptions:ClientSecret"] = settings.ManagementSecret;
            configuration["Auth0AuthenticationProviderOptions:Audience"] = settings.Audience;
            services.Configure<PribeVio.Ignite.Repositories.Http.HttpRepositoryOptions>(options => options.TimeoutInMinutes = 1);
            ApplicationConfiguration.ConfigurationRoot = configuration;
            services.AddFrameworkServices();
            services.AddDomainServices();
            services.AddTransient<IEmailDomainService, EmailDomainService>();
            services.AddScoped<Sync.IServerCustomSynchronization, DomainSynchronization>();
            // One context per request: the device has one user for the whole process, the server
            // one per request (RequestUser), with its own unit of work.
            services.AddScoped<IApplicationContext, DefaultApplicationContext>();
            // The server's domain services work over its own database: Offline picks the local
            // implementations where a service asks the proxy by mode (Online would pick the HTTP ones,
            // which the server does not register, and leave the member null).
            var applicationMode = new DefaultApplicationMode();
            applicationMode.SetOfflineMode();
            services.AddSingleton<IApplicationMode>(applicationMode);
            PribeVio.Ignite.AuthenticationProviders.Auth0.ServiceCollectionExtensions.AddAuth0AuthenticationServices(services, configuration);
            services.AddSingleton<PribeVio.Ignite.Jobs.Reporting.IReport, Telerik.Reporting.Processing.ReportProcessor>();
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

            // Two members may share one verb and path (the body tells them apart): they are served
            // by one endpoint that picks the member per request.
            var served = new List<(string Verb, string Template, List<Route> Routes)>();
            foreach (string line in File.ReadAllLines(table).Where(x => !string.IsNullOrWhiteSpace(x) && !x.StartsWith("#")))
            {
                string[] cells = line.Split('\t');
                var route = new Route(cells[0], cells[1], cells[2], cells[3], cells[4], cells[5]);
                if (route.Method == null)
                {
                    logger.LogWarning("No member {Interface}.{Member} for {Path}", cells[3], cells[4], cells[1]);
                    continue;
                }

                var same = served.FirstOrDefault(x => x.Verb == route.Verb && x.Template == route.Template);
                if (same.Routes != null)
                {
                    same.Routes.Add(route);
                }
                else
                {
                    served.Add((route.Verb, route.Template, new List<Route> { route }));
                }
            }

            // The file uploads carry a list of files (FileInputMessage[]), each published (syncFiles: synced) by itself.
            foreach (string upload in new[] { "uploadFiles", "syncFiles" })
            {
                string template = "/tenant/{tenantId}/file/" + upload;
                served.RemoveAll(x => x.Verb == "POST" && x.Template == template);
                app.MapPost(ServerHost.ApiPath + template, context => HandleFiles(context, upload == "syncFiles"));
            }

            foreach ((string verb, string template, List<Route> routes) in served)
            {
                try
                {
                    app.MapMethods(ServerHost.ApiPath + template, new[] { verb }, context => Handle(context, routes));
                }
                catch (Exception exception)
                {
                    logger.LogWarning("Route {Verb} {Path} not served: {Message}", verb, template, exception.Message);
                }
            }
        }

        private static async Task HandleFiles(HttpContext context, bool sync)
        {
            var user = (RequestUser)context.RequestServices.GetRequiredService<ICurrentUser>();
            if (user.Account == null)
            {
                await SignInEndpoints.Unauthorized(context);
                return;
            }

            string tenantId = context.Request.RouteValues["tenantId"] as string ?? user.TenantId;
            string body = await new StreamReader(context.Request.Body, Encoding.UTF8).ReadToEndAsync();
            var files = JsonConvert.DeserializeObject<PribeVio.TESSALink.WebApi.Messages.Attachments.FileInputMessage[]>(body) ?? new PribeVio.TESSALink.WebApi.Messages.Attachments.FileInputMessage[0];
            var fileDomainService = context.RequestServices.GetRequiredService<PribeVio.Ignite.Domain.Files.IFileDomainService>();
            foreach (var file in files)
            {
                byte[] contents = file.Contents ?? System.Convert.FromBase64String(file.Base64Image ?? string.Empty);
                if (sync)
                    await fileDomainService.SyncFile(tenantId, file.InternalName, contents);
                else
                    await fileDomainService.PublishFile(tenantId, file.InternalName, contents);
            }
        }

        private static async Task Handle(HttpContext context, List<Route> routes)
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

            Route route = routes.Count == 1 ? routes[0] : Route.Pick(routes, body);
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
            if (result is PribeVio.TESSALink.Model.UserPreferences.IUserPreferences preferences)
            {
                // The domain's preferences leave the tenant's record limit and due-date rule out of
                // their JSON; the Web API answers with its output message (PribeVio.TESSALink.WebApi.Messages), which carries both.
                JObject message = JObject.FromObject(result);
                message["maximumFetchedRecords"] = preferences.MaximumFetchedRecords;
                message["dueDateCalculationType"] = JToken.FromObject(preferences.DueDateCalculationType);
                await context.Response.WriteAsync(message.ToString(Formatting.None));
                return;
            }

            // The domain's records leave what they resolved (owner, location, tags, due state, counts, tenant name,
            // ...) out of their JSON; the Web API answers with its output messages (PribeVio.TESSALink.WebApi.Messages), which carry them.
            JToken messages = ToMessages<PribeVio.TESSALink.Model.Assets.AssetProjection>(result, AssetMessage)
                ?? ToMessages<PribeVio.TESSALink.Model.HoseStrings.HoseString>(result, HoseStringMessage)
                ?? ToMessages<PribeVio.TESSALink.Model.Users.User>(result, UserMessage)
                ?? ToMessages<PribeVio.TESSALink.Model.Jobs.MyJob>(result, JobMessage)
                ?? ToMessages<PribeVio.TESSALink.Model.Jobs.MyJobTask>(result, JobTaskMessage)
                ?? ToMessages<PribeVio.TESSALink.Model.WorkOrders.IWorkOrder>(result, WorkOrderMessage);
            if (messages != null)
            {
                await context.Response.WriteAsync(messages.ToString(Formatting.None));
                return;
            }

            await context.Response.WriteAsync(JsonConvert.SerializeObject(result));
        }

        /// <summary>
        /// The output message of a record of type T, or of each record of an array whose records are all T
        /// (whatever the array's declared element type, e.g. the IAsset[] of a search); null for any other result.
        /// </summary>
        private static JToken ToMessages<T>(object result, Func<T, JObject> toMessage)
        {
            if (result is T one)
            {
                return toMessage(one);
            }

            return result is Array many && many.Cast<object>().All(x => x is T) ? new JArray(many.Cast<T>().Select(toMessage)) : null;
        }

        private static JObject UserMessage(PribeVio.TESSALink.Model.Users.User user)
        {
            JObject message = JObject.FromObject(user);
            message["tenantName"] = user.TenantName;
            return message;
        }

        private static JObject AssetMessage(PribeVio.TESSALink.Model.Assets.AssetProjection asset)
        {
            JObject message = JObject.FromObject(asset);
            message["chipIds"] = message["chipId"];
            if (message["status"] != null)
            {
                message["statusLog"] = message["status"];
            }

            var resolved = new Dictionary<string, object>
            {
                ["owner"] = asset.Owner, ["location"] = asset.Location, ["parentLocation"] = asset.ParentLocation,
                ["manufacturer"] = asset.Manufacturer, ["creator"] = asset.Creator, ["tags"] = asset.Tags,
                ["customStatus"] = asset.CustomStatus, ["parent"] = asset.Parent, ["ecoCircle"] = asset.EcoCircle,
                ["nextDueDate"] = asset.NextDueDate, ["nextDueStatus"] = asset.NextDueStatus,
                ["isShownByEcoCircle"] = asset.IsShownByEcoCircle, ["hasPublicAccess"] = asset.HasPublicAccess,
            };
            foreach (var item in resolved)
            {
                message[item.Key] = item.Value == null ? JValue.CreateNull() : JToken.FromObject(item.Value);
            }

            return message;
        }

        private static JObject HoseStringMessage(PribeVio.TESSALink.Model.HoseStrings.HoseString hoseString)
        {
            JObject message = JObject.FromObject(hoseString);
            message["location"] = hoseString.Location == null ? JValue.CreateNull() : JToken.FromObject(hoseString.Location);
            message["assets"] = hoseString.Assets == null ? JValue.CreateNull() : JToken.FromObject(hoseString.Assets);
            message["tenantName"] = hoseString.TenantName;
            return message;
        }

        private static JObject JobMessage(PribeVio.TESSALink.Model.Jobs.MyJob job)
        {
            JObject message = JObject.FromObject(job);
            message["customer"] = job.Customer == null ? JValue.CreateNull() : JToken.FromObject(job.Customer);
            message["taskCount"] = job.TaskCount;
            message["hasPendingTasks"] = job.HasPendingTasks;
            return message;
        }

        private static JObject JobTaskMessage(PribeVio.TESSALink.Model.Jobs.MyJobTask task)
        {
            JObject message = JObject.FromObject(task);
            message["location"] = task.Location == null ? JValue.CreateNull() : JToken.FromObject(task.Location);
            message["assetCount"] = task.AssetCount;
            message["formCount"] = task.FormCount;
            return message;
        }

        private static JObject WorkOrderMessage(PribeVio.TESSALink.Model.WorkOrders.IWorkOrder workOrder)
        {
            JObject message = JObject.FromObject(workOrder);
            message["customer"] = workOrder.Customer == null ? JValue.CreateNull() : JToken.FromObject(workOrder.Customer);
            message["location"] = workOrder.Location == null ? JValue.CreateNull() : JToken.FromObject(workOrder.Location);
            return message;
        }

        private sealed class Route
        {
            public Route(string verb, string path, string query, string interfaceName, string member, string arguments)
            {
                Verb = verb;
                Template = path;
                Member = member;
                QueryNames = query.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split('=')[0]).ToArray();
                // name=value (no braces) in the query cell: a value the path itself stands for,
                // e.g. formStatus=Completed for .../form/complete/{id}.
                FixedValues = query.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split('=', 2))
                    .Where(x => x.Length == 2 && !x[1].StartsWith("{", StringComparison.Ordinal))
                    .ToDictionary(x => x[0], x => x[1], StringComparer.OrdinalIgnoreCase);
                // name={other} where other is a path value: the argument repeats that value
                // (serialNumber={number}: one search text for number and serial number).
                SameAs = query.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split('=', 2))
                    .Where(x => x.Length == 2 && x[1].StartsWith("{", StringComparison.Ordinal) && !string.Equals(x[1].Trim('{', '}'), x[0], StringComparison.OrdinalIgnoreCase))
                    .ToDictionary(x => x[0], x => x[1].Trim('{', '}'), StringComparer.OrdinalIgnoreCase);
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

            public Dictionary<string, string> FixedValues { get; }

            public Dictionary<string, string> SameAs { get; }

            /// <summary>
            /// Of the members sharing a path, the one most of whose parameters the body carries
            /// (non-null), the first on a tie: AddToEcoCircle's body has ecoCircleId where
            /// ApplyAttachments' has attachments; FillNewWorkflowForms' has workflowTemplateId.
            /// </summary>
            public static Route Pick(List<Route> routes, string body)
            {
                JObject message = ReadObject(body);
                if (message == null)
                {
                    return routes[0];
                }

                return routes
                    .Select((route, index) => (route, index, score: route.Method.GetParameters().Count(p => message.Properties().Any(x =>
                        string.Equals(x.Name, p.Name, StringComparison.OrdinalIgnoreCase) && x.Value.Type != JTokenType.Null))))
                    .OrderByDescending(x => x.score).ThenBy(x => x.index)
                    .First().route;
            }

            private static JObject ReadObject(string body)
            {
                if (string.IsNullOrWhiteSpace(body) || !body.TrimStart().StartsWith("{", StringComparison.Ordinal))
                {
                    return null;
                }

                try
                {
                    return JObject.Parse(body);
                }
                catch (JsonException)
                {
                    return null;
                }
            }

            public object[] Bind(HttpContext context, RequestUser user, string body)
            {
                ParameterInfo[] parameters = Method.GetParameters();
                var arguments = new object[parameters.Length];
                bool bodyUsed = string.IsNullOrWhiteSpace(body) || body.StartsWith("\"Bearer ", StringComparison.Ordinal);
                var fromRequest = new string[parameters.Length];

                for (int i = 0; i < parameters.Length; i++)
                {
                    ParameterInfo parameter = parameters[i];
                    string routeValue = context.Request.RouteValues.FirstOrDefault(x => string.Equals(x.Key, parameter.Name, StringComparison.OrdinalIgnoreCase)).Value as string;
                    string queryValue = context.Request.Query.FirstOrDefault(x => string.Equals(x.Key, parameter.Name, StringComparison.OrdinalIgnoreCase)).Value.ToString();
                    fromRequest[i] = routeValue != null ? Uri.UnescapeDataString(routeValue)
                        : !string.IsNullOrEmpty(queryValue) ? queryValue
                        : FixedValues.TryGetValue(parameter.Name, out string fixedValue) ? fixedValue
                        : SameAs.TryGetValue(parameter.Name, out string other) && context.Request.RouteValues.TryGetValue(other, out object otherValue) && otherValue is string text ? Uri.UnescapeDataString(text)
                        : null;
                }

                // A message body that bundles several arguments (FillFormsInputMessage: assetIds,
                // form, formStatus...) is read property by property: that is the case when an
                // argument the path and query do not carry is a list or object named in the body.
                JObject message = bodyUsed ? null : ReadObject(body);
                bool byProperty = message != null && parameters.Where((p, i) => fromRequest[i] == null && !IsSimple(p.ParameterType))
                    .Any(p => message.Property(p.Name, StringComparison.OrdinalIgnoreCase) != null);
                var usedProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                for (int i = 0; i < parameters.Length; i++)
                {
                    ParameterInfo parameter = parameters[i];
                    JProperty property = byProperty ? message.Property(parameter.Name, StringComparison.OrdinalIgnoreCase) : null;

                    if (fromRequest[i] != null)
                    {
                        arguments[i] = Convert(fromRequest[i], parameter.ParameterType);
                    }
                    else if (parameter.Name == "recursive" && IsRecursive)
                    {
                        arguments[i] = true;
                    }
                    else if (property != null || (!byProperty && message != null && IsSimple(parameter.ParameterType)
                                 && (property = message.Property(parameter.Name, StringComparison.OrdinalIgnoreCase)) != null && property.Value.Type != JTokenType.Null))
                    {
                        // A plain value the body names (the paging of a search criteria body).
                        arguments[i] = property.Value.ToObject(Concrete(parameter.ParameterType));
                        usedProperties.Add(property.Name);
                    }
                    else if (!bodyUsed && !byProperty && (!IsSimple(parameter.ParameterType) || parameter.ParameterType == typeof(string) && body.TrimStart().StartsWith("\"")))
                    {
                        Type type = Concrete(parameter.ParameterType);
                        arguments[i] = JsonConvert.DeserializeObject(typeof(PribeVio.TESSALink.Model.Assets.AssetProjection).IsAssignableFrom(type.IsArray ? type.GetElementType() : type) ? AssetBody(body) : body, type);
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

                if (byProperty)
                {
                    // An argument named otherwise in the message (filledForm sent as "form",
                    // simpleAsset as "asset") takes the one value of the body left over.
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        if (arguments[i] != null || fromRequest[i] != null || IsSimple(parameters[i].ParameterType))
                        {
                            continue;
                        }

                        JProperty[] left = message.Properties().Where(x => !usedProperties.Contains(x.Name) && (x.Value.Type == JTokenType.Object || x.Value.Type == JTokenType.Array)).ToArray();
                        Type type = Concrete(parameters[i].ParameterType);
                        if (left.Length == 1 && !IsMember(type, left[0].Name))
                        {
                            arguments[i] = left[0].Value.ToObject(type);
                            usedProperties.Add(left[0].Name);
                        }
                        else if (message.Properties().Any(x => !usedProperties.Contains(x.Name) && IsMember(type, x.Name)))
                        {
                            // The message is the argument itself, carrying the other arguments beside its own
                            // members (ReorderInputMessage: the reorder and the assetIds it is for).
                            arguments[i] = message.ToObject(type);
                        }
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

            private static bool IsMember(Type type, string jsonName)
            {
                return JsonSerializer.CreateDefault().ContractResolver.ResolveContract(type) is Newtonsoft.Json.Serialization.JsonObjectContract contract
                    && contract.Properties.Any(x => string.Equals(x.PropertyName, jsonName, StringComparison.OrdinalIgnoreCase));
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
            /// <summary>The Web API's asset messages (PribeVio.TESSALink.WebApi.Messages) name the chip ids and the status log otherwise than the domain's asset JSON.</summary>
            private static string AssetBody(string body)
            {
                JToken token = JToken.Parse(body);
                foreach (JObject asset in token is JArray many ? many.OfType<JObject>() : new[] { token as JObject }.Where(x => x != null))
                {
                    foreach (var (message, domain) in new[] { ("chipIds", "chipId"), ("statusLog", "status") })
                    {
                        if (asset.Property(message) is JProperty property)
                        {
                            asset[domain] = property.Value;
                            property.Remove();
                        }
                    }
                }

                return token.ToString(Formatting.None);
            }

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
