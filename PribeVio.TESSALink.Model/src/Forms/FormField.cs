/*
 * Holds one field of a filled-in form: its answer, settings copied from a template, notes,
 * attachments and signature, and warning flags derived from a numeric answer. A field is built
 * empty for deserialization, or copied from a template field with a fresh Id. Each setter of
 * Value, MinValue, MaxValue, MinThresholdValue or MaxThresholdValue reruns CalculateRanges, so the
 * four IsOutOf flags follow the latest inputs whatever order they are assigned in. Those flags and
 * the highlight and visibility flags are JsonIgnore, so they live only in memory and are rebuilt
 * from the serialized numbers when a field is loaded.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Measurements;
using PribeVio.TESSALink.Model.FormTemplates;
using Newtonsoft.Json;
using System.Linq;

namespace PribeVio.TESSALink.Model.Forms
{
    public class FormField : ValueObject
    {
        private Attachment _attachment;
        private Attachment[] _attachments;
        private string _attributeId;
        private string[] _defaultValues;
        private Attachment _diagram;
        private string _displayText;
        private string _id;
        private bool _isNotesHighlighted;
        private bool _isOutOfMaxRange;
        private bool _isOutOfMaxThresholdRange;
        private bool _isOutOfMinRange;
        private bool _isOutOfMinThresholdRange;
        private bool _isPassFail;
        private bool _isRequired;
        private bool _isValueHighlighted;
        /// <summary>
        /// Fields start visible; only an explicit assignment hides them.
        /// </summary>
        private bool _isVisible = true;
        private double? _maxThresholdValue;
        private double? _maxValue;
        private double? _minThresholdValue;
        private double? _minValue;
        private string _name;
        private string _notes;
        private Attachment _signature;
        private byte[] _signatureBytes;
        private string[] _tags;
        private FormFieldType _type;
        private MeasurementUnit? _unitOfMeasurement;
        private object _value;

        /// <summary>
        /// Used when no template is at hand, such as by Json.NET, which picks the public
        /// parameterless constructor; it starts Attachments as an empty array.
        /// </summary>
        public FormField()
        {
            Attachments = new Attachment[0];
        }

        /// <summary>
        /// Gives each field built from a template a newly generated Id, so two fields made from one
        /// template never share an Id; Value and Notes start null, and the range limits are left
        /// unset.
        /// </summary>
        public FormField(FormTemplateField formTemplateField)
        {
            Id = System.Guid.NewGuid().ToString();
            Name = formTemplateField.Name;
            DefaultValues = formTemplateField.DefaultValues;
            DisplayText = formTemplateField.DisplayText;
            IsPassFail = formTemplateField.IsPassFail;
            IsRequired = formTemplateField.IsRequired;
            Tags = formTemplateField.Tags;
            Type = formTemplateField.Type;
            Value = null;
            Notes = null;
            AttributeId = formTemplateField.AttributeId;
            Diagram = formTemplateField.FieldDiagram;
        }

        [JsonProperty("attachment")]
        public Attachment Attachment
        {
            get
            {
                return _attachment;
            }
            set
            {
                SetProperty(ref _attachment, value);
            }
        }

        [JsonProperty("attachments")]
        public Attachment[] Attachments
        {
            get
            {
                // The single attachment is merged only when it has a non-empty InternalName, and
                // matching is by InternalName, so an array entry with the same name keeps its
                // place and no duplicate is added.
                if (_attachment != null && !string.IsNullOrEmpty(_attachment.InternalName))
                {
                    // Ensure the "_attachment" are in the array.
                    if (_attachments != null && !_attachments.Any(x => x.InternalName == _attachment.InternalName))
                    {
                        // The merge is written straight to _attachments, bypassing SetProperty, so
                        // reading the property changes stored state; for example _attachments [a]
                        // with _attachment b reads as [a, b] now and on every later read.
                        _attachments = _attachments.Concat(new[] { _attachment }).ToArray();
                    }

                    // Ensure that _attachments have a value.
                    if (_attachments == null)
                    {
                        _attachments = new[] { _attachment };
                    }
                }

                // Never returns null: an unset array with no usable single attachment reads as
                // empty.
                return _attachments ?? new Attachment[0];
            }
            set
            {
                // Null becomes an empty array and null entries are dropped, so readers can
                // enumerate without null checks.
                SetProperty(ref _attachments, (value ?? new Attachment[0])
                    .Where(n => n != null).ToArray());

                // HasAttachmentOrNotes is computed and has no backing field, so it is signalled
                // here by hand whenever the array it reads changes.
                OnPropertyChanged(nameof(HasAttachmentOrNotes));
            }
        }

        [JsonProperty("attributeId")]
        public string AttributeId
        {
            get
            {
                return _attributeId;
            }
            set
            {
                SetProperty(ref _attributeId, value);
            }
        }

        [JsonProperty("defaultValues")]
        public string[] DefaultValues
        {
            get
            {
                return _defaultValues;
            }
            set
            {
                SetProperty(ref _defaultValues, value);
            }
        }

        [JsonProperty("diagram")]
        public Attachment Diagram
        {
            get
            {
                return _diagram;
            }
            set
            {
                SetProperty(ref _diagram, value);
            }
        }

        [JsonProperty("displayText")]
        public string DisplayText
        {
            get
            {
                return _displayText;
            }
            set
            {
                SetProperty(ref _displayText, value);
            }
        }

        [JsonIgnore]
        public bool HasAttachmentOrNotes
        {
            get
            {
                // True when Notes has any text or Attachments holds at least one item; because it
                // reads the Attachments getter, a named single Attachment counts too.
                return !string.IsNullOrEmpty(Notes) || (Attachments?.Any() ?? false);
            }
        }

        [JsonProperty("id")]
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

        [JsonIgnore]
        public bool IsNotesHighlighted
        {
            get
            {
                return _isNotesHighlighted;
            }
            set
            {
                SetProperty(ref _isNotesHighlighted, value);
            }
        }

        [JsonIgnore]
        public bool IsOutOfMaxRange
        {
            get
            {
                return _isOutOfMaxRange;
            }
            set
            {
                SetProperty(ref _isOutOfMaxRange, value);
            }
        }

        [JsonIgnore]
        public bool IsOutOfMaxThresholdRange
        {
            get
            {
                return _isOutOfMaxThresholdRange;
            }
            set
            {
                SetProperty(ref _isOutOfMaxThresholdRange, value);
            }
        }

        [JsonIgnore]
        public bool IsOutOfMinRange
        {
            get
            {
                return _isOutOfMinRange;
            }
            set
            {
                SetProperty(ref _isOutOfMinRange, value);
            }
        }

        [JsonIgnore]
        public bool IsOutOfMinThresholdRange
        {
            get
            {
                return _isOutOfMinThresholdRange;
            }
            set
            {
                SetProperty(ref _isOutOfMinThresholdRange, value);
            }
        }

        [JsonProperty("isPassFail")]
        public bool IsPassFail
        {
            get
            {
                return _isPassFail;
            }
            set
            {
                SetProperty(ref _isPassFail, value);
            }
        }

        [JsonProperty("isRequired")]
        public bool IsRequired
        {
            get
            {
                return _isRequired;
            }
            set
            {
                SetProperty(ref _isRequired, value);
            }
        }

        [JsonIgnore]
        public bool IsValueHighlighted
        {
            get
            {
                return _isValueHighlighted;
            }
            set
            {
                SetProperty(ref _isValueHighlighted, value);
            }
        }

        [JsonIgnore]
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                SetProperty(ref _isVisible, value);
            }
        }

        [JsonProperty("maxThresholdValue")]
        public double? MaxThresholdValue
        {
            get
            {
                return _maxThresholdValue;
            }
            set
            {
                SetProperty(ref _maxThresholdValue, value);
                // Each limit setter recomputes the flags at once, so a field whose Value arrives
                // before its limits still ends up with matching flags once the last limit is set.
                CalculateRanges();
            }
        }

        [JsonProperty("maxValue")]
        public double? MaxValue
        {
            get
            {
                return _maxValue;
            }
            set
            {
                SetProperty(ref _maxValue, value);
                CalculateRanges();
            }
        }

        [JsonProperty("minThresholdValue")]
        public double? MinThresholdValue
        {
            get
            {
                return _minThresholdValue;
            }
            set
            {
                SetProperty(ref _minThresholdValue, value);
                CalculateRanges();
            }
        }

        [JsonProperty("minValue")]
        public double? MinValue
        {
            get
            {
                return _minValue;
            }
            set
            {
                SetProperty(ref _minValue, value);
                CalculateRanges();
            }
        }

        [JsonProperty("name")]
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

        [JsonProperty("notes")]
        public string Notes
        {
            get
            {
                return _notes;
            }
            set
            {
                SetProperty(ref _notes, value);

                OnPropertyChanged(nameof(HasAttachmentOrNotes));
            }
        }

        [JsonProperty("signature")]
        public Attachment Signature
        {
            get
            {
                return _signature;
            }
            set
            {
                SetProperty(ref _signature, value);
            }
        }

        [JsonIgnore]
        public byte[] SignatureBytes
        {
            // Returns the cached bytes first, otherwise copies Signature.FileBytes into the cache;
            // once cached, assigning a different Signature does not change the result until
            // SignatureBytes itself is set, and the result is null when neither source has bytes.
            get
            {
                if (_signatureBytes != null)
                {
                    return _signatureBytes;
                }

                if (Signature != null && Signature.FileBytes != null)
                {
                    _signatureBytes = Signature.FileBytes;
                }

                return _signatureBytes;
            }
            set
            {
                SetProperty(ref _signatureBytes, value);
            }
        }

        [JsonProperty("tags")]
        public string[] Tags
        {
            get
            {
                return _tags;
            }
            set
            {
                SetProperty(ref _tags, value);
            }
        }

        [JsonProperty("type")]
        public FormFieldType Type
        {
            get
            {
                return _type;
            }
            set
            {
                SetProperty(ref _type, value);
            }
        }

        [JsonProperty("unitOfMeasurement")]
        public MeasurementUnit? UnitOfMeasurement
        {
            get
            {
                return _unitOfMeasurement;
            }
            set
            {
                SetProperty(ref _unitOfMeasurement, value);
            }
        }

        [JsonProperty("value")]
        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                SetProperty(ref _value, value);
                // Changing the answer reruns the same checks against the current limits.
                CalculateRanges();
            }
        }

        /// <summary>
        /// True when a numeric answer lies in the band just below MaxValue whose width is
        /// MaxThresholdValue percent of MaxValue, both ends included; MaxValue 100 and
        /// MaxThresholdValue 10 give 90 to 100, so 95 is true and 105 is false. Non-Number types,
        /// empty answers, text that does not parse and missing limits all give false.
        /// </summary>
        public bool CalculateMaxThresholdRange()
        {
            string stringValue = Value?.ToString();
            if (Type == FormFieldType.Number && !string.IsNullOrEmpty(stringValue))
            {
                if (MaxValue != null && MaxThresholdValue != null)
                {
                    double maxThresholdValue = MaxValue.Value - (MaxValue.Value * MaxThresholdValue.Value / 100);
                    // double.TryParse without a format provider uses the current culture, so the
                    // decimal separator it accepts follows the device settings.
                    if (double.TryParse(stringValue, out double result))
                    {
                        return result <= MaxValue && result >= maxThresholdValue;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True only when a numeric answer parses and exceeds MaxValue; with MaxValue 100, an
        /// answer of 105 is true and 100 is false.
        /// </summary>
        private bool CalculateMaxRange()
        {
            string stringValue = Value?.ToString();
            if (Type == FormFieldType.Number && !string.IsNullOrEmpty(stringValue))
            {
                if (MaxValue != null && double.TryParse(stringValue, out double result))
                {
                    return result > MaxValue;
                }
            }
            return false;
        }

        /// <summary>
        /// Mirror of the max check: true only when a numeric answer parses and is below MinValue,
        /// so an answer equal to MinValue is in range.
        /// </summary>
        private bool CalculateMinRange()
        {
            string stringValue = Value?.ToString();
            if (Type == FormFieldType.Number && !string.IsNullOrEmpty(stringValue))
            {
                if (MinValue != null && double.TryParse(stringValue, out double result))
                {
                    return result < MinValue;
                }
            }
            return false;
        }

        /// <summary>
        /// True when a numeric answer lies in the band just above MinValue whose width is
        /// MinThresholdValue percent of MinValue, ends included; MinValue 20 and MinThresholdValue
        /// 10 give 20 to 22, so 21 is true, while 19 is false here and sets IsOutOfMinRange
        /// instead.
        /// </summary>
        private bool CalculateMinThresholdRange()
        {
            string stringValue = Value?.ToString();
            if (Type == FormFieldType.Number && !string.IsNullOrEmpty(stringValue))
            {
                if (MinValue != null && MinThresholdValue != null)
                {
                    double minThresholdValue = MinValue.Value + (MinValue.Value * MinThresholdValue.Value / 100);
                    if (double.TryParse(stringValue, out double result))
                    {
                        return result >= MinValue && result <= minThresholdValue;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Recomputes all four flags from the current Value and limits through their setters. On
        /// each side the threshold flag and the range flag cannot both be true, since the band ends
        /// at the limit and the range check starts beyond it.
        /// </summary>
        private void CalculateRanges()
        {
            IsOutOfMinThresholdRange = CalculateMinThresholdRange();
            IsOutOfMinRange = CalculateMinRange();
            IsOutOfMaxThresholdRange = CalculateMaxThresholdRange();
            IsOutOfMaxRange = CalculateMaxRange();
        }
    }
}
