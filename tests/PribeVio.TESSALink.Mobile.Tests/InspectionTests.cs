/*
 * Tests of inspecting an asset, each run against the one shared MobileApp, with domain services
 * swapped for fakes through MobileApp.Domain.Set. A test navigates on the UI thread through
 * BackgroundProcessingService, waits with MobileApp.Shows until the screen it wants is on top,
 * then drives that screen's controls, found by walking its element tree. The Collection attribute
 * puts these tests in one xUnit collection, so they do not run at the same time as each other,
 * which matters because the app, its current user and its navigation stack are static and shared
 * between tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite.Intervals;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.Views;
using PribeVio.TESSALink.Mobile.Views.Shared;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Jobs;
using Xamarin.Forms;
using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>
    /// Inspecting an asset: failing a form with a reorder, a photo edited before it is kept, the
    /// count of missing fields, the schedule page's intervals, and a job task's form register.
    /// </summary>
    [Collection(nameof(MobileApp))]
    public class InspectionTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so Start runs before every test, but the
        /// guard inside Start sets the app up only the first time.
        /// </summary>
        public InspectionTests() => MobileApp.Start();

        /// <summary>
        /// The search walks the page's Content depth first and takes the first match. First throws
        /// if nothing matches, and the cast throws if the page is not a ContentPage.
        /// </summary>
        static T Find<T>(Page page, Func<T, bool> match) where T : Element =>
            MobileApp.Descendants(((ContentPage)page).Content).OfType<T>().First(match);

        /// <summary>
        /// The radio button is picked by group name and by its Content as a string. It is checked
        /// on the UI thread, as a tap would be, so the bindings it drives run there too.
        /// </summary>
        static void Answer(Page page, string group, string answer) =>
            MobileApp.OnMain(() => Find<RadioButton>(page, x => x.GroupName == group && (string)x.Content == answer).IsChecked = true);

        /// <summary>
        /// Builds an in-progress form for asset H-1005 with a single "Checks" section holding the
        /// given fields. With no fields, that section is empty.
        /// </summary>
        static Form ValveForm(params FormField[] fields)
        {
            var asset = Asset.CreateNew("tenant::t1").SetNumber("H-1005");
            asset.Id = "asset::h1005";
            var form = Form.CreateNew("tenant::t1", new FormAsset(asset), new[] { new FormSection { Name = "Checks", FormFields = fields } }, FormStatus.InProgress, "template-1", null, "pat", "Visual Inspection");
            form.Id = "form-1";
            // As read from storage.
            form.SetIsDirty(false);
            return form;
        }

        [Fact]
        public async Task Failing_with_reorder_answered_before_scrap_no_keeps_the_reorder_and_opens_the_reorder_request()
        {
            ((TESSALink.ViewModels.CurrentUser)App.CurrentUser).Scopes = new[] { "reject:form", "create:reorder", "update:asset" };
            // ChangeStatus answers with args[2], the form the screen passed in, and every other
            // call answers null.
            var forms = Fake<IFormDomainService>.Create((name, args) => name == "ChangeStatus" ? args[2] : null);
            MobileApp.Domain.Set(forms.Service);
            var contact = Model.ReorderContacts.ReorderContact.CreateNew("tenant::t1", "Parts desk", "parts@example.com", "Pat", "Parts");
            // GetAll gives one reorder contact, and every other call on this service answers null.
            MobileApp.Domain.Set(Fake<IReorderContactDomainService>.Create((name, args) => name == "GetAll" ? new Model.ReorderContacts.IReorderContact[] { contact } : null).Service);
            MobileApp.Show(null);
            MobileApp.OnMain(() => App.BackgroundProcessingService.Navigate<AssetFormDetailsPassFailView>(new AssetFormDetailsPassFailViewMessage(ValveForm(), null, null, null)));
            var page = await MobileApp.Shows<AssetFormDetailsPassFailView>();
            var screen = (AssetFormDetailsPassFailViewModel)page.BindingContext;

            // The reorder question is answered before the scrap question, so the test checks that
            // answering scrap "No" does not clear the reorder answer.
            Answer(page, "Result", "Fail");
            Answer(page, "Reorder", "Yes");
            Answer(page, "Scrap", "No");

            Assert.True(screen.ReorderAsset);
            Assert.False(screen.DoNotReorderAsset);
            // Find throws if the page has no button labelled "Fail", so the visibility assert that
            // follows checks a button that exists.
            var fail = Find<Button>(page, x => x.Text == "Fail");
            Assert.True(fail.IsVisible);
            MobileApp.OnMain(() => fail.Command.Execute(null));
            // Failing with reorder "Yes" must lead to the reorder request screen.
            await MobileApp.Shows<CreateReorderView>();
            // Single requires exactly one ChangeStatus call, and its third argument is the form as
            // the screen changed it.
            var failed = (Form)forms.Fake.CallsTo("ChangeStatus").Single().Args[2];
            Assert.Equal(FormStatus.Fail, failed.Status);
        }

        [Fact]
        public async Task A_photo_saved_in_the_image_editor_comes_back_once_and_the_editor_closes()
        {
            // Any bytes serve as the photo here, since the test only checks that the same bytes
            // come back.
            var bytes = System.IO.File.ReadAllBytes(System.IO.Path.Combine(AppContext.BaseDirectory, "App.xaml"));
            var main = MobileApp.Show(null);
            Task<byte[]> photo = null;

            // The photo task is started on the UI thread, and awaiting it finishes only once the
            // editor has given back a result.
            MobileApp.OnMain(() => photo = App.PhotoCaptureService.PhotoAnnotate("tenant::t1", "valve.png", bytes));

            // The editor is pushed modally, wrapped in a NavigationPage, as the next line expects.
            await Wait.Until(() => main.Navigation.ModalStack.Any());
            var editor = (ImageEditorPage)((NavigationPage)main.Navigation.ModalStack.Last()).CurrentPage;
            // As the platform does once the modal is shown.
            MobileApp.OnMain(() => ((IPageController)editor).SendAppearing());
            // Activating the Save toolbar item does what tapping it would.
            MobileApp.OnMain(() => ((IMenuItemController)editor.ToolbarItems.Single(x => x.Text == "Save")).Activate());

            Assert.Equal(bytes, await photo);
            // An empty modal stack shows that the editor has closed after saving.
            await Wait.Until(() => !main.Navigation.ModalStack.Any());
        }

        [Fact]
        public async Task A_signed_signature_field_is_not_counted_missing()
        {
            ((TESSALink.ViewModels.CurrentUser)App.CurrentUser).Scopes = new[] { "update:form", "complete:form" };
            // A fake with no handler, since this test only needs the service to be there.
            MobileApp.Domain.Set(Fake<IFormDomainService>.Create().Service);
            var signature = new FormField { Id = "sig", Name = "Inspector signature", Type = FormFieldType.Signature };
            // Both fields start empty, so two fields are counted missing.
            var form = ValveForm(new FormField { Id = "remarks", Name = "Remarks", Type = FormFieldType.Text }, signature);
            MobileApp.Show(null);
            MobileApp.OnMain(() => App.BackgroundProcessingService.Navigate<AssetFormDetailsView>(new AssetFormDetailsViewMessage(new AssetFormListItemViewModel { Id = form.Id, Form = form }, (AssetFormListViewModel)null)));
            var page = await MobileApp.Shows<AssetFormDetailsView>();
            // Attach sends the PageLoaded message an ExtendedContentPage gets once its view is
            // attached, as the platform renderer does.
            MobileApp.Attach(page);
            var screen = (AssetFormDetailsViewModel)page.BindingContext;
            Assert.Equal(2, screen.MissingFieldsCount);

            // What the signature pad leaves on the field once signed.
            MobileApp.OnMain(() => signature.Signature = new Ignite.Attachment { Name = "sig.png", FileBytes = new byte[] { 1, 2, 3 } });

            // Once the signature is set, only Remarks is still empty, so the count drops from 2 to
            // 1.
            await Wait.Until(() => screen.MissingFieldsCount == 1);
            // The page's label shows the count in the form "N field(s) missing".
            Assert.Equal("1 field(s) missing", Find<Label>(page, x => x.Text?.EndsWith("field(s) missing") == true).Text);
        }

        [Fact]
        public async Task The_schedule_page_shows_the_frequency_picked_in_its_editor()
        {
            // A frequency of 1 day and a warning of 30 days, so the page first shows "1 Day(s)".
            var schedule = new AssetSchedule { StartDate = DateTime.UtcNow, Frequency = new Interval { Type = IntervalType.Day, Unit = 1 }, Warning = new Interval { Type = IntervalType.Day, Unit = 30 }, TenantId = "tenant::t1" };
            MobileApp.Show(null);
            // The page is opened with an object array of the schedule and the ids of two assets.
            MobileApp.OnMain(() => App.BackgroundProcessingService.Navigate<AddScheduleView>(new object[] { schedule, new[] { "asset::a1", "asset::a2" } }));
            var page = await MobileApp.Shows<AddScheduleView>();
            var frequency = Find<Field>(page, x => x.ModelPropertyName == "Frequency");
            Assert.Equal("1 Day(s)", frequency.Value);

            // Tapping the field's first tap gesture opens its FieldDetails editor.
            MobileApp.OnMain(() => frequency.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(frequency));
            var editor = await MobileApp.Shows<FieldDetails>();
            MobileApp.Attach(editor);
            var choices = MobileApp.Descendants(editor.Content).OfType<Syncfusion.ListView.XForms.SfListView>().First();
            // Only the interval type is picked, so the unit stays 1.
            MobileApp.OnMain(() => choices.SelectedItem = IntervalType.Year);
            MobileApp.OnMain(() => ((FieldDetailsViewModel)editor.BindingContext).ConfirmCommand.Execute(null));

            // The wait ends when confirming has popped the editor and the schedule page is back on
            // top.
            await Wait.Until(() => MobileApp.Top == page);
            // Confirming wrote Year onto the schedule's own Frequency, and the field now shows 1
            // as "1 Year(s)".
            Assert.Equal(IntervalType.Year, schedule.Frequency.Type);
            Assert.Equal("1 Year(s)", frequency.Value);
        }

        [Fact]
        public async Task Cancelling_the_edit_of_an_existing_schedule_keeps_its_start_date_and_intervals()
        {
            // A fixed start date lets the assert compare it exactly after cancelling.
            var start = new DateTime(2025, 6, 1, 0, 0, 0, DateTimeKind.Utc);
            // The schedule has an Id, so the page opens it as an existing schedule to edit.
            var schedule = new AssetSchedule { Id = "schedule-1", StartDate = start, Frequency = new Interval { Type = IntervalType.Month, Unit = 1 }, Warning = new Interval { Type = IntervalType.Day, Unit = 30 }, TenantId = "tenant::t1" };
            AssetFormListViewModel forms = null;
            // The form list view model is taken from the app's container on the UI thread and is
            // passed along as the page's second argument.
            MobileApp.OnMain(() => forms = (AssetFormListViewModel)App.ServiceProvider.GetService(typeof(AssetFormListViewModel)));
            MobileApp.Show(null);
            // As the form details page opens the asset's schedule for editing.
            MobileApp.OnMain(() => App.BackgroundProcessingService.Navigate<AddScheduleView>(schedule, forms));
            var page = await MobileApp.Shows<AddScheduleView>();

            // SendClicked raises the Cancel button's click as a tap would.
            MobileApp.OnMain(() => ((IButtonController)Find<Button>(page, x => x.Text == "Cancel")).SendClicked());

            await Wait.Until(() => MobileApp.Top != page);
            // Cancelling must leave the start date and both intervals as they were before the page
            // opened.
            Assert.Equal(start, schedule.StartDate);
            Assert.Equal("1 Month(s)", schedule.Frequency.ToString());
            Assert.Equal("30 Day(s)", schedule.Warning.ToString());
        }

        [Fact]
        public async Task A_job_task_form_that_is_a_workflow_step_is_listed_once_when_filtered_by_in_progress_and_workflows()
        {
            // The form is in progress and has a workflow id, so it matches both filters pressed
            // below.
            var form = ValveForm().SetWorkflowId("workflow::1");
            // GetByIds answers with this one form, which the register lists for the task.
            MobileApp.Domain.Set(Fake<IFormDomainService>.Create((name, args) => name == "GetByIds" ? new IForm[] { form } : null).Service);
            var task = MyJobTask.CreateNew("tenant::t1", "job::1");
            task.Forms = new[] { new MyJobTaskForm { FormId = form.Id } };
            MobileApp.Show(null);
            // As the task list opens a task's forms.
            MobileApp.OnMain(() => App.BackgroundProcessingService.Navigate<AssetFormRegistryView>(MyJob.CreateNew("tenant::t1"), task));
            var page = await MobileApp.Shows<AssetFormRegistryView>();
            var screen = (AssetFormRegistryViewModel)page.BindingContext;
            // The wait ends once the register has loaded the task's one form.
            await Wait.Until(() => screen.Items?.Count == 1);

            // The filter buttons show their counts in their labels, so each has "(1)" here.
            MobileApp.OnMain(() => ((IButtonController)Find<Button>(page, x => x.Text == "In progress (1)")).SendClicked());
            MobileApp.OnMain(() => ((IButtonController)Find<Button>(page, x => x.Text == "Workflows (1)")).SendClicked());

            // With both filters on, a form that matches each of them must still be listed once, so
            // Single must find exactly one item and it must be this form.
            Assert.Same(form, Assert.Single(screen.FilteredItems).Item.Form);
        }
    }
}
