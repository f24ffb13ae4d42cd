/*
 * Builds in code the item template for an asset's schedules, where each item becomes a white card
 * whose controls bind to one schedule object through the card's binding context. The card stacks a
 * header with caption, required marker and a due date badge, then a form/workflow picker with
 * validation, a start date picker, and frequency and warning period rows, each made of a numeric
 * unit entry, a type label, a "(s)" suffix and a lookup button. Edit controls bind their enabled
 * state, and lookup buttons their visibility, to CanUpdateAsset on the page's own binding context
 * rather than the schedule's. Styles and converters all come through ScheduleResource, while
 * lookup clicks and date changes go to page handlers shared by every card.
 */
namespace PribeVio.TESSALink.Mobile.Assets
{
    using System;
    using System.Linq;
    using PribeVio.TESSALink.Mobile.Behaviors;
    using PribeVio.TESSALink.Mobile.Controls;
    using PribeVio.TESSALink.Mobile.Converters;
    using PribeVio.TESSALink.Model;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class AssetDetailView : BasePage
    {
        /// <summary>
        /// The DataTemplate factory runs once per realized item, so each card gets its own control
        /// tree, its own validation behavior and its own event subscriptions.
        /// </summary>
        private DataTemplate CreateAssetScheduleTemplate()
        {
            return new DataTemplate( () =>
            {
                var frame = new Frame
                {
                    CornerRadius = 5f,
                    Margin = new Thickness( 10, 5 ),
                    Padding = new Thickness( 5, 5, 5, 15 ),
                    HasShadow = false,
                    BackgroundColor = Color.White
                };
                // Binding BindingContext to "." pins the schedule item on the frame itself, so the
                // validation behavior and the error label can use source: frame to reach the whole
                // entity instead of one property path.
                frame.SetBinding( BindableObject.BindingContextProperty, new Binding( "." ) );

                var content = new StackLayout();

                // Header: caption, required marker and due date badge
                var header = new StackLayout { Orientation = StackOrientation.Horizontal };

                var formCaption = new Label
                {
                    Style = (Style)ScheduleResource( "FieldLabel" ),
                    VerticalTextAlignment = TextAlignment.End,
                    Text = Translate( "Form/Workflow" )
                };
                header.Children.Add( formCaption );

                var requiredLabel = new Label
                {
                    Style = (Style)ScheduleResource( "Required" ),
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                header.Children.Add( requiredLabel );

                var dueFrame = new Frame
                {
                    HorizontalOptions = LayoutOptions.End,
                    Padding = new Thickness( 0 ),
                    HasShadow = false,
                    CornerRadius = 5f
                };
                // The badge colour comes from DueStatus through a converter resource, so the
                // colour rules live in that converter and not here.
                dueFrame.SetBinding( VisualElement.BackgroundColorProperty, new Binding( "DueStatus", converter: (IValueConverter)ScheduleResource( "AssetScheduleDueStatusToColorEnumConverter" ) ) );

                var dueDateLabel = new Label
                {
                    Style = (Style)ScheduleResource( "Label" ),
                    TextColor = Color.White
                };
                // DueDate is shown after conversion from UTC to local time, one-way, since the
                // badge is display only.
                dueDateLabel.SetBinding( Label.TextProperty, new Binding( "DueDate", converter: (IValueConverter)ScheduleResource( "UtcToLocalConverter" ) ) );
                dueFrame.Content = dueDateLabel;
                header.Children.Add( dueFrame );
                content.Children.Add( header );

                // Form/workflow selection
                var templateRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };

                var lblTemplateError = new Label
                {
                    Style = (Style)ScheduleResource( "ErrorFieldLabel" )
                };

                var templateName = new Label
                {
                    Style = (Style)ScheduleResource( "Label" ),
                    LineBreakMode = LineBreakMode.WordWrap,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                templateName.SetBinding( Label.TextProperty, new Binding( "Template.Name" ) );

                var templateValidation = new LabelValidationBehavior();
                // The behavior sits on the template name label but validates the whole schedule:
                // DomainEntity is the frame's binding context, PropertyName selects TemplateId,
                // and messages go to lblTemplateError.
                templateValidation.SetBinding( ValidationBehavior<Label>.DomainEntityProperty, new Binding( "BindingContext", source: frame ) );
                templateValidation.ErrorLabel = lblTemplateError;
                templateValidation.SetValue( ValidationBehavior<Label>.PropertyNameProperty, "TemplateId" );
                templateName.Behaviors.Add( templateValidation );
                templateRow.Children.Add( templateName );

                var templateButton = CreateLookupButton();
                templateButton.Clicked += ShowTemplatePopup;
                templateRow.Children.Add( templateButton );
                content.Children.Add( templateRow );

                // The error text is produced by a converter from the whole entity with
                // "TemplateId" as parameter, so it is recomputed whenever the frame's binding
                // context is set or replaced.
                lblTemplateError.SetBinding( Label.TextProperty, new Binding( "BindingContext", converter: (IValueConverter)ScheduleResource( "DomainEntityValidationConverter" ), converterParameter: "TemplateId", source: frame ) );
                content.Children.Add( lblTemplateError );

                // Start date
                var startDateCaption = new Label
                {
                    Style = (Style)ScheduleResource( "FieldLabel" ),
                    Text = Translate( "StartDate" )
                };
                content.Children.Add( startDateCaption );

                var startDate = new NullableDatePicker
                {
                    Style = (Style)ScheduleResource( "DatePicker" )
                };
                // Two-way, so a date picked here is written back to StartDate through the same
                // converter.
                startDate.SetBinding( NullableDatePicker.NullableDateProperty, new Binding( "StartDate", BindingMode.TwoWay, (IValueConverter)ScheduleResource( "UtcToLocalDateTimeConverter" ) ) );
                // source: this makes the path resolve against the page, so
                // "BindingContext.CanUpdateAsset" reads the page's view model, not the schedule
                // item.
                startDate.SetBinding( VisualElement.IsEnabledProperty, new Binding( "BindingContext.CanUpdateAsset", source: this ) );
                // One page handler serves the pickers of all cards.
                startDate.DateSelected += OnDateSelected;
                content.Children.Add( startDate );

                // Frequency
                var frequencyCaption = new Label
                {
                    Style = (Style)ScheduleResource( "FieldLabel" ),
                    Text = Translate( "Frequency" )
                };
                content.Children.Add( frequencyCaption );

                var frequencyRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };

                var everyLabel = new Label
                {
                    Style = (Style)ScheduleResource( "Label" ),
                    Text = Translate( "Every" )
                };
                frequencyRow.Children.Add( everyLabel );

                frequencyRow.Children.Add( CreateUnitEntry( "Frequency.Unit" ) );

                var frequencyType = new Label
                {
                    Style = (Style)ScheduleResource( "Label" )
                };
                // OneWay on purpose: the type is only displayed here, and the entry beside it
                // edits just the unit.
                frequencyType.SetBinding( Label.TextProperty, new Binding( "Frequency.Type", BindingMode.OneWay ) );
                frequencyRow.Children.Add( frequencyType );

                var frequencyPlural = new Label
                {
                    Style = (Style)ScheduleResource( "Label" ),
                    Text = Translate( "(s)" )
                };
                // The suffix is fixed text and does not depend on the unit value, so "Every 1
                // Month(s)" and "Every 3 Month(s)" read alike.
                frequencyRow.Children.Add( frequencyPlural );

                var frequencyButton = CreateLookupButton();
                frequencyButton.Clicked += ShowFrequencyIntervalTypePopup;
                frequencyRow.Children.Add( frequencyButton );
                content.Children.Add( frequencyRow );

                // Warning period
                var warningCaption = new Label
                {
                    Style = (Style)ScheduleResource( "FieldLabel" ),
                    Text = Translate( "WarningPeriod" )
                };
                content.Children.Add( warningCaption );

                var warningRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };

                // Same builder as the frequency row, so both units share converter, keyboard,
                // validation and enablement rules.
                warningRow.Children.Add( CreateUnitEntry( "Warning.Unit" ) );

                var warningType = new Label
                {
                    Style = (Style)ScheduleResource( "Label" )
                };
                warningType.SetBinding( Label.TextProperty, new Binding( "Warning.Type", BindingMode.OneWay ) );
                warningRow.Children.Add( warningType );

                var warningPlural = new Label
                {
                    Style = (Style)ScheduleResource( "Label" ),
                    Text = Translate( "(s)" )
                };
                warningRow.Children.Add( warningPlural );

                var warningButton = CreateLookupButton();
                warningButton.Clicked += ShowWarningPeriodIntervalTypePopup;
                warningRow.Children.Add( warningButton );
                content.Children.Add( warningRow );

                // A static, unbound marker, the last child of the card.
                var chevron = new Label
                {
                    VerticalOptions = LayoutOptions.Start,
                    TextColor = Color.Gray,
                    Text = ">"
                };
                content.Children.Add( chevron );

                frame.Content = content;
                return frame;
            } );
        }

