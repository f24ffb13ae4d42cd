// Stands in for the Android.Views and Android.Views.InputMethods bindings of Mono.Android: the view tree of
// an activity's window, focus, touch events, layout inflation and the soft keyboard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Center = 17,
        Top = 48,
        Bottom = 80,
        Start = 8388611,
        End = 8388613,
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        private MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            RawX = x;
            RawY = y;
        }

        public MotionEventActions Action { get; }

        public float RawX { get; }

        public float RawY { get; }

        /// <summary>
        /// This stub drops downTime, eventTime and metaState; Android's event keeps them for its
        /// DownTime, EventTime and MetaState properties.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
            => new MotionEvent(action, x, y);
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Resources Resources => Context.Resources;

        /// <summary>
        /// Ids start at 0 here, while Android starts them at View.NoId (-1) and FindViewById(NoId)
        /// gives null. So FindViewById(0) here returns the first view whose id was never set.
        /// </summary>
        public int Id { get; set; }

        public ViewStates Visibility { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public ViewGroup Parent { get; internal set; }

        internal Window AttachedWindow { get; private set; }

        public bool IsAttachedToWindow => AttachedWindow != null;

        /// <summary>The token of the window the view is attached to; null while detached.</summary>
        public IBinder WindowToken => AttachedWindow?.Token;

        /// <summary>
        /// Every view starts focusable in this stub; on Android a plain View is not focusable
        /// unless it is set so or made clickable.
        /// </summary>
        public bool Focusable { get; set; } = true;

        public bool IsFocused => AttachedWindow != null && AttachedWindow.CurrentFocus == this;

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public event EventHandler<TouchEventArgs> Touch;

        /// <summary>Gives this view the window's focus; false when it cannot take focus or is not in a window.</summary>
        public bool RequestFocus()
        {
            if (!Focusable || AttachedWindow == null || Visibility != ViewStates.Visible) return false;
            AttachedWindow.SetFocus(this);
            return true;
        }

        /// <summary>Takes focus away from this view or the focused view inside it.</summary>
        public virtual void ClearFocus()
        {
            var focused = AttachedWindow?.CurrentFocus;
            if (focused != null && (focused == this || focused.IsDescendantOf(this)))
            {
                AttachedWindow.SetFocus(null);
            }
        }

        internal void SendFocusChange(bool hasFocus) => FocusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));

        internal bool IsDescendantOf(View ancestor)
        {
            for (var p = Parent; p != null; p = p.Parent)
            {
                if (p == ancestor) return true;
            }
            return false;
        }

        public virtual bool DispatchTouchEvent(MotionEvent e) => OnTouchEvent(e);

        /// <summary>
        /// This stub raises Touch from OnTouchEvent and does nothing more. Android calls the touch
        /// listener from DispatchTouchEvent before OnTouchEvent, so an override of OnTouchEvent
        /// here also bypasses Touch.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            var handler = Touch;
            if (handler == null) return false;
            var args = new TouchEventArgs(true, e);
            handler(this, args);
            return args.Handled;
        }

        public T FindViewById<T>(int id) where T : View => FindViewTraversal(id) as T;

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        internal virtual void DispatchAttachedToWindow(Window window)
        {
            AttachedWindow = window;
            OnAttachedToWindow();
        }

        internal virtual void DispatchDetachedFromWindow()
        {
            if (IsFocused) AttachedWindow.SetFocus(null);
            OnDetachedFromWindow();
            AttachedWindow = null;
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public void AddView(View child)
        {
            // Android throws Java.Lang.IllegalStateException here; this stub throws its base class
            // RuntimeException, so a catch for IllegalStateException misses it.
            if (child.Parent != null) throw new Java.Lang.RuntimeException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            _children.Add(child);
            child.Parent = this;
            if (AttachedWindow != null) child.DispatchAttachedToWindow(AttachedWindow);
        }

        public void RemoveView(View child)
        {
            if (!_children.Remove(child)) return;
            if (child.IsAttachedToWindow) child.DispatchDetachedFromWindow();
            child.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in _children.ToArray()) RemoveView(child);
        }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id) return this;
            foreach (var child in _children)
            {
                var found = child.FindViewTraversal(id);
                if (found != null) return found;
            }
            return null;
        }

        internal override void DispatchAttachedToWindow(Window window)
        {
            base.DispatchAttachedToWindow(window);
            foreach (var child in _children.ToArray()) child.DispatchAttachedToWindow(window);
        }

        internal override void DispatchDetachedFromWindow()
        {
            foreach (var child in _children.ToArray()) child.DispatchDetachedFromWindow();
            base.DispatchDetachedFromWindow();
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source)
            {
                Width = source.Width;
                Height = source.Height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
                if (source is MarginLayoutParams margins)
                {
                    LeftMargin = margins.LeftMargin;
                    TopMargin = margins.TopMargin;
                    RightMargin = margins.RightMargin;
                    BottomMargin = margins.BottomMargin;
                }
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
        }
    }

    /// <summary>An activity's window: its decor view (the root of what the activity shows) and the focused view.</summary>
    public class Window : Java.Lang.Object
    {
        private ViewGroup _decorView;

        internal Window(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        internal IBinder Token { get; } = new Binder();

        public View DecorView
        {
            get
            {
                if (_decorView == null)
                {
                    _decorView = new Android.Widget.FrameLayout(Context)
                    {
                        LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
                    };
                    _decorView.DispatchAttachedToWindow(this);
                }
                return _decorView;
            }
        }

        public View CurrentFocus { get; private set; }

        internal void SetFocus(View view)
        {
            var old = CurrentFocus;
            if (old == view) return;
            CurrentFocus = view;
            old?.SendFocusChange(false);
            view?.SendFocusChange(true);
        }
    }

    /// <summary>
    /// Builds views from the app's layout resources: the Android layout XML files of the app's Resources/layout
    /// folder (beside the app), named after the Resource.Layout field whose id is passed.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public View Inflate(int resource, ViewGroup root)
        {
            var name = Android.Runtime.AppResources.GetName(resource, "layout");
            string file = name == null ? null : new[] { ".xml", ".axml" }
                .Select(ext => Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ext))
                .FirstOrDefault(File.Exists);
            if (file == null)
            {
                throw new Resources.NotFoundException($"Resource ID #0x{resource:x} (layout {name ?? "?"}) is not valid");
            }
            var view = Build(XDocument.Load(file).Root);
            if (root != null)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        private View Build(XElement element)
        {
            View view;
            switch (element.Name.LocalName)
            {
                case "TextView":
                // A Button element builds a plain TextView here, where Android creates an
                // Android.Widget.Button.
                case "Button":
                    view = new Android.Widget.TextView(Context);
                    break;
                case "EditText":
                    view = new Android.Widget.EditText(Context);
                    break;
                case "ImageView":
                    view = new Android.Widget.ImageView(Context);
                    break;
                case "LinearLayout":
                    view = new Android.Widget.LinearLayout(Context);
                    break;
                // Every other tag becomes a FrameLayout if it has child elements and a plain View
                // otherwise. Android builds the class the tag names, or throws an InflateException
                // if it cannot.
                default:
                    view = element.HasElements ? new Android.Widget.FrameLayout(Context) : new View(Context);
                    break;
            }
            var id = (string)element.Attribute(AndroidNs + "id");
            if (id != null)
            {
                var idName = id.Substring(id.IndexOf('/') + 1);
                view.Id = Android.Runtime.AppResources.GetIdentifier(idName, "id");
            }
            if (view is Android.Widget.TextView text)
            {
                text.Text = (string)element.Attribute(AndroidNs + "text") ?? string.Empty;
            }
            if (view is ViewGroup group)
            {
                foreach (var child in element.Elements()) group.AddView(Build(child));
            }
            return view;
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    [Flags]
    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2,
    }

    /// <summary>The soft keyboard: shown for the window of a focused text field until hidden.</summary>
    public sealed class InputMethodManager : Java.Lang.Object
    {
        private IBinder _shownFor;

        internal InputMethodManager()
        {
        }

        public bool IsActive => _shownFor != null;

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            // Any attached view brings up the keyboard in this stub; Android shows it only for the
            // view the input method is serving, normally a focused text editor.
            if (view?.WindowToken == null) return false;
            _shownFor = view.WindowToken;
            return true;
        }

        /// <summary>Hides the keyboard if it is shown for that window; returns whether it was.</summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            // The flags are ignored here; on Android ImplicitOnly leaves a keyboard that was shown
            // explicitly open.
            if (windowToken == null || _shownFor != windowToken) return false;
            _shownFor = null;
            return true;
        }
    }
}
