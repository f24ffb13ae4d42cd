/*
 * Reads attribute rows from an uploaded file, sorts them into accepted and excluded sets, and can
 * create the accepted ones. VerifyImport loads the main stream through LoadFiles, reads rows
 * through GetAll, and checks each row against earlier rows and against stored attributes to build
 * a Verify result. When importAfterVerify is set and no messages arose, that result goes straight
 * to Import, which creates each accepted attribute through the attribute domain service. Tracking
 * events are sent only when there is something to report.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.TESSALink.Model.Attributes;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using CSVHelper = CsvHelper;

namespace PribeVio.TESSALink.Domain.Import.Attributes
{
    public class AttributeImportDomainService : ImportDomainService<AttributeImport>, IAttributeImportDomainService
    {
        #region Fields
        private readonly IAttributeDomainService _attributeDomainService;
        private readonly IImportRepository<AttributeImport> _attributeimportRepository;
        #endregion

        #region Constructors
        public AttributeImportDomainService(IImportRepository<AttributeImport> attributeImportRepository, IApplicationContext applicationContext, IFileDomainService fileDomainService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode)
             : base(applicationContext, fileDomainService, currentUser, domainServiceProxy, applicationMode) 
        {
            // The attribute service is resolved through the proxy for the current application
            // mode; a null repository stops construction with a TESSALinkException naming the
            // argument.
            _attributeDomainService = domainServiceProxy.GetServiceProxy<IAttributeDomainService>(applicationMode.Mode);

            _attributeimportRepository = attributeImportRepository ?? throw new TESSALinkException("attributeImportRepository");
        }
        #endregion

        #region Methods
        public override async Task<AttributeImport[]> GetAll(Stream stream)
        {
            // The repository's GetAll takes no stream, so FileStream must be assigned first; the
            // stream set here is what that read uses.
            _attributeimportRepository.FileStream = stream;

            return await _attributeimportRepository.GetAll("GetAll");
        }

        public override async Task<ImportResult<AttributeImport>> Import(string tenantId, ImportResult<AttributeImport> imports)
        {
            var addedAttributes = new List<AttributeImport>();

            DateTime processStart = DateTime.UtcNow;

            // Each row gets its own UtcNow modified date before creation; Excluded is copied
            // through unchanged, and each Added entry is the created attribute cast back to
            // AttributeImport.
            foreach (var attribute in imports.Added)
            {
                attribute.SetModifiedDate(DateTime.UtcNow);

                var newAttribute = await _attributeDomainService.CreateNew(attribute);

                addedAttributes.Add(newAttribute as AttributeImport);
            }

            var result = new ImportResult<AttributeImport>
            {
                Added = addedAttributes.ToArray(),
                Excluded = imports.Excluded.ToArray(),
                ImportResultType = ImportResultType.Import,
            };

            if (result.Added != null && result.Added.Any())
            {
                // Track Attribute Data Import ai insights event
                TrackDataImportEvent(tenantId, "Attribute - Data Import", "Record Count", result.Added.Length, processStart);
            }

            return result;
        }

        public override async Task<ImportResult<AttributeImport>> VerifyImport(string tenantId, object importFile, bool importAfterVerify = false, bool isZipFile = false)
        {
            Stream mainFileStream = null;
            var attachmentFiles = new List<ZipArchiveEntry>();

            DateTime processStart = DateTime.UtcNow;

            // The stream and attachment list are passed by ref; the stream LoadFiles leaves in
            // mainFileStream is what GetAll reads below.
            LoadFiles(importFile, ref mainFileStream, ref attachmentFiles, "attribute", isZipFile);

            AttributeImport[] attributes;
            try
            {
                // Read failures and an empty or null row set return early through
                // SetLoadingErrorMessages rather than throwing to the caller.
                attributes = await GetAll(mainFileStream);
            }
            catch(Exception ex)
            {
                return SetLoadingErrorMessages(ex);
            }

            if (attributes == null || attributes.Length == 0)
            {
                return SetLoadingErrorMessages(new TESSALinkException("No data to import"));
            }

            var newAttributes = new List<AttributeImport>();
            var excludeAttributes = new List<AttributeImport>();
            var errorMessages = new List<string>();

            // validate attributes
            var existingAttributes = await _attributeDomainService.GetAll(true, null);
            // duplicateEntries holds names already seen in this file; the stored attributes
            // fetched above are reused for every row.
            var duplicateEntries = new List<string>();
            foreach (var attribute in attributes)
            {
                // Whitespace-only names count as missing: "  " trims to empty, so the row is
                // excluded with a Name is required message.
                if (attribute.Name == null || string.IsNullOrEmpty(attribute.Name) || string.IsNullOrEmpty(attribute.Name.Trim()))
                {
                    excludeAttributes.Add(attribute);
                    errorMessages.Add($"Name is required.");
                    continue;
                }
                else if (duplicateEntries.Any(x => x == attribute.Name))
                {
                    // A later row repeating an earlier name exactly is skipped, going into neither
                    // list and adding no message. The match is case-sensitive, so "Pump" then
                    // "pump" both pass here; only the stored-attribute check below ignores case.
                    continue;
                }
                else
                {
                    duplicateEntries.Add(attribute.Name);
                }

                if (existingAttributes.Any(x => x.Name.Equals(attribute.Name, StringComparison.InvariantCultureIgnoreCase)))
                {
                    excludeAttributes.Add(attribute);
                    errorMessages.Add($"Attribute '{attribute.Name}' already exists.");
                    continue;
                }

                bool hasError = false;

                // IsDefined with a string matches enum member names only and case-sensitively, so
                // a numeric or differently cased TypeName is rejected with a message listing the
                // valid names; once it passes, Parse cannot fail.
                if (string.IsNullOrEmpty(attribute.TypeName) || !Enum.IsDefined(typeof(AttributeDataType), attribute.TypeName))
                {
                    errorMessages.Add($"Attribute: {attribute.Name}. Invalid TypeName. Possible values: {string.Join(", ", Enum.GetNames(typeof(AttributeDataType)))}");
                    hasError = true;
                }
                else
                {
                    attribute.DataType = (AttributeDataType)Enum.Parse(typeof(AttributeDataType), attribute.TypeName);
                }

                if (hasError)
                {
                    excludeAttributes.Add(attribute);
                }
                else
                {
                    newAttributes.Add(attribute);
                }
            }

            var result = new ImportResult<AttributeImport>
            {
                Added = newAttributes.ToArray(),
                Excluded = excludeAttributes.ToArray(),
                ErrorMessages = errorMessages.ToArray(),
                ImportResultType = ImportResultType.Verify
            };

            // Every exclusion adds a message, so zero messages means Excluded is empty and all
            // accepted rows go to Import; otherwise the Verify result is returned without
            // importing.
            if (importAfterVerify && result.ErrorMessages.Length == 0)
            {
                return await this.Import(tenantId, result);
            }

            // The total passed is added plus excluded, so skipped duplicate rows are not counted.
            if (result.ErrorMessages != null && result.ErrorMessages.Any())
            {
                // Track Attribute Data Import Verification ai insights event
                TrackDataValidationEvent(tenantId, "Attribute - Data Import Verification", result.ErrorMessages.Length, result.ExcludedCount, result.AddedCount + result.ExcludedCount, processStart);
            }

            return result;
        }
        #endregion
    }
}
