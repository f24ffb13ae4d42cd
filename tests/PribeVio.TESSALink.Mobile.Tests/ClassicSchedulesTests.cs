/*
 * One classic-layout test that opens Edit asset properties from the main contents navigation
 * command, with fakes for form templates and user preferences in place. It raises Appearing by
 * hand so the view model loads, then taps Add schedule. It sets the new row's template picker by
 * the template's display name and its frequency picker to a month. Finally it checks that the view
 * model's single schedule holds the template's id and a monthly frequency.
 */
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite.Intervals;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Assets;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.ViewModels.Assets.Modals;
using PribeVio.TESSALink.ViewModels.MainContents;
using Xamarin.Forms;
using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>
    /// Classic layout: a schedule added by Edit asset properties.
    /// </summary>
    public partial class ClassicLayoutTests
    {
        [Fact]
        public Task A_schedule_added_in_edit_asset_properties_takes_the_template_and_frequency_picked_on_its_row() => Classic(async main =>
        {
            var contents = (MainContentsViewModel)Resolve<IMainContentsViewModel>();
            var visual = FormTemplate.CreateNew("tenant::t1", new FormTemplateSection[0], "formType::1", false, false, false, false, "Visual Inspection", null, null, null, false, false);
            // The id is set after CreateNew, so the assertion below can compare against a known
            // value.
            visual.Id = "formTemplate::visual";
            MobileApp.Domain.Set(Fake<IFormTemplateDomainService>.Create((name, args) => name == "GetAll" ? new IFormTemplate[] { visual } : null).Service);
            MobileApp.Domain.Set(Fake<IUserPreferencesDomainService>.Create((name, args) => name == "GetPreferences" ? UserPreferences.CreateNew("tenant::t1", "user::1", null, "en-US", false, false, false) : null).Service);

            MobileApp.OnMain(() => contents.NavigationCommand.Execute("editAssetProperties"));
            var page = await Modal<EditAssetPropertiesView>(main);
            var screen = (EditAssetPropertiesViewModel)page.BindingContext;
            // As Android shows the page: its Appearing loads the view model.
            MobileApp.OnMain(() => ((IPageController)page).SendAppearing());
            await Wait.Until(() => screen.IsMobile);
            Tap(page, App.TranslationService.Translate("AddSchedule"));
            MobileApp.OnMain(() =>
            {
                var template = Views(page).OfType<Picker>().Single(x => x.Title == "Form/Workflow");
                // The template is picked by the index of its display name in the picker's items,
                // as a user would pick it. The test then checks that the template id, not the
                // name, reached the schedule.
                template.SelectedIndex = template.Items.IndexOf("Visual Inspection");
                Views(page).OfType<Picker>().Single(x => x.SelectedItem is IntervalType).SelectedItem = IntervalType.Month;
            });

            var schedule = screen.AssetSchedules.Single();
            Assert.Equal(visual.Id, schedule.TemplateId);
            Assert.Equal(IntervalType.Month, schedule.Frequency.Type);
            MobileApp.OnMain(() => main.Navigation.PopModalAsync());
        });
    }
}
