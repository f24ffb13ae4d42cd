/*
 * Holds one row of an asset's form list, built by one of four factory methods: from an ad-hoc
 * form, a completed form, a completed workflow or a schedule entry. Stored properties go through
 * SetProperty. The setters for Form, FormTemplate, IsWorkflowItem, AssetIds and Workflow also
 * raise change notifications for the computed properties that read them, so bound rows refresh
 * their counts and action buttons. The computed properties read Form first and fall back to
 * FormTemplate when no form exists yet. Any workflow item hides the comment, picture, complete and
 * pass/fail actions.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Workflows;
using System;
using System.Linq;

namespace PribeVio.TESSALink.Mobile.Views
{
    /// <summary>
    /// This class describes the contract of a ViewModel for this view
    /// </summary>
    public class AssetFormListItemViewModel : DomainEntity
    {
        private string _assetId;
        private string[] _assetIds;
        private AssetSchedule _assetSchedule;
        private Form _form;
        private string _formStatusLabel;
        private IFormTemplate _formTemplate;
        private string _id;
        private bool _isAdHoc;
        private bool _isFormItem;
        private bool _isScheduleItem;
        private bool _isWorkflowItem;
        private string _name;
        private string _templateId;
        private string _tenantId;
        private Workflow _workflow;

        public string AssetId
        {
            get
            {
                return _assetId;
            }

            set
            {
                // Assigned straight to the field, so unlike the other stored properties no change
                // notification is raised when the asset id changes.
                _assetId = value;
            }
        }

        public string[] AssetIds
        {
            get
            {
                return _assetIds;
            }

            set
            {
                SetProperty(ref _assetIds, value);
                // IsMassAction is derived from AssetIds, so bound views are told to re-read it
                // whenever the id list is replaced.
                OnPropertyChanged(nameof(IsMassAction));
            }
        }

        public AssetSchedule AssetSchedule
        {
            get
            {
                return _assetSchedule;
            }

            set
            {
                SetProperty(ref _assetSchedule, value);
            }
        }

        /// <summary>
        /// Counts the current form's attachments, or 0 before a form exists; the Form setter
        /// re-notifies it.
        /// </summary>
        public int AttachmentCount => Form != null ? Form.Attachments.Length : 0;

        public int CommentsCount
        {
            get
            {
                if (Form != null)
                {
                    //"comments" is a builtin field included on all forms - if it has anything then it will definitely contain frames (##[)
                    var commentsField = Form.FormSections.SelectMany(n => n.FormFields).FirstOrDefault(n => n.Name.ToLower().Trim() == "comments");

                    if (commentsField != null && commentsField.Value != null)
                    {
                        // Splitting on the frame marker gives one more piece than there are
                        // markers: "##[a]##[b]" splits into "", "a]" and "b]", giving 3 - 1 = 2
                        // comments, and a value with no marker gives 0.
                        return commentsField.Value.ToString().Split("##[").Length - 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }
        }

        public Form Form
        {
            get
            {
                return _form;
            }

            set
            {
                SetProperty(ref _form, value);
                // Every computed property that reads Form is re-notified here, because none of
                // them can tell on its own that the form changed.
                OnPropertyChanged(nameof(FormStatus));
                OnPropertyChanged(nameof(ShowCompleteAction));
                OnPropertyChanged(nameof(ShowPassFailAction));
                OnPropertyChanged(nameof(ShowAddCommentsAction));
                OnPropertyChanged(nameof(AttachmentCount));
                OnPropertyChanged(nameof(CommentsCount));
            }
        }

        /// <summary>
        /// Null rather than a default status when the row has no form yet, as for a schedule with
        /// nothing in progress.
        /// </summary>
        public FormStatus? FormStatus => Form != null ? Form.Status : (FormStatus?)null;

        public string FormStatusLabel
        {
            get
            {
                return _formStatusLabel;
            }

            set
            {
                SetProperty(ref _formStatusLabel, value);
            }
        }

        public IFormTemplate FormTemplate
        {
            get
            {
                return _formTemplate;
            }

            set
            {
                SetProperty(ref _formTemplate, value);
                // The action flags fall back to the template when Form is null, so they must be
                // re-read when it changes.
                OnPropertyChanged(nameof(ShowCompleteAction));
                OnPropertyChanged(nameof(ShowPassFailAction));
                OnPropertyChanged(nameof(ShowAddCommentsAction));
            }
        }

        public string Id
        {
            get
            {
                return _id;
            }

            set
            {
                SetProperty(ref _id, value);
            }
        }

        public bool IsAdHoc
        {
            get
            {
                return _isAdHoc;
            }

            set
            {
                SetProperty(ref _isAdHoc, value);
            }
        }

        public bool IsFormItem
        {
            get
            {
                return _isFormItem;
            }

            set
            {
                SetProperty(ref _isFormItem, value);
            }
        }

        /// <summary>
        /// True only for a non-null, non-empty id list; an empty array counts as a single-asset
        /// row.
        /// </summary>
        public bool IsMassAction => AssetIds != null && AssetIds.Any();

        public bool IsScheduleItem
        {
            get
            {
                return _isScheduleItem;
            }

            set
            {
                SetProperty(ref _isScheduleItem, value);
            }
        }

        public bool IsWorkflowItem
        {
            get
            {
                return _isWorkflowItem;
            }

            set
            {
                SetProperty(ref _isWorkflowItem, value);
                // Each of the four action flags returns false for a workflow item, so all of them
                // depend on this value.
                OnPropertyChanged(nameof(ShowCompleteAction));
                OnPropertyChanged(nameof(ShowPassFailAction));
                OnPropertyChanged(nameof(ShowAddCommentsAction));
                OnPropertyChanged(nameof(ShowAddPictureAction));
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                SetProperty(ref _name, value);
            }
        }

        public bool ShowAddCommentsAction
        {
            get
            {
                //workflow forms => comments will appear on the final step
                if (!IsWorkflowItem)
                {
                    // True when either the form or the template has a comments field, matched
                    // ignoring case and surrounding spaces; unlike the complete and pass/fail
                    // checks, the template is consulted even when a form exists.
                    if ((Form != null && Form.FormSections.SelectMany(n => n.FormFields).Any(n => n.Name.ToLower().Trim() == "comments"))
                        || (FormTemplate != null && FormTemplate.FormTemplateSections.SelectMany(n => n.FormTemplateFields).Any(n => n.Name.ToLower().Trim() == "comments")))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        public bool ShowAddPictureAction => !IsWorkflowItem;

        public bool ShowCompleteAction
        {
            get
            {
                //workflow forms => not complete or failed AND not passfail
                if (!IsWorkflowItem)
                {
                    // With a form, the form must be in progress, have no required field and not be
                    // pass/fail; without one, the template must have no required field and not be
                    // pass/fail. For example, an in-progress form with one required field returns
                    // false.
                    if (
                        (Form != null && Form.Status == Model.Forms.FormStatus.InProgress && !(
                        Form.FormSections.SelectMany(n => n.FormFields).Any(n => n.IsRequired) ||
                        Form.IsPassFail)
                        )
                        || (Form == null && FormTemplate != null && !(
                        FormTemplate.FormTemplateSections.SelectMany(n => n.FormTemplateFields).Any(n => n.IsRequired) ||
                        FormTemplate.IsPassFail))
                        )
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        public bool ShowPassFailAction
        {
            get
            {
                //workflow forms => not complete or failed AND not requiredfield AND passfail
                if (!IsWorkflowItem)
                {
                    // Mirrors ShowCompleteAction but requires pass/fail. For a non-workflow row
                    // whose form is in progress (or that has only a template) and which has no
                    // required fields, exactly one of the two actions shows; with any required
                    // field, neither does.
                    if (
                        (Form != null && Form.Status == Model.Forms.FormStatus.InProgress && !(
                        Form.FormSections.SelectMany(n => n.FormFields).Any(n => n.IsRequired) ||
                        !Form.IsPassFail))
                        || (Form == null && FormTemplate != null && !(
                        FormTemplate.FormTemplateSections.SelectMany(n => n.FormTemplateFields).Any(n => n.IsRequired) ||
                        !FormTemplate.IsPassFail))
                        )
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        public string TemplateId
        {
            get
            {
                return _templateId;
            }

            set
            {
                SetProperty(ref _templateId, value);
            }
        }

        public string TenantId
        {
            get
            {
                return _tenantId;
            }

            set
            {
                SetProperty(ref _tenantId, value);
            }
        }

        public Workflow Workflow
        {
            get
            {
                return _workflow;
            }

            set
            {
                SetProperty(ref _workflow, value);
                // WorkflowStepNumber is computed from the workflow's forms, so it is re-notified
                // when the workflow is replaced.
                OnPropertyChanged(nameof(WorkflowStepNumber));
            }
        }

        /// <summary>
        /// The number of forms the workflow already holds, or 0 without a workflow.
        /// </summary>
        public int WorkflowStepNumber => Workflow != null ? Workflow.Forms.Length : 0;

        /// <summary>
        /// The step of this item's form in the order of the workflow template's nodes (1 for the
        /// first node); 0 without a workflow or a form.
        /// </summary>
        public int WorkflowFormStepNumber => Workflow?.WorkflowTemplate?.WorkflowTemplateNodes != null && Form != null
            ? Array.FindIndex(Workflow.WorkflowTemplate.WorkflowTemplateNodes, n => n.Id == Form.WorkflowNodeId) + 1 : 0;

        /// <summary>
        /// This factory method creates a instance of this model for a specific form process scenario to be displayed within the asset workflow lists
        /// </summary>
        public static AssetFormListItemViewModel CreateFromAdhocForm(Form form, Workflow workflow)
        {
            // The label is always the in-progress value, whatever the form's own status. A form
            // belonging to a workflow shows the workflow's name when one is passed, otherwise the
            // form's own name.
            return new AssetFormListItemViewModel()
            {
                Id = form.Id,
                AssetId = form.Asset.Id,
                IsAdHoc = true,
                IsFormItem = true,
                IsWorkflowItem = form.IsPartOfWorkflow,
                Name = form.IsPartOfWorkflow && workflow != null ? workflow.Name : form.Name,
                FormStatusLabel = Model.Forms.FormStatus.InProgress.GetMobileValue(),
                TemplateId = form.FormTemplateId,
                TenantId = form.TenantId,
                Form = form,
                Workflow = workflow
            };
        }

        /// <summary>
        /// This factory method creates a instance of this model for a specific form process scenario to be displayed within the asset workflow lists
        /// </summary>
        public static AssetFormListItemViewModel CreateFromCompletedForm(Form form, Workflow workflow = null)
        {
            // The label comes from the form's actual status, and IsWorkflowItem stays false, so
            // the action flags are evaluated against this form.
            return new AssetFormListItemViewModel()
            {
                Id = form.Id,
                AssetId = form.Asset.Id,
                IsFormItem = true,
                Name = form.Name,
                FormStatusLabel = form.Status.GetMobileValue(),
                TemplateId = form.FormTemplateId,
                TenantId = form.TenantId,
                Form = form,
                Workflow = workflow
            };
        }

        /// <summary>
        /// This factory method creates a instance of this model for a specific form process scenario to be displayed within the asset workflow lists
        /// </summary>
        public static AssetFormListItemViewModel CreateFromCompletedWorkflow(Workflow workflow, Form lastCompletedForm)
        {
            // The row's Id is the workflow's id, not the form's. Form holds only the last
            // completed form, and the label follows the workflow's status; IsWorkflowItem is true,
            // so no per-form actions show.
            return new AssetFormListItemViewModel()
            {
                Id = workflow.Id,
                AssetId = workflow.Asset.Id,
                IsFormItem = true,
                IsWorkflowItem = true,
                Name = workflow.Name,
                FormStatusLabel = workflow.Status.GetMobileValue(),
                TemplateId = workflow.WorkflowTemplate.Id,
                TenantId = workflow.TenantId,
                Form = lastCompletedForm,
                Workflow = workflow
            };
        }

        /// <summary>
        /// This factory method creates a instance of this model for a specific form process scenario to be displayed within the asset workflow lists
        /// </summary>
        public static AssetFormListItemViewModel CreateFromSchedule(string tenantId, string assetId, AssetSchedule assetSchedule, Form inProgressForm, Workflow inProgressWorkflow, IFormTemplate formTemplate)
        {
            // Id stays null when nothing is in progress. A template id beginning with
            // "workflowTemplate::" marks a workflow row. Name is null if the schedule has no
            // loaded template. With no form, FormTemplate alone drives the action flags.
            return new AssetFormListItemViewModel()
            {
                Id = inProgressForm?.Id,
                AssetSchedule = assetSchedule,
                AssetId = assetId,
                IsScheduleItem = true,
                IsWorkflowItem = assetSchedule.TemplateId.StartsWith("workflowTemplate::"),
                Workflow = inProgressWorkflow,
                Name = assetSchedule.Template?.Name,
                FormStatusLabel = Model.Forms.FormStatus.InProgress.GetMobileValue(),
                TemplateId = assetSchedule.TemplateId,
                TenantId = tenantId,
                Form = inProgressForm,
                FormTemplate = formTemplate
            };
        }
    }
}
