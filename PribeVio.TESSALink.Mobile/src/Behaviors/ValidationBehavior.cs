/*
 * Shows validation errors for input controls: a generic Behavior asks a validatable object for the
 * errors of one named property, then shows the first message in a label or hides the label. Each
 * control-specific subclass subscribes to whatever event its control raises when its value changes
 * (text change, value change, an item appearing, or a Text property change), calls Validate from
 * it, and unsubscribes on detach. The settings live in bindable properties with no change
 * callbacks, so Validate reads them fresh each time it runs. Setting DomainEntity or PropertyName
 * later therefore has no effect until the next event triggers Validate.
 */
using System.Linq;
using Xamarin.Forms;
using Ignite = PribeVio.Ignite;

namespace PribeVio.TESSALink.Mobile.Behaviors
{
    public class EditorValidationBehavior : ValidationBehavior<Editor>
    {

        protected override void OnAttachedTo(Editor bindable)
        {
            base.OnAttachedTo(bindable);
            // This is subscribed after base.OnAttachedTo, which has already run Validate once.
            // Removing it in OnDetachingFrom stops later edits from calling Validate on a behavior
            // that is no longer attached.
            bindable.TextChanged += OnEntryTextChanged;
            // Validates once on attach so an existing error shows before any edit.
            Validate();
        }

        protected override void OnDetachingFrom(Editor bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= OnEntryTextChanged;
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            Validate();
        }

    }
    /// <summary>
    /// An SfListView has no single value to watch, so this subclass ties validation to list
    /// activity instead of edits.
    /// </summary>
    public class SfListViewValidationBehavior : ValidationBehavior<Syncfusion.ListView.XForms.SfListView>
    {

        protected override void OnAttachedTo(Syncfusion.ListView.XForms.SfListView bindable)
        {
            base.OnAttachedTo(bindable);
            // A list has no text to watch, so validation reruns whenever an item appears.
            bindable.ItemAppearing += OnItemAppearing;
            Validate();
        }

        private void OnItemAppearing(object sender, Syncfusion.ListView.XForms.ItemAppearingEventArgs e)
        {
            Validate();
        }

        protected override void OnDetachingFrom(Syncfusion.ListView.XForms.SfListView bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.ItemAppearing -= OnItemAppearing;
        }

    }

    public class LabelValidationBehavior : ValidationBehavior<Label>
    {

        protected override void OnAttachedTo(Label bindable)
        {
            base.OnAttachedTo(bindable);
            // Label raises no TextChanged event, so the general PropertyChanged event is used and
            // filtered by name below.
            bindable.PropertyChanged += Bindable_PropertyChanged;
            Validate();
        }

        private void Bindable_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Text changes revalidate; other label property changes are ignored.
            if (e.PropertyName == "Text")
            {
                Validate();
            }
        }

