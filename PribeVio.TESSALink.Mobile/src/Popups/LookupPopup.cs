using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Popups
{
    /// <summary>
    /// Common body of the classic lookup popups. It reads its binding context by the member names
    /// the lookup view models share: a filter (FilterCriteria + FilterCommand), the rows
    /// (FilteredListData, ListData, TreeNodes or Items), and the choice (ConfirmSelectionCommand
    /// with the row, or SelectedLocation/SelectedItem followed by ConfirmCommand). The popup
    /// closes after a choice or on Cancel (running CancelCommand when the context has one).
    /// </summary>
    public class LookupPopup : PopupPage
    {
        private static readonly string[] ListNames = { "FilteredListData", "ListData", "TreeNodes", "Items" };

        private readonly StackLayout _body = new StackLayout { Padding = 10, BackgroundColor = Color.White, Margin = new Thickness(20, 40) };
        private readonly Label _titleLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = 18 };

        public LookupPopup()
        {
            Content = _body;
        }

        /// <summary>
        /// Raised with the row the user picked, after the binding context has taken the choice.
        /// </summary>
        public event Action<object> ItemChosen;

        /// <summary>
        /// The binding context's member holding the rows, where it is not one of the shared names
        /// (the page's own view model: StatusTypes, CheckOperationTypes...).
        /// </summary>
        public string ListProperty { get; set; }

        /// <summary>
        /// The binding context's member the chosen row goes into (StatusSearchCriteria...), where
        /// the context has no selection command.
        /// </summary>
        public string ValueProperty { get; set; }

        /// <summary>
        /// Caption shown above the rows.
        /// </summary>
        public string Caption
        {
            get => _titleLabel.Text;
            set => _titleLabel.Text = value;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Build();
        }

        private static PropertyInfo FindProperty(object source, string name)
        {
            return source?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
        }

        private static ICommand GetCommand(object source, string name)
        {
            return FindProperty(source, name)?.GetValue(source) as ICommand;
        }

        private void Build()
        {
            _body.Children.Clear();
            _body.Children.Add(_titleLabel);

            var context = BindingContext;
            if (context == null)
            {
                return;
            }

            if (FindProperty(context, "FilterCriteria") != null)
            {
                var filter = new SearchBar();
                filter.SetBinding(SearchBar.TextProperty, "FilterCriteria", BindingMode.TwoWay);
                var filterCommand = GetCommand(context, "FilterCommand");
                if (filterCommand != null)
                {
                    filter.SearchCommand = filterCommand;
                    filter.TextChanged += (s, e) => { if (filterCommand.CanExecute(null)) filterCommand.Execute(null); };
                }

                _body.Children.Add(filter);
            }

            var listName = ListProperty != null && FindProperty(context, ListProperty) != null ? ListProperty : ListNames.FirstOrDefault(n => typeof(IEnumerable).IsAssignableFrom(FindProperty(context, n)?.PropertyType ?? typeof(object)) && FindProperty(context, n).PropertyType != typeof(string));
            if (listName != null)
            {
                var list = new ListView { HasUnevenRows = true, VerticalOptions = LayoutOptions.FillAndExpand };
                list.SetBinding(ItemsView<Cell>.ItemsSourceProperty, listName);
                list.ItemTemplate = new DataTemplate(() =>
                {
                    var cell = new TextCell();
                    cell.SetBinding(TextCell.TextProperty, new Binding(".", converter: new ItemTextConverter()));
                    return cell;
                });
                list.ItemTapped += async (s, e) =>
                {
                    // Closed first: a choice may open its own dialog (the part number's "apply this
                    // asset template?"), which the close would otherwise take off instead.
                    await PopupNavigation.Instance.PopAsync();
                    Choose(e.Item);
                };
                _body.Children.Add(list);
            }

            var cancel = new Button { Text = App.TranslationService.Translate("Cancel") };
            cancel.Clicked += async (s, e) =>
            {
                var cancelCommand = GetCommand(context, "CancelCommand");
                if (cancelCommand != null && cancelCommand.CanExecute(null))
                {
                    cancelCommand.Execute(null);
                }

                await PopupNavigation.Instance.PopAsync();
            };
            _body.Children.Add(cancel);
        }

        private void Choose(object item)
        {
            var context = BindingContext;

            var valueProperty = ValueProperty == null ? null : FindProperty(context, ValueProperty);
            if (valueProperty != null && valueProperty.CanWrite)
            {
                valueProperty.SetValue(context, item);
                ItemChosen?.Invoke(item);
                return;
            }

            var confirmSelection = GetCommand(context, "ConfirmSelectionCommand");
            if (confirmSelection != null)
            {
                confirmSelection.Execute(item);
                ItemChosen?.Invoke(item);
                return;
            }

            foreach (var name in new[] { "SelectedLocation", "SelectedItem" })
            {
                var property = FindProperty(context, name);
                if (property != null && property.CanWrite && (item == null || property.PropertyType.IsInstanceOfType(item)))
                {
                    property.SetValue(context, item);
                    break;
                }
            }

            var confirm = GetCommand(context, "ConfirmCommand");
            if (confirm != null && confirm.CanExecute(item))
            {
                confirm.Execute(item);
            }

            ItemChosen?.Invoke(item);
        }

        /// <summary>
        /// Shows a row by its Name when it has one, otherwise by its text.
        /// </summary>
        private class ItemTextConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value == null)
                {
                    return string.Empty;
                }

                var name = value.GetType().GetProperty("Name")?.GetValue(value) as string;
                return string.IsNullOrEmpty(name) ? value.ToString() : name;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return value;
            }
        }
    }
}
