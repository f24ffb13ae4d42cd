using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Tags;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace PribeVio.TESSALink.Mobile.Popups
{
    /// <summary>
    /// Tag lookup of the classic pages. Tags are a multiple choice: each pick adds the tag to the
    /// tags held at ValueProperty (an array or an ObservableCollection) or removes it when it is
    /// already there. IdProperty, when set, receives the matching tag associations (or tag ids).
    /// TenantId, when set, narrows the list to the tags of that tenant.
    /// </summary>
    public class TagLookupViewModel : LookupViewModel<TenantIdNameValueObject>
    {
        private string _tenantId;

        public string TenantId
        {
            get => _tenantId;
            set => SetProperty(ref _tenantId, value);
        }

        public override void Load()
        {
            base.Load();

            if (!string.IsNullOrEmpty(TenantId) && ListData != null)
            {
                ListData = new ObservableCollection<TenantIdNameValueObject>(ListData.Where(x => x.TenantId == TenantId));
                FilteredListData = new ObservableCollection<TenantIdNameValueObject>(ListData);
            }
        }

        protected override void OnConfirmSelection(TenantIdNameValueObject selectedItem)
        {
            var target = (object)TargetObject ?? CallingPageBindingContext;
            var tags = ((GetPropertyValue(target, ValueProperty) as IEnumerable<TenantIdNameValueObject>) ?? Enumerable.Empty<TenantIdNameValueObject>()).ToList();

            if (tags.Any(x => x.Id == selectedItem.Id))
            {
                tags.RemoveAll(x => x.Id == selectedItem.Id);
            }
            else
            {
                tags.Add(selectedItem);
            }

            SetCollection(target, ValueProperty, tags.ToArray(), new ObservableCollection<TenantIdNameValueObject>(tags));

            if (!string.IsNullOrEmpty(IdProperty))
            {
                SetCollection(target, IdProperty,
                    tags.Select(x => new TagAssociation { TagId = x.Id, TenantId = x.TenantId }).ToArray(),
                    tags.Select(x => x.Id).ToArray());
            }

            RaiseOnItemSelected();
        }

        /// <summary>
        /// Writes whichever of the two values fits the type of the property at the path.
        /// </summary>
        private void SetCollection(object target, string propertyPath, object value, object alternative)
        {
            var lastDot = propertyPath.LastIndexOf('.');
            var owner = lastDot < 0 ? target : GetPropertyValue(target, propertyPath.Substring(0, lastDot));
            PropertyInfo propertyInfo = owner?.GetType().GetProperty(propertyPath.Substring(lastDot + 1));

            SetPropertyValue(target, propertyPath, propertyInfo != null && !propertyInfo.PropertyType.IsInstanceOfType(value) ? alternative : value);
        }
    }
}
