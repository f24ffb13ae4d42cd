namespace PribeVio.TESSALink.Mobile.Popups
{
    /// <summary>
    /// Lookup popup: asset attribute. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class AssetAttributePopup : LookupPopup
    {
        public AssetAttributePopup()
        {
            Caption = "Asset Attribute";
        }
    }

    /// <summary>
    /// Lookup popup: asset edit status. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class AssetEditStatusPopup : LookupPopup
    {
        public AssetEditStatusPopup()
        {
            Caption = "Asset Edit Status";
            ListProperty = "StatusTypes";
            ValueProperty = "CurrentStatus";
        }
    }

    /// <summary>
    /// Lookup popup: asset list. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class AssetListPopup : LookupPopup
    {
        public AssetListPopup()
        {
            Caption = "Asset List";
        }
    }

    /// <summary>
    /// Lookup popup: asset schedule due status search. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class AssetScheduleDueStatusSearchPopup : LookupPopup
    {
        public AssetScheduleDueStatusSearchPopup()
        {
            Caption = "Asset Schedule Due Status Search";
            ListProperty = "AssetScheduleDueStatusTypes";
            ValueProperty = "AssetScheduleDueStatusSearchCriteria";
        }
    }

    /// <summary>
    /// Lookup popup: asset status search. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class AssetStatusSearchPopup : LookupPopup
    {
        public AssetStatusSearchPopup()
        {
            Caption = "Asset Status Search";
            ListProperty = "StatusTypes";
            ValueProperty = "StatusSearchCriteria";
        }
    }

    /// <summary>
    /// Lookup popup: attachment label. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class AttachmentLabelPopup : LookupPopup
    {
        public AttachmentLabelPopup()
        {
            Caption = "Attachment Label";
        }
    }

    /// <summary>
    /// Lookup popup: attribute. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class AttributePopup : LookupPopup
    {
        public AttributePopup()
        {
            Caption = "Attribute";
        }
    }

    /// <summary>
    /// Lookup popup: boolean. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class BooleanPopup : LookupPopup
    {
        public BooleanPopup()
        {
            Caption = "Boolean";
        }
    }

    /// <summary>
    /// Lookup popup: check operation type. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class CheckOperationTypePopup : LookupPopup
    {
        public CheckOperationTypePopup()
        {
            Caption = "Check Operation Type";
            ListProperty = "CheckOperationTypes";
            ValueProperty = "CheckOperationTypeCriteria";
        }
    }

    /// <summary>
    /// Lookup popup: context tenant. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class ContextTenantPopup : LookupPopup
    {
        public ContextTenantPopup()
        {
            Caption = "Context Tenant";
        }
    }

    /// <summary>
    /// Lookup popup: drop down. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class DropDownPopup : LookupPopup
    {
        public DropDownPopup()
        {
            Caption = "Drop Down";
        }
    }

    /// <summary>
    /// Lookup popup: eco circle. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class EcoCirclePopup : LookupPopup
    {
        public EcoCirclePopup()
        {
            Caption = "Eco Circle";
        }
    }

    /// <summary>
    /// Fail popup of a form's Finish tab (see FormResultPopup).
    /// </summary>
    public class FailFormPopup : FormResultPopup
    {
        public FailFormPopup() : base("Fail", x => x.FailCommand)
        {
        }
    }

    /// <summary>
    /// Fill form popup of the classic asset page's Forms tab; the binding context is the asset's view
    /// model, which has no rows to pick. "Scheduled form" closes the popup and runs its
    /// SaveAndFillFormCommand (the asset is saved, one of its schedules picked and that form filled);
    /// Cancel only closes the popup.
    /// </summary>
    public class FillFormPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public FillFormPopup()
        {
            var scheduled = new Xamarin.Forms.Button { Text = "Scheduled form" };
            scheduled.Clicked += async (s, e) =>
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                ((PribeVio.TESSALink.ViewModels.Assets.AssetDetails.AssetDetailViewModel)BindingContext).SaveAndFillFormCommand.Execute(null);
            };
            var cancel = new Xamarin.Forms.Button { Text = App.TranslationService.Translate("Cancel") };
            cancel.Clicked += async (s, e) => await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            Content = new Xamarin.Forms.StackLayout
            {
                Padding = 10,
                BackgroundColor = Xamarin.Forms.Color.White,
                Margin = new Xamarin.Forms.Thickness(20, 40),
                Children = { new Xamarin.Forms.Label { Text = "Fill Form", FontAttributes = Xamarin.Forms.FontAttributes.Bold, FontSize = 18 }, scheduled, cancel }
            };
        }
    }

    /// <summary>
    /// Lookup popup: form status. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class FormStatusPopup : LookupPopup
    {
        public FormStatusPopup()
        {
            Caption = "Form Status";
            ListProperty = "FormStatuses";
            ValueProperty = "FormStatusSearchCriteria";
        }
    }

    /// <summary>
    /// Lookup popup: form template. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class FormTemplatePopup : LookupPopup
    {
        public FormTemplatePopup()
        {
            Caption = "Form Template";
        }
    }

    /// <summary>
    /// Lookup popup: interval type. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class IntervalTypePopup : LookupPopup
    {
        public IntervalTypePopup()
        {
            Caption = "Interval Type";
        }
    }

    /// <summary>
    /// Lookup popup: location. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class LocationPopup : LookupPopup
    {
        public LocationPopup()
        {
            Caption = "Location";
        }
    }

    /// <summary>
    /// Lookup popup: manufacturer. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class ManufacturerPopup : LookupPopup
    {
        public ManufacturerPopup()
        {
            Caption = "Manufacturer";
        }
    }

    /// <summary>
    /// Lookup popup: min max. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class MinMaxPopup : LookupPopup
    {
        public MinMaxPopup()
        {
            Caption = "Min Max";
        }
    }

    /// <summary>
    /// Lookup popup: owner. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class OwnerPopup : LookupPopup
    {
        public OwnerPopup()
        {
            Caption = "Owner";
        }
    }

    /// <summary>
    /// Lookup popup: parent asset. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class ParentAssetPopup : LookupPopup
    {
        public ParentAssetPopup()
        {
            Caption = "Parent Asset";
        }
    }

    /// <summary>
    /// Pass or fail popup of a form's Finish tab; the binding context is the form's view model, which
    /// has no rows to pick. The result button closes the popup and runs the form's command for it;
    /// Cancel only closes the popup.
    /// </summary>
    public abstract class FormResultPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        protected FormResultPopup(string result, System.Func<PribeVio.TESSALink.ViewModels.Forms.FormDetails.FormDetailViewModel, System.Windows.Input.ICommand> command)
        {
            var confirm = new Xamarin.Forms.Button { Text = result };
            confirm.Clicked += async (s, e) =>
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                command((PribeVio.TESSALink.ViewModels.Forms.FormDetails.FormDetailViewModel)BindingContext).Execute(null);
            };
            var cancel = new Xamarin.Forms.Button { Text = App.TranslationService.Translate("Cancel") };
            cancel.Clicked += async (s, e) => await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            Content = new Xamarin.Forms.StackLayout
            {
                Padding = 10,
                BackgroundColor = Xamarin.Forms.Color.White,
                Margin = new Xamarin.Forms.Thickness(20, 40),
                Children = { new Xamarin.Forms.Label { Text = result + " Form", FontAttributes = Xamarin.Forms.FontAttributes.Bold, FontSize = 18 }, confirm, cancel }
            };
        }
    }

    /// <summary>
    /// Pass popup of a form's Finish tab (see FormResultPopup).
    /// </summary>
    public class PassFormPopup : FormResultPopup
    {
        public PassFormPopup() : base("Pass", x => x.PassCommand)
        {
        }
    }

    /// <summary>
    /// Lookup popup: reorder contact. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class ReorderContactPopup : LookupPopup
    {
        public ReorderContactPopup()
        {
            Caption = "Reorder Contact";
        }
    }

    /// <summary>
    /// Lookup popup: tags. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class TagsPopup : LookupPopup
    {
        public TagsPopup()
        {
            Caption = "Tags";
        }
    }

    /// <summary>
    /// Lookup popup: user. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class UserPopup : LookupPopup
    {
        public UserPopup()
        {
            Caption = "User";
        }
    }

    /// <summary>
    /// Lookup popup: workflow template. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class WorkflowTemplatePopup : LookupPopup
    {
        public WorkflowTemplatePopup()
        {
            Caption = "Workflow Template";
        }
    }


    /// <summary>
    /// Lookup popup: all tasks filter type. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class AllTasksFilterTypePopup : LookupPopup
    {
        public AllTasksFilterTypePopup()
        {
            Caption = "All Tasks Filter Type";
        }
    }

    /// <summary>
    /// Lookup popup: all tasks sorting. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class AllTasksSortingPopup : LookupPopup
    {
        public AllTasksSortingPopup()
        {
            Caption = "All Tasks Sorting";
        }
    }

    /// <summary>
    /// Lookup popup: my tasks sorting. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class MyTasksSortingPopup : LookupPopup
    {
        public MyTasksSortingPopup()
        {
            Caption = "My Tasks Sorting";
        }
    }

    /// <summary>
    /// Lookup popup: asset status. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class AssetStatusPopup : LookupPopup
    {
        public AssetStatusPopup()
        {
            Caption = "Asset Status";
        }
    }

    /// <summary>
    /// Description editor of the classic asset page: DescriptionEditor edits the binding
    /// context's Description (the asset) in place; Close dismisses the popup.
    /// </summary>
    public class DescriptionPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public DescriptionPopup()
        {
            DescriptionEditor = new Xamarin.Forms.Editor { HeightRequest = 200, AutoSize = Xamarin.Forms.EditorAutoSizeOption.TextChanges };
            DescriptionEditor.SetBinding(Xamarin.Forms.Editor.TextProperty, new Xamarin.Forms.Binding("Description", Xamarin.Forms.BindingMode.TwoWay));

            var close = new Xamarin.Forms.Button { Text = App.TranslationService.Translate("Close") };
            close.Clicked += async (s, e) => await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();

            Content = new Xamarin.Forms.StackLayout
            {
                Padding = 10,
                Margin = new Xamarin.Forms.Thickness(20, 40),
                BackgroundColor = Xamarin.Forms.Color.White,
                Children =
                {
                    new Xamarin.Forms.Label { Text = "Description", FontAttributes = Xamarin.Forms.FontAttributes.Bold, FontSize = 18 },
                    DescriptionEditor,
                    close
                }
            };
        }

        public Xamarin.Forms.Editor DescriptionEditor { get; }
    }

    /// <summary>
    /// Lookup popup: model number. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class ModelNumberPopup : LookupPopup
    {
        public ModelNumberPopup()
        {
            Caption = "Model Number";
        }
    }

    /// <summary>
    /// Lookup popup: part number. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class PartNumberPopup : LookupPopup
    {
        public PartNumberPopup()
        {
            Caption = "Part Number";
            ItemChosen += item => OnAssetTemplateSelected?.Invoke((item as PribeVio.Ignite.IdNameValueObject)?.Id);
        }

        /// <summary>
        /// Raised with the id of the asset template whose part number was picked.
        /// </summary>
        public event System.Action<string> OnAssetTemplateSelected;
    }

    /// <summary>
    /// Lookup popup: templates. Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class TemplatesPopup : LookupPopup
    {
        public TemplatesPopup()
        {
            Caption = "Templates";
        }
    }

    /// <summary>
    /// Lookup popup: units of measure (UoM). Rows, filter and choice come from the binding context (see LookupPopup).
    /// </summary>
    public class UoMPopup : LookupPopup
    {
        public UoMPopup()
        {
            Caption = "Uo M";
        }
    }
}
