/*
 * Opens one asset's details from a fake asset service, adds a tag on the asset's Tags page, and
 * checks that the tag reaches the details and is still there when the Tags page is opened again.
 * The user is given the update:asset scope so the asset can be edited.
 */
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Views;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Tags;
using Xamarin.Forms;
using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>The default layout's Tags page of one asset, opened from the asset's details.</summary>
    [Collection(nameof(MobileApp))]
    public class AssetTagsTests
    {
        public AssetTagsTests() => MobileApp.Start();

        [Fact]
        public async Task A_tag_added_on_the_tags_page_shows_on_the_asset_and_when_the_tags_are_opened_again()
        {
            ((TESSALink.ViewModels.CurrentUser)App.CurrentUser).Scopes = new[] { "update:asset" };
            var hose = TenantIdNameValueObject.CreateNew("tag::hose", "Hose", "tenant::t1");
            // The asset starts with one tag, held both as an id association and as a resolved
            // name, Hose.
            var stored = Asset.CreateNew("tenant::t1").SetNumber("H-1").SetTagIds(new[] { new TagAssociation { TagId = hose.Id } });
            stored.Id = "asset::a1";
            stored.Tags = new[] { hose };
            // Only GetById is answered; every other call returns null.
            MobileApp.Domain.Set(Fake<IAssetDomainService>.Create((name, args) => name == "GetById" ? stored : null).Service);
            MobileApp.Show(null);
            MobileApp.OnMain(() => App.BackgroundProcessingService.Navigate<AssetDetailsView>(stored));
            var details = await MobileApp.Shows<AssetDetailsView>();
            var screen = (AssetDetailsViewModel)details.BindingContext;
            await Wait.Until(() => screen.Model != null);

            // The Tags page opens from the details screen's own command, so the list works on that
            // screen's asset.
            MobileApp.OnMain(() => screen.ViewTagsCommand.Execute(null));
            var tags = (AssetTagListViewModel)(await MobileApp.Shows<AssetTagListView>()).BindingContext;
            MobileApp.OnMain(() => tags.AddNewCommand.Execute(null));
            // What picking Valve in the row's Tag field writes.
            tags.Items.Last().Item = TenantIdNameValueObject.CreateNew("tag::valve", "Valve", "tenant::t1");
            // Going back hands the rows to the details screen, whose label then lists both tag
            // names.
            MobileApp.OnMain(() => tags.GoBackCommand.Execute(null));
            await Wait.Until(() => MobileApp.Top == details);

            Assert.Contains(MobileApp.Descendants(details.Content).OfType<Label>(), x => x.Text == "Hose, Valve");
            // Reopening builds the list again from the asset, so seeing both tags in order shows
            // the new tag was kept.
            MobileApp.OnMain(() => screen.ViewTagsCommand.Execute(null));
            var reopened = (AssetTagListViewModel)(await MobileApp.Shows<AssetTagListView>()).BindingContext;
            Assert.Equal(new[] { "Hose", "Valve" }, reopened.Items.Select(x => x.Item.Name));
        }
    }
}