        protected override void OnDetachingFrom(Label bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.PropertyChanged -= Bindable_PropertyChanged;
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            Validate();
        }

    }

    public class SfNumericTextBoxValidationBehavior : ValidationBehavior<Syncfusion.SfNumericTextBox.XForms.SfNumericTextBox>
    {

        protected override void OnAttachedTo(Syncfusion.SfNumericTextBox.XForms.SfNumericTextBox bindable)
        {
            // The base call validates once before the ValueChanged handler is attached.
            base.OnAttachedTo(bindable);
            // Revalidates on value changes, since this control raises ValueChanged rather than
            // TextChanged.
            bindable.ValueChanged += OnValueChanged;
            Validate();
        }

        protected override void OnDetachingFrom(Syncfusion.SfNumericTextBox.XForms.SfNumericTextBox bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.ValueChanged -= OnValueChanged;
        }

        private void OnValueChanged(object sender, Syncfusion.SfNumericTextBox.XForms.ValueEventArgs args)
        {
            Validate();
        }

    }

    public class EntryValidationBehavior : ValidationBehavior<Entry>
    {

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnEntryTextChanged;
            Validate();
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= OnEntryTextChanged;
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            Validate();
        }

    }

    /// <summary>
    /// Shows the first error that DomainEntity reports for PropertyName in ErrorLabel; subclasses
    /// call Validate again whenever their control's value changes.
    /// </summary>
    public class ValidationBehavior<T> : Behavior<T> where T : BindableObject
    {
        public static readonly BindableProperty FieldLabelProperty = BindableProperty.Create(nameof(FieldLabel), typeof(Label), typeof(ValidationBehavior<T>));

        public static readonly BindableProperty ErrorLabelProperty = BindableProperty.Create(nameof(ErrorLabel), typeof(Label), typeof(ValidationBehavior<T>));

        /// <summary>
        /// DomainEntity and PropertyName together pick the errors to show; with either unset, no
        /// errors are looked up.
        /// </summary>
        public static readonly BindableProperty DomainEntityProperty = BindableProperty.Create(nameof(DomainEntity), typeof(Ignite.ValidatableBindableObject), typeof(ValidationBehavior<T>));

        /// <summary>
        /// This must match the key under which DomainEntity stores its errors; a null or empty name
        /// makes Validate hide the error label.
        /// </summary>
        public static readonly BindableProperty PropertyNameProperty = BindableProperty.Create(nameof(PropertyName), typeof(string), typeof(ValidationBehavior<T>));

        public Label FieldLabel
        {
            get { return (Label)GetValue(FieldLabelProperty); }
            set { SetValue(FieldLabelProperty, value); }
        }

        public Label ErrorLabel
        {
            get { return (Label)GetValue(ErrorLabelProperty); }
            set { SetValue(ErrorLabelProperty, value); }
        }

        public Ignite.ValidatableBindableObject DomainEntity
        {
            get { return (Ignite.ValidatableBindableObject)GetValue(DomainEntityProperty); }
            set { SetValue(DomainEntityProperty, value); }
        }

        public string PropertyName
        {
            get { return (string)GetValue(PropertyNameProperty); }
            set { SetValue(PropertyNameProperty, value); }
        }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            Validate();
        }

        protected override void OnDetachingFrom(T bindable)
        {
            base.OnDetachingFrom(bindable);
        }

        /// <summary>
        /// There are three outcomes: show the first message, hide the label, or leave the label
        /// untouched when ErrorLabel is null. For example, if GetErrors("Name") returns a
        /// List&lt;string&gt; of "Required" and "Too long", ErrorLabel.Text becomes "Required" and
        /// the label is made visible. If it returns an empty list, the label is hidden.
        /// </summary>
        protected void Validate()
        {
            // Both settings are required before any errors are looked up. Without either one the
            // code falls to the final else branch.
            if (this.DomainEntity != null && !string.IsNullOrEmpty(this.PropertyName))
            {
                var errors = this.DomainEntity.GetErrors(this.PropertyName);
                // Only a List<string> with at least one entry counts as an error; any other result
                // from GetErrors hides the label.
                if (errors is System.Collections.Generic.List<string> errorList && errorList.Count > 0)
                {
                    // With no ErrorLabel, errors are still fetched but nothing on screen changes.
                    if (this.ErrorLabel != null)
                    {
                        // Only the first message is shown when several errors exist.
                        this.ErrorLabel.Text = errorList.First();
                        this.ErrorLabel.IsVisible = true;
                    }
                }
                else if (this.ErrorLabel != null)
                {
                    // Hiding leaves the previous message in Text. It is replaced only when a later
                    // error list makes the label visible again.
                    this.ErrorLabel.IsVisible = false;
                }
            }
            else if (this.ErrorLabel != null)
            {
                // The label is also hidden when the entity or property name is missing, so a stale
                // error does not stay on screen after either one is cleared.
                this.ErrorLabel.IsVisible = false;
            }
        }

    }

}
