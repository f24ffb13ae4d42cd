/*
 * Records one well trace reading against a rod asset. It finds the tenant's single "Well Trace
 * Data" attachment label, the one reader whose serial number equals the data's reader id, and the
 * one rod whose chip id matches the data's chip id; each lookup throws when it finds nothing or
 * more than one result. The rod is then moved to the reader's owner and location and gets a new
 * JSON attachment. The serialized data is published as a file under that attachment's internal
 * name, and the rod is saved last.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Custom.WelvoLix;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Text;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.AttachmentLabels;
using PribeVio.Ignite.Domain.Files;

namespace PribeVio.TESSALink.Domain.Custom.WelvoLix
{
    public class WellTraceDomainService : DomainService, IWellTraceDomainService
    {
        private readonly IAssetDomainService _assetDomainService;

        private readonly IAttachmentLabelDomainService _attachmentLabelDomainService;

        private readonly IFileDomainService _fileDomainService;

        private readonly ILocationDomainService _locationDomainService;

        private readonly ITenantDomainService _tenantDomainService;

        public WellTraceDomainService(IApplicationContext applicationContext,
            ITenantDomainService tenantDomainService,
            IAssetDomainService assetDomainService,
            IAttachmentLabelDomainService attachmentLabelDomainService,
            ILocationDomainService locationDomainService,
            IFileDomainService fileDomainService) : base(applicationContext)
        {
            // Each null dependency throws a TESSALinkException whose message is only the parameter
            // name.
            _assetDomainService = assetDomainService ?? throw new TESSALinkException("assetDomainService");
            _attachmentLabelDomainService = attachmentLabelDomainService ?? throw new TESSALinkException("attachmentLabelDomainService");
            _locationDomainService = locationDomainService ?? throw new TESSALinkException("locationDomainService");
            _tenantDomainService = tenantDomainService ?? throw new TESSALinkException("tenantDomainService");
            _fileDomainService = fileDomainService ?? throw new TESSALinkException("fileDomainService");
        }

        public async Task CreateNew(string tenantId, IWellTraceData wellTraceData)
        {
            var tenant = await _tenantDomainService.GetById(tenantId);

            string attachmentLabelName = "Well Trace Data";
            // Labels are looked up by exact name within the calling tenant, so each tenant must
            // define this label itself.
            IAttachmentLabel[] attachmentLabels = await _attachmentLabelDomainService.GetByName(tenantId, attachmentLabelName);

            // A null result and an empty result are both treated as "not found".
            if (attachmentLabels == null || attachmentLabels.Length == 0)
            {
                throw new TESSALinkNotFoundException($"Attachment Label '{attachmentLabelName}' was not found.");
            }

            // Duplicate label names fail with an error instead of picking one, because the
            // attachment needs a single label id.
            if (attachmentLabels.Length > 1)
            {
                throw new ArgumentException($"More than one Attachment Label named {attachmentLabelName} were found.");
            }

            // The search runs across all tenants, but the predicate still limits readers to those
            // owned by tenantId, with the serial number compared by equality.
            var readers = await _assetDomainService.Search(Tenant.Any, x => x.OwnerId == tenantId && x.SerialNumber == wellTraceData.ReaderId);

            if (readers == null || readers.Length == 0)
            {
                throw new TESSALinkNotFoundException($"Reader with id {wellTraceData.ReaderId} was not found.");
            }

            if (readers.Length > 1)
            {
                throw new ArgumentException($"More than one Readers with id {wellTraceData.ReaderId} were found.");
            }

            var reader = readers.First();
            var readerOwner = await _tenantDomainService.GetById(reader.OwnerId);

            // The location is resolved inside the reader owner's tenant, because reader.LocationId
            // belongs to that owner and not to tenantId.
            var readerLocation = await _locationDomainService.GetById(reader.OwnerId, reader.LocationId);

            // Rods are matched with Contains rather than equality, so one chip id can match
            // several rods and trigger the duplicate error below.
            var rods = await _assetDomainService.Search(tenantId, x => x.ChipId.Contains(wellTraceData.ChipId));

            if (rods == null || rods.Length == 0)
            {
                throw new TESSALinkNotFoundException($"Rod with id {wellTraceData.ChipId} was not found.");
            }

            if (rods.Length > 1)
            {
                throw new ArgumentException($"More than one Rods with id {wellTraceData.ChipId} were found.");
            }

            // The cast to the concrete Asset type gives access to SetOwner, SetLocation and
            // SetAttachments.
            Asset rod = (Asset)rods.First();
            rod.SetOwner(readerOwner);
            rod.SetLocation(readerLocation);

            // Existing attachments are copied into a list so the new one can be appended; the
            // rebuilt array then replaces the rod's attachments as a whole.
            List<Attachment> rodAttachments = new List<Attachment>(rod.Attachments);

            // Name and InternalName both use FileInternalName, and the internal name is the key
            // that the published file is stored under.
            var attachment = new Attachment()
            {
                AttachmentLabelId = attachmentLabels.First().Id,
                ContentType = "application/json",
                Description = string.Empty,
                EffectiveDate = wellTraceData.Timestamp,
                InternalName = wellTraceData.FileInternalName,
                Name = wellTraceData.FileInternalName,
                TenantId = tenantId
            };

            rodAttachments.Add(attachment);
            rod.SetAttachments(rodAttachments.ToArray());

            // json to file
            string json = JsonConvert.SerializeObject(wellTraceData);
            // The JSON text is encoded as UTF-8 to match the attachment's application/json content
            // type.
            byte[] bytes = Encoding.UTF8.GetBytes(json);

            // The file is published before the rod is updated, so a failed publish leaves the rod
            // unsaved and without the new attachment.
            await _fileDomainService.PublishFile(tenantId, attachment.InternalName, bytes);

            await _assetDomainService.Update(tenantId, rod.Id, rod);
        }
    }
}
