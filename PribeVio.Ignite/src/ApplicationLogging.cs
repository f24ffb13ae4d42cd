/*
 * Supplies a process-wide logger factory, creating a LoggerFactory with no providers on first read
 * unless one was assigned; loggers already created keep the factory that made them.
 */
namespace PribeVio.Ignite
{
    using Microsoft.Extensions.Logging;

    public static class ApplicationLogging
    {
        private static ILoggerFactory _loggerFactory;
        public static ILoggerFactory LoggerFactory
        {
            get
            {
                if (_loggerFactory != null)
                    return _loggerFactory;

                _loggerFactory = new LoggerFactory();
                return _loggerFactory;
            }
            set => _loggerFactory = value;
        }
        public static ILogger CreateLogger<T>() => LoggerFactory.CreateLogger<T>();
    }
}
