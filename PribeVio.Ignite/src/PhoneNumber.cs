/*
 * Value object for a phone number, its type and a primary flag. Instances are built through the
 * CreateNew overloads, which chain private fluent setters on a fresh instance that holds a
 * PhoneNumberValidator. After creation, only the primary flag can change, through SetAsPrimary or
 * UnsetAsPrimary, and both change the same instance in place.
 */
using PribeVio.Ignite.Validation;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.Ignite
{
    public class PhoneNumber : ValueObject, IPhoneNumber
    {
        private readonly IDomainObjectValidator<PhoneNumber> _validator;

        /// <summary>
        /// Even without a caller-supplied validator, the instance still gets the default one.
        /// </summary>
        private PhoneNumber()
        {
            _validator = new PhoneNumberValidator();
        }

        private PhoneNumber(IDomainObjectValidator<PhoneNumber> validator)
        {
            // A null validator throws an IgniteException that carries the parameter name.
            _validator = validator ?? throw new IgniteException(nameof(validator));
        }

        [JsonProperty("isPrimary")]
        public bool IsPrimary { get; private set; }

        [Required]
        [StringLength(25)]
        [JsonProperty("number")]
        public string Number { get; private set; }

        [Required]
        [JsonProperty("type")]
        public PhoneNumberType Type { get; private set; }

        public static PhoneNumber CreateNew(IPhoneNumber phoneNumber)
        {
            // Copies all three fields from any IPhoneNumber; a null argument throws on the first
            // member access.
            return CreateNew(phoneNumber.Number, phoneNumber.Type, phoneNumber.IsPrimary);
        }

        public static PhoneNumber CreateNew(string number, PhoneNumberType type)
        {
            // This overload marks the number as primary by default.
            return CreateNew(number, type, true);
        }

        public static PhoneNumber CreateNew(string number, PhoneNumberType type, bool isPrimary)
        {
            var validator = new PhoneNumberValidator();
            var phoneNumber = new PhoneNumber(validator)
                .SetNumber(number)
                .SetType(type)
                .SetIsPrimary(isPrimary);
            return phoneNumber;
        }

        /// <summary>
        /// Mutates and returns this instance instead of creating a new one, so every holder of the
        /// reference sees the change.
        /// </summary>
        public PhoneNumber SetAsPrimary()
        {
            return SetIsPrimary(true);
        }

        public PhoneNumber UnsetAsPrimary()
        {
            return SetIsPrimary(false);
        }

        #region "Setters"

        private PhoneNumber SetIsPrimary(bool isPrimary)
        {
            // The setters assign only when the value differs; the result is the same either way,
            // and each one returns this so calls can be chained.
            if (IsPrimary != isPrimary)
            {
                IsPrimary = isPrimary;
            }

            return this;
        }

        private PhoneNumber SetNumber(string number)
        {
            if (Number != number)
            {
                Number = number;
            }

            return this;
        }

        private PhoneNumber SetType(PhoneNumberType type)
        {
            if (Type != type)
            {
                Type = type;
            }

            return this;
        }

        #endregion "Setters"
    }

    /// <summary>
    /// Adds no rules of its own, so validation comes entirely from DomainObjectValidator.
    /// </summary>
    public class PhoneNumberValidator : DomainObjectValidator<PhoneNumber> { }
}
