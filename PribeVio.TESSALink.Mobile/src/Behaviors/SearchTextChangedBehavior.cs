/*
 * Runs a SearchBar's SearchCommand with the new text on every text change, so searching happens
 * while the user types. Nothing happens when no command is bound.
 */
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Behaviors
{
    public class SearchTextChangedBehavior : Behavior<SearchBar>
    {
        protected override void OnAttachedTo(SearchBar bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += Bindable_TextChanged;
        }

        protected override void OnDetachingFrom(SearchBar bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= Bindable_TextChanged;
        }

        private void Bindable_TextChanged(object sender, TextChangedEventArgs e)
        {
            (sender as SearchBar).SearchCommand?.Execute(e.NewTextValue);
        }

    }
}
