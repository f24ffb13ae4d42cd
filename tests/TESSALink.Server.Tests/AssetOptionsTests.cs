/*
 * Checks that the record ids named in the mobile app's shipped settings exist on the test server.
 * ShippedOptions walks up from the test output folder to the folder holding TESSALink.sln. It then
 * binds the MobileAppOptions section of the Android project's appsettings.json. The test signs in
 * and asks the connected form and tag services for those ids.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using PribeVio.TESSALink.Bootstrap.Mobile;
using PribeVio.TESSALink.Domain;
using Xunit;

namespace TESSALink.Server.Tests
{
    /// <summary>
    /// The asset list's "Pass Visual" and "Create asset from a description" use records that the
    /// app's shipped appsettings.json names (MobileAppOptions); the server must know them.
    /// </summary>
    [Collection(BackendCollection.Name)]
    public class AssetOptionsTests
    {
        private readonly Backend _backend;

        public AssetOptionsTests(Backend backend)
        {
            _backend = backend;
        }

        private static MobileAppOptions ShippedOptions()
        {
            DirectoryInfo folder = new DirectoryInfo(AppContext.BaseDirectory);
            // Climbs one parent at a time until the solution file is found, so the settings read
            // are the repository's own file, not a copy in the output folder.
            while (!File.Exists(Path.Combine(folder.FullName, "TESSALink.sln")))
            {
                folder = folder.Parent;
            }

            IConfiguration settings = new ConfigurationBuilder()
                .AddJsonFile(Path.Combine(folder.FullName, "PribeVio.TESSALink.Mobile.Droid", "Assets", "appsettings.json"))
                .Build();
            return settings.GetSection("MobileAppOptions").Get<MobileAppOptions>();
        }

        [Fact]
        public async Task Pass_visual_and_a_new_asset_from_a_description_find_the_template_and_tag_the_app_ships_with()
        {
            SignInTests.Copy(await SignInTests.SignIn(_backend, "tech@tessalink.test", "Tech!2024"), _backend.User);
            MobileAppOptions options = ShippedOptions();

            // GetOrCreateInProgress must return a form carrying the same template id it was given,
            // which shows the server resolves that template.
            var visual = await _backend.Connected<IFormDomainService>().GetOrCreateInProgress(Backend.Tenant, "asset::hose-0001", options.VisualInspectionFormTemplateId, null);
            var tag = await _backend.Connected<ITagDomainService>().GetById(options.DefaultNewAssetTagId);

            Assert.Equal(options.VisualInspectionFormTemplateId, visual.FormTemplateId);
            Assert.Equal("Hose", tag.Name);
        }
    }
}
