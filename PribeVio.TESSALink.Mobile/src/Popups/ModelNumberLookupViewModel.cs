using PribeVio.Ignite;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.AssetTemplates;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Mobile.Popups
{
    /// <summary>
    /// Model numbers of the current tenant's asset templates, narrowed to the chosen manufacturer
    /// and to templates carrying every chosen tag. Each row is the model number as Id and Name.
    /// </summary>
    public class ModelNumberLookupViewModel : LookupViewModel
    {
        public string ManufacturerId { get; set; }

        public string[] TagIds { get; set; }

        public override void Load()
        {
            ListData = new ObservableCollection<IdNameValueObject>(Task.Run(() => GetTemplates(ManufacturerId, TagIds)).Result
                .Where(x => !string.IsNullOrEmpty(x.ModelNumber))
                .Select(x => x.ModelNumber)
                .Distinct()
                .OrderBy(x => x)
                .Select(x => IdNameValueObject.CreateNew(x, x)));
            FilteredListData = new ObservableCollection<IdNameValueObject>(ListData);

            if (!string.IsNullOrEmpty(ValueProperty))
            {
                SelectedItem = GetPropertyValue((object)TargetObject ?? CallingPageBindingContext, ValueProperty) as IdNameValueObject;
            }
        }

        /// <summary>
        /// The tenant's templates with the manufacturer (when given) and all the tags (when given).
        /// </summary>
        internal static async Task<IAssetTemplate[]> GetTemplates(string manufacturerId, string[] tagIds)
        {
            var templates = await App.DomainServiceProxy.GetServiceProxy<IAssetTemplateDomainService>(App.CurrentSessionService.GetUseConnectedServices()).GetAll(App.CurrentUser.TenantId);

            return (templates ?? new IAssetTemplate[0])
                .Where(x => string.IsNullOrEmpty(manufacturerId) || x.ManufacturerId == manufacturerId)
                .Where(x => tagIds == null || tagIds.All(t => x.TagIds != null && x.TagIds.Any(a => a.TagId == t)))
                .ToArray();
        }
    }
}
