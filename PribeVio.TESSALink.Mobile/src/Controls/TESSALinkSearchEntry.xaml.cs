/*
 * Search input view that exposes its typed text and the chosen match operation as two-way bindable
 * properties, so a page bound to them receives the user's changes. Segment labels come from the
 * translation service. When the segment selection changes, the handler turns the selected index
 * into a SearchCriteriaOperation and writes it to SelectedOperation, which pushes the value to any
 * bound source.
 */
using PribeVio.Ignite.Search;
using Syncfusion.XForms.Buttons;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TESSALinkSearchEntry : ContentView
    {
        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public static readonly BindableProperty SearchTextProperty = BindableProperty.Create(propertyName: "SearchText", returnType: typeof(string), declaringType: typeof(TESSALinkSearchEntry), defaultValue: "", defaultBindingMode: BindingMode.TwoWay);
        /// <summary>
        /// Its default, Contains, is also set again by the constructor.
        /// </summary>
        public static readonly BindableProperty SelectedOperationProperty = BindableProperty.Create(propertyName: "SelectedOperation", returnType: typeof(SearchCriteriaOperation), declaringType: typeof(TESSALinkSearchEntry), defaultValue: SearchCriteriaOperation.Contains, defaultBindingMode: BindingMode.TwoWay);
        ObservableCollection<SfSegmentItem> itemCollection;

        public ObservableCollection<SfSegmentItem> ItemCollection
        {
            get
            {
                // Builds a new collection with translated labels on every read.
                return new ObservableCollection<SfSegmentItem>()
                {
                    new SfSegmentItem() { Text = App.TranslationService.Translate("StartsWith") },
                    new SfSegmentItem() { Text = App.TranslationService.Translate("Contains") },
                    new SfSegmentItem() { Text = App.TranslationService.Translate("ExactMatch") },
                };
            }
            set
            {
                if (value != null)
                {
                    itemCollection = value;
                }
            }
        }

        public string SearchText
        {
            // The 'as' cast returns null instead of throwing if a non-string value is stored.
            get => GetValue(SearchTextProperty) as string;
            set => SetValue(SearchTextProperty, value);
        }

        public SearchCriteriaOperation SelectedOperation
        {
            get => (SearchCriteriaOperation)GetValue(SelectedOperationProperty);
            set => SetValue(SelectedOperationProperty, value);
        }

        public TESSALinkSearchEntry()
        {
            InitializeComponent();
            // Setting it after InitializeComponent makes the starting operation Contains.
            SelectedOperation = SearchCriteriaOperation.Contains;
        }

        private void SegmentedControl_SelectionChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            // Index 2 yields Equal, while indices 0 and 1 and any other value yield Contains.
            switch (e.Index)
            {
                case 0:
                    SelectedOperation = SearchCriteriaOperation.Contains;
                    break;
                case 1:
                    SelectedOperation = SearchCriteriaOperation.Contains;
                    break;
                case 2:
                    SelectedOperation = SearchCriteriaOperation.Equal;
                    break;
                default:
                    SelectedOperation = SearchCriteriaOperation.Contains;
                    break;
            }
        }
    }
}
