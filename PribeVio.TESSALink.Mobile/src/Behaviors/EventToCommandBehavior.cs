/*
 * Hooks an event, chosen by name, through reflection. OnAttachedTo finds the event on the view's
 * runtime type and builds a delegate of that event's exact handler type aimed at OnEvent. It
 * stores the delegate so OnDetachingFrom can unsubscribe the same instance.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Behaviors
{
    /// <summary>
    /// Runs Command when the named event of the attached view is raised. The command parameter
    /// is CommandParameter when set, otherwise the event arguments passed through
    /// EventArgsConverter (or the raw event arguments when no converter is set).
    /// </summary>
    public class EventToCommandBehavior : BindableBehavior<View>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));
        public static readonly BindableProperty EventArgsConverterProperty = BindableProperty.Create(nameof(EventArgsConverter), typeof(IValueConverter), typeof(EventToCommandBehavior));

        /// <summary>
        /// Kept between attach and detach because RemoveEventHandler only removes the very delegate
        /// instance that was added.
        /// </summary>
        private Delegate _eventHandler;
        private EventInfo _eventInfo;

        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public IValueConverter EventArgsConverter { get => (IValueConverter)GetValue(EventArgsConverterProperty); set => SetValue(EventArgsConverterProperty, value); }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            // With a blank EventName nothing is subscribed and both fields stay null. EventName is
            // read only here, so changing it after attaching has no effect.
            if (string.IsNullOrWhiteSpace(EventName))
                return;

            // GetRuntimeEvent also finds inherited public events; an unknown name fails at attach
            // time rather than silently doing nothing.
            _eventInfo = bindable.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException($"EventToCommandBehavior: cannot find an event named '{EventName}' on {bindable.GetType().Name}.");
            MethodInfo handlerMethod = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            // OnEvent's (object, object) signature binds to handler types whose argument is a
            // reference type, such as EventHandler<TextChangedEventArgs>, through delegate
            // contravariance. An event whose args are a value type makes CreateDelegate throw
            // ArgumentException.
            _eventHandler = handlerMethod.CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(bindable, _eventHandler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            if (_eventInfo != null && _eventHandler != null)
                _eventInfo.RemoveEventHandler(bindable, _eventHandler);
            // Clearing both fields lets the same behavior be attached to another view later.
            _eventHandler = null;
            _eventInfo = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnEvent(object sender, object eventArgs)
        {
            if (Command == null)
                return;

            object parameter = CommandParameter;
            // The converter gets typeof(object) as target type, a null parameter and the current
            // culture.
            if (parameter == null)
                parameter = EventArgsConverter != null
                    ? EventArgsConverter.Convert(eventArgs, typeof(object), null, System.Globalization.CultureInfo.CurrentCulture)
                    : eventArgs;

            // The same parameter is used for CanExecute and Execute; when CanExecute is false the
            // event is dropped.
            if (Command.CanExecute(parameter))
                Command.Execute(parameter);
        }
    }
}
