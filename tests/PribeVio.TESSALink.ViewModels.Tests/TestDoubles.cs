/*
 * Test doubles for view-model tests. Fake<T> uses DispatchProxy to build a runtime implementation
 * of a service interface, records the name and arguments of each call, and lets an optional Answer
 * delegate pick a reply, which Wrap then fits to the method's return type. ServiceProxy maps
 * interface types to registered instances and returns them from every GetServiceProxy overload;
 * the bool overload also records its flag. Fakes builds translation and alert fakes on top of
 * Fake<T>, plus a fixed CurrentUser. Each service must be registered with Add before a screen asks
 * for it, because the dictionary lookup throws on an unknown type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.ViewModels.Services.Translations;

namespace PribeVio.TESSALink.ViewModels.Tests
{
    /// <summary>
    /// A recorded call on a <see cref="Fake{T}"/>.
    /// </summary>
    public sealed class Call
    {
        /// <summary>
        /// Only the method name is kept, so overloads that share a name are recorded alike and
        /// CallsTo cannot tell them apart.
        /// </summary>
        public string Name { get; set; }
        public object[] Args { get; set; }
    }

    /// <summary>
    /// Stand-in for a service interface: every call is recorded; a handler may answer it, otherwise
    /// it returns the default of its return type (completed tasks for Task / Task&lt;T&gt;).
    /// </summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        public List<Call> Calls { get; } = new List<Call>();

        /// <summary>
        /// Receives the method name and arguments. Returning null falls back to the default of the
        /// return type, and a returned Task is passed through unchanged for Task-returning methods.
        /// </summary>
        public Func<string, object[], object> Answer { get; set; }

        public static (T Service, Fake<T> Fake) Create(Func<string, object[], object> answer = null)
        {
            // The generated proxy type derives from Fake<T> and implements T, so one object is
            // both the service and the fake; the cast below relies on that.
            var service = DispatchProxy.Create<T, Fake<T>>();
            var fake = (Fake<T>)(object)service;
            fake.Answer = answer;
            return (service, fake);
        }

        public IEnumerable<Call> CallsTo(string name) => Calls.Where(x => x.Name == name);

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            // The call is recorded before Answer runs, so it is logged even when Answer throws.
            Calls.Add(new Call { Name = targetMethod.Name, Args = args });
            var answer = Answer?.Invoke(targetMethod.Name, args);
            return Wrap(targetMethod.ReturnType, answer);
        }

        /// <summary>
        /// Example: for Task&lt;int&gt; and a null answer, resultType is int, value becomes 0, and
        /// Task.FromResult&lt;int&gt;(0) is built through reflection because the type is known only
        /// at run time.
        /// </summary>
        static object Wrap(Type returnType, object answer)
        {
            if (returnType == typeof(void))
                return null;
            if (returnType == typeof(Task))
                return answer as Task ?? Task.CompletedTask;
            if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
            {
                // An answer that is already a task is returned as is; its result type is not
                // checked against the method's.
                if (answer is Task)
                    return answer;
                var resultType = returnType.GetGenericArguments()[0];
                var value = answer ?? (resultType.IsValueType ? Activator.CreateInstance(resultType) : null);
                // A non-null answer whose type does not fit resultType makes this reflective call
                // throw an ArgumentException.
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(resultType).Invoke(null, new[] { value });
            }
            // For methods that do not return a task, null becomes the type's default: zero or
            // false for value types, null for reference types.
            return answer ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null);
        }
    }

    /// <summary>
    /// Domain service proxy that hands out the registered service for an interface (any mode).
    /// </summary>
    public sealed class ServiceProxy : IDomainServiceProxy
    {
        readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        /// <summary>
        /// Holds the useConnectedServices argument of each call to the bool overload, in call
        /// order, so tests can check which mode a screen asked for.
        /// </summary>
        public List<bool> ConnectedFlags { get; } = new List<bool>();

        public ServiceProxy Add<TService>(TService service)
        {
            // Registering a type again replaces the earlier service. The key is TService as
            // inferred at the call site, so a concrete instance must be passed as its interface
            // type.
            _services[typeof(TService)] = service;
            return this;
        }

        public TDomainServiceInterface GetServiceProxy<TDomainServiceInterface>(string serviceUri = null)
            where TDomainServiceInterface : IDomainService
        {
            // The lookup uses the exact interface type, ignores serviceUri, and throws
            // KeyNotFoundException for an interface that was never added.
            return (TDomainServiceInterface)_services[typeof(TDomainServiceInterface)];
        }

        public TDomainServiceInterface GetServiceProxy<TDomainServiceInterface>(bool useConnectedServices, string serviceUri = null)
            where TDomainServiceInterface : IDomainService
        {
            ConnectedFlags.Add(useConnectedServices);
            return GetServiceProxy<TDomainServiceInterface>(serviceUri);
        }

        public TDomainServiceInterface GetServiceProxy<TDomainServiceInterface>(ApplicationMode applicationMode, string serviceUri = null)
            where TDomainServiceInterface : IDomainService
        {
            // applicationMode is ignored and is not recorded anywhere.
            return GetServiceProxy<TDomainServiceInterface>(serviceUri);
        }
    }

    /// <summary>
    /// Translation that returns the key, as the app does for a key without translation.
    /// </summary>
    public static class Fakes
    {
        /// <summary>
        /// Only Translate answers, with its first argument (the key); every other method gets its
        /// default.
        /// </summary>
        public static ITranslationService Translation() =>
            Fake<ITranslationService>.Create((name, args) => name == "Translate" ? args[0] : null).Service;

        public static IAlertService Alerts(bool answerYes, List<string> shown = null) =>
            Fake<IAlertService>.Create((name, args) =>
            {
                // When a list is given, each Show-prefixed call with at least one argument is
                // logged as its name, a colon and its first argument.
                if (name.StartsWith("Show") && args.Length > 0)
                    shown?.Add(name + ":" + args[0]);
                // Only the two question methods return answerYes; boxing to object gives the
                // conditional a common type. Every other method gets its default, which is a
                // completed task for Task.
                return name == "ShowYesNoQuestion" || name == "ShowQuestion" ? (object)answerYes : null;
            }).Service;

        /// <summary>
        /// Every field is fixed except the scopes, so tests vary only the permissions they need.
        /// </summary>
        public static CurrentUser User(params string[] scopes) => new CurrentUser
        {
            AuthenticationProviderId = "auth0|u1",
            Name = "Pat Tester",
            Scopes = scopes,
            TenantId = "tenant::t1"
        };
    }
}
