using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Components
{
    /// <summary>
    /// Button of an action bar (e.g. the pass / fail / N/A choices of a field): icon above its
    /// caption, on a rounded face.
    /// </summary>
    public class ActionBarButton : Button
    {
        public ActionBarButton()
        {
            ContentLayout = new ButtonContentLayout(ButtonContentLayout.ImagePosition.Top, 5);
            CornerRadius = 5;
            FontSize = 12;
            HorizontalOptions = LayoutOptions.FillAndExpand;
        }
    }
}