        /// <summary>
        /// Makes a numeric entry bound two-way to a path relative to the schedule item, for example
        /// "Frequency.Unit". NullableToIntConverter turns the typed text back into a number for the
        /// model. The entry is disabled, but still shown, when the page's CanUpdateAsset is false.
        /// </summary>
        private Entry CreateUnitEntry( string path )
        {
            var entry = new Entry
            {
                Style = (Style)ScheduleResource( "Entry" ),
                Keyboard = Keyboard.Numeric,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            entry.SetBinding( Entry.TextProperty, new Binding( path, BindingMode.TwoWay, (IValueConverter)ScheduleResource( "NullableToIntConverter" ) ) );
            entry.SetBinding( VisualElement.IsEnabledProperty, new Binding( "BindingContext.CanUpdateAsset", source: this ) );
            // Each entry gets its own behavior instance, because one behavior object is not added
            // to several controls here.
            entry.Behaviors.Add( new SpecialCharactersValidationBehavior() );
            return entry;
        }

        /// <summary>
        /// Makes the lookup button shared by the template, frequency and warning rows. Its
        /// visibility, not its enabled state, follows the page's CanUpdateAsset, so users who
        /// cannot update see no lookup buttons at all, while entries and pickers only grey out.
        /// </summary>
        private EnhancedButton CreateLookupButton()
        {
            var button = new EnhancedButton
            {
                Style = (Style)ScheduleResource( "PickerButton" ),
                Text = Translate( "Lookup" )
            };
            // Image is set through SetValue with a file name resolved by the platform from the
            // app's bundled images.
            button.SetValue( Button.ImageProperty, new FileImageSource { File = "find_replace_32.png" } );
            button.SetBinding( VisualElement.IsVisibleProperty, new Binding( "BindingContext.CanUpdateAsset", source: this ) );
            return button;
        }

        /// <summary>
        /// Resolves a style or converter by key, checking the page's own Resources first so a
        /// page-level definition overrides the application-wide one with the same key. Callers cast
        /// the result, so a resource of the wrong type fails with an InvalidCastException while the
        /// template is built.
        /// </summary>
        private object ScheduleResource( string key )
        {
            if ( Resources != null && Resources.TryGetValue( key, out var value ) )
            {
                return value;
            }

            // Fallback when the page has no Resources or no entry for the key; the lookup depends
            // on Application.Current being set.
            return Application.Current.Resources[key];
        }

    }
}
