/*
 * A Xamarin.Forms view with two two-way bindable properties, an attachment array and a flag for
 * showing an attachment done button. It also handles two events wired from its XAML: one reapplies
 * the session's date format to a date picker when its date changes, the other opens a popup for
 * choosing an attachment's label.
 */
using System;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Mobile.Popups;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Controls
{
    public partial class AttachmentList : ContentView
    {
        /// <summary>
        /// The default empty array is one instance that every AttachmentList shares until Data is
        /// set.
        /// </summary>
        public static readonly BindableProperty DataProperty = BindableProperty.Create("Data", typeof(Attachment[]), typeof(AttachmentList), new Attachment[] { }, BindingMode.TwoWay);

        public static readonly BindableProperty ShowAttachmentDoneButtonProperty =
            BindableProperty.Create("ShowAttachmentDoneButton", typeof(bool), typeof(AttachmentList), false, BindingMode.TwoWay);

        public AttachmentList()
        {
            InitializeComponent();
        }

        public Attachment[] Data
        {
            // The "as" cast returns null when the stored value is not an Attachment array.
            get { return GetValue(DataProperty) as Attachment[]; }
            set { SetValue(DataProperty, value); }
        }

        public bool ShowAttachmentDoneButton
        {
            get { return (bool)GetValue(ShowAttachmentDoneButtonProperty); }
            set { SetValue(ShowAttachmentDoneButtonProperty, value); }
        }

        private void OnDateSelected(object sender, DateChangedEventArgs e)
        {
            Model.UserPreferences.DateFormatPreference format = App.CurrentSessionService.GetDateFormatPreference();
            // When there is no preference, or its general format is empty, the picker keeps its
            // current format.
            if (format != null && !string.IsNullOrEmpty(format.GeneralDateFormat))
            {
                ((DatePicker) sender).Format = format.GeneralDateFormat;
            }
        }

        private async void ShowAttachmentLabelPopup(object sender, EventArgs e)
        {
            // The tapped element's binding context must be an Attachment or this cast throws. The
            // names tell the lookup which of its properties take the chosen label's id and value,
            // and which list holds the choices.
            LookupViewModel viewModel = new LookupViewModel()
            {
                CallingPageBindingContext = BindingContext as PribeVio.Ignite.ViewModels.ViewModel,
                TargetObject = (Attachment)((Element)sender).BindingContext,
                IdProperty = "AttachmentLabelId",
                ValueProperty = "AttachmentLabel",
                ListDataProperty = "AttachmentLabels"
            };
            viewModel.Load();
            await Navigation.PushPopupAsync(new AttachmentLabelPopup() { BindingContext = viewModel });
        }

    }
}
