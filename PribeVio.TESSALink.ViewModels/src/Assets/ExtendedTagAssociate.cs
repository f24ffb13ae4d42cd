/*
 * Adds a display name to a tag association; the name raises change notification and is left out of
 * JSON.
 */
using PribeVio.TESSALink.Model.Tags;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.ViewModels.Assets
{
    public class ExtendedTagAssociate : TagAssociation
    {
        private string _name;

        [JsonIgnore]
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }
    }
}
