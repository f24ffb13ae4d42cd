using System;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Popups
{
    /// <summary>
    /// The message and question popup of AlertService. Its binding context carries title, message,
    /// confirmButtonText, rejectButtonText and the two panel flags: messageHide hides the single
    /// OK button of a message, confirmHide hides the confirm/reject pair of a question. Any button
    /// closes the popup and raises OnResult (true for OK or confirm, false for reject).
    /// </summary>
    public class AlertPopup : PopupPage
    {
        public AlertPopup()
        {
            var title = new Label { FontAttributes = FontAttributes.Bold, FontSize = 18 };
            title.SetBinding(Label.TextProperty, "title");

            var message = new Label();
            message.SetBinding(Label.TextProperty, "message");

            var okButton = new Button();
            okButton.SetBinding(Button.TextProperty, "confirmButtonText");
            okButton.SetBinding(IsVisibleProperty, "messageHide", converter: new InverseBoolConverter());
            okButton.Clicked += async (s, e) => await Close(true);

            var rejectButton = new Button();
            rejectButton.SetBinding(Button.TextProperty, "rejectButtonText");
            rejectButton.Clicked += async (s, e) => await Close(false);

            var confirmButton = new Button();
            confirmButton.SetBinding(Button.TextProperty, "confirmButtonText");
            confirmButton.Clicked += async (s, e) => await Close(true);

            var questionButtons = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End, Children = { rejectButton, confirmButton } };
            questionButtons.SetBinding(IsVisibleProperty, "confirmHide", converter: new InverseBoolConverter());

            Content = new StackLayout
            {
                Padding = 20,
                Margin = new Thickness(30, 80),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                Children = { title, message, okButton, questionButtons }
            };
        }

        public event Action<bool> OnResult = result => { };

        /// <summary>
        /// Tapping outside counts as the negative answer of a question and as OK for a message.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            var isQuestion = BindingContext?.GetType().GetProperty("rejectButtonText") != null;
            _ = Close(!isQuestion);
            return true;
        }

        private async System.Threading.Tasks.Task Close(bool result)
        {
            if (PopupNavigation.Instance.PopupStack.Contains(this))
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }

            OnResult(result);
        }

        private class InverseBoolConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => !(value is bool b && b);

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => !(value is bool b && b);
        }
    }
}
