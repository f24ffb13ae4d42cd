/*
 * Tests closing a form from its details screen. The constructor builds one stored, in-progress
 * form with two pass/fail fields (Thread unanswered, Seal already failed) and a required text
 * field. It also sets up a fake form service that returns this form from GetById and records every
 * call. OpenForm creates the screen with the given scopes, loads form::1 in view mode and waits
 * for DataLoaded. Each test then calls Pass or Fail without a prompt and checks whether
 * ChangeStatus was called and with which form.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.ViewModels.Forms.FormDetails;
using PribeVio.TESSALink.ViewModels.Services;
using Xunit;

namespace PribeVio.TESSALink.ViewModels.Tests
{
    /// <summary>
    /// Closing a form on the form details screen: the approve/reject scopes, required fields, and the
    /// pass/fail values filled in for unanswered checks.
    /// </summary>
    public class FormDetailTests
    {
        readonly Fake<IFormDomainService> _forms;
        /// <summary>
        /// Collects alert messages and, through the exception handler fake, errors with an "error:"
        /// prefix, so both kinds of failure can be checked in one list.
        /// </summary>
        readonly List<string> _alerts = new List<string>();
        readonly Form _stored;
        readonly ServiceProxy _proxy;

        public FormDetailTests()
        {
            _stored = Form.CreateNew("tenant::t1", null, new[]
            {
                new FormSection
                {
                    Name = "Checks",
                    FormFields = new[]
                    {
                        new FormField { Name = "Thread", IsPassFail = true, DefaultValues = new[] { "Pass", "Fail", "N/A" } },
                        new FormField { Name = "Seal", IsPassFail = true, DefaultValues = new[] { "Pass", "Fail", "N/A" }, Value = "Fail" },
                        new FormField { Name = "Inspector notes", IsRequired = true }
                    }
                }
            }, FormStatus.InProgress, "formTemplate::1", null, "Pat Tester", "Hose inspection");

            (IFormDomainService service, Fake<IFormDomainService> fake) = Fake<IFormDomainService>.Create((name, args) => name == "GetById" ? _stored : null);
            _forms = fake;
            _proxy = new ServiceProxy()
                .Add(service)
                .Add(Fake<IUserDomainService>.Create().Service)
                .Add(Fake<IAttachmentLabelDomainService>.Create().Service)
                .Add(Fake<IAssetDomainService>.Create().Service);
        }

        async Task<FormDetailViewModel> OpenForm(params string[] scopes)
        {
            var screen = new FormDetailViewModel(Fakes.User(scopes), Fakes.Alerts(true, _alerts),
                Fake<IApplicationManager>.Create().Service, Fake<ICurrentSessionService>.Create().Service, _proxy,
                Fake<IExceptionHandlerService>.Create((name, args) => { _alerts.Add("error:" + args[0]); return null; }).Service,
                Fake<IImageEditorService>.Create().Service, Fake<ILoadingService>.Create().Service,
                Fake<INavigationService>.Create().Service, Fake<IPhotoCaptureService>.Create().Service, Fakes.Translation())
            {
                Id = "form::1",
                CurrentAction = FormDetailsActions.ViewExisting
            };
            // Load fills Data asynchronously; the flag is set from DataLoaded, so the test waits
            // for the form itself and not just for Load to return.
            var loaded = false;
            screen.DataLoaded += form => loaded = true;
            screen.Load();
            await Wait.Until(() => loaded);
            return screen;
        }

        /// <summary>
        /// Finds a field by name across all sections; Single throws if the name is missing or
        /// appears more than once.
        /// </summary>
        static FormField Field(Form form, string name) => form.FormSections.SelectMany(x => x.FormFields).Single(x => x.Name == name);

        [Fact]
        public async Task Passing_fills_unanswered_checks_with_the_pass_value_and_stores_the_form_as_passed()
        {
            var screen = await OpenForm("update:form", "approve:form");
            Assert.True(screen.IsEnabled);
            Field(screen.Data, "Inspector notes").Value = "Looks fine";

            // With prompt false the status change runs without the confirmation step.
            await screen.Pass(prompt: false);

            // ChangeStatus must be called exactly once, and the form it stores is its third
            // argument.
            var stored = (Form)Assert.Single(_forms.CallsTo("ChangeStatus")).Args[2];
            Assert.Equal(FormStatus.Pass, stored.Status);
            Assert.Equal("Pass", Field(stored, "Thread").Value);
            // Seal already held Fail, so passing leaves that answer as it was and only the
            // unanswered Thread gets Pass.
            Assert.Equal("Fail", Field(stored, "Seal").Value);
            Assert.Equal("Pat Tester", stored.PerformedBy);
            Assert.NotNull(stored.CompletedDate);
            // Once the form is closed, the screen is no longer editable.
            Assert.False(screen.IsEnabled);
        }

        [Fact]
        public async Task A_form_with_an_empty_required_field_is_not_closed()
        {
            var screen = await OpenForm("update:form", "reject:form");

            // Inspector notes is left empty, so failing is refused before anything is stored and
            // an error alert is shown.
            await screen.Fail(prompt: false);

            Assert.Empty(_forms.CallsTo("ChangeStatus"));
            Assert.Equal(FormStatus.InProgress, screen.Data.Status);
            Assert.Contains(_alerts, x => x.StartsWith("ShowError"));
        }

        [Fact]
        public async Task Passing_needs_the_approve_scope()
        {
            // The user holds reject but not approve, so Pass is refused with a permission alert
            // even though the required field is filled.
            var screen = await OpenForm("update:form", "reject:form");
            Field(screen.Data, "Inspector notes").Value = "Looks fine";

            await screen.Pass(prompt: false);

            Assert.Empty(_forms.CallsTo("ChangeStatus"));
            Assert.Contains(_alerts, x => x.Contains("YouDoNotHavePermissionToPerformThisAction"));
        }
    }
}
