using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Components
{
    /// <summary>
    /// Secondary button inside a field editor (update GPS, navigate, load saved signature): a
    /// thin grey outline around its caption.
    /// </summary>
    public class FormButton : Button
    {
        public FormButton()
        {
            BorderColor = Color.LightGray;
            BorderWidth = 1;
            CornerRadius = 5;
            Padding = new Thickness(10, 5);
        }
    }
}
