/*
 * Backs a details screen for one AssetAttribute. Load receives the attribute and an optional
 * enabled flag, snapshots it with DeepClone, and for Number attributes computes range warnings and
 * re-runs that check whenever the value or a limit changes. Commands fill the attribute, dropdown
 * and unit lists. GoBackCommand validates a changed model before leaving and offers to restore the
 * snapshot when required fields are missing. Errors and warnings are published by replacing whole
 * collections, so bindings receive a new instance each time.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.Measurements;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.Model.Attributes;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class AssetAttributeDetailsViewModel : DomainObject, IViewModel
    {
        #region fields

        private readonly IAttributeDomainService _attributeDomainService;

        private ObservableCollection<IAttribute> _attributes;
        private ObservableCollection<IdNameValueObject> _validationErrors = new ObservableCollection<IdNameValueObject>();
        private ObservableCollection<IdNameValueObject> _validationWarnings = new ObservableCollection<IdNameValueObject>();

        private string[] _dropdownValues;
        private bool _isReadOnly;
        private string _label;
        private AssetAttribute _model;
        /// <summary>
        /// Deep copy of Model taken in Load; OnGoBack casts it back to AssetAttribute to undo edits
        /// field by field.
        /// </summary>
        private object _originalPropertyValue;
        private string _title;
        private MeasurementUnit[] _unitsOfMeasurement;

        #endregion fields

        #region properties

        public ObservableCollection<IAttribute> Attributes
        {
            get { return _attributes; }
            set { SetProperty(ref _attributes, value); }
        }

        public string[] DropdownValues
        {
            get { return _dropdownValues; }
            set { SetProperty(ref _dropdownValues, value); }
        }

        public IAsyncCommand GoBackCommand { get; set; }

        /// <summary>
        /// Exposes the _isReadOnly field; Load sets it only from an optional second bool argument,
        /// so it stays false otherwise.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isReadOnly; }
            set { SetProperty(ref _isReadOnly, value); }
        }

        /// <summary>
        /// Assigned only as a side effect of Validate, so it reflects the last Validate call rather
        /// than the current model.
        /// </summary>
        public bool IsValid { get; set; }

        public string Label
        {
            get { return _label; }
            set { SetProperty(ref _label, value); }
        }

        public IAsyncCommand LoadAttributesCommand { get; set; }

        public IAsyncCommand LoadDropdownValuesCommand { get; set; }

        public IAsyncCommand LoadUnitsOfMeasurementCommand { get; set; }

        public AssetAttribute Model
        {
            get { return _model; }
            set { SetProperty(ref _model, value); }
        }

        public object OriginalPropertyValue
        {
            get { return _originalPropertyValue; }
            set { SetProperty(ref _originalPropertyValue, value); }
        }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public MeasurementUnit[] UnitsOfMeasurement
        {
            get { return _unitsOfMeasurement; }
            set { SetProperty(ref _unitsOfMeasurement, value); }
        }

        public ObservableCollection<IdNameValueObject> ValidationErrors
        {
            get { return _validationErrors; }
            set { SetProperty(ref _validationErrors, value); }
        }

        public ObservableCollection<IdNameValueObject> ValidationWarnings
        {
            get { return _validationWarnings; }
            set { SetProperty(ref _validationWarnings, value); }
        }

        #endregion properties

        #region constructors

        /// <summary>
        /// The attribute service proxy is chosen once here from the session's connected-services
        /// setting, so a later change to that setting does not affect this instance.
        /// </summary>
        public AssetAttributeDetailsViewModel(ICurrentSessionService currentSessionService,
                                              IDomainServiceProxy domainServiceProxy)
        {
            //Domain Services
            _attributeDomainService = domainServiceProxy.GetServiceProxy<IAttributeDomainService>(currentSessionService.GetUseConnectedServices());

            //Commands
            LoadAttributesCommand = new AsyncCommand(OnLoadAttributes);
            LoadUnitsOfMeasurementCommand = new AsyncCommand(OnLoadUnitsOfMeasurement);
            LoadDropdownValuesCommand = new AsyncCommand(OnLoadDropdownValues);
            GoBackCommand = new AsyncCommand(OnGoBack);
        }

        #endregion constructors

        #region methods

        /// <summary>
        /// values[0] must be an AssetAttribute, or the cast throws InvalidCastException; a null or
        /// empty array leaves the view model untouched.
        /// </summary>
        public async Task Load(params object[] values)
        {
            if (values != null && values.Any())
            {
                Model = (AssetAttribute)values[0];
                // The snapshot is taken before any editing so that OnGoBack can restore the state
                // as loaded.
                OriginalPropertyValue = Model.DeepClone();
                Label = Model.Attribute?.Name;
                Title = Model.Attribute?.Name?.ToUpper();
                if (!(Model.Attribute is null) && Model.Attribute.DataType == AttributeDataType.Number)
                {
                    CheckNumberAttribute();
                    // Only Number attributes subscribe, so other data types never get range
                    // warnings.
                    Model.PropertyChanged += Model_PropertyChanged;
                }

                if (values.Length >= 2)
                {
                    // A second argument that is not a bool is ignored, and IsEnabled keeps its
                    // current value.
                    if (values[1] is bool isEnabled)
                    {
                        IsEnabled = isEnabled;
                    }
                }
            }
        }

        /// <summary>
        /// Requires a non-null Model. Example: a Number attribute with an Id but no
        /// UnitOfMeasurement yields one error, so ValidationErrors holds one entry and the method
        /// returns false.
        /// </summary>
        public bool Validate()
        {
            //Build list of validation errors if any
            var validationErrors = new ObservableCollection<IdNameValueObject>();

            if (string.IsNullOrEmpty(Model.Id) || Model.Attribute is null) validationErrors.Add(IdNameValueObject.CreateNew("Attribute", "The Attribute field is required."));
            if (Model.Attribute?.DataType == AttributeDataType.Number)
            {
                if (Model.UnitOfMeasurement is null) validationErrors.Add(IdNameValueObject.CreateNew("UnitOfMeasurement", "The Unit Of Measurement field is required for Number Attributes."));
            }

            ValidationErrors = validationErrors;
            // Assigns IsValid and returns the same value in one step.
            return IsValid = !validationErrors.Any();
        }

        private void CheckNumberAttribute()
        {
            //Build list of validation warnings if any
            var validationWarnings = new ObservableCollection<IdNameValueObject>();

            // Warnings are computed only when Value's text parses as a double. For example, "12.5"
            // is checked, while null or "abc" publishes an empty list and so clears earlier
            // warnings.
            if (!(Model.Value is null) && double.TryParse(Model.Value.ToString(), out double value))
            {
                // CalculateRanges must run before the IsOutOf flags are read, so that they reflect
                // the current value and limits.
                Model.CalculateRanges();
                if (Model.IsOutOfMaxRange) validationWarnings.Add(IdNameValueObject.CreateNew("value", "Value entered is above max range."));
                if (Model.IsOutOfMinRange) validationWarnings.Add(IdNameValueObject.CreateNew("value", "Value entered is below min range."));
                // Either threshold flag adds the same single message, so when both are set there
                // is still only one entry.
                if (Model.IsOutOfMaxThresholdRange || Model.IsOutOfMinThresholdRange) validationWarnings.Add(IdNameValueObject.CreateNew("value",
                                                                                                         "Value entered is within min warning threshold."));
            }

            ValidationWarnings = validationWarnings;
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to the value and its four limits trigger a recheck; all other property
            // changes are ignored.
            string[] propertiesToCheck = new string[] { "Value", "MaxValue", "MaxThresholdValue", "MinValue", "MinThresholdValue" };
            if (propertiesToCheck.Contains(e.PropertyName))
            {
                CheckNumberAttribute();
            }
        }

        #region commands

        private async Task OnGoBack()
        {
            try
            {
                // Validation and the discard prompt happen only when Model is a non-null
                // ValueObject and dirty; otherwise navigation goes straight back.
                if (!(Model as ValueObject is null) && Model.IsDirty)
                {
                    if (Validate())
                    {
                        await App.BackgroundProcessingService.GoBack();
                    }
                    else
                    {
                        // Answering no keeps the user on the page, with ValidationErrors still
                        // populated.
                        bool result = await App.AlertService.ShowYesNoQuestion("There is one or more missing or invalid required fields. Do you want discard the changes?");
                        if (result)
                        {
                            // Fields are copied back onto the same Model instance rather than
                            // replacing it, so anything holding that reference sees the restored
                            // values.
                            Model.Attribute = (OriginalPropertyValue as AssetAttribute).Attribute;
                            Model.Id = (OriginalPropertyValue as AssetAttribute).Id;
                            Model.MaxThresholdValue = (OriginalPropertyValue as AssetAttribute).MaxThresholdValue;
                            Model.MaxValue = (OriginalPropertyValue as AssetAttribute).MaxValue;
                            Model.MinThresholdValue = (OriginalPropertyValue as AssetAttribute).MinThresholdValue;
                            Model.MinValue = (OriginalPropertyValue as AssetAttribute).MinValue;
                            Model.Value = (OriginalPropertyValue as AssetAttribute).Value;
                            Model.UnitOfMeasurement = (OriginalPropertyValue as AssetAttribute).UnitOfMeasurement;
                            // Clearing the dirty flag after the restore stops the reverted model
                            // from being treated as changed.
                            Model.SetIsDirty(false);
                            await App.BackgroundProcessingService.GoBack();
                        }
                    }
                }
                else
                {
                    await App.BackgroundProcessingService.GoBack();
                }
            }
            catch (Exception ex)
            {
                // Any exception from validation, the prompt or navigation is shown as an error
                // alert instead of escaping the command.
                await App.AlertService.ShowError(ex.Message);
            }
        }

        private async Task OnLoadAttributes()
        {
            //Loading Attributes
            IAttribute[] attributes = await _attributeDomainService.GetAll(true);
            // A null or empty result leaves the previous Attributes collection in place.
            if (attributes != null && attributes.Any())
            {
                Attributes = new ObservableCollection<IAttribute>(attributes);
            }
        }

        private async Task OnLoadDropdownValues()
        {
            //Loading Dropdown Values
            if (!(Model as ValueObject is null))
            {
                // Only DropDown attributes take their choices from Model.DefaultValues; for other
                // types DropdownValues keeps its prior value.
                if (!(Model.Attribute is null) && Model.Attribute.DataType == AttributeDataType.DropDown)
                {
                    DropdownValues = Model.DefaultValues;
                }
            }
        }

        private async Task OnLoadUnitsOfMeasurement()
        {
            //Loading Units of Measurement
            UnitsOfMeasurement = ((MeasurementUnit[])Enum.GetValues(typeof(MeasurementUnit))).OrderBy(x => x.ToString()).ToArray();
        }

        #endregion commands

        #endregion methods
    }
}
