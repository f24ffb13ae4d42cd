/*
 * Extends the asset template model with import-only data: lists of attachment, attribute and
 * schedule import rows plus a tag-name string, each read and written through SetProperty. All four
 * are marked JsonIgnore, so Newtonsoft.Json leaves them out when the template is serialized, and
 * the three lists carry ImportGroup attributes naming their dotted field paths.
 */
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Domain.Import.Assets;
using PribeVio.TESSALink.Model.AssetTemplates;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PribeVio.TESSALink.Domain.Import.AssetTemplates
{
    public class AssetTemplateImport : AssetTemplate
    {
        private List<AttachmentImport> _importAttachments;
        private List<AssetAttributeImport> _importlAttributes;
        private List<AssetScheduleImport> _importSchedules;
        private string _tagNames;

        public AssetTemplateImport() {}

        /// <summary>
        /// Each ImportGroup path here starts with Attachment, matching this list's element type;
        /// the attribute and schedule groups below follow the same prefix pattern.
        /// </summary>
        [JsonIgnore]
        [ImportGroup("Attachment.Name", 
                     "Attachment.Description", 
                     "Attachment.AttachmentLabel.Name")]
        public List<AttachmentImport> ImportAttachments {
            get { return _importAttachments; }
            set { SetProperty(ref _importAttachments, value);}
        }

        [JsonIgnore]
        [ImportGroup("Attribute.Name", 
                     "Attribute.DataType", 
                     "Attribute.Value",
                     "Attribute.Uom",
                     "Attribute.DropDownValues",
                     "Attribute.MinValue",
                     "Attribute.MaxValue" )]
        public List<AssetAttributeImport> ImportAttributes {
            get { return _importlAttributes; }
            set { SetProperty(ref _importlAttributes, value);}
        }

        [JsonIgnore]
        [ImportGroup("Schedule.Template.Name", 
                     "Schedule.ScheduleFrequency.IntervalType", 
                     "Schedule.ScheduleFrequency.Unit",
                     "Schedule.ScheduleWarning.IntervalType",
                     "Schedule.ScheduleWarning.Unit" )]
        public List<AssetScheduleImport> ImportSchedules {
            get { return _importSchedules; }
            set { SetProperty(ref _importSchedules, value);}
        }

        /// <summary>
        /// Unlike the lists above, tag names are held as one string and have no ImportGroup
        /// attribute.
        /// </summary>
        [JsonIgnore]
        public string TagNames {
            get { return _tagNames; }
            set { SetProperty(ref _tagNames, value);}
        }
    }
}
