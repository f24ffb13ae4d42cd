/*
 * Two private helpers of the form domain service that carry a form's results into other records.
 * UpdateAssetAttributes copies the values of fields bound to attribute ids onto the asset's
 * attributes, can add missing attributes, and saves the asset through the asset domain service.
 * UpdateWorkflow reloads the form's workflow and takes one of two paths. It either drops an
 * in-progress form, or detaches forms performed later or never and trims the form list. It then
 * saves the workflow and either creates its next form or deletes it once it is empty.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Services.EmailService;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using PribeVio.TESSALink.Model.Workflows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

#region json.net replacement
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
#endregion

namespace PribeVio.TESSALink.Domain
{
    public partial class FormDomainService :
        DomainService<Form, FormProjection>,
        IFormDomainService
    {
        #region Private Methods

        

        /// <summary>
        /// Updates the asset attributes with values of the form and returns the updated asset.
        /// </summary>
        private async Task<Asset> UpdateAssetAttributes(IForm form, Asset asset)
        {
            // Flattens fields from all sections, skipping sections whose FormFields is null and
            // fields without an AttributeId, so only attribute-bound fields remain.
            var formFields = form
                                .FormSections
                                .Where(n => n.FormFields != null)
                                .SelectMany(n => n.FormFields)
                                .Where(x => !String.IsNullOrEmpty(x.AttributeId))
                                .ToList();

            // With no bound fields the asset is returned as given and no update call is made.
            if (formFields.Any())
            {
                // A null Attributes starts as an empty list, so FindIndex and Add work in both
                // cases.
                var assetAttributes = asset.Attributes != null ? asset.Attributes.ToList() : new List<AssetAttribute>();

                foreach (var formField in formFields)
                {
                    // A null field value stays null rather than becoming a string.
                    var value = formField.Value?.ToString();
                    // Matching is by exact Id equality; FindIndex gives the first match, or -1
                    // when there is none.
                    var attributeIndex = assetAttributes.FindIndex(n => n.Id == formField.AttributeId);

                    if (attributeIndex >= 0)
                    {
                        // A null or empty value leaves the existing attribute value in place, so a
                        // blank field does not clear an attribute.
                        if (!String.IsNullOrEmpty(value))
                            assetAttributes[attributeIndex].Value = value;

                        // The unit is overwritten only when the field carries one.
                        if (formField.UnitOfMeasurement != null)
                            assetAttributes[attributeIndex].UnitOfMeasurement = formField.UnitOfMeasurement;

                        continue;
                    }
                    else if (form.CreateAssetAttributesIfNotExist)
                    {
                        // Example: a field bound to attribute "A" that the asset lacks is appended
                        // with the field's value, limits and defaults when
                        // CreateAssetAttributesIfNotExist is true. When it is false, the field is
                        // ignored.
                        assetAttributes.Add(new AssetAttribute()
                        {
                            DefaultValues = formField.DefaultValues,
                            Id = formField.AttributeId,
                            MaxValue = formField.MaxValue,
                            MinValue = formField.MinValue,
                            UnitOfMeasurement = formField.UnitOfMeasurement,
                            Value = value,
                        });
                    }

                }

                // Attributes are written back whenever at least one bound field exists, even if no
                // value changed.
                asset.SetAttributes(assetAttributes.ToArray());
                // The saved result replaces the local reference, so the caller receives the asset
                // as returned by Update.
                asset = (Asset)await _assetDomainService.Update(asset.TenantId, asset.Id, asset, false, true, true);

            }

            return asset;
        }        

        /// <summary>
        /// Method that updates the workflow the form belongs to: an incomplete form is removed from it,
        /// otherwise the forms performed after it are detached. Then the next workflow form is created,
        /// or the workflow is removed when it holds no forms anymore.
        /// </summary>
        private async Task UpdateWorkflow(string tenantId, Form form, bool isUpdateOperation = false)
        {
            // Forms without a WorkflowId leave workflows untouched.
            if (!String.IsNullOrEmpty(form.WorkflowId))
            {
                var workflow = await _workflowDomainService.GetById(tenantId, form.WorkflowId);
                var workflowForm = workflow.Forms.FirstOrDefault(n => n.Id == form.Id);

                // If the workflow does not list this form, nothing changes and the workflow is not
                // saved.
                if (workflowForm != null)
                {
                    if (form.Status == FormStatus.InProgress)
                    {
                        ((Workflow)workflow).SetStatus(form.Status);
                        ((Workflow)workflow).SetForms(workflow.Forms.Where(n => n.Id != form.Id).ToArray());
                    }
                    else
                    {
                        // Example: with forms performed at 10:00, 11:00 (this form), 12:00 and one
                        // with no date, the 12:00 form and the undated form are selected.
                        var formIdsToRemoveFromWorkflow = workflow
                                                            .Forms
                                                            .Where(n => n.PerformedDate > workflowForm.PerformedDate || n.PerformedDate == null)
                                                            .Select(n => n.Id)
                                                            .ToArray();

                        if (formIdsToRemoveFromWorkflow.Any())
                        {
                            var formsToRemoveFromWorkflow = await base.Repository.FindByIds<Form>(tenantId, formIdsToRemoveFromWorkflow);

                            foreach (var formToRemoveFromWorkflow in formsToRemoveFromWorkflow)
                            {
                                // Clearing both ids before saving each form stops it from pointing
                                // at this workflow after it leaves the list.
                                formToRemoveFromWorkflow.SetWorkflowId(null);
                                formToRemoveFromWorkflow.SetWorkflowNodeId(null);
                                await base.Repository.Update(formToRemoveFromWorkflow.TenantId, formToRemoveFromWorkflow.Id, formToRemoveFromWorkflow);
                            }
                        }

                        ((Workflow)workflow).SetStatus(FormStatus.InProgress);

                        if (isUpdateOperation)
                        {
                            // On update, the form itself stays (<=) and gets its new status; on
                            // create only earlier forms stay (<). Other forms with no PerformedBy are
                            // dropped in both cases.
                            var workflowForms = workflow.Forms.Where(n => n.Id == form.Id || (n.PerformedBy != null && n.PerformedDate <= workflowForm.PerformedDate)).ToList();

                            // The Id condition in the filter keeps this form in the list, so First
                            // finds it.
                            workflowForms.First(n => n.Id == form.Id).Status = form.Status;
                            ((Workflow)workflow).SetForms(workflowForms.ToArray());

                        }
                        else
                        {
                            ((Workflow)workflow).SetForms(workflow.Forms.Where(n => n.PerformedBy != null && n.PerformedDate < workflowForm.PerformedDate).ToArray());
                        }


                    }

                    // The workflow returned by Update replaces the local one, and the emptiness
                    // check below reads from it.
                    workflow = await _workflowDomainService.Update(((Workflow)workflow).TenantId, ((Workflow)workflow).Id, workflow);

                    // An in-progress form that was the only entry leaves the list empty, so the
                    // workflow is deleted instead of getting a next form.
                    if (workflow.Forms.Any())
                    {
                        await CreateWorkflowNextForm(tenantId, ((Workflow)workflow).Id);
                    }
                    else
                    {
                        await _workflowDomainService.RemoveById(tenantId, ((Workflow)workflow).Id);
                    }
                }
            }
        }

        #endregion
    }
}
