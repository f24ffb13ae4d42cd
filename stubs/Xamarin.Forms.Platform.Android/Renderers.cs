// Stands in for the renderer base classes of Xamarin.Forms.Platform.Android: the native view that stands for a
// Xamarin.Forms element on the (console) Android platform, created from the app's ExportRenderer registrations.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement)
        {
        }
    }

    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        AView View { get; }

        event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        void SetElement(VisualElement element);
    }

    /// <summary>
    /// A native view or renderer that shows itself on the console in its own rows, for what the Xamarin.Forms
    /// tree alone does not show (a map's markers, say). Tapping row i calls TapRow(i).
    /// </summary>
    public interface IConsoleRenderer
    {
        IReadOnlyList<string> ConsoleRows { get; }

        bool TapRow(int row);
    }

    public abstract class VisualElementRenderer<TElement> : FrameLayout, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        public void SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var old = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        /// <summary>Tells the ElementChanged listeners; overrides call the base to keep them told.</summary>
        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
            ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(e.OldElement, e.NewElement));
        }

        public override void Dispose()
        {
            if (Element != null) SetElement((TElement)null);
            base.Dispose();
        }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use PageRenderer(Context) instead.")]
        public PageRenderer() : base(Forms.Context)
        {
        }
    }

    /// <summary>A renderer that draws its element with one native control.</summary>
    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : Xamarin.Forms.View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use ViewRenderer(Context) instead.")]
        protected ViewRenderer() : base(Forms.Context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null) RemoveView(Control);
            Control = control;
            if (control != null) AddView(control);
        }
    }

    public abstract class ViewRenderer : ViewRenderer<Xamarin.Forms.View, AView>
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>The renderer of a flyout page: a drawer layout holding the flyout's container and the detail's.</summary>
    public class FlyoutPageRenderer : AndroidX.DrawerLayout.Widget.DrawerLayout, IVisualElementRenderer
    {
        private FrameLayout _flyoutLayout;
        private FrameLayout _detailLayout;

        public FlyoutPageRenderer(Context context) : base(context)
        {
            _detailLayout = new FrameLayout(context) { LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) };
            _flyoutLayout = new FrameLayout(context)
            {
                LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) { Gravity = (int)GravityFlags.Start }
            };
            AddView(_detailLayout);
            AddView(_flyoutLayout);
        }

        public VisualElement Element { get; private set; }

        AView IVisualElementRenderer.View => this;

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        /// <summary>The drawer's width in pixels (its layout width; match-parent means the whole screen).</summary>
        internal int DrawerWidthPixels
        {
            get
            {
                int width = _flyoutLayout.LayoutParameters?.Width ?? ViewGroup.LayoutParams.MatchParent;
                return width >= 0 ? width : Resources.DisplayMetrics.WidthPixels;
            }
        }

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = element;
            OnElementChanged(old, element);
        }

        /// <summary>Tells the ElementChanged listeners; overrides call the base to keep them told.</summary>
        protected virtual void OnElementChanged(VisualElement oldElement, VisualElement newElement)
        {
            ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(oldElement, newElement));
        }

        public override void Dispose()
        {
            if (Element != null) SetElement(null);
            base.Dispose();
        }
    }

    public class MasterDetailPageRenderer : FlyoutPageRenderer
    {
        public MasterDetailPageRenderer(Context context) : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use MasterDetailPageRenderer(Context) instead.")]
        public MasterDetailPageRenderer() : base(Forms.Context)
        {
        }
    }
}
