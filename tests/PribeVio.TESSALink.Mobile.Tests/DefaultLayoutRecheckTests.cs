using System.Linq;
using System.Threading.Tasks;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Views;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Jobs;
using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>
    /// The default layout's jobs run again on the merged code: a task register's mass actions.
    /// </summary>
    [Collection(nameof(MobileApp))]
    public class DefaultLayoutRecheckTests
    {
        public DefaultLayoutRecheckTests() => MobileApp.Start();

        private static MyJobTaskAsset TaskAsset(string id, string number)
        {
            var asset = Asset.CreateNew("tenant::t1");
            asset.Id = id;
            asset.Number = number;
            var taskAsset = new MyJobTaskAsset { AssetId = id, IsPending = true };
            taskAsset.SetAsset(asset);
            return taskAsset;
        }

        [Fact]
        public async Task Removing_an_asset_from_the_register_saves_the_task_and_leaves_nothing_to_discard()
        {
            var jobs = Fake<IJobDomainService>.Create();
            MobileApp.Domain.Set(jobs.Service);
            App.CurrentSessionService.SetUseConnectedServices(true);
            ((TESSALink.ViewModels.CurrentUser)App.CurrentUser).Scopes = new[] { "update:my-job-task" };
            var task = MyJobTask.CreateNew("tenant::t1", "myJob::1");
            task.Assets = new[] { TaskAsset("asset::1", "H-1001"), TaskAsset("asset::2", "H-1002") };
            MobileApp.Show(null);

            MobileApp.OnMain(() => App.BackgroundProcessingService.Navigate<AssetRegistryView>(new AssetRegistryViewMessage(task)));
            var page = await MobileApp.Shows<AssetRegistryView>();
            var register = (AssetRegistryViewModel)page.BindingContext;
            await Wait.Until(() => register.FilteredItems?.Count == 2);
            register.FilteredItems.Single(x => x.Item.AssetId == "asset::2").IsSelected = true;
            MobileApp.OnMain(() => App.NavigationService.NavigateModalAsync(nameof(AssetRegistryOptionsView), page.AssetRegistryOptionsViewModel));
            MobileApp.OnMain(() => page.AssetRegistryOptionsViewModel.OnRemoveSelectedAssets());
            await Wait.Until(() => MobileApp.Top is LoadingView);
            MobileApp.Attach(MobileApp.Top);
            await Wait.Until(() => jobs.Fake.CallsTo("UpdateTask").Any());
            await MobileApp.Shows<AssetRegistryView>();

            Assert.Equal("asset::1", Assert.Single(task.Assets).AssetId);
            Assert.False(register.JobTask.GetIsDirty());
        }

        [Fact]
        public void The_register_menu_shows_its_actions_in_words_not_as_translation_keys()
        {
            // As MainActivity loads the shipped translations.
            App.TranslationService.AssemblyWithTranslationFiles = typeof(App).Assembly;
            App.TranslationService.ResourceFileNamePattern = "PribeVio.TESSALink.Mobile.Services.Translations.{0}.json";
            App.TranslationService.LocalCulture = "en-US";
            App.TranslationService.LoadTranslationFile();
            var menu = MobileApp.Create<AssetRegistryOptionsView>();

            var keys = MobileApp.Descendants(menu).OfType<Xamarin.Forms.Button>().Select(x => x.Text)
                .Where(x => System.Text.RegularExpressions.Regex.IsMatch(x ?? "", "^[A-Z][a-z]+([A-Z][a-z]*)+$"));
            Assert.Empty(keys);
        }
    }
}
