/*
 * Extends Asset with values that only the import path carries: raw strings for chips, parent
 * number, status and tag names, plus lists of attachment, attribute and schedule rows. Every added
 * property has JsonIgnore, so Newtonsoft.Json leaves them out when an instance is serialized. Each
 * setter goes through the base SetProperty.
 */
using PribeVio.TESSALink.Model.Assets;
using PribeVio.Ignite.Attributes;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PribeVio.TESSALink.Domain.Import.Assets
{
  public class AssetImport : Asset
  {
    private string _chips;
    /// <summary>
    /// The three lists are never created here, so they stay null until a caller assigns them, and
    /// code that reads them must handle null.
    /// </summary>
    private List<AttachmentImport> _importAttachments;
    private List<AssetAttributeImport> _importlAttributes;
    private List<AssetScheduleImport> _importSchedules;
    private string _parentNumber;
    private string _status;
    private string _tagNames;
    public AssetImport() : base()
    {
    }

    [JsonIgnore]
    public string Chips
    {
      get { return _chips; }
      set { SetProperty(ref _chips, value); }
    }

    [JsonIgnore]
    [ImportGroup("Attachment.Name", "Attachment.Description", "Attachment.AttachmentLabel.Name")]
    public List<AttachmentImport> ImportAttachments
    {
      get { return _importAttachments; }
      set { SetProperty(ref _importAttachments, value); }
    }

    /// <summary>
    /// The group paths Attribute.Name, DataType, Uom and DropDownValues match properties that
    /// AssetAttributeImport declares, but Value is not declared in that class.
    /// </summary>
    [JsonIgnore]
    [ImportGroup("Attribute.Name", "Attribute.DataType", "Attribute.Value", "Attribute.Uom", "Attribute.DropDownValues")]
    public List<AssetAttributeImport> ImportAttributes
    {
      get { return _importlAttributes; }
      set { SetProperty(ref _importlAttributes, value); }
    }

    [JsonIgnore]
    [ImportGroup("Schedule.StartDate", "Schedule.Template.Name", "Schedule.ScheduleFrequency.IntervalType", "Schedule.ScheduleFrequency.Unit", "Schedule.ScheduleWarning.IntervalType", "Schedule.ScheduleWarning.Unit")]
    public List<AssetScheduleImport> ImportSchedules
    {
      get { return _importSchedules; }
      set { SetProperty(ref _importSchedules, value); }
    }

    [JsonIgnore]
    public string ParentNumber
    {
      get { return _parentNumber; }
      set { SetProperty(ref _parentNumber, value); }
    }

    [JsonIgnore]
    public string Status
    {
      get { return _status; }
      set { SetProperty(ref _status, value); }
    }

    [JsonIgnore]
    public string TagNames
    {
      get { return _tagNames; }
      set { SetProperty(ref _tagNames, value); }
    }
  }
}
