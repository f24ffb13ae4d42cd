using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.ListStates
{
    /// <summary>
    /// A sort of a saved list grid: the field and the direction ("asc" or "desc").
    /// </summary>
    public class ListSort : ValueObject
    {
        private string _dir;
        [JsonProperty("dir")]
        public string Dir { get => _dir; set => SetProperty(ref _dir, value); }

        private string _field;
        [JsonProperty("field")]
        public string Field { get => _field; set => SetProperty(ref _field, value); }
    }
}
