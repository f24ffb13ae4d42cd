/*
 * Checks how templates shape assets. Asset.UpdateFromTemplate copies a template's schedules,
 * attributes and tags onto an asset, and AssetTemplate.UpdateFromBasicAssetTemplate applies a mass
 * edit to a template. MonthlySchedule and NewTemplate build the inputs. Each template from
 * NewTemplate carries the same pressure attribute (value 5000, maximum 10000) and tag::iron. Two
 * tests check schedule and blackout cycles against the current UTC date, so their expected dates
 * are offsets from the day the test runs.
 */
using System;
using System.Linq;
using PribeVio.Ignite;
using PribeVio.Ignite.Intervals;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.Tags;
using Xunit;

namespace PribeVio.TESSALink.Model.Tests
{
    /// <summary>
    /// Asset templates applied to assets (schedules, due dates, attributes) and tags on assets and
    /// templates.
    /// </summary>
    public class AssetTemplateAndTagTests
    {
        /// <summary>
        /// Makes a schedule that recurs every given number of months with a one-week warning. An
        /// empty customer list becomes null; a non-empty one is kept as given.
        /// </summary>
        private static AssetTemplateSchedule MonthlySchedule(string templateId, int months, DateTime startDate, params string[] customerIds)
        {
            return new AssetTemplateSchedule
            {
                TemplateId = templateId,
                Frequency = new Interval { Type = IntervalType.Month, Unit = months },
                Warning = new Interval { Type = IntervalType.Week, Unit = 1 },
                StartDate = startDate,
                CustomerIds = customerIds.Length == 0 ? null : customerIds
            };
        }

        private static AssetTemplate NewTemplate(params AssetTemplateSchedule[] schedules)
        {
            var attributes = new[] { new AssetTemplateAttribute { Id = "attribute::pressure", Value = "5000", MaxValue = 10000 } };
            var template = AssetTemplate.CreateNew("tenant::1", null, attributes, new[] { new TagAssociation { TagId = "tag::iron", TenantId = "tenant::1" } },
                "Plug valve", null, null, "manufacturer::1", "PV-2", "PN-2", false, schedules);
            // Every template from this helper gets the same id, so the reapply test passes the
            // same template twice with different schedules.
            template.Id = "assetTemplate::1";
            return template;
        }

        [Fact]
        public void Applying_a_template_adds_its_schedules_for_the_owner_with_a_first_due_date_one_interval_after_the_start()
        {
            var start = new DateTime(2024, 1, 10);
            var template = NewTemplate(
                MonthlySchedule("formTemplate::visual", 3, start),
                MonthlySchedule("formTemplate::pressure", 12, start, "tenant::other-customer"));

            // The owner tenant::customer is not in the pressure schedule's customer list, so only
            // the visual schedule is expected on the asset.
            var asset = WorkflowTests.NewAsset().SetOwnerId("tenant::customer");
            asset = Asset.UpdateFromTemplate(asset, template);

            var schedule = Assert.Single(asset.Schedules);
            Assert.Equal("formTemplate::visual", schedule.TemplateId);
            Assert.Equal(start, schedule.StartDate);
            // Worked: the start 2024-01-10 plus the 3-month frequency gives a first due date of
            // 2024-04-10. That is also the asset's only due date, hence its NextDueDate.
            Assert.Equal(new DateTime(2024, 4, 10), schedule.DueDate);
            Assert.Equal(DueStatus.Current, schedule.DueStatus);
            Assert.Equal(new DateTime(2024, 4, 10), asset.NextDueDate);

            var attribute = Assert.Single(asset.Attributes);
            Assert.Equal("attribute::pressure", attribute.Id);
            Assert.Equal("5000", attribute.Value);
            Assert.Equal(new[] { "tag::iron" }, asset.TagIds.Select(n => n.TagId));
        }

        [Fact]
        public void Reapplying_a_template_whose_schedule_changed_frequency_adds_it_with_a_due_date_one_interval_after_the_start()
        {
            var start = new DateTime(2024, 1, 10);
            var asset = Asset.UpdateFromTemplate(WorkflowTests.NewAsset().SetOwnerId("tenant::customer"), NewTemplate(MonthlySchedule("formTemplate::visual", 3, start)));

            // The same form template now recurs every 6 months instead of 3. The assertions expect
            // the new schedule to be added beside the old one rather than replacing it.
            asset = Asset.UpdateFromTemplate(asset, NewTemplate(MonthlySchedule("formTemplate::visual", 6, start)));

            Assert.Equal(2, asset.Schedules.Length);
            var added = asset.Schedules.Single(n => n.Frequency.Unit == 6);
            // 2024-01-10 plus 6 months is 2024-07-10. NextDueDate stays at the earlier 2024-04-10
            // of the 3-month schedule.
            Assert.Equal(new DateTime(2024, 7, 10), added.DueDate);
            Assert.Equal(new DateTime(2024, 4, 10), asset.NextDueDate);
        }

