/*
 * Drives the form-field editor through the real pages. Each test builds a form from the small
 * field factories and opens it through the background processing service, as the form list does.
 * It then taps a row and types, clicks or taps inside the editor. Finally it checks the field
 * values, the form's counts and the calls recorded by the faked form service. Navigation is
 * asynchronous, so each step that changes the page goes through MobileApp.OnMain and is followed
 * by a wait for the next page on top. OpenRow, Editor and Press chain those waits, and Attach lets
 * each page build its controls before Find searches them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.Views;
using PribeVio.TESSALink.Mobile.Views.Shared;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Jobs;
using Syncfusion.ListView.XForms;
using Syncfusion.SfNumericTextBox.XForms;
using Xamarin.Forms;
using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>
    /// Inspecting an asset: the form's rows open the field editor (FieldDetails), where a value is
    /// typed, tapped or picked, and the editor moves on to the next empty (required) field.
    /// </summary>
    [Collection(nameof(MobileApp))]
    public class FormFieldEditingTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so MobileApp.Start runs before each one.
        /// </summary>
        public FormFieldEditingTests() => MobileApp.Start();

        /// <summary>
        /// The name serves as both Id and Name, so a test finds the form row by its label and
        /// checks the open editor's Label with that same string.
        /// </summary>
        static FormField Text(string name, bool required = false) =>
            new FormField { Id = name, Name = name, Type = FormFieldType.Text, IsRequired = required };

        static FormField Number(string name) =>
            new FormField { Id = name, Name = name, Type = FormFieldType.Number };

        /// <summary>
        /// A pass/fail field is a drop-down with IsPassFail set and three default values. Its
        /// editor offers them as ActionBarButtons, which the tests click by their text.
        /// </summary>
        static FormField PassFail(string name, bool required = false) =>
            new FormField { Id = name, Name = name, Type = FormFieldType.DropDown, IsPassFail = true, IsRequired = required, DefaultValues = new[] { "Pass", "Fail", "N/A" } };

        /// <summary>
        /// The choices become DefaultValues. The editor shows each one as a tappable view whose
        /// BindingContext is the choice string, which is how the first test finds "Galvanised".
        /// </summary>
        static FormField DropDown(string name, params string[] choices) =>
            new FormField { Id = name, Name = name, Type = FormFieldType.DropDown, DefaultValues = choices };

        /// <summary>Opens the form's details screen as the form list does for an existing form, and shows its rows.</summary>
        static async Task<(AssetFormDetailsView Page, AssetFormDetailsViewModel Screen, Fake<IFormDomainService> Forms)> OpenForm(FormStatus status, params FormField[] fields)
        {
            ((TESSALink.ViewModels.CurrentUser)App.CurrentUser).Scopes = new[] { "update:form", "complete:form" };
            // The fake replaces the form domain service, so calls such as Update and ChangeStatus
            // are recorded and can be read back through the third returned value.
            var forms = Fake<IFormDomainService>.Create();
            MobileApp.Domain.Set(forms.Service);
            // All fields go into one section named "Checks", in the order given. Next-field and
            // next-required navigation follow that order, and the assertions on FormFields read
            // values back in it.
            var form = Form.CreateNew("tenant::t1", null, new[] { new FormSection { Name = "Checks", FormFields = fields } }, status, "template-1", null, "pat", "Valve inspection");
            // The list item below takes the same Id as the form.
            form.Id = "form-1";
            var item = new AssetFormListItemViewModel { Id = form.Id, Form = form };
            MobileApp.Show(null);

            // A null list view model is passed, since no form list screen is open behind the
            // details page.
            MobileApp.OnMain(() => App.BackgroundProcessingService.Navigate<AssetFormDetailsView>(new AssetFormDetailsViewMessage(item, (AssetFormListViewModel)null)));

            // Attach is called only after the details view is on top; before that, its rows are
            // not built and Find would see no Field.
            var page = await MobileApp.Shows<AssetFormDetailsView>();
            MobileApp.Attach(page);
            return (page, (AssetFormDetailsViewModel)page.BindingContext, forms.Fake);
        }

        /// <summary>
        /// Searches only the page's Content tree. A null match takes the first element of the type,
        /// and First throws when nothing matches, so a missing control fails the test at once.
        /// </summary>
        static T Find<T>(Page page, Func<T, bool> match = null) where T : Element =>
            MobileApp.Descendants(((ContentPage)page).Content).OfType<T>().First(x => match == null || match(x));

        /// <summary>
        /// Fires the view's first TapGestureRecognizer on the main thread, as a finger tap would. A
        /// view without one makes First throw.
        /// </summary>
        static void Tap(View view) =>
            MobileApp.OnMain(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));

        /// <summary>Taps a form row and waits for its editor.</summary>
        static Task<FieldDetails> OpenRow(Page form, string label)
        {
            // Passes null as the editor before, since no editor is open yet.
            Tap(Find<Field>(form, x => x.Label == label));
            return Editor(null);
        }

        /// <summary>Waits for a field editor other than the one shown before, and lets it build its controls.</summary>
        static async Task<FieldDetails> Editor(FieldDetails before)
        {
            // Opening an editor may first put a LoadingView on top. The work behind that view
            // starts only once it is attached, so that case is handled before waiting again. The
            // check shown != before keeps a Press from returning the editor it started from.
            await Wait.Until(() => MobileApp.Top is LoadingView || (MobileApp.Top is FieldDetails shown && shown != before));
            if (MobileApp.Top is LoadingView loading)
                MobileApp.Attach(loading);
            await Wait.Until(() => MobileApp.Top is FieldDetails shown && shown != before);
            var editor = (FieldDetails)MobileApp.Top;
            // Attaching the editor builds its controls, so Find can reach the Entry, buttons and
            // lists in it.
            MobileApp.Attach(editor);
            return editor;
        }

        static FieldDetailsViewModel Of(FieldDetails editor) => (FieldDetailsViewModel)editor.BindingContext;

        /// <summary>
        /// Runs one of the editor's commands on the main thread and waits for a different
        /// FieldDetails. It suits only commands that move to another field, such as
        /// ViewNextFieldCommand and ViewNextRequiredFieldCommand.
        /// </summary>
        static async Task<FieldDetails> Press(FieldDetails editor, Func<FieldDetailsViewModel, System.Windows.Input.ICommand> command)
        {
            MobileApp.OnMain(() => command(Of(editor)).Execute(null));
            return await Editor(editor);
        }

        /// <summary>
        /// SendClicked raises the button's Clicked and runs its Command, as a real press does.
        /// </summary>
        static void Click(Button button) => MobileApp.OnMain(() => ((IButtonController)button).SendClicked());

        [Fact]
        public async Task Filling_a_form_field_by_field_stores_text_pass_fail_choice_and_number_and_leaves_nothing_missing()
        {
            var (form, screen, _) = await OpenForm(FormStatus.InProgress,
                Text("Serial plate", required: true), Number("Wall thickness"), PassFail("Valve", required: true), DropDown("Finish", "Paint", "Galvanised"));
            var fields = screen.Model.FormSections[0].FormFields;
            // Only Serial plate and Valve are required and both are empty, giving 2.
            Assert.Equal(2, screen.RequiredMissingFieldsCount);

            var editor = await OpenRow(form, "Serial plate");
            // Setting the Entry's text writes straight through to the field's Value; the cancel
            // test shows the same write-through.
            MobileApp.OnMain(() => Find<Entry>(editor).Text = "SP-7");
            // Next required skips the optional number field.
            editor = await Press(editor, x => x.ViewNextRequiredFieldCommand);
            Assert.Equal("Valve", Of(editor).Label);
            Click(Find<ActionBarButton>(editor, x => x.Text == "Fail"));
            // Plain next moves to the field right after Valve, which is Finish.
            editor = await Press(editor, x => x.ViewNextFieldCommand);
            Assert.Equal("Finish", Of(editor).Label);
            Tap(Find<View>(editor, x => Equals(x.BindingContext, "Galvanised") && x.GestureRecognizers.Any()));
            // The last empty field comes next, from the top of the form.
            editor = await Press(editor, x => x.ViewNextFieldCommand);
            Assert.Equal("Wall thickness", Of(editor).Label);
            MobileApp.OnMain(() => Find<SfNumericTextBox>(editor).Text = "12.5");
            MobileApp.OnMain(() => Of(editor).ConfirmCommand.Execute(null));

            await Wait.Until(() => MobileApp.Top == form);
            // Values are read in form order: Serial plate, Wall thickness, Valve, Finish.
            Assert.Equal(new object[] { "SP-7", "12.5", "Fail", "Galvanised" }, fields.Select(x => x.Value));
            Assert.Equal(0, screen.MissingFieldsCount);
            Assert.Equal(0, screen.RequiredMissingFieldsCount);
            // Valve answered "Fail" marks the section as having a failed field.
            Assert.True(screen.Model.FormSections[0].HasFailedField);
            Assert.Equal("FormFieldFail.png", ((FileImageSource)Find<Field>(form, x => x.Label == "Valve").Image).File);
        }

        [Fact]
        public async Task Leaving_the_form_after_answering_a_field_saves_the_answer()
        {
            var (form, screen, forms) = await OpenForm(FormStatus.InProgress, Text("Serial plate"));
            var editor = await OpenRow(form, "Serial plate");
            MobileApp.OnMain(() => Find<Entry>(editor).Text = "SP-7");
            MobileApp.OnMain(() => Of(editor).ConfirmCommand.Execute(null));
            await Wait.Until(() => MobileApp.Top == form);

            // Leaving the form is what triggers the save; confirming the field alone does not call
            // Update.
            MobileApp.OnMain(() => screen.GoBackCommand.Execute(null));

            // The save runs asynchronously, so the test waits for the call before reading its
            // arguments.
            await Wait.Until(() => forms.CallsTo("Update").Any());
            // The form is the third argument of Update; its first field carries the typed value.
            Assert.Equal("SP-7", ((Form)forms.CallsTo("Update").Single().Args[2]).FormSections[0].FormFields[0].Value);
        }

        // Required fields

        [Fact]
        public async Task An_empty_required_field_is_refused_with_a_message_and_its_editor_stays_open()
        {
            var (form, _, _) = await OpenForm(FormStatus.InProgress, Text("Serial plate", required: true));
            var editor = await OpenRow(form, "Serial plate");
            // The required message stays hidden until a confirm is attempted on the empty field.
            Assert.False(Find<Label>(editor, x => x.Text == "This field is required").IsVisible);

            MobileApp.OnMain(() => Of(editor).ConfirmCommand.Execute(null));

            // Checked right after the command with no wait, so the refusal is in place as soon as
            // ConfirmCommand returns.
            Assert.True(Find<Label>(editor, x => x.Text == "This field is required").IsVisible);
            // The short delay gives any navigation time to happen before the test checks that the
            // editor is still on top.
            await Task.Delay(100);
            Assert.Same(editor, MobileApp.Top);
        }

        [Fact]
        public async Task Completing_a_form_with_a_required_field_empty_names_that_field_and_stays_on_the_form()
        {
            var (form, screen, forms) = await OpenForm(FormStatus.InProgress, Text("Serial plate", required: true), Text("Remarks"));

            MobileApp.OnMain(() => screen.CompleteFormCommand.Execute(null));

            Assert.Contains("There is a required field that has not been completed. You must complete this field before continuing.", await MobileApp.AcknowledgeAlert());
            Assert.Contains(MobileApp.Descendants(form.Content).OfType<Label>(), x => x.Text == "The Serial plate field is required.");
            // Remarks is empty too but optional, so only one validation error is listed.
            Assert.Single(screen.ValidationErrors);
            Assert.Same(form, MobileApp.Top);
            // No status change is attempted while a required field is empty.
            Assert.Empty(forms.CallsTo("ChangeStatus"));
        }

        [Fact]
        public async Task Next_required_from_the_last_required_field_goes_back_to_an_earlier_empty_one_past_optional_ones()
        {
            var (form, _, _) = await OpenForm(FormStatus.InProgress, Text("Remarks"), Text("Serial plate", required: true), PassFail("Valve", required: true));
            var editor = await OpenRow(form, "Valve");
            // Valve and Serial plate are both empty and required, yet the count is 1: the field
            // being edited is not counted.
            Assert.Equal(1, Of(editor).RequiredFieldsLeft);

            // No required field follows Valve, so the search wraps to the top and passes over the
            // optional Remarks.
            editor = await Press(editor, x => x.ViewNextRequiredFieldCommand);

            Assert.Equal("Serial plate", Of(editor).Label);
        }

        [Fact]
        public async Task Navigate_on_a_gps_field_with_no_location_yet_stays_on_the_field()
        {
            var (form, _, _) = await OpenForm(FormStatus.InProgress, new FormField { Id = "Site", Name = "Site", Type = FormFieldType.Geolocation });
            var editor = await OpenRow(form, "Site");
            Task navigate = null;

            // The cast to RelayCommandAsync gives a task the test can await. ICommand.Execute
            // returns nothing to wait on.
            MobileApp.OnMain(() => navigate = ((Ignite.ViewModels.RelayCommandAsync)Of(editor).NavigateCommand).ExecuteAsync());

            await navigate;
            Assert.Same(editor, MobileApp.Top);
        }

        // Pass/fail and going back

        [Fact]
        public async Task A_pass_fail_field_of_a_completed_form_keeps_its_answer_when_another_is_tapped()
        {
            var valve = PassFail("Valve");
            valve.Value = "Pass";
            var (form, _, _) = await OpenForm(FormStatus.Completed, valve);
            var editor = await OpenRow(form, "Valve");

            // The form is completed, so the button click leaves the stored "Pass" as it was.
            Click(Find<ActionBarButton>(editor, x => x.Text == "Fail"));

            Assert.Equal("Pass", valve.Value);
        }

        [Fact]
        public async Task Cancelling_an_edit_puts_back_the_value_the_field_had()
        {
            var plate = Text("Serial plate");
            plate.Value = "SP-1";
            var (form, _, _) = await OpenForm(FormStatus.InProgress, plate);
            var editor = await OpenRow(form, "Serial plate");
            // Typing changes the field's Value at once; cancel must undo a value that has already
            // been written.
            MobileApp.OnMain(() => Find<Entry>(editor).Text = "SP-9");
            Assert.Equal("SP-9", plate.Value);

            MobileApp.OnMain(() => Of(editor).CancelCommand.Execute(null));

            await Wait.Until(() => MobileApp.Top == form);
            Assert.Equal("SP-1", plate.Value);
            // The form row shows the restored value as well, not only the model.
            Assert.Equal("SP-1", Find<Field>(form, x => x.Label == "Serial plate").Value);
        }

        [Fact]
        public async Task A_multiline_text_edited_as_the_value_itself_shows_in_its_editor_and_takes_what_is_typed()
        {
            MobileApp.Show(null);
            // A plain string with no property path: the model is the value.
            MobileApp.OnMain(() => App.BackgroundProcessingService.Navigate<FieldDetails>("Worn thread", "", "Remarks", false, true, null, new Field()));
            var editor = await Editor(null);
            // Written in full because this class has its own static method named Editor.
            var text = Find<Xamarin.Forms.Editor>(editor);
            Assert.Equal("Worn thread", text.Text);

            MobileApp.OnMain(() => text.Text = "Thread replaced");

            // With an empty property path the model itself is the string, so the typed text
            // replaces Model.
            Assert.Equal("Thread replaced", Of(editor).Model);
        }

        [Fact]
        public async Task A_multi_select_list_with_no_items_chosen_yet_opens_as_a_list_with_nothing_selected()
        {
            MobileApp.Show(null);
            var parameters = new Model.Reports.Safety.SafetyReportParameters();
            var yard = Ignite.IdNameValueObject.CreateNew("location::yard", "Yard");
            MobileApp.OnMain(() => App.BackgroundProcessingService.Navigate<FieldDetails>(parameters, "Locations", "Locations", false, false, null, new Field { DependentRecords = new[] { yard } }, false, false, null, null, null, true));
            var editor = await Editor(null);

            Assert.Contains(MobileApp.Descendants(((ContentPage)editor).Content).OfType<SfListView>(), x => x.SelectionMode == Syncfusion.ListView.XForms.SelectionMode.Multiple);
            // The yard record is offered in the list, but with nothing chosen yet no item is
            // selected.
            Assert.Empty(Of(editor).SelectedListViewItems);
        }

        [Fact]
        public async Task An_editor_that_fails_to_build_shows_the_error_and_builds_again_when_the_page_next_appears()
        {
            MobileApp.Show(null);
            // A field list with no fields in it: the count of fields left cannot be taken.
            MobileApp.OnMain(() => App.BackgroundProcessingService.Navigate<FieldDetails>("SP-7", "", "Serial plate", false, false, null, new Field { Fields = new List<Field>() }));
            var editor = await Editor(null);

            // The build failure is shown as an alert as the editor first builds.
            var error = await MobileApp.AcknowledgeAlert();
            // Attaching the editor again stands for its next appearance. The build runs again,
            // fails the same way and shows the same message.
            MobileApp.Attach(editor);
            Assert.Equal(error, await MobileApp.AcknowledgeAlert());
        }

        // A colour field (the job's colour on the job screen)

        [Fact]
        public async Task A_colour_field_opens_as_a_list_of_colour_names_not_as_an_image_field()
        {
            ((TESSALink.ViewModels.CurrentUser)App.CurrentUser).Scopes = new[] { "create:my-job" };
            var job = MyJob.CreateNew("tenant::t1");
            MobileApp.Show(null);
            // Opens a new job's details as creatable, with an empty job list, so its Colour row
            // can be tapped like a form row.
            MobileApp.OnMain(() => App.BackgroundProcessingService.Navigate<JobDetailsView>(new JobDetailsMessage(job, new ObservableCollection<MyJob>(), true)));
            var details = await MobileApp.Shows<JobDetailsView>();

            var editor = await OpenRow(details, "Colour");

            Assert.True(Of(editor).IsColor);
            Assert.False(Of(editor).IsImageField);
            // Reads the label texts inside the editor's list. It should hold colour names such as
            // "Red", not hex strings like the one Color.Red.ToHex gives.
            var rows = MobileApp.Descendants(Find<SfListView>(editor)).OfType<Label>().Select(x => x.Text).ToList();
            Assert.Contains("Red", rows);
            Assert.DoesNotContain(Color.Red.ToHex(), rows);
        }
    }
}
