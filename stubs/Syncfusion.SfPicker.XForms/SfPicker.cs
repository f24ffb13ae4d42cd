// Stands in for Syncfusion.SfPicker.XForms.SfPicker, PickerMode and SelectionChangedEventArgs of the Syncfusion.Xamarin.SfPicker package.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    public enum PickerMode
    {
        Default,
        Dialog
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }

        public object NewValue { get; }
    }

    /// <summary>
    /// A picker of one or more columns. <see cref="ItemsSource"/> is either one list of choices
    /// or a list of columns, each a list; <see cref="SelectedItem"/> is then the chosen item, or a
    /// collection with the chosen item of each column. Each column is a Xamarin.Forms
    /// <see cref="Picker"/> under its column header, between the header text and the OK and Cancel
    /// buttons. OK makes the columns' choice the selection and raises
    /// <see cref="OkButtonClicked"/>; Cancel puts the columns back. In dialog mode the picker
    /// shows only while <see cref="IsOpen"/>, and OK or Cancel close it.
    /// </summary>
    public class SfPicker : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfPicker), null,
                propertyChanged: (b, o, n) => ((SfPicker)b).OnItemsSourceChanged(o, n));

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfPicker), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfPicker)b).ShowSelection());

        public static readonly BindableProperty HeaderTextProperty =
            BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(SfPicker), string.Empty, propertyChanged: Relayout);

        public static readonly BindableProperty ColumnHeaderTextProperty =
            BindableProperty.Create(nameof(ColumnHeaderText), typeof(object), typeof(SfPicker), null, propertyChanged: Rebuild);

        public static readonly BindableProperty ShowHeaderProperty =
            BindableProperty.Create(nameof(ShowHeader), typeof(bool), typeof(SfPicker), true, propertyChanged: Relayout);

        public static readonly BindableProperty ShowFooterProperty =
            BindableProperty.Create(nameof(ShowFooter), typeof(bool), typeof(SfPicker), false, propertyChanged: Relayout);

        public static readonly BindableProperty ShowColumnHeaderProperty =
            BindableProperty.Create(nameof(ShowColumnHeader), typeof(bool), typeof(SfPicker), false, propertyChanged: Rebuild);

        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPicker), false, BindingMode.TwoWay, propertyChanged: Relayout);

        public static readonly BindableProperty ColumnHeaderHeightProperty =
            BindableProperty.Create(nameof(ColumnHeaderHeight), typeof(double), typeof(SfPicker), 40d, propertyChanged: Rebuild);

        public static readonly BindableProperty PickerModeProperty =
            BindableProperty.Create(nameof(PickerMode), typeof(PickerMode), typeof(SfPicker), PickerMode.Default, propertyChanged: Relayout);

        public static readonly BindableProperty PickerHeightProperty =
            BindableProperty.Create(nameof(PickerHeight), typeof(double), typeof(SfPicker), -1d, propertyChanged: Relayout);

        public static readonly BindableProperty PickerWidthProperty =
            BindableProperty.Create(nameof(PickerWidth), typeof(double), typeof(SfPicker), -1d, propertyChanged: Relayout);

        private readonly Label _header = new Label { FontAttributes = FontAttributes.Bold };
        private readonly StackLayout _columns = new StackLayout { Orientation = StackOrientation.Horizontal };
        private readonly StackLayout _footer = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End };
        private readonly StackLayout _panel;

        public SfPicker()
        {
            var ok = new Button { Text = "OK" };
            ok.Clicked += (s, e) => OnOk();
            var cancel = new Button { Text = "Cancel" };
            cancel.Clicked += (s, e) => OnCancel();
            _footer.Children.Add(cancel);
            _footer.Children.Add(ok);
            _panel = new StackLayout { Children = { _header, _columns, _footer } };
            Content = _panel;
            Relayout(this, null, null);
        }

        public event EventHandler<SelectionChangedEventArgs> OkButtonClicked;

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public string HeaderText { get => (string)GetValue(HeaderTextProperty); set => SetValue(HeaderTextProperty, value); }

        /// <summary>
        /// One header text for a single column, or a collection with one per column.
        /// </summary>
        public object ColumnHeaderText { get => GetValue(ColumnHeaderTextProperty); set => SetValue(ColumnHeaderTextProperty, value); }

        public bool ShowHeader { get => (bool)GetValue(ShowHeaderProperty); set => SetValue(ShowHeaderProperty, value); }

        public bool ShowFooter { get => (bool)GetValue(ShowFooterProperty); set => SetValue(ShowFooterProperty, value); }

        public bool ShowColumnHeader { get => (bool)GetValue(ShowColumnHeaderProperty); set => SetValue(ShowColumnHeaderProperty, value); }

        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }

        public double ColumnHeaderHeight { get => (double)GetValue(ColumnHeaderHeightProperty); set => SetValue(ColumnHeaderHeightProperty, value); }

        public PickerMode PickerMode { get => (PickerMode)GetValue(PickerModeProperty); set => SetValue(PickerModeProperty, value); }

        public double PickerHeight { get => (double)GetValue(PickerHeightProperty); set => SetValue(PickerHeightProperty, value); }

        public double PickerWidth { get => (double)GetValue(PickerWidthProperty); set => SetValue(PickerWidthProperty, value); }

        private bool IsMultiColumn => ItemsSource is IList list && list.Count > 0 && list.Cast<object>().All(x => x is IList && !(x is string));

        private static void Rebuild(BindableObject bindable, object oldValue, object newValue) => ((SfPicker)bindable).BuildColumns();

        private static void Relayout(BindableObject bindable, object oldValue, object newValue)
        {
            var picker = (SfPicker)bindable;
            picker._header.Text = picker.HeaderText;
            picker._header.IsVisible = picker.ShowHeader;
            // A dialog always has its OK and Cancel buttons; inline they show when asked for.
            picker._footer.IsVisible = picker.ShowFooter || picker.PickerMode == PickerMode.Dialog;
            // In this stub, dialog mode only hides or shows the panel where it sits in the layout.
            // Syncfusion's picker opens a dialog over the page while IsOpen is true.
            picker._panel.IsVisible = picker.PickerMode != PickerMode.Dialog || picker.IsOpen;
            picker._panel.HeightRequest = picker.PickerHeight;
            picker._panel.WidthRequest = picker.PickerWidth;
        }

        private void OnItemsSourceChanged(object oldItems, object newItems)
        {
            if (oldItems is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnItemsCollectionChanged;
            if (newItems is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnItemsCollectionChanged;
            BuildColumns();
        }

        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => BuildColumns();

        private void BuildColumns()
        {
            _columns.Children.Clear();
            var columns = ItemsSource == null
                ? new IList[0]
                : IsMultiColumn ? ((IList)ItemsSource).Cast<IList>().ToArray() : new[] { ItemsSource as IList ?? ((IEnumerable)ItemsSource).Cast<object>().ToList() };

            for (var i = 0; i < columns.Length; i++)
            {
                var header = new Label
                {
                    Text = ColumnHeader(i),
                    IsVisible = ShowColumnHeader,
                    HeightRequest = ColumnHeaderHeight,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // This stub shows each column as a platform drop-down Picker. Syncfusion's columns
                // are scrolling wheels that show their items in place.
                var column = new Picker { ItemsSource = columns[i], Title = ColumnHeader(i) };
                _columns.Children.Add(new StackLayout { Children = { header, column } });
            }
            ShowSelection();
        }

        private string ColumnHeader(int index)
        {
            switch (ColumnHeaderText)
            {
                case string text:
                    return text;
                case IList texts when index < texts.Count:
                    return texts[index]?.ToString();
                default:
                    return null;
            }
        }

        private Picker[] ColumnPickers => _columns.Children.OfType<StackLayout>().Select(x => x.Children.OfType<Picker>().First()).ToArray();

        /// <summary>
        /// Turns each column to the selected item's entry for it.
        /// </summary>
        private void ShowSelection()
        {
            var pickers = ColumnPickers;
            var selected = SelectedItem;
            for (var i = 0; i < pickers.Length; i++)
            {
                object wanted = IsMultiColumn ? (selected is IList list && i < list.Count ? list[i] : null) : selected;
                var items = pickers[i].ItemsSource;
                var index = -1;
                if (items != null && wanted != null)
                {
                    for (var j = 0; j < items.Count; j++)
                    {
                        if (Equals(items[j], wanted))
                        {
                            index = j;
                            break;
                        }
                    }
                }
                pickers[i].SelectedIndex = index;
            }
        }

        private void OnOk()
        {
            var pickers = ColumnPickers;
            var oldValue = SelectedItem;
            object newValue = IsMultiColumn
                ? new ObservableCollection<object>(pickers.Select(x => x.SelectedItem))
                : pickers.FirstOrDefault()?.SelectedItem;

            SelectedItem = newValue;
            if (PickerMode == PickerMode.Dialog)
                IsOpen = false;
            OkButtonClicked?.Invoke(this, new SelectionChangedEventArgs(oldValue, newValue));
        }

        private void OnCancel()
        {
            ShowSelection();
            if (PickerMode == PickerMode.Dialog)
                IsOpen = false;
        }
    }
}
