/*
 * Lookup popups are backed by three layered view models that show a list, track a selected item
 * and write the confirmed choice into another object through a dotted property path resolved by
 * reflection. The abstract base holds the list, the selection and the reflective read and write
 * helpers, and on confirm assigns the chosen item to ValueProperty on TargetObject. The middle
 * layer reads the list and the current value from the calling page's binding context by path and,
 * on confirm, writes an id and the item back to TargetObject, or to the page context when
 * TargetObject is null. The generic leaf adds a case-insensitive filter on the Name property over
 * a copy of the list. Callers set the context, target and paths, then call Load before the user
 * confirms; every confirm ends by raising OnItemSelected.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using static PribeVio.TESSALink.Mobile.App;
using PribeVio.TESSALink.ViewModels.Assets;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace PribeVio.TESSALink.Mobile.Popups
{
    /// <summary>Class BaseLookupViewModel.</summary>
    /// <typeparam name="T"></typeparam>
    /// <seealso cref="PribeVio.Ignite.BindableObject" />
    public abstract class BaseLookupViewModel<T> : BindableObject
    {
        #region Attributes

        private ObservableCollection<T> _listData;
        private T _selectedItem;
        /// <summary>
        /// Object that receives the confirmed value; the base confirm writes here directly, while
        /// the derived layer falls back to the calling page context when it is null.
        /// </summary>
        private BindableObject _targetObject;
        /// <summary>
        /// Dotted property path, such as A.B.C, naming where the selected value is read from and
        /// written to.
        /// </summary>
        private string _valueProperty;

        #endregion Attributes

        #region Events

        /// <summary>Occurs when [on item selected].</summary>
        public event Action OnItemSelected = (() => { });

        #endregion Events

        #region Constructors

        protected BaseLookupViewModel()
        {
            // The handler is virtual, so a derived override of OnConfirmSelection is what runs
            // when this command executes with the tapped item as its parameter.
            ConfirmSelectionCommand = new RelayCommand<T>(OnConfirmSelection);
        }

        #endregion Constructors

        #region Properties

        /// <summary>Gets or sets the confirm selection command.</summary>
        /// <value>The confirm selection command.</value>
        public RelayCommand<T> ConfirmSelectionCommand { get; set; }

        /// <summary>Gets or sets the list data.</summary>
        /// <value>The list data.</value>
        public ObservableCollection<T> ListData
        {
            get => _listData;
            set => SetProperty(ref _listData, value);
        }

        /// <summary>Gets or sets the selected item.</summary>
        /// <value>The selected item.</value>
        public T SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        /// <summary>Gets or sets the target object.</summary>
        /// <value>The target object.</value>
        public BindableObject TargetObject
        {
            get => _targetObject;
            set => SetProperty(ref _targetObject, value);
        }

        /// <summary>Gets or sets the value property.</summary>
        /// <value>The value property.</value>
        public string ValueProperty
        {
            get => _valueProperty;
            set => SetProperty(ref _valueProperty, value);
        }

        #endregion Properties

        #region Helper methods

        /// <summary>Gets the property value.</summary>
        /// <param name="source">object.</param>
        /// <param name="propertyName">string.</param>
        /// <returns>object.</returns>
        /// <exception cref="PribeVio.TESSALink.TESSALinkException"></exception>
        /// <exception cref="PribeVio.TESSALink.TESSALinkException">{property} property cannot be null.</exception>
        /// <exception cref="PribeVio.TESSALink.TESSALinkNotFoundException"></exception>
        /// <exception cref="PribeVio.TESSALink.TESSALinkNotFoundException">{property} property not found.</exception>
        protected object GetPropertyValue(object source, string propertyName)
        {
            // An empty or null path yields null instead of throwing, so an unset path simply reads
            // nothing.
            if (string.IsNullOrEmpty(propertyName))
            {
                return null;
            }

            object propertyValue = source;

            // Empty segments are dropped, so A..B. is treated as A.B.
            string[] properties = propertyName.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);

            // Every segment except the last is resolved by recursing with that single name; for
            // A.B.C this loop reaches B and the last segment C is read below. The source must not
            // be null, since its runtime type is inspected.
            for (int i = 0; i < properties.Length - 1; i++)
            {
                propertyValue = GetPropertyValue(propertyValue, properties[i]);

                // A null intermediate value cannot be walked further, so the error reports the
                // full path rather than the failing segment.
                if (propertyValue == null)
                {
                    throw new TESSALinkException(string.Format(TranslationService.Translate("PropertyCannotBeNull"), propertyName));
                }
            }

            // Lookup uses the runtime type of the current object, so properties declared on a
            // derived type are found even when the path starts from a base-typed reference.
            var propertyInfo = propertyValue.GetType().GetProperty(properties[properties.Length - 1]);

            if (propertyInfo == null)
            {
                throw new TESSALinkNotFoundException(string.Format(TranslationService.Translate("PropertyNotFound"), propertyName));
            }

            // Only the last segment may legitimately be null; its value is returned as is.
            return propertyInfo.GetValue(propertyValue);
        }

        /// <summary>Called when [confirm selection].</summary>
        /// <param name="selectedItem">The selected item.</param>
        protected virtual void OnConfirmSelection(T selectedItem)
        {
            // The base behaviour writes the item itself with no id handling; the derived layer
            // overrides this.
            SetPropertyValue(TargetObject, ValueProperty, selectedItem);

            // The event starts with an empty handler, so invoking it with no subscribers is
            // harmless.
            OnItemSelected();
        }

        /// <summary>Raises the on item selected.</summary>
        protected void RaiseOnItemSelected()
        {
            // Derived classes cannot invoke an event declared here, so they call this to signal
            // that a selection was confirmed.
            OnItemSelected();
        }

        /// <summary>Sets the property value.</summary>
        /// <param name="source">object.</param>
        /// <param name="propertyName">string.</param>
        /// <param name="value">IdNameValueObject.</param>
        protected void SetPropertyValue(object source, string propertyName, object value)
        {
            // Without a path there is nothing to write, so the call is a silent no-op.
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            object propertyValue = source;

            string[] properties = propertyName.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);

            // Same walk as in GetPropertyValue: each intermediate object must exist, and only the
            // last segment is assigned.
            for (int i = 0; i < properties.Length - 1; i++)
            {
                propertyValue = GetPropertyValue(propertyValue, properties[i]);

                if (propertyValue == null)
                {
                    throw new TESSALinkException(string.Format(TranslationService.Translate("PropertyCannotBeNull"), propertyName));
                }
            }

            PropertyInfo propertyInfo = propertyValue.GetType().GetProperty(properties[properties.Length - 1]);

            if (propertyInfo == null)
            {
                throw new TESSALinkNotFoundException(string.Format(TranslationService.Translate("PropertyNotFound"), propertyName));
            }

            // A string target given an IdNameValueObject receives only its Name. The checks
            // compare exact runtime types, so subclasses fall through to the plain assignment, and
            // value must not be null.
            if (propertyInfo.PropertyType == typeof(string) && value.GetType() == typeof(IdNameValueObject))
            {
                PropertyInfo namePropertyInfo = value.GetType().GetProperty("Name");

                if (namePropertyInfo != null)
                {
                    propertyInfo.SetValue(propertyValue, namePropertyInfo.GetValue(value));
                }
            }
            else if (value.GetType() == typeof(Template))
            {
                // A Template value is converted into an IdNameValueObject built from the string
                // forms of its Id and Name, so the target property must accept that type.
                PropertyInfo idPropertyInfo = value.GetType().GetProperty("Id");
                PropertyInfo namePropertyInfo = value.GetType().GetProperty("Name");

                if (idPropertyInfo != null && namePropertyInfo != null)
                {
                    IdNameValueObject idNameValueObject = IdNameValueObject.CreateNew(idPropertyInfo.GetValue(value).ToString(), namePropertyInfo.GetValue(value).ToString());

                    propertyInfo.SetValue(propertyValue, idNameValueObject);
                }
            }
            else
            {
                // Any other value is assigned unchanged; reflection throws if the target property
                // cannot hold its type.
                propertyInfo.SetValue(propertyValue, value);
            }
        }

        #endregion Helper methods
    }

    /// <summary>Class IdNameValueObjectLookupViewModel.</summary>
    /// <typeparam name="T"></typeparam>
    /// <seealso cref="PribeVio.TESSALink.Mobile.Popups.BaseLookupViewModel{T}" />
    public abstract class IdNameValueObjectLookupViewModel<T> : BaseLookupViewModel<T> where T : class
    {
        #region Attributes

        /// <summary>
        /// Page view model that supplies the list and, when TargetObject is null, also serves as
        /// the source and target of the value.
        /// </summary>
        private ViewModel _callingPageBindingContext;
        /// <summary>
        /// Path that receives the string id of the confirmed item.
        /// </summary>
        private string _idProperty;
        /// <summary>
        /// Path on the calling page context that holds the collection to show.
        /// </summary>
        private string _listDataProperty;

        #endregion Attributes

        #region Properties

        /// <summary>Gets or sets the calling page binding context.</summary>
        /// <value>The calling page binding context.</value>
        public ViewModel CallingPageBindingContext
        {
            get => _callingPageBindingContext;
            set => SetProperty(ref _callingPageBindingContext, value);
        }

        /// <summary>Gets or sets the identifier property.</summary>
        /// <value>The identifier property.</value>
        public string IdProperty
        {
            get => _idProperty;
            set => SetProperty(ref _idProperty, value);
        }

        /// <summary>Gets or sets the list data property.</summary>
        /// <value>The list data property.</value>
        public string ListDataProperty
        {
            get => _listDataProperty;
            set => SetProperty(ref _listDataProperty, value);
        }

        #endregion Properties

        #region Helper methods

        /// <summary>Loads this instance.</summary>
        public virtual void Load()
        {
            // The list is always read from the calling page context, never from TargetObject.
            if (!string.IsNullOrEmpty(ListDataProperty))
            {
                object listDataObject = GetPropertyValue(CallingPageBindingContext, ListDataProperty);
                // The as cast leaves ListData null when the property is not an
                // ObservableCollection of exactly T.
                ListData = listDataObject as ObservableCollection<T>;
            }

            if (!string.IsNullOrEmpty(ValueProperty))
            {
                // The current value seeds the selection; a value that is not a T becomes a null
                // selection.
                SelectedItem = GetPropertyValue((object)TargetObject ?? CallingPageBindingContext, ValueProperty) as T;
            }
        }

        /// <summary>Called when [confirm selection].</summary>
        /// <param name="selectedItem">The selected item.</param>
        protected override void OnConfirmSelection(T selectedItem)
        {
            // The id stays an empty string when T has no Id property.
            string id = string.Empty;
            var idProperty = selectedItem.GetType().GetProperty("Id");

            if (idProperty != null)
            {
                id = idProperty.GetValue(selectedItem).ToString();
            }

            // The id is written before the item; an empty IdProperty makes this write a no-op.
            SetPropertyValue((object)TargetObject ?? CallingPageBindingContext, IdProperty, id);
            // This write goes through the conversions in SetPropertyValue, so a string target
            // receives only the Name of an IdNameValueObject.
            SetPropertyValue((object)TargetObject ?? CallingPageBindingContext, ValueProperty, selectedItem);

            // The base override is not called, so the item is written only once, to the resolved
            // target.
            RaiseOnItemSelected();
        }

        #endregion Helper methods
    }

    /// <summary>Class LookupViewModel.</summary>
    /// <typeparam name="T"></typeparam>
    /// <seealso cref="PribeVio.TESSALink.Mobile.Popups.IdNameValueObjectLookupViewModel{T}" />
    public class LookupViewModel<T> : IdNameValueObjectLookupViewModel<T> where T : class
    {
        #region Attributes

        /// <summary>
        /// Text typed by the user; OnFilter reads the field directly.
        /// </summary>
        private string _filterCriteria;
        /// <summary>
        /// Working copy shown in the list, so filtering never alters ListData.
        /// </summary>
        private ObservableCollection<T> _filteredListData;

        #endregion Attributes

        #region Constructors

        public LookupViewModel()
        {
            FilterCommand = new RelayCommand(OnFilter);
        }

        #endregion Constructors

        #region Methods

        /// <summary>Loads this instance.</summary>
        public override void Load()
        {
            // The base load fills ListData and SelectedItem before the copy below is taken.
            base.Load();

            // With a null or empty list, FilteredListData keeps whatever value it already had,
            // null on first load.
            if (ListData == null || !ListData.Any())
            {
                return;
            }

            // A new collection is built so later filtering replaces this copy, not the source
            // list.
            FilteredListData = new ObservableCollection<T>(from l in ListData
                                                           select l);
        }

        #endregion Methods

        #region Properties

        /// <summary>Gets or sets the filter command.</summary>
        /// <value>The filter command.</value>
        public RelayCommand FilterCommand { get; set; }

        /// <summary>Gets or sets the filtered list data.</summary>
        /// <value>The filtered list data.</value>
        public ObservableCollection<T> FilteredListData
        {
            get => _filteredListData;
            set => SetProperty(ref _filteredListData, value);
        }

        public string FilterCriteria
        {
            get => _filterCriteria;
            set => SetProperty(ref _filterCriteria, value);
        }

        #endregion Properties

        #region Helper methods

        /// <summary>Called when [filter].</summary>
        private void OnFilter()
        {
            // Empty criteria restore the full list instead of matching everything through the
            // filter.
            if (string.IsNullOrEmpty(_filterCriteria))
            {
                FilteredListData = new ObservableCollection<T>(from l in ListData
                                                               select l);
                return;
            }

            // The Name property is looked up on the static type T, not on each item's runtime
            // type.
            PropertyInfo property = typeof(T).GetProperty("Name");

            // Both sides are lowercased with invariant rules, so criteria pu match a Name of Pump
            // A; items whose Name is null are excluded.
            FilteredListData = new ObservableCollection<T>((from l in ListData
                                                            where (property.GetValue(l) != null && property.GetValue(l).ToString().ToLowerInvariant().Contains(_filterCriteria.ToLowerInvariant()))
                                                            select l).ToList());
        }

        #endregion Helper methods
    }

    /// <summary>Class LookupViewModel.</summary>
    /// <seealso cref="PribeVio.TESSALink.Mobile.Popups.LookupViewModel{PribeVio.Ignite.IdNameValueObject}" />
    public class LookupViewModel : LookupViewModel<IdNameValueObject>
    {
    }
}
