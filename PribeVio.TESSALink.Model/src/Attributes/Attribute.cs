using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.Model.Attributes
{
    /// <summary>
    /// Represents an Attribute.
    /// </summary>
    [SynchronizationMetadata]
    public class Attribute : DomainEntity, IAttribute, IAggregateRoot
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Attribute" /> class.
        /// </summary>
        internal Attribute() : base()
        {
        }

        /// <summary>
        /// Gets the attribute data type.
        /// </summary>
        [Required]
        [JsonProperty("dataType")]
        public AttributeDataType DataType { get; internal set; }

        /// <summary>
        /// Gets the name of the object.
        /// </summary>
        [Required]
        [StringLength(50)]
        [JsonProperty("name")]
        public string Name { get; internal set; }

        /// <summary>
        /// Creates a new instance of the <see cref="Attribute"/> class.
        /// </summary>
        /// <param name="name">The name of the attribute.</param>
        /// <param name="attributeType">The type of the attribute value.</param>
        /// <returns>A new instance of the <see cref="Attribute"/> class.</returns>
        public static Attribute CreateNew(string name, AttributeDataType attributeType)
        {
            // Name and type are the only state. Validation attributes on them are not checked
            // here.
            return new Attribute().SetName(name).SetDataType(attributeType);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="Attribute"/> class.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        /// <returns>A new instance of the <see cref="Attribute"/> class.</returns>
        public static Attribute CreateNew(IAttribute attribute)
        {
            // Copies only name and data type. The source's Id is not carried over.
            return CreateNew(attribute.Name, attribute.DataType);
        }

        /// <summary>
        /// Sets the type of the attribute.
        /// </summary>
        /// <param name="dataType">Type of the attribute.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        public Attribute SetDataType(AttributeDataType dataType)
        {
            this.DataType = dataType;
            return this;
        }

        /// <summary>
        /// Sets the name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        public Attribute SetName(string name)
        {
            this.Name = name;
            return this;
        }

        /// <summary>
        /// Updates the attributes using the values of the specified attributes.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        /// <returns>
        /// The current instance of the record for chaining methods.
        /// </returns>
        public Attribute Update(IAttribute attribute)
        {
            // Overwrites both fields. A null name from the source replaces the current one.
            return this.SetName(attribute.Name).SetDataType(attribute.DataType);
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        public override string ToString()
        {
            // Formats as name with the type in brackets, e.g. "Pressure (Decimal)" for a Decimal
            // attribute named Pressure.
            return $"{this.Name} ({this.DataType})";
        }
    }
}
