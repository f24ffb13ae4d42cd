/*
 * Opens an existing asset on the classic layout's asset page, inside the container that Classic
 * sets up, and checks its attributes, its schedules and the scheduled form. AssetWithAttribute
 * swaps in an asset service that returns one asset, H-1001, with one attribute row and an optional
 * schedule. OpenAsset then navigates to the asset page as the classic asset list does, raises its
 * Appearing and waits for the loaded data. Each test taps tabs and buttons by their text and looks
 * for labels in the page tree.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Measurements;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Assets;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Mobile.Popups;
using PribeVio.TESSALink.ViewModels.Assets.AssetDetails;
using PribeVio.TESSALink.ViewModels.Assets.Modals.SaveAndFillForm;
using PribeVio.TESSALink.ViewModels.MainContents;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>
    /// Classic layout: an existing asset's page, opened as the asset list opens it.
    /// </summary>
    public partial class ClassicLayoutTests
    {
        /// <summary>
        /// The asset service as the online one answers: the attribute rows come back without their
        /// attributes unless the caller asks for the child dependencies.
        /// </summary>
        static void AssetWithAttribute(AssetSchedule schedule)
        {
            // The default attribute is a number, Working pressure, stored as 5000 in pounds per
            // square inch.
            var pressure = Model.Attributes.Attribute.CreateNew("Working pressure", AttributeDataType.Number);
            pressure.Id = "attribute::pressure";
            AssetWithAttribute(schedule, pressure, 5000, MeasurementUnit.PoundsPerSquareInch);
        }

        static void AssetWithAttribute(AssetSchedule schedule, Model.Attributes.Attribute attribute, object value, MeasurementUnit? unit)
        {
            MobileApp.Domain.Set(Fake<IAssetDomainService>.Create((name, args) =>
            {
                // Only a GetById call with three arguments is answered; any other call gets null,
                // so the page has to load the asset that way.
                if (name != "GetById" || args.Length != 3)
                    return null;
                var asset = Asset.CreateNew("tenant::t1").SetNumber("H-1001").SetDescription("Hose");
                asset.Id = "asset::h-1001";
                asset.OwnerId = "tenant::t1";
                asset.LocationId = "location::1";
                asset.Location = IdNameValueObject.CreateNew("location::1", "Main Yard");
                asset.Tags = new[] { TenantIdNameValueObject.CreateNew("tag::1", "Hose", "tenant::t1") };
                // A null schedule gives an empty schedule list, not a null one.
                asset.Schedules = schedule == null ? new AssetSchedule[0] : new[] { schedule };
                // The row carries its attribute only when the third argument is true, so the
                // attribute's name shows only if the page asks for the child dependencies.
                asset.Attributes = new[] { new AssetAttribute { Id = attribute.Id, Value = value, UnitOfMeasurement = unit, Attribute = (bool)args[2] ? attribute : null } };
                return asset;
            }).Service);
        }

        static async Task<(AssetDetailView Page, AssetDetailViewModel Screen)> OpenAsset(NavigationPage main)
        {
            // What the classic home loads before any asset opens.
            MainContentsViewModel.Attributes ??= new ObservableCollection<Model.Attributes.Attribute>();
            MainContentsViewModel.Manufacturers ??= new ObservableCollection<IdNameValueObject>();
            var details = (AssetDetailViewModel)Resolve<IAssetDetailViewModel>();
            details.Id = "asset::h-1001";
            // The id and ViewExisting are set before navigating, as the asset list sets them.
            details.CurrentAction = AssetDetailsActions.ViewExisting;
            MobileApp.OnMain(() => App.NavigationService.NavigateAsync(nameof(AssetDetailView), details));
            // The page arrives wrapped in a CustomNavigationPage pushed on the main page's stack.
            await Wait.Until(() => main.Navigation.NavigationStack.LastOrDefault() is CustomNavigationPage shown && shown.CurrentPage is AssetDetailView);
            var page = (AssetDetailView)((CustomNavigationPage)main.Navigation.NavigationStack.Last()).CurrentPage;
            // As Android shows the page: its Appearing loads the view model.
            MobileApp.OnMain(() => ((IPageController)page).SendAppearing());
            // Data being set and IsLoading being cleared mark the end of the load that Appearing
            // started.
            await Wait.Until(() => details.Data != null && !details.IsLoading);
            return (page, details);
        }

        [Fact]
        public Task An_asset_with_an_attribute_shows_it_on_the_classic_page_and_fills_its_scheduled_form() => Classic(async main =>
        {
            var user = (TESSALink.ViewModels.CurrentUser)App.CurrentUser;
            var scopes = user.Scopes;
            // The current user is shared by the tests, so its scopes are replaced here and
            // restored in finally.
            user.Scopes = new[] { "update:asset" };
            try
            {
                AssetWithAttribute(new AssetSchedule { TemplateId = "formTemplate::visual" });
                var (page, details) = await OpenAsset(main);

                Tap(page, "Attributes");
                var list = page.FindByName<Syncfusion.ListView.XForms.SfListView>("attributesListView");
                Assert.Contains(Views(list).OfType<Label>(), x => x.Text == "Working pressure");
                // Shown to a user who can update the asset: no hiding animation (the tests' ticker never ends one).
                Assert.False(list.AnimationIsRunning("ScaleTo"));
                Tap(page, "Forms");
                Tap(page, "Fill form");
                await Wait.Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is FillFormPopup);
                // Choosing Scheduled form must open the save-and-fill page modally, holding the
                // same data object as the asset page.
                Tap(PopupNavigation.Instance.PopupStack.Last(), "Scheduled form");

                Assert.Same(details.Data, ((SaveAndFillFormViewModel)(await Modal<SaveAndFillFormView>(main)).BindingContext).Data);
                MobileApp.OnMain(() => main.Navigation.PopModalAsync());
            }
            finally
            {
                user.Scopes = scopes;
            }
        });

        [Fact]
        public Task Each_schedule_on_the_classic_asset_page_shows_its_due_date() => Classic(async main =>
        {
            var due = new DateTime(2027, 3, 14);
            AssetWithAttribute(new AssetSchedule { TemplateId = "formTemplate::visual", DueDate = due });
            var (page, _) = await OpenAsset(main);
            Tap(page, "Schedules");

            // "d" formats the date with the current culture's short date pattern.
            Assert.Contains(Views(page).OfType<Label>(), x => x.Text == due.ToString("d"));
        });

        [Fact]
        public Task A_drop_down_attribute_shows_its_chosen_option_on_the_classic_asset_page() => Classic(async main =>
        {
            var colour = Model.Attributes.Attribute.CreateNew("Colour", AttributeDataType.DropDown);
            colour.Id = "attribute::colour";
            // No schedule and no unit; the stored value is the chosen option's text.
            AssetWithAttribute(null, colour, "Red", null);
            var (page, _) = await OpenAsset(main);

            Tap(page, "Attributes");
            var list = page.FindByName<Syncfusion.ListView.XForms.SfListView>("attributesListView");
            Assert.Contains(Views(list).OfType<Label>(), x => x.Text == "Red");
        });
    }
}
