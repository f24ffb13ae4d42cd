/*
 * Checks asset edits made through Asset.UpdateFromBasicAsset and the asset's own read-only flags.
 * Each test builds its asset with WorkflowTests.NewAsset. Where stored data matters, the asset
 * first goes through a JSON round trip. No test shares state with another.
 */
using System.Linq;
using Newtonsoft.Json;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Tags;
using Xunit;

namespace PribeVio.TESSALink.Model.Tests
{
    /// <summary>
    /// Editing assets: the mass "Add tag" and status edit, and the unsaved-changes check the asset
    /// screens ask before leaving.
    /// </summary>
    public class AssetEditTests
    {
        [Fact]
        public void A_mass_add_tag_adds_a_tag_the_asset_already_has_only_once()
        {
            // The asset already holds tag::hose, so the mass add below brings one tag it has and
            // one it lacks.
            var asset = WorkflowTests.NewAsset().SetTagIds(new[] { new TagAssociation { TagId = "tag::hose", TenantId = "tenant::1" } });

            asset = Asset.UpdateFromBasicAsset(asset, new BasicAssetProperties
            {
                TagIdsToAdd = new[]
                {
                    new TagAssociation { TagId = "tag::hose", TenantId = "tenant::1" },
                    new TagAssociation { TagId = "tag::valve", TenantId = "tenant::1" }
                }
            });

            // The held tag stays first and only tag::valve is appended, giving two entries, not
            // three.
            Assert.Equal(new[] { "tag::hose", "tag::valve" }, asset.TagIds.Select(n => n.TagId));
        }

        [Fact]
        public void A_mass_edit_with_a_status_adds_it_to_the_asset_status_log()
        {
            var asset = WorkflowTests.NewAsset();

            asset = Asset.UpdateFromBasicAsset(asset, new BasicAssetProperties { Status = new AssetStatus { Status = AssetStatusType.Scrapped } });

            Assert.Equal(AssetStatusType.Scrapped, Assert.Single(asset.StatusLog).Status);
        }

        [Fact]
        public void A_stored_attribute_above_its_maximum_is_flagged_once_its_attribute_is_looked_up()
        {
            var stored = new AssetAttribute { Id = "attribute::pressure", Value = "12000", MaxValue = 10000 };
            // The round trip stands for an attribute read back from storage: it keeps its value
            // and maximum but has no looked-up attribute until one is set.
            var attribute = JsonConvert.DeserializeObject<AssetAttribute>(JsonConvert.SerializeObject(stored));
            var pressure = Model.Attributes.Attribute.CreateNew("Working pressure", Model.Attributes.AttributeDataType.Number);
            pressure.Id = "attribute::pressure";

            attribute.Attribute = pressure;

            // Once the attribute is set, 12000 against a maximum of 10000 reads as too high. No
            // minimum was given, so the low side stays in range.
            Assert.True(attribute.IsOutOfMaxRange);
            Assert.False(attribute.IsOutOfMinRange);
        }

        [Fact]
        public void A_stored_asset_reads_as_unchanged_until_a_value_it_holds_is_edited()
        {
            var stored = WorkflowTests.NewAsset().SetAttributes(new[] { new AssetAttribute { Value = "5000" } });
            var asset = JsonConvert.DeserializeObject<Asset>(JsonConvert.SerializeObject(stored));

            // The status shown is built on each read; reading it is no edit.
            Assert.Equal(AssetStatusType.Active, asset.ResolvedStatus.BasedOn);
            // Reading ResolvedStatus just above must not count as a change; only the value edit
            // below does.
            Assert.False(asset.GetIsDirty());

            asset.Attributes.Single().Value = "6000";

            Assert.True(asset.GetIsDirty());
        }
    }
}
