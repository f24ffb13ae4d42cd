using PribeVio.Ignite;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Mobile.Popups
{
    /// <summary>
    /// Part numbers of the current tenant's asset templates, narrowed like the model number lookup
    /// and to the chosen model number. Each row is the template id with its part number as Name.
    /// </summary>
    public class PartNumberLookupViewModel : LookupViewModel
    {
        public string ManufacturerId { get; set; }

        public string ModelNumber { get; set; }

        public string[] TagIds { get; set; }

        public override void Load()
        {
            ListData = new ObservableCollection<IdNameValueObject>(Task.Run(() => ModelNumberLookupViewModel.GetTemplates(ManufacturerId, TagIds)).Result
                .Where(x => !string.IsNullOrEmpty(x.PartNumber))
                .Where(x => string.IsNullOrEmpty(ModelNumber) || x.ModelNumber == ModelNumber)
                .OrderBy(x => x.PartNumber)
                .Select(x => IdNameValueObject.CreateNew(x.Id, x.PartNumber)));
            FilteredListData = new ObservableCollection<IdNameValueObject>(ListData);

            if (!string.IsNullOrEmpty(ValueProperty))
            {
                SelectedItem = GetPropertyValue((object)TargetObject ?? CallingPageBindingContext, ValueProperty) as IdNameValueObject;
            }
        }
    }
}
