/*
 * Behavior base class that keeps its own BindingContext equal to that of the element it is
 * attached to, so bindings declared on the behavior resolve against the same view model. On attach
 * it stores the element, copies any existing context and subscribes to context changes. Detach
 * removes the subscription.
 */
using System;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Behaviors
{
    public class BindableBehavior<T> : Behavior<T> where T: BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;

            if (bindable.BindingContext != null)
            {
                BindingContext = bindable.BindingContext;
            }

            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            // Forwards the element's event to the override below, which reads the new context from
            // AssociatedObject.
            OnBindingContextChanged();
        }

        protected override void OnDetachingFrom(T bindable)
        {
            bindable.BindingContextChanged -= OnBindingContextChanged;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            BindingContext = AssociatedObject.BindingContext;
        }
    }
}
