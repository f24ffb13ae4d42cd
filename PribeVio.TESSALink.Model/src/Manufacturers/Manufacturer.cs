using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.Model.Manufacturers
{
    /// <summary>
    /// A manufacturer shared by all tenants; tenants opt in through their Manufacturers array. The
    /// name is unique system-wide (checked by the domain service).
    /// </summary>
    [SynchronizationMetadata]
    public class Manufacturer : DomainEntity, IManufacturer
    {
        private string _name;

        /// <summary>
        /// Internal so that callers outside the assembly build manufacturers through CreateNew.
        /// </summary>
        internal Manufacturer() : base()
        {
        }

        [Required]
        [StringLength(100)]
        [JsonProperty("name")]
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        /// <summary>
        /// Copies the name of another manufacturer; the id is given by the repository on add.
        /// </summary>
        public static Manufacturer CreateNew(IManufacturer manufacturer)
        {
            if (manufacturer == null)
            {
                throw new TESSALinkException(nameof(manufacturer));
            }

            return new Manufacturer().SetName(manufacturer.Name);
        }

        public Manufacturer SetName(string name)
        {
            Name = name;
            return this;
        }

        public Manufacturer Update(IManufacturer manufacturer)
        {
            if (manufacturer == null)
            {
                throw new TESSALinkException(nameof(manufacturer));
            }

            return SetName(manufacturer.Name);
        }
    }
}
