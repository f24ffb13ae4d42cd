/*
 * Removes backslashes from an Entry's text as it is typed.
 */
using System.Linq;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Behaviors
{
    public class SpecialCharactersValidationBehavior : Behavior<Entry>
    {
        /// <summary>
        /// Every character in this string is stripped from the text.
        /// </summary>
        const string SpecialCharacters = @"\";

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        private static void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            // Null, empty or whitespace-only text is left as it is.
            if (!string.IsNullOrWhiteSpace(args.NewTextValue))
            {
                // Setting Text raises TextChanged again, but the filtered text has no backslash,
                // so the second pass finds it valid; for example "a\b" becomes "ab".
                bool isValid = args.NewTextValue.ToCharArray().All(x => !SpecialCharacters.Contains(x));
                ((Entry)sender).Text = isValid ? args.NewTextValue : new string(args.NewTextValue.Where(x => !SpecialCharacters.Contains(x)).ToArray());
            }
        }

    }
}
