/*
 * Tests of the create batch flow, driven through its view models and pages, each run after
 * MobileApp.Start in the MobileApp collection. The first answers the page's questions in order:
 * pin, create, template, automatic numbering with a prefix and start value, then owner and
 * location. It then reads three tags on the batch list and saves. It checks that the asset fake's
 * one CreateNew call received three assets numbered from 101 with the chosen owner and location.
 * The second searches the template list by any field for text no template holds and checks that
 * the list comes back empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Views;
using PribeVio.TESSALink.Mobile.Views.Shared;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AssetTemplates;
using Xamarin.Forms;
using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>
    /// Create batch: new pinned assets of a template, numbered automatically, at the chosen owner
    /// and location, one per tag read on the batch list.
    /// </summary>
    [Collection(nameof(MobileApp))]
    public class CreateBatchTests
    {
        public CreateBatchTests() => MobileApp.Start();

        [Fact]
        public async Task Three_tags_read_on_the_batch_list_become_three_numbered_assets_at_the_chosen_owner_and_location()
        {
            // The server gives each new asset its id.
            var assets = Fake<IAssetDomainService>.Create((name, args) => name == "CreateNew" ? ((IAsset[])args[1]).Select(x => { ((Asset)x).Id = "asset::" + x.Number; return x; }).ToArray() : null);
            MobileApp.Domain.Set(assets.Service);
            var template = AssetTemplate.CreateNew("tenant::t1", new Attachment[0], new AssetTemplateAttribute[0], new Model.Tags.TagAssociation[0], "2in high pressure hose", null, null, null, "HP-200", "HP-200-10", false, new AssetTemplateSchedule[0]);
            template.Id = "assetTemplate::hose";
            MobileApp.Show(null);
            MobileApp.OnMain(() => App.BackgroundProcessingService.Navigate<CreateBatchView>());
            var screen = (CreateBatchViewModel)(await MobileApp.Shows<CreateBatchView>()).BindingContext;

            // The answers as the create batch page's questions and pickers leave them.
            MobileApp.OnMain(() => { screen.PinBatch = true; screen.CreateAssets = true; });
            // Each group of answers is followed by a wait for the page the flow shows next, before
            // the following answers are set.
            await MobileApp.Shows<AssetTemplateListView>();
            MobileApp.OnMain(() => { screen.AssetTemplate = template; screen.AutoGeneratesAssetNumbers = true; });
            await MobileApp.Shows<AssetNumberGenerationView>();
            MobileApp.OnMain(() =>
            {
                screen.AssetNumberGenerationModel.Prefix = "FRMB-";
                // With prefix FRMB- and start 101, three reads give FRMB-101, FRMB-102 and
                // FRMB-103, which the label and CreateNew assertions below expect.
                screen.AssetNumberGenerationModel.StartAt = "101";
                screen.Owner = IdNameValueObject.CreateNew("tenant::customer", "Carl Customer");
                screen.Location = IdNameValueObject.CreateNew("location::rig", "Rig 7");
                screen.DoNotInspectAssets = true;
                screen.CreateCommand.Execute(null);
            });
            var page = await MobileApp.Shows<BatchListView>();
            var batch = (BatchListViewModel)page.BindingContext;

            foreach (var chip in new[] { "E200-1", "E200-2", "E200-3" })
            {
                // The item count taken before each read lets the wait confirm that this tag added
                // exactly one row, so three reads must give three rows.
                int before = batch.Items.Count;
                MobileApp.OnMain(() => batch.OnTagRead(new[] { chip }));
                await MobileApp.Shows<BatchListView>();
                await Wait.Until(() => batch.Items.Count == before + 1);
            }
            var rows = MobileApp.Descendants(page.Content).OfType<Label>().Select(x => x.Text).ToList();
            // FRMB-103 appearing as a label shows that the third read got the third number before
            // anything is saved.
            Assert.Contains("FRMB-103", rows);
            MobileApp.OnMain(() => ((IButtonController)MobileApp.Descendants(page.Content).OfType<Button>().Single(x => x.Text == "Save")).SendClicked());

            await Wait.Until(() => MobileApp.Top is LoadingView);
            MobileApp.Attach(MobileApp.Top);
            await Wait.Until(() => assets.Fake.CallsTo("CreateNew").Any());
            var created = (IAsset[])assets.Fake.CallsTo("CreateNew").Single().Args[1];
            // The numbers are sorted because only the set of numbers matters here, not the order
            // in which the assets were passed.
            Assert.Equal(new[] { "FRMB-101", "FRMB-102", "FRMB-103" }, created.Select(x => x.Number).OrderBy(x => x));
            Assert.All(created.Cast<Asset>(), x => Assert.Equal(("tenant::customer", "location::rig"), (x.OwnerId, x.LocationId)));
        }

        [Fact]
        public async Task A_template_search_by_any_field_for_text_nothing_matches_lists_no_templates()
        {
            var template = AssetTemplate.CreateNew("tenant::t1", new Attachment[0], new AssetTemplateAttribute[0], new Model.Tags.TagAssociation[0], "2in high pressure hose", null, null, null, "HP-200", "HP-200-10", false, new AssetTemplateSchedule[0]);
            template.Id = "assetTemplate::hose";
            // As read from storage: every stored entity has its type.
            Newtonsoft.Json.JsonConvert.PopulateObject("{\"type\":\"assetTemplate\"}", template);
            // The catalogue filtered by the criteria as the domain service builds its query; no tag or maker is named "zzz".
            MobileApp.Domain.Set(Fake<IAssetTemplateDomainService>.Create((name, args) => name == "Search" && args[1] is ISearchCriteria<AssetTemplate> criteria
                ? new IAssetTemplate[] { template }.Where(x => new SearchCriteriaExpressionBuilder<AssetTemplate>().AddSearchCriteria(criteria).Build().Compile()((AssetTemplate)x)).ToArray()
                : null).Service);
            MobileApp.Show(null);
            MobileApp.OnMain(() => App.BackgroundProcessingService.Navigate<CreateBatchView>());
            var screen = (CreateBatchViewModel)(await MobileApp.Shows<CreateBatchView>()).BindingContext;
            MobileApp.OnMain(() => { screen.PinBatch = true; screen.CreateAssets = true; });
            var page = await MobileApp.Shows<AssetTemplateListView>();
            var templates = (AssetTemplateListViewModel)page.BindingContext;

            MobileApp.OnMain(() => { templates.SearchString = "zzz"; templates.SearchByAny = true; });
            MobileApp.OnMain(() => ((IButtonController)MobileApp.Descendants(page.Content).OfType<Button>().Single(x => x.Text == "Search")).SendClicked());

            await MobileApp.Shows<AssetTemplateListView>();
            // The wait for a non-null list comes before Assert.Empty, which would fail on null
            // instead of showing the search result.
            await Wait.Until(() => templates.AssetTemplates != null);
            Assert.Empty(templates.AssetTemplates);
        }
    }
}
