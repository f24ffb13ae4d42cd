using PribeVio.Ignite.Mobile.Services;
using PribeVio.Ignite.Mobile.ViewModels.Base;
using PribeVio.TESSALink.Mobile.Converters;
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Controls
{
    [ContentProperty("ViewContent")]
    public partial class BasePage : ContentPage
    {
        public static readonly BindableProperty ViewContentProperty =
               BindableProperty.Create(nameof(ViewContent), typeof(View), typeof(View), propertyChanged: OnViewContentChanged);

        public BasePage()
        {
            InitializeComponent();

            GridContent.SetBinding(Grid.IsVisibleProperty, nameof(IsBusyViewModel.IsBusy), converter: new BoolInverseConverter());

            BusyBox.SetBinding(IsVisibleProperty, nameof(IsBusyViewModel.IsBusy));

#if DEBUG
            BindingContextChanged += (sender, e) =>
            {
                if (((BasePage)sender)?.BindingContext is IViewModelBase viewModelBase)
                {
                    Debug.WriteLine($"{nameof(BasePage)}.Binding context changed to: '{viewModelBase.GetType()}'", "BasePage");
                }
            };
#endif
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            if (Parent is ContentView view)
            {
                view.SetBinding(ViewContentProperty, new Binding(nameof(Content), BindingMode.OneWay, source: this));
            }
        }

        public View ViewContent
        {
            get
            {
                return (View)GetValue(ViewContentProperty);
            }
            internal set
            {
                SetValue(ViewContentProperty, value);
            }
        }

        private static void OnViewContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The page's XAML content (set through the bindable property, not the setter) goes into
            // GridContent, which is hidden while busy.
            if (bindable is BasePage page && page.GridContent != null)
            {
                page.GridContent.Children.Clear();
                if (newValue is View view)
                    page.GridContent.Children.Add(view);
            }
        }
    }
}
