using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.Model.Tags
{
    /// <summary>
    /// A global tag. It carries no tenant of its own: the same tag is opted in by any number of
    /// tenants, and its name is unique across the system (checked by the domain service, case and
    /// surrounding spaces ignored).
    /// </summary>
    [SynchronizationMetadata]
    public class Tag : DomainEntity, ITag
    {
        private string _name;

        /// <summary>
        /// Internal so that callers outside the assembly build tags through CreateNew.
        /// </summary>
        internal Tag() : base()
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
        /// Creates a tag with the given name. The id is given by the repository when the tag is
        /// added.
        /// </summary>
        public static Tag CreateNew(string name)
        {
            return new Tag().SetName(name);
        }

        /// <summary>
        /// Copies the name of another tag; the new tag gets its own id.
        /// </summary>
        public static Tag CreateNew(ITag tag)
        {
            if (tag == null)
            {
                throw new TESSALinkException(nameof(tag));
            }

            return CreateNew(tag.Name);
        }

        public Tag SetName(string name)
        {
            Name = name;
            return this;
        }

        /// <summary>
        /// Takes the name of the given tag; the id is kept.
        /// </summary>
        public Tag Update(ITag tag)
        {
            if (tag == null)
            {
                throw new TESSALinkException(nameof(tag));
            }

            return SetName(tag.Name);
        }
    }
}
