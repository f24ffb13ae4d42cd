// Stands in for the Android.Widget and Android.Text bindings of Mono.Android: the text and layout views the
// renderers and inflated layouts use.
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        /// <summary>
        /// Text is only stored in this stub, while Android's TextView also measures and draws it on
        /// screen.
        /// </summary>
        public string Text { get; set; } = string.Empty;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public Android.Text.InputTypes InputType { get; set; } = Android.Text.InputTypes.ClassText;
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }
}

namespace Android.Text
{
    [System.Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        ClassDatetime = 4,
        TextVariationPassword = 0x80,
        NumberFlagSigned = 0x1000,
        NumberFlagDecimal = 0x2000,
    }
}
