/*
 * Describes a file attachment: metadata that is serialized to JSON, plus the file content and a
 * label object that are held only in memory. Every property writes its backing field through the
 * base SetProperty, and two setters also keep a dependent value in step.
 */
namespace PribeVio.Ignite
{
    using System;
    using Newtonsoft.Json;

    public class Attachment : ValueObject
    {
        private IdNameValueObject _attachmentLabel = null;
        private string _attachmentLabelId;
        private string _contentType;
        private string _description;
        private string _documentId;
        private string _downloadUrl;
        private DateTime? _effectiveDate;
        private byte[] _fileBytes;
        private string _internalName = null;
        private string _name;
        private string _revisionNumber;
        private string _tenantId;
        public Attachment() { }

        #region Properties

        [JsonIgnore]
        public IdNameValueObject AttachmentLabel
        {
            get => _attachmentLabel;
            set
            {
                SetProperty(ref _attachmentLabel, value);
                // Keeps the serialized id in step with the label; assigning null clears the id
                // too.
                AttachmentLabelId = value?.Id;
            }
        }

        [JsonProperty("attachmentLabelId")]
        public string AttachmentLabelId
        {
            get => _attachmentLabelId;
            set => SetProperty(ref _attachmentLabelId, value);
        }

        [JsonProperty("contentType")]
        public string ContentType
        {
            get => _contentType;
            set => SetProperty(ref _contentType, value);
        }

        [JsonProperty("description")]
        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        [JsonProperty("documentId")]
        public string DocumentId {
            get => _documentId;
            set => SetProperty(ref _documentId, value);
        }

        [JsonProperty("downloadUrl")]
        public string DownloadUrl {
            get => _downloadUrl;
            set => SetProperty(ref _downloadUrl, value);
        }

        [JsonProperty("effectiveDate")]
        public DateTime? EffectiveDate
        {
            get => _effectiveDate;
            set => SetProperty(ref _effectiveDate, value);
        }

        [JsonIgnore]
        public byte[] FileBytes {
            get => _fileBytes;
            set
            {
                SetProperty(ref _fileBytes, value);
                // FileSizeMB has no setter of its own and is computed from FileBytes, so its
                // change is signalled here explicitly.
                OnPropertyChanged(nameof(FileSizeMB));
            }
        }

        [JsonIgnore]
        public string FileSizeMB => FileBytes != null ? (FileBytes.Length / 1024f / 1024f).ToString("N2") : string.Empty;

        [JsonProperty("internalName")]
        public string InternalName
        {
            get => _internalName;
            set => SetProperty(ref _internalName, value);
        }

        [JsonProperty("name")]
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        [JsonProperty("revisionNumber")]
        public string RevisionNumber
        {
            get => _revisionNumber;
            set => SetProperty(ref _revisionNumber, value);
        }

        [JsonProperty("tenantId")]
        public string TenantId
        {
            get => _tenantId;
            set => SetProperty(ref _tenantId, value);
        }


        #endregion
    }
}
