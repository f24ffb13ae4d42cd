/*
 * Builds a tappable row of an icon and a caption. Its icon and caption follow the bindable Icon
 * and Text through property-changed callbacks, and a tap runs the bound Command.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Components
{
    /// <summary>
    /// One entry of a menu page or the home tiles: an icon and a caption; tapping runs Command
    /// with CommandParameter when the command allows it.
    /// </summary>
    public class MenuItem : ContentView
    {
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuItem), null);
        /// <summary>
        /// A value that is not an ImageSource clears the icon, and the Text callback below keeps
        /// the label in step the same way.
        /// </summary>
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(MenuItem), null, propertyChanged: (b, o, n) => ((MenuItem)b)._icon.Source = n as ImageSource);
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), default(string), propertyChanged: (b, o, n) => ((MenuItem)b)._label.Text = n as string);

        /// <summary>
        /// The icon has a fixed 32-unit size, so captions of rows with different images line up.
        /// </summary>
        private readonly Image _icon = new Image { WidthRequest = 32, HeightRequest = 32, VerticalOptions = LayoutOptions.Center };
        private readonly Label _label = new Label { FontSize = 16, VerticalOptions = LayoutOptions.Center };

        public MenuItem()
        {
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10),
                Children = { _icon, _label }
            };

            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                // A tap is dropped silently when the view is disabled, when no command is bound or
                // when CanExecute refuses the parameter. The same CommandParameter is used for
                // both the check and the run.
                if (IsEnabled && Command != null && Command.CanExecute(CommandParameter))
                {
                    Command.Execute(CommandParameter);
                }
            };
            GestureRecognizers.Add(tap);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }
}
