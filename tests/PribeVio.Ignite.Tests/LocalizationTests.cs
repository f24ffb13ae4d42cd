/*
 * Writes a throwaway folder of JSON resource files, registers JSON localization over it and checks
 * lookup order for a regional culture. The constructor writes the files before each test, and
 * Dispose restores the saved UI culture and deletes the folder.
 */
using System;
using System.Globalization;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using PribeVio.Ignite.Localization.Json;
using PribeVio.Ignite.Resources;
using Xunit;

namespace PribeVio.Ignite.Tests
{
    /// <summary>
    /// Framework messages are read from JSON resource files for the user's culture.
    /// </summary>
    public class LocalizationTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance; xUnit creates one instance per test, so tests never share
        /// resource files.
        /// </summary>
        private readonly string _resourcesPath = Path.Combine(Path.GetTempPath(), "ignite-resources-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured at construction so Dispose can put the culture back after the test changes it.
        /// </summary>
        private readonly CultureInfo _uiCulture = CultureInfo.CurrentUICulture;

        public LocalizationTests()
        {
            Directory.CreateDirectory(_resourcesPath);
            File.WriteAllText(Path.Combine(_resourcesPath, "IgniteLocalizer.json"), "{ \"Saved\": \"Saved\", \"Deleted\": \"Deleted\" }");
            // The French file has only "Saved", so "Deleted" must come from the neutral file.
            File.WriteAllText(Path.Combine(_resourcesPath, "IgniteLocalizer.fr.json"), "{ \"Saved\": \"Enregistré\" }");
        }

        public void Dispose()
        {
            CultureInfo.CurrentUICulture = _uiCulture;
            Directory.Delete(_resourcesPath, true);
        }

        [Fact]
        public void Texts_come_from_the_culture_file_then_its_parent_then_the_neutral_file()
        {
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddJsonLocalization(options => options.ResourcesPath = _resourcesPath);
            services.AddTransient<IIgniteLocalizer, IgniteLocalizer>();
            var localizer = services.BuildServiceProvider().GetRequiredService<IIgniteLocalizer>();

            // No fr-CA file exists: "Saved" comes from the parent fr file, "Deleted" from the
            // neutral file, and an unknown key comes back as the key itself.
            CultureInfo.CurrentUICulture = new CultureInfo("fr-CA");

            Assert.Equal("Enregistré", localizer.GetString("Saved"));
            Assert.Equal("Deleted", localizer.GetString("Deleted"));
            Assert.Equal("NoSuchKey", localizer.GetString("NoSuchKey"));
        }
    }
}
