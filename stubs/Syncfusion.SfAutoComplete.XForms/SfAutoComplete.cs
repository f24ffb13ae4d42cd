// Stands in for Syncfusion.SfAutoComplete.XForms.SfAutoComplete of the Syncfusion.Xamarin.SfAutoComplete package.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfAutoComplete.XForms
{
    /// <summary>
    /// An entry that suggests the items of <see cref="DataSource"/> whose text starts with what is
    /// typed. Each suggestion is a button below the entry; choosing one puts its text in the entry.
    /// </summary>
    public class SfAutoComplete : ContentView
    {
        public static readonly BindableProperty DataSourceProperty =
            BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfAutoComplete), null,
                propertyChanged: (b, o, n) => ((SfAutoComplete)b).OnDataSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SfAutoComplete), string.Empty, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfAutoComplete)b).ShowSuggestions());

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfAutoComplete), Color.Default);

        private readonly Entry _entry = new Entry();
        /// <summary>
        /// Suggestions are stacked as buttons in the layout under the entry, so they push down
        /// whatever follows. Syncfusion's control instead shows them in a drop-down list over the
        /// page.
        /// </summary>
        private readonly StackLayout _suggestions = new StackLayout { Spacing = 0 };

        public SfAutoComplete()
        {
            _entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            _entry.SetBinding(Entry.TextColorProperty, new Binding(nameof(TextColor), source: this));
            Content = new StackLayout { Children = { _entry, _suggestions } };
        }

        public IEnumerable DataSource { get => (IEnumerable)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

        /// <summary>
        /// Focusing the control focuses its entry.
        /// </summary>
        public new bool Focus() => _entry.Focus();

        private void OnDataSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            if (oldItems is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnDataSourceCollectionChanged;
            if (newItems is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnDataSourceCollectionChanged;
            ShowSuggestions();
        }

        private void OnDataSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => ShowSuggestions();

        private void ShowSuggestions()
        {
            _suggestions.Children.Clear();
            var text = Text;
            if (string.IsNullOrEmpty(text) || DataSource == null)
                return;

            var matches = DataSource.Cast<object>()
                .Select(x => x?.ToString())
                .Where(x => x != null && x.StartsWith(text, StringComparison.CurrentCultureIgnoreCase) && x != text)
                .Distinct()
                .ToList();
            foreach (var match in matches)
            {
                var suggestion = new Button { Text = match, HorizontalOptions = LayoutOptions.FillAndExpand };
                suggestion.Clicked += (s, e) => Text = match;
                _suggestions.Children.Add(suggestion);
            }
        }
    }
}
