/*
 * Holds an identifier, a display name and an optional collection of nested children of the same
 * type, with equality and hashing based on the identifier alone. Instances are built through the
 * two CreateNew factories, because the constructor is protected. Every property setter goes
 * through the base class's SetProperty rather than assigning the field directly. Id and Name are
 * written to JSON as "id" and "name", while SubItems is left out.
 */
using PribeVio.Ignite.Attributes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PribeVio.Ignite
{
    public class IdNameValueObject : ValueObject
    {
        private string _id;
        private string _name;
        private ObservableCollection<IdNameValueObject> _subItems;

        /// <summary>
        /// Protected, so outside code must use CreateNew or derive from this class.
        /// </summary>
        protected IdNameValueObject()
            : base()
        {

        }

        [JsonProperty("id")]
        [ReferencedDomainEntity(typeof(DomainEntity))]
        public string Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        [JsonProperty("name")]
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        /// <summary>
        /// Because this property is not serialized, an object read back from JSON has null
        /// SubItems.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<IdNameValueObject> SubItems
        {
            get => _subItems; 
            set => SetProperty(ref _subItems, value);
        }

        public static IdNameValueObject CreateNew(string id, string name)
        {
            return new IdNameValueObject() { Id = id, Name = name };
        }

        public static IdNameValueObject CreateNew(string id, string name, List<IdNameValueObject> subItems)
        {
            var idNameValueObject = CreateNew(id, name);
            // The list's items are copied into a new collection, so later changes to the caller's
            // list do not show up here.
            idNameValueObject.SubItems = new ObservableCollection<IdNameValueObject>(subItems);
            return idNameValueObject;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is IdNameValueObject))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An instance of a subclass never equals a base instance with the same Id.
            if (GetType() != obj.GetType())
            {
                return false;
            }

            var other = (IdNameValueObject)obj;

            // Only Id is compared, so ("1","A") equals ("1","B"), and two null Ids are also equal.
            return other.Id == Id;
        }

        public override int GetHashCode()
        {
            // A null or empty Id hashes to 0.
            return string.IsNullOrEmpty(Id) ? 0 : Id.GetHashCode();
        }

        public override string ToString()
        {
            return Name ?? "";
        }
    }
}
