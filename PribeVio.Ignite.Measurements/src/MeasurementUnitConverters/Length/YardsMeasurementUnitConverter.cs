/*
 * Converts a yard measurement into another length unit. Same-unit requests return the input as
 * passed; other targets get a new Measurement holding the source value under the target unit,
 * which the switch then multiplies by the yard-to-target factor.
 */
using System;

namespace PribeVio.Ignite.Measurements.MeasurementUnitConverters.Length
{
    public class YardsMeasurementUnitConverter : MeasurementUnitConverter
    {
        public override Measurement Convert(Measurement measurement, MeasurementUnit targetMeasurementUnit)
        {
            if (measurement.MeasurementUnit == targetMeasurementUnit) return measurement;

            Measurement newMeasurement = new Measurement(measurement.Value, targetMeasurementUnit);

            // Example: 4 yd to Feet is 4 × 3 = 12, to Inches 4 × 36 = 144, to Meters 4 × 0.9144 =
            // 3.6576, and to Millimeters 4 × 914.4 = 3657.6.
            switch (targetMeasurementUnit)
            {
                case MeasurementUnit.Meters:
                    newMeasurement.Value = newMeasurement.Value * 0.9144; // 1 yd = 0.9144 m
                    break;
                case MeasurementUnit.Centimeters:
                    newMeasurement.Value = newMeasurement.Value * 91.44; // 1 yd = 91.44 cm
                    break;
                case MeasurementUnit.Feet:
                    newMeasurement.Value = newMeasurement.Value * 3; // 1 yd = 3 ft
                    break;
                case MeasurementUnit.Inches:
                    newMeasurement.Value = newMeasurement.Value * 36; // 1 yd = 36 in
                    break;
                case MeasurementUnit.Kilometers:
                    newMeasurement.Value = newMeasurement.Value * 0.0009144; // 1 yd = 0.0009144 km
                    break;
                case MeasurementUnit.Millimeters:
                    newMeasurement.Value = newMeasurement.Value * 914.4; // 1 yd = 914.4 mm
                    break;
            }

            return newMeasurement;
        }
    }
}
