/*
 * Collects the stored-file references held by forms and form templates, and resolves tenant
 * hierarchies from a tenant id. The two file methods walk diagrams, attachments and signatures,
 * and wrap each non-empty internal name in a FileVersion tied to the owning form or template and
 * its tenant. The tenant methods load the full tenant list from the repository, pass it to
 * InternalGetParentTenants or InternalGetTenants, and sort the result by corporate contact name.
 * Only GetParentTenants keeps that list in the memory cache, under one shared key for five
 * minutes; GetTenants reads the repository on every call.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Messaging;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.WebApi.Messages;
using Microsoft.Extensions.Caching.Memory;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain;

public partial class SynchronizationDomainService : DomainService, ISynchronizationDomainService
{
    /// <summary>
    /// Builds the list in a fixed order: form diagrams, form attachments, field attachments,
    /// signature fields, then field diagrams. Nothing is deduplicated, so an internal name
    /// referenced twice yields two entries.
    /// </summary>
    private FileVersion[] GetFormFilesInternalName(Asset[] assets, Form[] forms)
    {
        // Either input missing gives null rather than an empty array, so forms that hold files but
        // come with no assets still produce null.
        if (assets == null || !assets.Any())
        {
            return null;
        }

        if (forms == null || !forms.Any())
        {
            return null;
        }

        var files = new List<FileVersion>();

        // Asset metadata is looked up by the form's asset id; if no asset matches, or the form
        // has no Asset, the metadata passed is null.
        var formDiagrams = forms
            .Where(x => x.Diagram != null && !string.IsNullOrEmpty(x.Diagram.InternalName))
            .Select(x => FileVersion.CreateNew(
                x,
                x.TenantId,
                x.Diagram.InternalName,
                assets.FirstOrDefault(y => y.Id == x.Asset?.Id)?.GetMetadata()
            ));

        // formDiagrams is a deferred query and never null; Any() runs it up to the first match and
        // AddRange then runs it again in full, repeating the asset lookups.
        if (formDiagrams != null && formDiagrams.Any())
        {
            files.AddRange(formDiagrams);
        }

        // Attachments without a label id are skipped. An attachment's own TenantId wins; when it
        // is null or empty, as with "", the form's TenantId is used instead.
        var attachments = forms
            .Where(form => form.Attachments != null && form.Attachments.Any())
            .SelectMany(
                form => form.Attachments
                    .Where(attachment =>
                        attachment != null
                        && !string.IsNullOrEmpty(attachment.AttachmentLabelId)
                        && !string.IsNullOrEmpty(attachment.InternalName)
                    )
                    .Select(z => FileVersion.CreateNew(
                        form,
                        string.IsNullOrEmpty(z.TenantId) ? form.TenantId : z.TenantId,
                        z.InternalName,
                        assets.FirstOrDefault(y => y.Id == form.Asset?.Id)?.GetMetadata()
                    ))
            );

        if (attachments != null && attachments.Any())
        {
            files.AddRange(attachments);
        }

        // Unlike form-level attachments, field attachments need only an internal name, not a label
        // id, and always take the form's tenant.
        var formFieldAttachments = forms
            .Where(form => form.FormSections != null && form.FormSections.Any())
            .SelectMany(form => form.FormSections
                .Where(section => section.FormFields != null && section.FormFields.Any())
                .SelectMany(section => section.FormFields)
                .Where(formField => formField.Attachments != null && formField.Attachments.Any())
                .SelectMany(formField => formField.Attachments)
                .Where(attachment => attachment != null && !string.IsNullOrEmpty(attachment.InternalName))
                .Select(x => FileVersion.CreateNew(form, form.TenantId, x.InternalName, assets.FirstOrDefault(y => y.Id == form.Asset?.Id)?.GetMetadata() ))
            );

        if (formFieldAttachments != null && formFieldAttachments.Any())
        {
            files.AddRange(formFieldAttachments);
        }

        // Only fields typed Signature count here; a Signature object on a field of another type is
        // ignored.
        var signatures = forms
            .Where(form => form.FormSections != null && form.FormSections.Any())
            .SelectMany(form => form.FormSections
                .Where(section => section.FormFields != null && section.FormFields.Any())
                .SelectMany(section => section.FormFields)
                .Where(formField => formField.Type == FormFieldType.Signature && formField.Signature != null && !string.IsNullOrEmpty(formField.Signature.InternalName))
                .Select(x => FileVersion.CreateNew(form, form.TenantId, x.Signature.InternalName, assets.FirstOrDefault(y => y.Id == form.Asset?.Id)?.GetMetadata()))
            );

        if (signatures != null && signatures.Any())
        {
            files.AddRange(signatures);
        }

        // Diagrams are taken from fields of any type, so a signature field that also carries a
        // diagram contributes two entries.
        var formFieldDiagrams = forms
            .Where(form => form.FormSections != null && form.FormSections.Any())
            .SelectMany(form => form.FormSections
                .Where(section => section.FormFields != null && section.FormFields.Any())
                .SelectMany(section => section.FormFields)
                .Where(formField => formField.Diagram != null && !string.IsNullOrEmpty(formField.Diagram.InternalName))
                .Select(x => FileVersion.CreateNew(form, form.TenantId, x.Diagram.InternalName, assets.FirstOrDefault(y => y.Id == form.Asset?.Id)?.GetMetadata()))
            );

        if (formFieldDiagrams != null && formFieldDiagrams.Any())
        {
            files.AddRange(formFieldDiagrams);
        }

        return files.ToArray();
    }

    /// <summary>
    /// Template files get null metadata because templates are not tied to assets. An empty array
    /// gives an empty result.
    /// </summary>
    private FileVersion[] GetFormTemplateFilesInternalName(FormTemplate[] formTemplates)
    {
        var files = new List<FileVersion>();

        var formTemplateDiagram = formTemplates
            .Where(x => x.FormDiagram != null && !string.IsNullOrEmpty(x.FormDiagram.InternalName))
            .Select(x => FileVersion.CreateNew(x, x.TenantId, x.FormDiagram.InternalName, null));

        if (formTemplateDiagram != null && formTemplateDiagram.Any())
        {
            files.AddRange(formTemplateDiagram);
        }

        var formFieldDiagrams = formTemplates
            .Where(formTemplate => formTemplate.FormTemplateSections != null && formTemplate.FormTemplateSections.Any())
            .SelectMany(formTemplate => formTemplate.FormTemplateSections
                .Where(section => section.FormTemplateFields != null && section.FormTemplateFields.Any())
                .SelectMany(section => section.FormTemplateFields)
                .Where(formField => formField.FieldDiagram != null && !string.IsNullOrEmpty(formField.FieldDiagram.InternalName))
                .Select(x => FileVersion.CreateNew(formTemplate, formTemplate.TenantId, x.FieldDiagram.InternalName, null))
            );

        if (formFieldDiagrams != null && formFieldDiagrams.Any())
        {
            files.AddRange(formFieldDiagrams);
        }

        return files.ToArray();
    }

    private async Task<Tenant[]> GetParentTenants(string tenantId)
    {
        if (string.IsNullOrEmpty(tenantId))
        {
            return Array.Empty<Tenant>();
        }

        var repository = UnitOfWork.GetRepository<Tenant>();

        // The whole tenant list is cached under the single key "allTenants", so every tenant id
        // shares one entry.
        var cached = MemoryCache.Get<Tenant[]>("allTenants");

        if (cached == null)
        {
            // On a miss the list is reloaded; calls that miss at the same time each load it, and
            // the last Set wins.
            cached = await repository.GetAll("GetParentTenants");

            // The TimeSpan overload sets absolute expiry, so tenant changes can take up to five
            // minutes to show here.
            MemoryCache.Set("allTenants", cached, TimeSpan.FromMinutes(5));
        }

        return InternalGetParentTenants(tenantId, cached).OrderBy(x => x.CorporateContact.Name).ToArray();
    }

    /// <summary>
    /// Returns ids rather than tenants. A non-empty id always yields at least one element: if "t1"
    /// resolves to no tenants, the result is ["t1"].
    /// </summary>
    private async Task<string[]> GetRelatedTenants(string tenantId)
    {
        if (string.IsNullOrEmpty(tenantId))
        {
            return Array.Empty<string>();
        }

        var tenants = await GetTenants(tenantId);

        if (tenants.Length == 0)
        {
            return new[] { tenantId };
        }

        return tenants.Select(x => x.Id).ToArray();
    }

    /// <summary>
    /// Reads every tenant straight from the repository, bypassing the cache used by
    /// GetParentTenants, and passes null as the third argument to InternalGetTenants.
    /// </summary>
    private async Task<Tenant[]> GetTenants(string tenantId)
    {
        if (string.IsNullOrEmpty(tenantId))
        {
            return Array.Empty<Tenant>();
        }

        var tenants = await UnitOfWork.GetRepository<Tenant>().GetAll("GetTenants");

        return InternalGetTenants(tenantId, tenants, null).OrderBy(x => x.CorporateContact.Name).ToArray();
    }

    /// <summary>
    /// Matches the id overload except that the tenant itself, rather than null, is passed as the
    /// third argument to InternalGetTenants.
    /// </summary>
    private async Task<Tenant[]> GetTenants(Tenant tenant)
    {
        if (tenant == null)
        {
            return Array.Empty<Tenant>();
        }

        var tenants = await UnitOfWork.GetRepository<Tenant>().GetAll("GetTenants");

        return InternalGetTenants(tenant.Id, tenants, tenant).OrderBy(x => x.CorporateContact.Name).ToArray();
    }
}
