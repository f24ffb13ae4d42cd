using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Behaviors
{
    /// <summary>
    /// Trigger action that shows (UseCircularReveal, the default) or hides the element it is
    /// attached to, growing or shrinking it from its centre as it does so.
    /// </summary>
    public class CircularRevealAction : TriggerAction<VisualElement>
    {
        public bool UseCircularReveal { get; set; } = true;

        protected override async void Invoke(VisualElement sender)
        {
            if (UseCircularReveal)
            {
                sender.Scale = 0;
                sender.IsVisible = true;
                await sender.ScaleTo(1, 250, Easing.CubicOut);
            }
            else
            {
                await sender.ScaleTo(0, 250, Easing.CubicIn);
                sender.IsVisible = false;
                sender.Scale = 1;
            }
        }
    }
}
