/*
 * Converts a feet measurement into another length unit. After a same-unit shortcut it builds a new
 * Measurement labelled with the target and the source value, then the switch multiplies that value
 * by the feet-to-target factor.
 */
using System;

namespace PribeVio.Ignite.Measurements.MeasurementUnitConverters.Length
{
    public class FeetMeasurementUnitConverter : MeasurementUnitConverter
    {
        public override Measurement Convert(Measurement measurement, MeasurementUnit targetMeasurementUnit)
        {
            // Matching units return the input as passed, with no scaling.
            if (measurement.MeasurementUnit == targetMeasurementUnit) return measurement;

            Measurement newMeasurement = new Measurement(measurement.Value, targetMeasurementUnit);

            // Example: 10 ft to Inches is 10 × 12 = 120, and to Meters 10 × 0.3048 = 3.048; Yards
            // uses the rounded 0.333333, so 3 ft gives 0.999999.
            switch (targetMeasurementUnit)
            {
                case MeasurementUnit.Meters:
                    newMeasurement.Value = newMeasurement.Value * 0.3048; // 1 ft = 0.3048 m
                    break;
                case MeasurementUnit.Centimeters:
                    newMeasurement.Value = newMeasurement.Value * 30.48; // 1 ft = 30.48 cm
                    break;
                case MeasurementUnit.Yards:
                    newMeasurement.Value = newMeasurement.Value * 0.333333; // 1 ft = 0.333333 yd
                    break;
                case MeasurementUnit.Inches:
                    newMeasurement.Value = newMeasurement.Value * 12; // 1 ft = 12 in
                    break;
                case MeasurementUnit.Kilometers:
                    newMeasurement.Value = newMeasurement.Value * 0.0003048; // 1 ft = 0.0003048 km
                    break;
                case MeasurementUnit.Millimeters:
                    newMeasurement.Value = newMeasurement.Value * 304.8; // 1 ft = 304.8 mm
                    break;
            }

            return newMeasurement;
        }
    }
}
