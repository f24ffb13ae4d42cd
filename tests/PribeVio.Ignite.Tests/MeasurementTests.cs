/*
 * Checks `Measurement` conversions in four ways. Theory cases convert a value into a target unit
 * and compare it to four decimal places. A converter subclass that overrides nothing must still
 * scale feet to meters. Unit pairs without a converter must throw. Each unit that
 * `Measurement.GetAll` lists must report the group it is listed under.
 */
using System;
using PribeVio.Ignite.Measurements;
using Xunit;

namespace PribeVio.Ignite.Tests
{
    /// <summary>
    /// Attribute values are shown and reported in the unit a user prefers.
    /// </summary>
    public class MeasurementTests
    {
        [Theory]
        [InlineData(MeasurementUnit.Feet, 10, MeasurementUnit.Meters, 3.048)]
        [InlineData(MeasurementUnit.Kilograms, 5, MeasurementUnit.Pounds, 11.0231)]
        [InlineData(MeasurementUnit.Bars, 2, MeasurementUnit.PoundsPerSquareInch, 29.0076)]
        public void A_value_is_converted_into_the_target_unit(MeasurementUnit from, double value, MeasurementUnit to, double expected)
        {
            var converted = new Measurement(value, from).Convert(to);

            Assert.Equal(to, converted.MeasurementUnit);
            // The third argument makes xUnit round both numbers to four decimal places before
            // comparing, so 10 feet to 3.048 meters or 5 kilograms to 11.0231 pounds pass despite
            // floating-point tails.
            Assert.Equal(expected, converted.Value, 4);
        }

        /// <summary>
        /// Declares no members, so the test below runs only the conversion that
        /// `MeasurementUnitConverter` itself supplies.
        /// </summary>
        private class PlainConverter : MeasurementUnitConverter
        {
        }

        [Fact]
        public void A_converter_that_keeps_the_base_conversion_scales_the_value()
        {
            var converted = new PlainConverter().Convert(new Measurement(10, MeasurementUnit.Feet), MeasurementUnit.Meters);

            Assert.Equal(MeasurementUnit.Meters, converted.MeasurementUnit);
            Assert.Equal(3.048, converted.Value, 4);
        }

        [Fact]
        public void Units_without_a_converter_are_refused()
        {
            // `Assert.Throws<Exception>` in xUnit demands exactly `System.Exception`; a derived
            // exception type thrown here would fail the test.
            Assert.Throws<Exception>(() => new Measurement(20, MeasurementUnit.Celsius).Convert(MeasurementUnit.Farenheit));
            Assert.Throws<Exception>(() => new Measurement(1, MeasurementUnit.Meters).Convert(MeasurementUnit.Mile));
        }

        [Fact]
        public void Every_listed_unit_belongs_to_the_group_it_is_listed_under()
        {
            foreach (var unitGroup in Measurement.GetAll())
            {
                // The value 0 is arbitrary because only the group reported for the unit is
                // compared.
                Assert.Equal(unitGroup.Group, new Measurement(0, unitGroup.Unit).MeasurementGroup);
            }
        }
    }
}
