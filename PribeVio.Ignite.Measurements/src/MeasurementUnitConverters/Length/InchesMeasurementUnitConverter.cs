/*
 * Converts an inch measurement into another length unit. A same-unit request returns early; any
 * other builds a Measurement with the target unit and the source value, which the switch then
 * multiplies by the inch-to-target factor.
 */
using System;

namespace PribeVio.Ignite.Measurements.MeasurementUnitConverters.Length
{
    public class InchesMeasurementUnitConverter : MeasurementUnitConverter
    {
        public override Measurement Convert(Measurement measurement, MeasurementUnit targetMeasurementUnit)
        {
            // No conversion is needed when units match, so the input is returned as passed.
            if (measurement.MeasurementUnit == targetMeasurementUnit) return measurement;

            Measurement newMeasurement = new Measurement(measurement.Value, targetMeasurementUnit);

            // Example: 12 in to Centimeters is 12 × 2.54 = 30.48, and to Millimeters 12 × 25.4 =
            // 304.8; Feet uses 0.0833333, so 12 in yields 0.9999996.
            switch (targetMeasurementUnit)
            {
                case MeasurementUnit.Meters:
                    newMeasurement.Value = newMeasurement.Value * 0.0254; // 1 in = 0.0254 m
                    break;
                case MeasurementUnit.Centimeters:
                    newMeasurement.Value = newMeasurement.Value * 2.54; // 1 in = 2.54 cm
                    break;
                case MeasurementUnit.Yards:
                    newMeasurement.Value = newMeasurement.Value * 0.0277778; // 1 in = 0.0277778 yd
                    break;
                case MeasurementUnit.Feet:
                    newMeasurement.Value = newMeasurement.Value * 0.0833333; // 1 in = 0.0833333 ft
                    break;
                case MeasurementUnit.Kilometers:
                    newMeasurement.Value = newMeasurement.Value * 0.0000254; // 1 in = 0.0000254 km
                    break;
                case MeasurementUnit.Millimeters:
                    newMeasurement.Value = newMeasurement.Value * 25.4; // 1 in = 25.4 mm
                    break;
            }

            return newMeasurement;
        }
    }
}
