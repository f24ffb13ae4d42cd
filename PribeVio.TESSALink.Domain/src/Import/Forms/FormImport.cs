/*
 * Extends Form with import-only values that Newtonsoft JSON serialization skips because of
 * JsonIgnore: a base asset, status and template names, and lists of attachment and section rows.
 * Every setter goes through the inherited SetProperty. The two list properties carry an
 * ImportGroup attribute naming the dotted column headers that belong to each group.
 */
using PribeVio.Ignite.Attributes;
using System.Collections.Generic;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using Newtonsoft.Json;
using PribeVio.TESSALink.Domain.Import.Assets;

namespace PribeVio.TESSALink.Domain.Import.Forms
{
    public class FormImport : Form
    {
        #region Members

        /// <summary>
        /// Backing field for ImportAttachments.
        /// </summary>
        private List<AttachmentImport> _attachments;
        private IAsset _baseAsset;
        private string _formStatus;
        private string _formTemplate;
        /// <summary>
        /// Backing field for ImportSections.
        /// </summary>
        private List<FormSectionImport> _sections;

        #endregion

        #region Constructors

        public FormImport()
        {
        }

        #endregion

        #region Properties
        [JsonIgnore]
        public IAsset BaseAsset
        {
            get => _baseAsset;
            set => SetProperty(ref _baseAsset, value);
        }

        [JsonIgnore]
        public string FormStatus
        {
            get => _formStatus;
            set => SetProperty(ref _formStatus, value);
        }

        [JsonIgnore]
        public string FormTemplate
        {
            get => _formTemplate;
            set => SetProperty(ref _formTemplate, value);
        }

        /// <summary>
        /// The group's columns are the attachment name, the description and the label name.
        /// </summary>
        [JsonIgnore]
        [ImportGroup(new string[] { "Attachment.Name", "Attachment.Description", "Attachment.AttachmentLabel.Name" })]
        public List<AttachmentImport> ImportAttachments
        {
            get => _attachments;
            set => SetProperty(ref _attachments, value);
        }

        /// <summary>
        /// The group's columns run from the section name down to each field's name, value, notes
        /// and attachment name.
        /// </summary>
        [JsonIgnore]
        [ImportGroup(new string[] { "Section.Name", "Section.Field.Name", "Section.Field.Value", "Section.Field.Notes", "Section.Field.Attachment.Name" })]
        public List<FormSectionImport> ImportSections
        {
            get => _sections;
            set => SetProperty(ref _sections, value);
        }

        #endregion
    }
}
