/*
 * Records and answers calls on service interfaces for the mobile tests, and hands those services
 * to screens by interface type. Fake<T> builds a runtime proxy through DispatchProxy. Its Invoke
 * logs each call, asks the optional Answer delegate, and shapes the result to fit the method's
 * return type. ServiceProxy keeps one instance per interface and creates a default-answering Fake
 * the first time an interface is asked for. It also logs the connected flag of each request made
 * through its bool overload. Wait.Until polls a condition so a test can await a state the app
 * reaches asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>
    /// One recorded invocation: the interface method's name and the argument array exactly as the
    /// proxy received it.
    /// </summary>
    public sealed class Call
    {
        public string Name { get; set; }
        public object[] Args { get; set; }
    }

    /// <summary>
    /// Stand-in for a service interface: every call is recorded; a handler may answer it, otherwise
    /// it returns the default of its return type (completed tasks for Task / Task&lt;T&gt;, empty arrays
    /// for arrays: a search that finds nothing).
    /// </summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        public List<Call> Calls { get; } = new List<Call>();

        /// <summary>
        /// Receives the method name and the arguments. A null delegate and a null return both fall
        /// through to the return type's default in Wrap.
        /// </summary>
        public Func<string, object[], object> Answer { get; set; }

        /// <summary>
        /// DispatchProxy.Create returns the proxy typed as T, and its runtime class is
        /// Fake&lt;T&gt;, so the double cast reaches the same object. The tuple hands back both
        /// views of it.
        /// </summary>
        public static (T Service, Fake<T> Fake) Create(Func<string, object[], object> answer = null)
        {
            var service = DispatchProxy.Create<T, Fake<T>>();
            var fake = (Fake<T>)(object)service;
            fake.Answer = answer;
            return (service, fake);
        }

        public IEnumerable<Call> CallsTo(string name)
        {
            // Copies the matches into a list while the lock is held, so enumerating the result
            // cannot race with calls that are still being added.
            lock (Calls) return Calls.Where(x => x.Name == name).ToList();
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            // The call is recorded before Answer runs, so a call whose handler throws is still in
            // Calls.
            lock (Calls) Calls.Add(new Call { Name = targetMethod.Name, Args = args });
            var answer = Answer?.Invoke(targetMethod.Name, args);
            return Wrap(targetMethod.ReturnType, answer);
        }

        static object Wrap(Type returnType, object answer)
        {
            if (returnType == typeof(void))
                return null;
            if (returnType == typeof(Task))
                return answer as Task ?? Task.CompletedTask;
            // Example for Task<int> with no answer: resultType is int, value becomes 0 from
            // Default, and Task.FromResult<int>(0) is built through reflection because the type
            // argument is only known at run time.
            if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
            {
                // A handler may return its own Task, for example one that is still pending, and it
                // is passed through untouched.
                if (answer is Task)
                    return answer;
                var resultType = returnType.GetGenericArguments()[0];
                var value = answer ?? Default(resultType);
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(resultType).Invoke(null, new[] { value });
            }
            return answer ?? Default(returnType);
        }

        static object Default(Type type) =>
            type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : type.IsValueType ? Activator.CreateInstance(type) : null;
    }

    /// <summary>
    /// Domain service proxy handing out the service registered for an interface; the connected flag
    /// of each request is recorded (true = server, false = local database).
    /// </summary>
    public sealed class ServiceProxy : IDomainServiceProxy
    {
        readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public List<(Type Service, bool Connected)> Requests { get; } = new List<(Type, bool)>();

        public ServiceProxy Set<TService>(TService service)
        {
            // A later Set for the same interface replaces the service registered earlier.
            lock (_services) _services[typeof(TService)] = service;
            return this;
        }

        public TDomainServiceInterface GetServiceProxy<TDomainServiceInterface>(string serviceUri = null)
            where TDomainServiceInterface : IDomainService
        {
            lock (_services)
            {
                if (!_services.TryGetValue(typeof(TDomainServiceInterface), out var service))
                {
                    // Any service a screen asks for but the test does not care about answers with defaults.
                    service = typeof(Fake<>).MakeGenericType(typeof(TDomainServiceInterface)).GetMethod("Create").Invoke(null, new object[] { null });
                    // Create returns a ValueTuple, whose Item1 field is the proxy typed as the
                    // interface. Caching it means every later request for that interface gets the
                    // same recording Fake.
                    service = service.GetType().GetField("Item1").GetValue(service);
                    _services[typeof(TDomainServiceInterface)] = service;
                }
                return (TDomainServiceInterface)service;
            }
        }

        public TDomainServiceInterface GetServiceProxy<TDomainServiceInterface>(bool useConnectedServices, string serviceUri = null)
            where TDomainServiceInterface : IDomainService
        {
            // Only this overload records; the other two overloads resolve the service without
            // adding to Requests.
            lock (Requests) Requests.Add((typeof(TDomainServiceInterface), useConnectedServices));
            return GetServiceProxy<TDomainServiceInterface>(serviceUri);
        }

        public TDomainServiceInterface GetServiceProxy<TDomainServiceInterface>(ApplicationMode applicationMode, string serviceUri = null)
            where TDomainServiceInterface : IDomainService
        {
            // The application mode is ignored and nothing is recorded.
            return GetServiceProxy<TDomainServiceInterface>(serviceUri);
        }
    }

    public static class Wait
    {
        /// <summary>
        /// The condition is checked before the timeout each time, so it still succeeds if it turns
        /// true just past the limit. With the 20000 ms default and 10 ms delays, it polls at most
        /// about two thousand times.
        /// </summary>
        public static async Task Until(Func<bool> condition, int timeoutMilliseconds = 20000)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMilliseconds)
                    throw new TimeoutException("The app did not reach the expected state.");
                await Task.Delay(10);
            }
        }
    }
}
