/*
 * Bundles the services that application logic shares: unit of work, memory cache, options, current
 * user and instrumentation. They are taken once in the constructor and are read-only from outside
 * afterwards.
 */
namespace PribeVio.Ignite
{
    using Microsoft.Extensions.Caching.Memory;
    using Microsoft.Extensions.Options;

    public class DefaultApplicationContext : IApplicationContext
    {
        #region Constructors

        /// <summary>
        /// Each null argument throws IgniteException naming that argument; the checks run in this
        /// order, so the first null one met decides the message, and options is checked last even
        /// though it is the third parameter.
        /// </summary>
        public DefaultApplicationContext(IUnitOfWork unitOfWork, IMemoryCache memoryCache, IOptions<ApplicationOptions> options,
            ICurrentUser currentUser, IInstrumentation instrumentation)
        {
            UnitOfWork = unitOfWork ?? throw new IgniteException("unitOfWork");
            MemoryCache = memoryCache ?? throw new IgniteException("memoryCache");
            CurrentUser = currentUser ?? throw new IgniteException("currentUser");
            Instrumentation = instrumentation ?? throw new IgniteException("instrumentation");
            ApplicationOptions = options ?? throw new IgniteException("options");
        }

        #endregion

        #region Properties

        /// <summary>
        /// Kept as the IOptions wrapper, so callers read .Value to reach the settings.
        /// </summary>
        public IOptions<ApplicationOptions> ApplicationOptions { get; private set; }

        /// <summary>
        /// Encapsulates information about the current user.
        /// </summary>
        public ICurrentUser CurrentUser { get; private set; }

        public IInstrumentation Instrumentation { get; private set; }

        public IMemoryCache MemoryCache { get; private set; }

        public IUnitOfWork UnitOfWork { get; private set; }

        #endregion
    }
}
