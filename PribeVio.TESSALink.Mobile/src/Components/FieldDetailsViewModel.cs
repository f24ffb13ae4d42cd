/*
 * Backs a screen that edits one value, the field: Load takes a positional object array, follows a
 * property path on the model by reflection, and keeps the starting value for a later cancel. It
 * also sets a domain-specific type and a group of flags that decide which editor the view shows.
 * The commands then change that property in place, either through SetPropertyValue or directly on
 * Attachment, Asset and FormField models, using the camera, the file picker, barcodes, GPS, a
 * saved signature or pass/fail choices. Confirm checks required values and makes the current value
 * the new original before going back, while cancel restores the original. The next-field commands
 * go back and navigate again with the argument layout that Load reads, so the two must stay in
 * step.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.Intervals;
using PribeVio.Ignite.Measurements;
using PribeVio.Ignite.Services.Maps;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Mobile.Converters;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Mobile.Views;
using PribeVio.TESSALink.ViewModels.Services;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Components
{
    /// <summary>
    /// Bindable properties keep their values through the inherited SetProperty. A few properties,
    /// such as IsEnabled, IsImageField and IsValid, are plain auto-properties instead. Load must
    /// run before any command, because every command reads Model, ModelPropertyName or Field, which
    /// only Load sets.
    /// </summary>
    public class FieldDetailsViewModel : DomainObject, IViewModel
    {
        #region Fields
        private bool _allowMultiple;
        private bool _canSeeNextField = false;
        private bool _canSeeNextRequiredField = false;
        private ObservableCollection<Color> _colors;
        private string _dependentRecordsListPropertyName;
        private Type _domainSpecificFieldType;
        private Field _field;
        private int _fieldsLeft;
        private Type _fieldType;
        private ObservableCollection<object> _filteredListValues;
        private bool _hasNextFields;
        private bool _isAutoComplete;
        private bool _isColor;
        private bool _isFormField;
        private bool _isGpsFormField;
        private bool _isMultiline;
        private bool _isRequired;
        private bool _isSignature;
        private bool _isSignatureFormField;
        private string _label;
        private IAsyncCommand _loadDependentRecordsCommand;
        /// <summary>
        /// Starts as an empty collection, so the map has a list to bind to before Load, UpdateGps
        /// or OnClear puts a new one in place.
        /// </summary>
        private ObservableCollection<GpsCoordinate> _mapPins = new ObservableCollection<GpsCoordinate>();
        private object _model;
        private string _modelPropertyName;
        private Field _nextField;
        private Field _nextRequiredField;
        /// <summary>
        /// Snapshot that CancelChanges writes back. OnConfirm writes this backing field directly
        /// instead of going through OriginalPropertyValue.
        /// </summary>
        private object _originalPropertyValue;
        private int _requiredFieldsLeft;
        /// <summary>
        /// Starts empty rather than null, so the view can bind to it before any selection is made.
        /// </summary>
        private ObservableCollection<object> _selectedListViewItems = new ObservableCollection<object>();

        /// <summary>
        /// Supported image file extenstions
        /// </summary>
        private readonly string[] _validExtensions = { ".JPG", ".BMP", ".GIF", ".PNG" };
        private bool _showActionBar;
        private bool _showRequiredMessage;
        private string _title;
        private bool showUpdateGps;
        #endregion

        #region Events
        /// <summary>
        /// Each event starts with an empty handler, so OnCancel, OnConfirm, Load, OnClear,
        /// UpdateGps and the next-field commands can raise it without a null check.
        /// </summary>
        public event Action OnCloseAction = () => { };
        public event Action OnMapPinLocationChanged = () => { };
        public event Action OnSaveSignature = () => { };
        #endregion

        #region Constructors
        /// <summary>
        /// Wires every command to its handler. ClearCommand, ScanBarcodeCommand and
        /// SelectPassFailFieldValueCommand are synchronous, and all the others are async. The
        /// custom confirm, cancel and go-back commands are not created here; Load takes them from
        /// positions nine to eleven of its arguments.
        /// </summary>
        public FieldDetailsViewModel()
        {
            BackToFormDetailsCommand = new RelayCommandAsync(OnBackToFormDetails);
            CancelCommand = new RelayCommandAsync(OnCancel);
            ConfirmCommand = new RelayCommandAsync(OnConfirm);
            ClearCommand = new RelayCommand(OnClear);
            EditImageCommand = new RelayCommandAsync(OnEditImage);
            GoBackCommand = new RelayCommandAsync(OnGoBack);
            LoadSavedSignatureCommand = new RelayCommandAsync(OnLoadSavedSignature);
            NavigateCommand = new RelayCommandAsync(OnNavigate);
            OpenDiagramCommand = new RelayCommandAsync(OnOpenDiagram);
            PickImageFromFileCommand = new RelayCommandAsync(OnPickImageFromFile);
            PreviewFileCommand = new RelayCommandAsync(OnPreviewFile);
            ScanBarcodeCommand = new RelayCommand(OnScanBarcode);
            SelectPassFailFieldValueCommand = new RelayCommand<string>(OnSelectPassFailFieldValue);
            UpdateGpsCommand = new RelayCommandAsync(OnUpdateGps);
            UseCameraCommand = new RelayCommandAsync(OnUseCamera);
            ViewNextFieldCommand = new RelayCommandAsync(OnViewNextField);
            ViewNextRequiredFieldCommand = new RelayCommandAsync(OnViewNextRequiredField);
            ViewFormFieldAttachmentsCommand = new RelayCommandAsync(OnViewFormFieldAttachments);
            ViewNotesCommand = new RelayCommandAsync(OnViewNotes);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets or sets the command to navigate back to the form details.
        /// </summary>
        public ICommand BackToFormDetailsCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        public ICommand ClearCommand { get; set; }

        public ICommand ConfirmCommand { get; set; }

        /// <summary>
        /// When Load supplies it, OnCancel runs it instead of restoring the original value and
        /// navigating back itself.
        /// </summary>
        public ICommand CustomCancelCommand { get; set; }

        /// <summary>
        /// OnConfirm runs this after it has navigated back, and only when the required-value check
        /// passes.
        /// </summary>
        public ICommand CustomConfirmCommand { get; set; }

        /// <summary>
        /// Gets the command executed when the back button is pressed.
        /// </summary>
        public ICommand CustomGoBackCommand { get; private set; }

        /// <summary>
        /// Command to edit image
        /// </summary>
        public ICommand EditImageCommand { get; set; }

        /// <summary>
        /// Command to go back
        /// </summary>
        public ICommand GoBackCommand { get; set; }
        
        /// <summary>
        /// Command to navigate
        /// </summary>
        public ICommand NavigateCommand { get; set; }

        /// <summary>
        /// Command to open the diagram
        /// </summary>
        public ICommand OpenDiagramCommand { get; set; }

        /// <summary>
        /// Command to pick image
        /// </summary>
        public ICommand PickImageFromFileCommand { get; set; }

        /// <summary>
        /// Command to preview file
        /// </summary>
        public ICommand PreviewFileCommand { get; set; }

        /// <summary>
        /// OnClear calls this only when the field is shown as a tree view and the action has been
        /// assigned.
        /// </summary>
        public Action RefreshTreeView { get; internal set; }
        /// <summary>
        /// Command to scan barcode
        /// </summary>
        public ICommand ScanBarcodeCommand { get; set; }

        /// <summary>
        /// Receives the chosen string and writes it to the model property, unless the field is
        /// read-only.
        /// </summary>
        public ICommand SelectPassFailFieldValueCommand { get; set; }

        /// <summary>
        /// Called at the end of OnClear, when it has been assigned, so the view can move focus back
        /// to the editor.
        /// </summary>
        public Action SetFieldFocusAction { get; internal set; }

        /// <summary>
        /// Command to update gps location
        /// </summary>
        public ICommand UpdateGpsCommand { get; set; }
        /// <summary>
        /// Command to use camera
        /// </summary>
        public ICommand UseCameraCommand { get; set; }
        /// <summary>
        /// Command to view the form field attachments
        /// </summary>
        public ICommand ViewFormFieldAttachmentsCommand { get; set; }

        /// <summary>
        /// Command to view the next same level field
        /// </summary>
        public ICommand ViewNextFieldCommand { get; set; }

        /// <summary>
        /// Command to view the next required field
        /// </summary>
        public ICommand ViewNextRequiredFieldCommand { get; set; }

        /// <summary>
        /// Command to view the notes of the form field
        /// </summary>
        public ICommand ViewNotesCommand { get; set; }

        /// <summary>
        /// Command to load the dependent records.
        /// </summary>
        public IAsyncCommand LoadDependentRecordsCommand
        {
            get { return _loadDependentRecordsCommand; }
            // Load sets this from argument position five and runs it once. The next-field commands
            // pass the next Field's own command in that same position.
            set { SetProperty(ref _loadDependentRecordsCommand, value); }
        }

        /// <summary>
        /// Command to load saved signature
        /// </summary>
        public ICommand LoadSavedSignatureCommand { get; set; }

        /// <summary>
        /// For an attachment whose bytes are being edited, the original is a deep clone made in
        /// Load. The three file members are copied back onto the live attachment, so Model keeps
        /// referring to the same instance. Any other value is written back along the property path
        /// by SetPropertyValue.
        /// </summary>
        public void CancelChanges()
        {
            if (Model is Attachment attachment && OriginalPropertyValue is Attachment originalValue)
            {
                attachment.FileBytes = originalValue.FileBytes;
                attachment.InternalName = originalValue.InternalName;
                attachment.Name = originalValue.Name;
            }
            else
            {
                SetPropertyValue(_originalPropertyValue);
            }
        }

        /// <summary>
        /// Filters the values in DependentRecords enumerable property in Field.
        /// </summary>
        /// <param name="criteria">The string used to filter the values</param>
        public void FilterListValues(string criteria)
        {
            // With no field or no dependent records, FilteredListValues keeps its previous
            // contents.
            if (Field == null || Field.DependentRecords == null)
                return;

            IEnumerable<object> values = null;
            if (string.IsNullOrWhiteSpace(criteria))
            {
                // Blank or whitespace criteria give every record. The cast through IList means
                // DependentRecords must be an IList, as arrays are.
                values = ((IList)Field.DependentRecords).Cast<object>().Select(x => x);
            }
            else if (IsColor)
            {
                // Colour fields ignore DependentRecords. They match the criteria against the
                // converter's colour names, ignoring case, and return the matching colours as hex
                // strings, so the list holds hex values rather than names.
                values = HexToColorNameConverter.Colors.Where(x => x.Value.ToLower().Contains(criteria.ToLower())).Select(x => x.Key.ToHex());
            }
            else
            {
                // Id/name records are matched on Name, and any other record on its ToString text,
                // always as a case-insensitive substring.
                if (Field.DependentRecords is IEnumerable<IdNameValueObject> collection)
                {
                    values = collection.Where(x => x.Name.ToLower().Contains(criteria.ToLower()));
                }
                else
                {
                    values = ((IList)Field.DependentRecords).Cast<object>().Where(x => x.ToString().ToLower().Contains(criteria.ToLower()));
                }
            }

            // Each call builds a new collection rather than changing the old one, so the view
            // receives a single property change.
            FilteredListValues = new ObservableCollection<object>(values);
        }

        /// <summary>
        /// Loads the field details from the navigation values.
        /// </summary>
        /// <param name="values">The model, property name, label, required flag, multiline flag, load command, field and optional settings</param>
        public async Task Load(params object[] values)
        {
            // Any failure here, such as a bad cast of a positional argument or a path segment that
            // is not found, shows the full exception text and navigates back.
            try
            {
                // Argument layout: 0 model, 1 property path, 2 label, 3 required, 4 multiline, 5
                // load command, 6 Field, 7 image flag, 8 colour flag, 9 to 11 custom confirm,
                // cancel and go-back commands, 12 allow-multiple, 13 signature, 14 autocomplete.
                // With fewer than four values nothing is loaded.
                if (values != null && values.Length >= 4)
                {
                    Model = values[0];
                    ModelPropertyName = values[1].ToString();

                    Type modelType = null;
                    PropertyInfo prop = null;
                    object propertyValue = null;

                    // An empty path means the model itself is the value being edited, and its
                    // runtime type becomes the field type.
                    if (string.IsNullOrEmpty(ModelPropertyName))
                    {
                        modelType = Model.GetType();
                        propertyValue = Model;
                    }
                    else
                    {
                        // For a path "A.B", A is read from Model and B is looked up on A's
                        // declared property type. Once a value along the path is null, reading
                        // stops, but the property lookup goes on, so FieldType still resolves when
                        // an intermediate object is missing.
                        foreach (string name in ModelPropertyName.Split(".", StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (prop == null)
                            {
                                prop = Model.GetType().GetProperty(name);
                                propertyValue = prop.GetValue(Model);
                            }
                            else
                            {
                                prop = prop.PropertyType.GetProperty(name);

                                if (propertyValue != null)
                                    propertyValue = prop.GetValue(propertyValue);
                            }
                        }
                    }

                    // FieldType is the declared type of the last path segment, or the model's
                    // runtime type when the path is empty.
                    FieldType = prop == null ? modelType : prop.PropertyType;

                    // Attachment byte edits change the same attachment in place, so a deep clone
                    // is kept for CancelChanges. For any other field the value just read is
                    // stored.
                    if (Model is Attachment attachment && FieldType == typeof(byte[]))
                        OriginalPropertyValue = attachment.DeepClone();
                    else
                        OriginalPropertyValue = propertyValue;

                    Label = values[2]?.ToString();
                    // A label such as "Serial No:" gives the title "SERIAL NO": the text is
                    // upper-cased and every colon is removed.
                    Title = values[2]?.ToString().ToUpperInvariant().Replace(":", string.Empty);
                    IsRequired = (bool)values[3];

                    // An object-typed property on a string model is edited as plain text.
                    if (FieldType == typeof(object) && Model.GetType() == typeof(string))
                        DomainSpecificFieldType = typeof(string);

                    // Maps the attribute data type to the editor type. Date and DateTime both
                    // become nullable DateTime, and DropDown becomes a string array, meaning a
                    // list choice. Any other data type leaves DomainSpecificFieldType as it was.
                    if (FieldType == typeof(object) && Model is AssetAttribute assetAttribute && assetAttribute.Attribute != null)
                    {
                        switch (assetAttribute.Attribute.DataType)
                        {
                            case AttributeDataType.Boolean:
                                DomainSpecificFieldType = typeof(bool);
                                break;
                            case AttributeDataType.Date:
                                DomainSpecificFieldType = typeof(DateTime?);
                                break;
                            case AttributeDataType.DateTime:
                                DomainSpecificFieldType = typeof(DateTime?);
                                break;
                            case AttributeDataType.DropDown:
                                DomainSpecificFieldType = typeof(string[]);
                                break;
                            case AttributeDataType.Number:
                                DomainSpecificFieldType = typeof(decimal);
                                break;
                            case AttributeDataType.Text:
                                DomainSpecificFieldType = typeof(string);
                                break;
                        }
                    }

                    // The same mapping for form fields, applied when the property is object or
                    // byte[]. Signature stays object, and the view picks the signature editor from
                    // IsSignatureFormField.
                    if (Model is FormField formField && (FieldType == typeof(object) || FieldType == typeof(byte[])))
                    {
                        switch (formField.Type)
                        {
                            case FormFieldType.DropDown:
                                // A pass/fail field is a DropDown with IsPassFail and keeps object;
                                // other drop-downs hold a list of strings.
                                DomainSpecificFieldType = formField.IsPassFail ? typeof(object) : typeof(string[]);
                                break;
                            case FormFieldType.Date:
                                DomainSpecificFieldType = typeof(DateTime?);
                                break;
                            case FormFieldType.DateTime:
                                DomainSpecificFieldType = typeof(DateTime?);
                                break;
                            case FormFieldType.Geolocation:
                                DomainSpecificFieldType = typeof(GpsCoordinate);
                                break;
                            case FormFieldType.Number:
                                DomainSpecificFieldType = typeof(decimal);
                                break;
                            case FormFieldType.Signature:
                                DomainSpecificFieldType = typeof(object);
                                break;
                            case FormFieldType.Text:
                                DomainSpecificFieldType = typeof(string);
                                break;
                        }
                    }

                    // Read without a length check of its own, inside the branch that checks for
                    // four values.
                    IsMultiline = (bool)values[4];

                    // Field and IsEnabled are assigned only when at least seven values arrive. The
                    // GPS handling below reads Field.IsReadOnly.
                    if (values.Length >= 7)
                    {
                        Field = (Field)values[6];
                        IsEnabled = !Field.IsReadOnly;

                        if (values.Length >= 6 && values[5] != null)
                        {
                            // Runs the loader and waits ten milliseconds before inspecting
                            // Field.DependentRecords. It then narrows the type: a string property
                            // with string[] records becomes string[], and an int or int? property
                            // with int[] records becomes int[].
                            if (values[5] is IAsyncCommand loadCommand)
                            {
                                LoadDependentRecordsCommand = loadCommand;
                                await LoadDependentRecordsCommand.ExecuteAsync();
                                await Task.Delay(10);

                                if (FieldType == typeof(string) && Field.DependentRecords?.GetType() == typeof(string[]))
                                    DomainSpecificFieldType = typeof(string[]);

                                if ((FieldType == typeof(int?) || FieldType == typeof(int)) && Field.DependentRecords?.GetType() == typeof(int[]))
                                    DomainSpecificFieldType = typeof(int[]);
                            }
                        }
                        else if (Model is AssetAttribute attributeWithDefaults)
                        {
                            Field.DependentRecords = attributeWithDefaults.DefaultValues;
                        }
                        else if (Model is FormField formFieldWithDefaults && ModelPropertyName == "Value")
                        {
                            Field.DependentRecords = formFieldWithDefaults.DefaultValues;
                        }
                    }

                    // A FormField opened on "Notes", as OnViewNotes does, is not treated as a form
                    // field. A GPS form field stores its coordinate as JSON text, which becomes
                    // the single map pin.
                    if (Model is FormField currentFormField)
                    {
                        ShowActionBar = true;
                        IsFormField = ModelPropertyName != "Notes";
                        IsSignatureFormField = currentFormField.Type == FormFieldType.Signature;
                        IsGpsFormField = currentFormField.Type == FormFieldType.Geolocation;
                        ShowUpdateGps = IsGpsFormField && !Field.IsReadOnly;

                        if (IsGpsFormField && currentFormField.Value != null)
                        {
                            MapPins = new ObservableCollection<GpsCoordinate>()
                            {
                                JsonConvert.DeserializeObject<GpsCoordinate>(currentFormField.Value.ToString())
                            };
                            OnMapPinLocationChanged();
                        }
                    }

                    // An asset's coordinate gets a pin only when it has both latitude and
                    // longitude. ShowUpdateGps reads Field, so this path needs Field to have been
                    // passed in.
                    if (Model is Asset asset && FieldType == typeof(GpsCoordinate))
                    {
                        ShowActionBar = true;
                        IsGpsFormField = true;
                        ShowUpdateGps = !Field.IsReadOnly;

                        if (IsGpsFormField && asset.GpsCoordinate != null && asset.GpsCoordinate.Latitude.HasValue && asset.GpsCoordinate.Longitude.HasValue)
                        {
                            MapPins = new ObservableCollection<GpsCoordinate>()
                            {
                                asset.GpsCoordinate
                            };
                            OnMapPinLocationChanged();
                        }
                    }

                    // Any GpsCoordinate-typed property shows the action bar, whatever the model
                    // is.
                    if (FieldType == typeof(GpsCoordinate))
                    {
                        ShowActionBar = true;
                        ShowUpdateGps = !Field.IsReadOnly;
                    }

                    // Each trailing setting is read only when the array is long enough. The
                    // next-field commands pass nine values, so in their case the custom commands,
                    // AllowMultiple, IsSignature and IsAutoComplete keep their defaults.
                    if (values.Length >= 8)
                        IsImageField = (bool)values[7];

                    if (values.Length >= 9)
                        IsColor = (bool)values[8];

                    if (values.Length >= 10)
                        CustomConfirmCommand = (ICommand)values[9];

                    if (values.Length >= 11)
                        CustomCancelCommand = (ICommand)values[10];

                    if (values.Length >= 12)
                        CustomGoBackCommand = (ICommand)values[11];

                    if (values.Length >= 13)
                        AllowMultiple = (bool)values[12];

                    if (values.Length >= 14)
                        IsSignature = (bool)values[13];

                    if (values.Length >= 15)
                        IsAutoComplete = (bool)values[14];
                }
            }
            catch (Exception ex)
            {
                await App.AlertService.ShowError(ex.ToString());
                await App.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Only acts when the model is a form field and the main page is a Shell. It goes back one
        /// page at a time, reading the stack again after each step, until AssetFormDetailsView is
        /// on top or the stack is empty.
        /// </summary>
        public async Task OnBackToFormDetails()
        {
            if (Model is FormField formField)
            {
                var currentPage = Application.Current.MainPage;

                if (currentPage is Shell shell)
                {
                    var currentPageInStack = shell.Navigation.NavigationStack.LastOrDefault();

                    while (currentPageInStack != null && currentPageInStack.GetType() != typeof(AssetFormDetailsView))
                    {
                        await App.BackgroundProcessingService.GoBack();
                        currentPageInStack = shell.Navigation.NavigationStack.LastOrDefault();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the color collection
        /// </summary>
        public ObservableCollection<Color> Colors
        {
            get { return _colors; }
            set { SetProperty(ref _colors, value); }
        }

        public string DependentRecordsListPropertyName
        {
            get { return _dependentRecordsListPropertyName; }
            set { SetProperty(ref _dependentRecordsListPropertyName, value); }
        }

        public Type DomainSpecificFieldType
        {
            get { return _domainSpecificFieldType; }
            set { SetProperty(ref _domainSpecificFieldType, value); }
        }

        /// <summary>
        /// Gets or sets the field
        /// </summary>
        public Field Field
        {
            get { return _field; }
            set { SetProperty(ref _field, value); }
        }

        /// <summary>
        /// Gets or sets number of fields left to view
        /// </summary>
        public int FieldsLeft
        {
            get { return _fieldsLeft; }
            // Negative counts are stored as zero. CanSeeNextField is true only for a positive
            // count; for example, -2 stores 0 and the flag is false.
            set
            {
                var count = value;

                if (count < 0)
                    count = 0;

                SetProperty(ref _fieldsLeft, count);
                CanSeeNextField = value > 0;
            }
        }

        /// <summary>
        /// Gets or sets the field type
        /// </summary>
        public Type FieldType
        {
            get { return _fieldType; }
            set { SetProperty(ref _fieldType, value); }
        }

        /// <summary>
        /// Gets the filtered records that meet the specified criteria in <see cref="FilterListValues"/>.
        /// </summary>
        public ObservableCollection<object> FilteredListValues
        {
            get { return _filteredListValues; }
            set { SetProperty(ref _filteredListValues, value); }
        }

        /// <summary>
        /// Gets or sets boolean value that indicates whether the form template has fields
        /// </summary>
        public bool HasNextFields
        {
            get { return _hasNextFields; }
            set { SetProperty(ref _hasNextFields, value); }
        }

        public bool IsAutoComplete
        {
            get { return _isAutoComplete; }
            set { SetProperty(ref _isAutoComplete, value); }
        }

        public bool IsColor
        {
            get { return _isColor; }
            set { SetProperty(ref _isColor, value); }
        }

        /// <summary>
        /// Set to the opposite of Field.IsReadOnly in Load. It gates image editing, loading a saved
        /// signature and the GPS update, and does not raise a change notification.
        /// </summary>
        public bool IsEnabled { get; set; }

        public bool IsFormField
        {
            get { return _isFormField; }
            set { SetProperty(ref _isFormField, value); }
        }

        public bool IsGpsFormField
        {
            get { return _isGpsFormField; }
            set { SetProperty(ref _isGpsFormField, value); }
        }

        /// <summary>
        ///Gets or sets boolean value that indicates whether the form field type is image
        /// </summary>
        public bool IsImageField { get; set; }

        public bool IsMultiline
        {
            get { return _isMultiline; }
            set { SetProperty(ref _isMultiline, value); }
        }

        public bool IsRequired
        {
            get { return _isRequired; }
            set { SetProperty(ref _isRequired, value); }
        }

        public bool IsSignature
        {
            get { return _isSignature; }
            set { SetProperty(ref _isSignature, value); }
        }

        public bool IsSignatureFormField
        {
            get { return _isSignatureFormField; }
            set { SetProperty(ref _isSignatureFormField, value); }
        }

        public bool IsValid { get; set; }

        public string Label
        {
            get { return _label; }
            set { SetProperty(ref _label, value); }
        }

        public ObservableCollection<GpsCoordinate> MapPins
        {
            get { return _mapPins; }
            set { SetProperty(ref _mapPins, value); }
        }

        public object Model
        {
            get { return _model; }
            set { SetProperty(ref _model, value); }
        }

        public string ModelPropertyName
        {
            get { return _modelPropertyName; }
            set { SetProperty(ref _modelPropertyName, value); }
        }

        public Field NextField
        {
            get { return _nextField; }
            set { SetProperty(ref _nextField, value); }
        }

        public Field NextRequiredField
        {
            get { return _nextRequiredField; }
            set { SetProperty(ref _nextRequiredField, value); }
        }

        public object OriginalPropertyValue
        {
            get { return _originalPropertyValue; }
            set { SetProperty(ref _originalPropertyValue, value); }
        }

        public int RequiredFieldsLeft
        {
            get { return _requiredFieldsLeft; }
            // Same clamp as FieldsLeft: the count stored is never below zero, and
            // CanSeeNextRequiredField follows whether the count is positive.
            set
            {
                var count = value;

                if (count < 0)
                    count = 0;

                SetProperty(ref _requiredFieldsLeft, count);
                CanSeeNextRequiredField = value > 0;
            }
        }

        /// <summary>
        /// Gets or sets the selected items of listview
        /// </summary>
        public ObservableCollection<object> SelectedListViewItems
        {
            get { return _selectedListViewItems; }
            set { SetProperty(ref _selectedListViewItems, value); }
        }

        public bool ShowActionBar
        {
            get { return _showActionBar; }
            set { SetProperty(ref _showActionBar, value); }
        }

        public bool ShowRequiredMessage
        {
            get { return _showRequiredMessage; }
            set { SetProperty(ref _showRequiredMessage, value); }
        }

        /// <summary>
        /// Gets or sets boolean value that indicates whether to show update gps button
        /// </summary>
        public bool ShowUpdateGps
        {
            get { return showUpdateGps; }
            set { SetProperty(ref showUpdateGps, value); }
        }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns the PropertyInfo of the last path segment. Unlike Load, later segments are
        /// looked up on the runtime type of the value just read, so every intermediate value must
        /// be non-null. OnClear uses it to detect Interval properties.
        /// </summary>
        private PropertyInfo GetProperty()
        {
            if (!ModelPropertyName.Contains("."))
                return Model.GetType().GetProperty(ModelPropertyName);

            PropertyInfo prop = null;
            object obj = null;

            foreach (string name in ModelPropertyName.Split(".", StringSplitOptions.RemoveEmptyEntries))
            {
                if (prop == null)
                {
                    prop = Model.GetType().GetProperty(name);
                    obj = prop.GetValue(Model, null);
                }
                else
                {
                    prop = obj.GetType().GetProperty(name);
                    obj = prop.GetValue(obj, null);
                }
            }

            return prop;
        }

        /// <summary>
        /// Returns the model for an empty path, otherwise the value of the last segment, read the
        /// same way as in GetProperty. OnConfirm uses it for the required check and for the new
        /// original.
        /// </summary>
        private object GetPropertyValue()
        {
            if (string.IsNullOrEmpty(ModelPropertyName))
                return Model;
            else if (!ModelPropertyName.Contains("."))
                return Model.GetType().GetProperty(ModelPropertyName).GetValue(Model, null);

            PropertyInfo prop = null;
            object obj = null;

            foreach (string name in ModelPropertyName.Split(".", StringSplitOptions.RemoveEmptyEntries))
            {
                if (prop == null)
                {
                    prop = Model.GetType().GetProperty(name);
                    obj = prop.GetValue(Model, null);
                }
                else
                {
                    prop = obj.GetType().GetProperty(name);
                    obj = prop.GetValue(obj, null);
                }
            }

            return obj;
        }

        /// <summary>
        /// This checks the valid extensions
        /// </summary>
        /// <param name="fileName">The name of the file</param>
        /// <returns></returns>
        private bool IsImageExtension(string fileName)
        {
            // Compares the upper-cased name against the upper-case list. For example, "scan.png"
            // matches ".PNG", but "notes.pdf" matches none.
            return _validExtensions.Any(n => fileName.ToUpperInvariant().EndsWith(n));
        }

        /// <summary>
        /// Fetches the user's stored signature through the domain service proxy for the current
        /// application mode. Each load gets a new GUID-based .PNG name. A form field receives a new
        /// Signature attachment, while an attachment model is overwritten in place, and only when
        /// IsSignature is set.
        /// </summary>
        private async Task LoadSavedSignature()
        {
            var applicationMode = App.ServiceProvider.GetRequiredService<Ignite.IApplicationMode>();
            var signature = await App.DomainServiceProxy.GetServiceProxy<IUserDomainService>(applicationMode.Mode).GetSignature(App.CurrentUser.TenantId, App.CurrentUser.AuthenticationProviderId);

            if (signature == null)
            {
                await App.AlertService.ShowError("You have no saved signature.");
                return;
            }
            else
            {
                var fileName = Guid.NewGuid().ToString().ToUpperInvariant() + ".PNG";

                if (Model is FormField formField)
                    formField.Signature = new Attachment { Name = fileName, InternalName = fileName, FileBytes = signature };

                if ((Model is Attachment attachment) && IsSignature)
                {
                    attachment.FileBytes = signature;
                    attachment.InternalName = fileName;
                    attachment.Name = fileName;
                }
            }
        }

        /// <summary>
        /// OnCloseAction is raised first. A custom cancel command then replaces both the restore
        /// and the navigation back.
        /// </summary>
        private async Task OnCancel()
        {
            OnCloseAction();

            if (CustomCancelCommand != null)
            {
                CustomCancelCommand.Execute(null);
            }
            else
            {
                CancelChanges();
                await App.BackgroundProcessingService.GoBack();
            }
        }

        /// <summary>
        /// Clearing depends on the model. Attachment bytes clear all three file members. An asset's
        /// coordinate, or a geolocation form field's value, also empties the pins. An Interval
        /// property is reset to a new Interval rather than null, and anything else is set to null
        /// along the path. The tree refresh and focus still run when the model or path is missing.
        /// </summary>
        private void OnClear()
        {
            if (Model != null && !string.IsNullOrEmpty(ModelPropertyName))
            {
                if (Model is Attachment attachment && FieldType == typeof(byte[]))
                {
                    attachment.InternalName = null;
                    attachment.Name = null;
                    attachment.FileBytes = null;
                }
                else if (Model is Asset asset && ModelPropertyName == "GpsCoordinate")
                {
                    asset.GpsCoordinate = null;
                    MapPins = new ObservableCollection<GpsCoordinate>();
                    OnMapPinLocationChanged();
                }
                else if (Model is FormField formField)
                {
                    if (formField.Type == FormFieldType.Geolocation)
                    {
                        MapPins = new ObservableCollection<GpsCoordinate>();
                        OnMapPinLocationChanged();
                        formField.Value = null;
                    }
                    else
                        SetPropertyValue(null);
                }
                else
                {
                    if (GetProperty().PropertyType == typeof(Interval))
                        SetPropertyValue(new Interval());
                    else
                        SetPropertyValue(null);
                }
            }

            if (Field.ShowAsTreeView)
            {
                if (RefreshTreeView != null)
                    RefreshTreeView();
            }

            if (SetFieldFocusAction != null)
            {
                SetFieldFocusAction();
            }
        }

        /// <summary>
        /// OnSaveSignature is raised before the required check. An attachment with no internal
        /// name, or a value whose text is empty, shows the required message and keeps the page
        /// open.
        /// </summary>
        private async Task OnConfirm()
        {
            OnSaveSignature();
            if (IsRequired)
            {
                // Validate that a value is set
                if ((Model.GetType() == typeof(Attachment) && string.IsNullOrEmpty(((Attachment)Model)?.InternalName)) || string.IsNullOrEmpty(GetPropertyValue()?.ToString()))
                {
                    ShowRequiredMessage = true;
                    return;
                }
            }

            // Save the new OriginalValue because the back button doesn't clear the changes
            _originalPropertyValue = GetPropertyValue();
            // Navigates back before running the custom confirm command.
            await App.BackgroundProcessingService.GoBack();
            if (CustomConfirmCommand != null)
            {
                CustomConfirmCommand.Execute(null);
            }
        }

        /// <summary>
        /// Only an attachment with a name, non-empty bytes and an image extension can be annotated.
        /// The annotated bytes replace the old ones, and the attachment gets a new upper-case .PNG
        /// internal name, while Name is left as it was.
        /// </summary>
        private async Task OnEditImage()
        {
            if (IsEnabled)
            {
                var fieldValue = Model;
                if (fieldValue is Attachment attachment && !string.IsNullOrEmpty(attachment.InternalName) && attachment.FileBytes != null && attachment.FileBytes.Length > 0 && IsImageExtension(attachment.InternalName))
                {
                    attachment.FileBytes = await App.PhotoCaptureService.PhotoAnnotate(App.CurrentUser.TenantId, attachment.InternalName, attachment.FileBytes);
                    attachment.InternalName = Guid.NewGuid().ToString().ToUpperInvariant() + ".PNG";
                }
                else
                    await App.AlertService.ShowMessage("Warning", "This type of file can not be edited.");
            }
        }

        /// <summary>
        /// Going back follows the same path as cancel, so it restores the original value unless a
        /// custom cancel command is set.
        /// </summary>
        private async Task OnGoBack()
        {
            await OnCancel();
        }

        /// <summary>
        /// Loading runs through the background processing service, and only when editing is
        /// enabled.
        /// </summary>
        private async Task OnLoadSavedSignature()
        {
            if (IsEnabled)
                await App.BackgroundProcessingService.Run(() => LoadSavedSignature());
        }

        private async Task OnNavigate()
        {
            if (Model != null)
            {
                string name = string.Empty;
                GpsCoordinate location = null;

                // The location comes from the form field's JSON value or from the asset. It must
                // carry both latitude and longitude before the map app is opened; otherwise there
                // is nowhere to navigate to.
                if (Model is FormField formField && DomainSpecificFieldType == typeof(GpsCoordinate) && formField.Value != null)
                {
                    name = formField.Name;
                    location = JsonConvert.DeserializeObject<GpsCoordinate>(formField.Value.ToString());
                }
                else if (Model is Asset asset)
                {
                    name = asset.Number;
                    location = asset.GpsCoordinate;
                }

                // Nothing happens unless both latitude and longitude are present. The map app gets
                // the form field's name or the asset's number as the label.
                if (location?.Latitude == null || location.Longitude == null)
                    return;

                var mapNavigationService = App.ServiceProvider.GetRequiredService<IMapNavigationService>();
                await mapNavigationService.Navigate(name, location.Latitude.Value, location.Longitude.Value);
            }
        }

        /// <summary>
        /// The diagram opens under its own tenant, or under the current user's tenant when it has
        /// none. Errors show only their message.
        /// </summary>
        private async Task OnOpenDiagram()
        {
            try
            {
                if (Model is FormField formField && formField.Diagram != null && !string.IsNullOrEmpty(formField.Diagram.InternalName))
                {
                    var tenantId = string.IsNullOrEmpty(formField.Diagram.TenantId) ? App.CurrentUser.TenantId : formField.Diagram.TenantId;
                    await App.ApplicationManager.OpenFile(tenantId, formField.Diagram.InternalName, formField.Diagram.Name);
                }
            }
            catch (Exception ex)
            {
                await App.AlertService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// The extension comes from the text after the last dot. For example, "site.photo.jpg"
        /// gives ".JPG" and an internal name of a GUID plus ".JPG", while a name with no dot gets
        /// no extension. Attachments are synced straight away; for any other model the bytes are
        /// written to the property.
        /// </summary>
        private async Task OnPickImageFromFile()
        {
            var file = await App.FilePickerService.PickFile(IsImageField ? FilePickerType.ImageOnly : FilePickerType.Any);

            if (file != null)
            {
                string extension = file.FileName.Contains(".") ? "." + file.FileName.Split('.').Last() : string.Empty;
                var internalName = Guid.NewGuid().ToString().ToUpperInvariant() + extension.ToUpperInvariant();

                if (Model is Attachment attachment)
                {
                    attachment.EffectiveDate = DateTime.Now;
                    attachment.InternalName = internalName.ToUpperInvariant();
                    attachment.Name = file.FileName;
                    attachment.FileBytes = file.FileBytes;
                    await App.DomainServiceProxy.GetServiceProxy<Ignite.Domain.Files.IFileDomainService>().SyncFile(attachment.TenantId ?? App.CurrentUser.TenantId, attachment.InternalName, attachment.FileBytes);
                }
                else
                {
                    SetPropertyValue(file.FileBytes);
                }
            }
        }

        /// <summary>
        /// Previews only an attachment that has an internal name, using the same tenant fallback as
        /// the diagram.
        /// </summary>
        private async Task OnPreviewFile()
        {
            try
            {
                if (Model != null)
                {
                    if (Model is Attachment file && !string.IsNullOrEmpty(file.InternalName))
                    {
                        var tenantId = string.IsNullOrEmpty(file.TenantId) ? App.CurrentUser.TenantId : file.TenantId;
                        await App.ApplicationManager.OpenFile(tenantId, file.InternalName, file.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                await App.AlertService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// An empty or null scan result leaves the value unchanged.
        /// </summary>
        private async void OnScanBarcode()
        {
            string result = await App.TagReader.ReadBarcode();
            if (!string.IsNullOrEmpty(result))
            {
                SetPropertyValue(result);
            }
        }

        private void OnSelectPassFailFieldValue(string value)
        {
            if (!Field.IsReadOnly)
            {
                SetPropertyValue(value);
            }
        }

        /// <summary>
        /// Read-only fields skip the update. UpdateGps also checks IsEnabled itself.
        /// </summary>
        private async Task OnUpdateGps()
        {
            if (!Field.IsReadOnly)
                await App.BackgroundProcessingService.Run(() => UpdateGps());
        }

        /// <summary>
        /// Services are resolved from the application initializer's provider. The photo is stored
        /// under a GUID-based .PNG name. An attachment model is filled and synced, and any other
        /// model gets the bytes through SetPropertyValue.
        /// </summary>
        private async Task OnUseCamera()
        {
            var user = Bootstrap.Mobile.ApplicationInitializer.ServiceProvider.GetRequiredService<Ignite.ICurrentUser>();
            var imageEditorService = Bootstrap.Mobile.ApplicationInitializer.ServiceProvider.GetRequiredService<IImageEditorService>();
            var currentSession = Bootstrap.Mobile.ApplicationInitializer.ServiceProvider.GetRequiredService<ICurrentSessionService>();
            var fileName = Guid.NewGuid().ToString().ToUpperExtension() + ".PNG";
            var photo = await App.PhotoCaptureService.Capture(fileName, user, imageEditorService, currentSession);

            if (Model is Attachment attachment)
            {
                attachment.EffectiveDate = DateTime.Now;
                attachment.InternalName = fileName.ToUpperInvariant();
                attachment.Name = fileName;
                attachment.FileBytes = photo;
                await App.DomainServiceProxy.GetServiceProxy<Ignite.Domain.Files.IFileDomainService>().SyncFile(attachment.TenantId ?? App.CurrentUser.TenantId, attachment.InternalName, attachment.FileBytes);
            }
            else
            {
                SetPropertyValue(photo);
            }

        }

        /// <summary>
        /// Opens the attachment list with the form field and a flag that allows editing only when
        /// the field is not read-only.
        /// </summary>
        private async Task OnViewFormFieldAttachments()
        {
            if (Model is FormField formField)
                await App.BackgroundProcessingService.Navigate<AttachmentList>(new object[] { formField, !Field.IsReadOnly });
        }
        /// <summary>
        /// Saves a pending signature, then goes back before navigating, so the next field opens
        /// from the previous page rather than on top of this one. The nine values follow Load's
        /// layout, with the image flag false.
        /// </summary>
        private async Task OnViewNextField()
        {
            if (Field is SignatureField || IsSignature)
            {
                OnSaveSignature();
            }

            await App.BackgroundProcessingService.GoBack();

            if (CanSeeNextField && NextField != null)
                await App.BackgroundProcessingService.Navigate<FieldDetails>(new object[] { NextField.Model, NextField.ModelPropertyName, NextField.Label, NextField.IsRequired, NextField.IsMultiline, NextField.LoadDependentRecordsCommand, NextField, false, NextField.IsColor });
        }

        private async Task OnViewNextRequiredField()
        {
            if (Field is SignatureField || IsSignature)
            {
                OnSaveSignature();
            }

            await App.BackgroundProcessingService.GoBack();

            if (CanSeeNextRequiredField && NextRequiredField != null)
                await App.BackgroundProcessingService.Navigate<FieldDetails>(new object[] { NextRequiredField.Model, NextRequiredField.ModelPropertyName, NextRequiredField.Label, NextRequiredField.IsRequired, NextRequiredField.IsMultiline, NextRequiredField.LoadDependentRecordsCommand, NextRequiredField, false, NextRequiredField.IsColor });
        }

        /// <summary>
        /// Opens the same form field on its "Notes" path, as a multiline, non-required field with
        /// no loader. The new Field copies only the read-only flag, and since seven values are
        /// passed, Load sets Field and IsEnabled.
        /// </summary>
        private async Task OnViewNotes()
        {
            if (Model is FormField formField)
            {
                var field = new Field { IsReadOnly = Field.IsReadOnly };
                await App.BackgroundProcessingService.Navigate<FieldDetails>(new object[] { Model, "Notes", "Notes", false, true, null, field });
            }
        }

        /// <summary>
        /// An empty path replaces Model itself, and a single name is set directly on the model. For
        /// a path "A.B", parentObject becomes the value of Model.A, prop becomes B, and B is set on
        /// Model.A.
        /// </summary>
        private void SetPropertyValue(object value)
        {
            if (string.IsNullOrEmpty(ModelPropertyName))
                Model = value;
            else if (!ModelPropertyName.Contains("."))
                Model.GetType().GetProperty(ModelPropertyName).SetValue(Model, value);
            else
            {
                PropertyInfo prop = null;
                object parentObject = null;
                object obj = null;

                foreach (string name in ModelPropertyName.Split(".", StringSplitOptions.RemoveEmptyEntries))
                {
                    if (prop == null)
                    {
                        prop = Model.GetType().GetProperty(name);
                        obj = prop.GetValue(Model, null);
                    }
                    else
                    {
                        parentObject = obj;
                        prop = obj.GetType().GetProperty(name);
                        obj = prop.GetValue(obj, null);
                    }
                }

                // A non-null value for a Nullable<> property is wrapped through Activator before
                // it is set on the owning object.
                if (value != null && prop.PropertyType.IsGenericType && prop.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    object nullableValue = Activator.CreateInstance(typeof(Nullable<>).MakeGenericType(new Type[] { value.GetType() }), value);
                    prop.SetValue(parentObject, nullableValue);
                }
                else
                {
                    // When the walk never reached a second segment, the value read for the single
                    // segment serves as the object to set on.
                    if (parentObject == null)
                        parentObject = obj;

                    prop.SetValue(parentObject, value);
                }
            }
        }

        /// <summary>
        /// Does nothing when editing is disabled or no model is set. It asks for a high-accuracy
        /// position, and a null result leaves everything unchanged.
        /// </summary>
        private async Task UpdateGps()
        {
            if (!IsEnabled)
                return;

            if (Model != null)
            {
                var newGps = await App.GeolocationService.GetCurrent(IgniteGeolocationAccuracy.High);

                if (newGps != null)
                {
                    var gpsCoordinate = new GpsCoordinate(newGps.Latitude, newGps.Longitude);

                    // A form field stores the coordinate as JSON text, matching what Load and
                    // OnNavigate read back. An asset gets the object itself, and any other model
                    // gets it through the property path.
                    if (Model is FormField formField && DomainSpecificFieldType == typeof(GpsCoordinate))
                        formField.Value = JsonConvert.SerializeObject(gpsCoordinate);
                    else if (Model is Asset asset)
                        asset.GpsCoordinate = gpsCoordinate;
                    else
                        SetPropertyValue(gpsCoordinate);

                    // The pins are replaced by a single new pin, and OnMapPinLocationChanged is
                    // raised so the map can update.
                    MapPins = new ObservableCollection<GpsCoordinate>()
                    {
                        gpsCoordinate
                    };
                    OnMapPinLocationChanged();
                }
            }
        }

        /// <summary>
        /// Set from argument position twelve in Load. The next-field commands do not pass it, so it
        /// stays false on those screens.
        /// </summary>
        public bool AllowMultiple
        {
            get { return _allowMultiple; }
            set { SetProperty(ref _allowMultiple, value); }
        }

        /// <summary>
        /// Set through FieldsLeft, and checked by OnViewNextField together with NextField before it
        /// navigates.
        /// </summary>
        public bool CanSeeNextField
        {
            get { return _canSeeNextField; }
            set { SetProperty(ref _canSeeNextField, value); }
        }

        /// <summary>
        /// Set through RequiredFieldsLeft, and checked by OnViewNextRequiredField together with
        /// NextRequiredField.
        /// </summary>
        public bool CanSeeNextRequiredField
        {
            get { return _canSeeNextRequiredField; }
            set { SetProperty(ref _canSeeNextRequiredField, value); }
        }
        #endregion
    }
}