        [Fact]
        public void Applying_a_template_gives_a_new_attribute_the_templates_threshold_values()
        {
            var template = NewTemplate();
            // The thresholds are set only on the template attribute; the asset attribute created
            // from it is expected to carry them over.
            template.Attributes[0].MaxThresholdValue = 9000;
            template.Attributes[0].MinThresholdValue = 100;

            var asset = Asset.UpdateFromTemplate(WorkflowTests.NewAsset().SetOwnerId("tenant::customer"), template);

            var attribute = Assert.Single(asset.Attributes);
            Assert.Equal(9000, attribute.MaxThresholdValue);
            Assert.Equal(100, attribute.MinThresholdValue);
        }

        [Fact]
        public void A_schedule_started_in_the_past_next_occurs_on_its_first_cycle_date_from_today()
        {
            var today = DateTime.UtcNow.Date;
            var schedule = new AssetSchedule { StartDate = today.AddDays(-20), Frequency = new Interval { Type = IntervalType.Week, Unit = 2 } };

            // Worked: cycles fall every 14 days from 20 days ago, at days -20, -6 and +8. The
            // first one not before today is therefore today plus 8.
            Assert.Equal(today.AddDays(8), schedule.NextOccurDate);
        }

        [Fact]
        public void A_weekly_blackout_started_weeks_ago_is_in_its_current_week()
        {
            var start = DateTime.UtcNow.AddDays(-17);
            var blackout = new BlackoutPeriod { StartDate = start, Frequency = new Interval { Type = IntervalType.Week, Unit = 1 } };

            // Worked: weekly cycles from 17 days ago begin at days -17, -10 and -3. The current
            // one starts at start plus 14 and ends a week later, at start plus 21.
            Assert.Equal(start.AddDays(14), blackout.FrequencyCurrentStartDate);
            Assert.Equal(start.AddDays(21), blackout.FrequencyCurrentEndDate);
        }

        [Fact]
        public void A_mass_edit_adds_each_tag_once_and_removes_tags_by_id()
        {
            var template = NewTemplate();

            // tag::iron is already on the template, is inserted again and is also removed. The
            // result keeps only tag::hose, so removal by id outweighs insertion.
            template = AssetTemplate.UpdateFromBasicAssetTemplate(template, new BasicAssetTemplateProperties
            {
                TagIdsToInsert = new[]
                {
                    new TagAssociation { TagId = "tag::iron", TenantId = "tenant::1" },
                    new TagAssociation { TagId = "tag::hose", TenantId = "tenant::1" }
                },
                TagIdsToRemove = new[] { new TagAssociation { TagId = "tag::iron" } },
                ModelNumber = "PV-3"
            });

            Assert.Equal(new[] { "tag::hose" }, template.TagIds.Select(n => n.TagId));
            Assert.Equal("PV-3", template.ModelNumber);
            // Properties the mass edit leaves unset, such as Description, keep their old values.
            Assert.Equal("Plug valve", template.Description);
        }

        [Fact]
        public void A_mass_edit_adds_a_tag_to_a_template_stored_without_a_tag_list()
        {
            // The template is created with a null tag list, so the insert below has to work
            // without an existing list.
            var template = AssetTemplate.CreateNew("tenant::1", null, null, null, "Plug valve", null, null, "manufacturer::1", "PV-2", "PN-2", false, null);

            template = AssetTemplate.UpdateFromBasicAssetTemplate(template, new BasicAssetTemplateProperties
            {
                TagIdsToInsert = new[] { new TagAssociation { TagId = "tag::hose", TenantId = "tenant::1" } }
            });

            Assert.Equal(new[] { "tag::hose" }, template.TagIds.Select(n => n.TagId));
        }

        [Fact]
        public void Tagging_an_asset_twice_keeps_one_tag_and_links_it_for_the_asset_tenant()
        {
            var asset = WorkflowTests.NewAsset("tenant::1");
            var tag = Tag.CreateNew("Iron");
            tag.Id = "tag::iron";

            // The same tag is added twice, under a tenant other than the asset's; one association
            // is expected to remain.
            asset.AddTag("tenant::2", tag).AddTag("tenant::2", tag);
            var renamed = Tag.CreateNew("Iron");
            renamed.Id = "tag::iron";
            // The renamed tag keeps the id tag::iron, which the asset already holds. The
            // assertions expect no second entry and the name to stay "Iron".
            asset.AddTag("tenant::2", renamed.Update(Tag.CreateNew("Frac iron")));

            var association = Assert.Single(asset.TagIds);
            Assert.Equal("tag::iron", association.TagId);
            // The association takes the asset's tenant, tenant::1, not the tenant::2 passed to
            // AddTag.
            Assert.Equal("tenant::1", association.TenantId);
            Assert.Equal("Iron", asset.TagNames);
        }
    }
}
