/*
 * Covers two validation paths on PhoneNumber. A DomainObjectValidator subclass declares fluent
 * rules; Validate throws one IgniteValidationException listing each broken rule, or returns a
 * valid result. The second path is data annotations, which surface through HasErrors and GetErrors
 * per property.
 */
using System.Collections.Generic;
using System.Linq;
using PribeVio.Ignite.Validation;
using Xunit;

namespace PribeVio.Ignite.Tests
{
    /// <summary>
    /// The two validation paths domain objects use: rule sets declared in a validator, and the
    /// data annotations the editing screens read through GetErrors / HasErrors.
    /// </summary>
    public class ValidationTests
    {
        private class PhoneNumberRules : DomainObjectValidator<PhoneNumber>
        {
            public PhoneNumberRules()
            {
                // Three rules chained on one property; the exception lists broken ones in the
                // order shown below.
                AddRuleFor(x => x.Number).IsRequired().HasMaximumLength(10).HasMinimumLength(3);
            }
        }

        [Fact]
        public void A_validator_reports_every_broken_rule_in_one_exception_and_passes_a_valid_object()
        {
            var validator = new PhoneNumberRules();

            // Two blanks count as missing for IsRequired and are under 3 characters, so two
            // messages are expected, and the exception text includes the first.
            var error = Assert.Throws<IgniteValidationException>(() => validator.Validate(PhoneNumber.CreateNew("  ", PhoneNumberType.Work)));
            Assert.Equal(new[] { "Property 'Number' is required.", "Value of property 'Number' has less characters than the minimum length (3) for this property." },
                error.ValidationErrors.Select(x => x.Message).ToArray());
            Assert.Contains("Property 'Number' is required.", error.Message);

            // "555 0100 2000" is 13 characters, over the maximum of 10.
            Assert.Throws<IgniteValidationException>(() => validator.Validate(PhoneNumber.CreateNew("555 0100 2000", PhoneNumberType.Work)));
            // "555 0100" is 8 characters, within 3 to 10, so no exception and IsValid is true.
            Assert.True(validator.Validate(PhoneNumber.CreateNew("555 0100", PhoneNumberType.Work)).IsValid);
        }

        [Fact]
        public void Rules_for_one_property_can_be_declared_only_once_and_checked_for_a_single_value()
        {
            var validator = new PhoneNumberRules();

            // Number already has rules from the constructor, so declaring it again throws.
            Assert.Throws<IgniteValidationException>(() => validator.AddRuleFor(x => x.Number));
            // "12" is 2 characters, below the minimum of 3.
            Assert.Throws<IgniteValidationException>(() => validator.Validate(x => x.Number, "12"));
            // IsPrimary has no declared rules, and the test expects that to throw as well.
            Assert.Throws<IgniteValidationException>(() => validator.Validate(x => x.IsPrimary, true));
        }

        [Fact]
        public void Annotated_properties_report_their_errors_to_the_editing_screens()
        {
            // A 26-character number and a null number are each expected to give exactly one error
            // on Number.
            var tooLong = PhoneNumber.CreateNew(new string('5', 26), PhoneNumberType.Mobile);
            var missing = PhoneNumber.CreateNew(null, PhoneNumberType.Mobile);
            var valid = PhoneNumber.CreateNew("555 0100", PhoneNumberType.Mobile);

            Assert.True(tooLong.HasErrors);
            // GetErrors is cast to List<string> for the count check.
            Assert.Single((List<string>)tooLong.GetErrors(nameof(PhoneNumber.Number)));
            Assert.True(missing.HasErrors);
            Assert.Single((List<string>)missing.GetErrors(nameof(PhoneNumber.Number)));

            Assert.False(valid.HasErrors);
            Assert.Empty((List<string>)valid.GetErrors(nameof(PhoneNumber.Number)));
            // A null property name gives an empty list for a valid object.
            Assert.Empty((List<string>)valid.GetErrors(null));
        }
    }
}
