/*
 * Holds one shared configuration root and binds strongly typed settings objects from it. The root
 * is loaded lazily from appsettings.json on first read, unless a caller assigns one first.
 */
namespace PribeVio.Ignite
{
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Options;

    public static class ApplicationConfiguration
    {
        private static IConfiguration configurationRoot;

        public static IConfiguration ConfigurationRoot
        {
            get => configurationRoot ??= new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();
            set => configurationRoot = value;
        }

        public static IOptions<T> CreateOptions<T>() where T : class, new()
        {
            var options = Get<T>();
            return Options.Create(options);
        }

        public static T Get<T>() where T : class, new()
        {
            var result = new T();
            // The section key is the type's simple name, so Get<ApplicationOptions>() binds the
            // "ApplicationOptions" section; a missing section leaves the new T at its defaults.
            ConfigurationRoot.GetSection(typeof(T).Name).Bind(result);
            return result;
        }
    }
}
