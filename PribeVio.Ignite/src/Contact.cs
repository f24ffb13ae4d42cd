/*
 * Models a contact value object holding a name, email, description, address, phone numbers and a
 * primary flag, serialized under camelCase JSON names and annotated with length and format limits.
 * The private constructor forces creation through the CreateNew overloads, which all end in the
 * six-argument one and chain fluent private setters. After creation, phone numbers change through
 * AddPhoneNumber and RemovePhoneNumber. Both build a new list, adjust primary flags, and assign
 * the list back.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace PribeVio.Ignite
{
    public class Contact : ValueObject, IContact
    {
        [JsonProperty("address")]
        public Address Address { get; internal set; }

        [JsonProperty("description")]
        [StringLength(250)]
        public string Description { get; internal set; }

        [JsonProperty("email")]
        [Required]
        [StringLength(100)]
        [EmailAddress]
        public string Email { get; internal set; }

        [JsonProperty("isPrimary")]
        public bool IsPrimary { get; internal set; }

        [JsonProperty("name")]
        [Required]
        [StringLength(150)]
        public string Name { get; internal set; }

        [JsonProperty("phoneNumbers")]
        public List<PhoneNumber> PhoneNumbers { get; internal set; }

        private Contact() { }

        /// <summary>
        /// The shorter overloads default email and description to empty strings, address and phone
        /// numbers to null, and isPrimary to true.
        /// </summary>
        public static Contact CreateNew(string name)
        {
            return CreateNew(name, string.Empty);
        }

        public static Contact CreateNew(string name, string email)
        {
            return CreateNew(name, email, string.Empty);
        }

        public static Contact CreateNew(string name, string email, string description)
        {
            return CreateNew(name, email, description, null, true, null);
        }

        public static Contact CreateNew(string name, string email, Address address)
        {
            return CreateNew(name, email, string.Empty, address, true, null);
        }

        public static Contact CreateNew(string name, string email, List<PhoneNumber> phoneNumbers)
        {
            return CreateNew(name, email, string.Empty, null, true, phoneNumbers);
        }

        public static Contact CreateNew(string name, string email, string description, Address address, bool isPrimary, List<PhoneNumber> phoneNumbers)
        {
            // SetPhoneNumbers ignores null, so a contact created without numbers keeps a null
            // PhoneNumbers list until AddPhoneNumber creates one.
            return new Contact()
                .SetName(name)
                .SetEmail(email)
                .SetDescription(description)
                .SetAddress(address)
                .SetPhoneNumbers(phoneNumbers)
                .SetIsPrimary(isPrimary);
        }

        /// <summary>
        /// The stored entry is built by PhoneNumber.CreateNew from the input's number, type and
        /// primary flag.
        /// </summary>
        public Contact AddPhoneNumber(IPhoneNumber phoneNumber)
        {
            var newPhoneNumber  = PhoneNumber.CreateNew(phoneNumber.Number, phoneNumber.Type, phoneNumber.IsPrimary);

            if (PhoneNumbers == null)
            {
                PhoneNumbers = new List<PhoneNumber>();
            }

            // A match among the existing entries throws IgniteException and leaves the numbers as
            // they were, except that a null list has already become empty.
            if (PhoneNumbers.Contains(phoneNumber))
            {
                throw new IgniteException($"Phone number {phoneNumber} already exists.");
            }

            var newPhoneNumbers = new List<PhoneNumber>(PhoneNumbers);

            // The new list holds the same PhoneNumber objects as the old one, so clearing their
            // primary flag changes the existing entries. The added number is then the only primary
            // one.
            if (phoneNumber.IsPrimary)
            {
                newPhoneNumbers.ForEach(x => x.UnsetAsPrimary());
            }

            newPhoneNumbers.Add(newPhoneNumber);

            PhoneNumbers = newPhoneNumbers;
            return this;
        }

        public Contact ChangeAddress(Address address)
        {
            return SetAddress(address);
        }

        /// <summary>
        /// Returns null when there are no numbers or none is marked primary. If several are
        /// primary, the first in list order wins.
        /// </summary>
        public PhoneNumber GetPrimaryPhoneNumber()
        {
            return PhoneNumbers?
                    .FirstOrDefault(x => x.IsPrimary);
        }

        /// <summary>
        /// Throws IgniteException when the number is not found, including when PhoneNumbers is
        /// null. If the removed number was primary and others remain, the first remaining one
        /// becomes primary: removing primary A from A, B, C makes B primary.
        /// </summary>
        public Contact RemovePhoneNumber(PhoneNumber phoneNumber)
        {
            var newPhoneNumbers = PhoneNumbers != null ? new List<PhoneNumber>(PhoneNumbers) : null;

            if (newPhoneNumbers == null)
            {
                newPhoneNumbers = new List<PhoneNumber>();
            }

            var findPhoneNumber = newPhoneNumbers.Find(x => x == phoneNumber);

            if (findPhoneNumber == null)
            {
                throw new IgniteException($"Phone number {phoneNumber} does not exist.");
            }

            newPhoneNumbers.Remove(phoneNumber);

            if (phoneNumber.IsPrimary && newPhoneNumbers.Count > 0)
            {
                newPhoneNumbers.First().SetAsPrimary();
            }

            PhoneNumbers = newPhoneNumbers;

            return this;
        }

        public Contact SetAsPrimary()
        {
            return SetIsPrimary(true);
        }

        public Contact UnsetAsPrimary()
        {
            return SetIsPrimary(false);
        }

        /// <summary>
        /// The private setters share one pattern: they assign only when the value differs and
        /// return this, so CreateNew can chain them.
        /// </summary>
        private Contact SetAddress(Address address)
        {
            if (Address != address)
            {
                Address = address;
            }

            return this;
        }

        private Contact SetDescription(string description)
        {
            if (Description != description)
            {
                Description = description;
            }

            return this;
        }

        private Contact SetEmail(string email)
        {
            if (Email != email)
            {
                Email = email;
            }

            return this;
        }

        private Contact SetIsPrimary(bool isPrimary)
        {
            if (IsPrimary != isPrimary)
            {
                IsPrimary = isPrimary;
            }

            return this;
        }

        private Contact SetName(string name)
        {
            if (Name != name)
            {
                Name = name;
            }

            return this;
        }

        private Contact SetPhoneNumbers(List<PhoneNumber> phoneNumbers)
        {
            if (phoneNumbers != null)
                PhoneNumbers = phoneNumbers;

            return this;
        }
    }
}
