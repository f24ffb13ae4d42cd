/*
 * Converts a millimetre measurement into another length unit. A matching unit returns the input as
 * passed; otherwise a new Measurement is created with the target unit and the source value, and
 * the switch multiplies that value by the mm-to-target factor.
 */
using System;

namespace PribeVio.Ignite.Measurements.MeasurementUnitConverters.Length
{
    public class MillimetersMeasurementUnitConverter : MeasurementUnitConverter
    {
        public override Measurement Convert(Measurement measurement, MeasurementUnit targetMeasurementUnit)
        {
            if (measurement.MeasurementUnit == targetMeasurementUnit) return measurement;

            Measurement newMeasurement = new Measurement(measurement.Value, targetMeasurementUnit);

            // Example: 500 mm to Meters is 500 × 0.001 = 0.5, to Centimeters 500 × 0.1 = 50, to
            // Inches 500 × 0.0393701 ≈ 19.685, and to Feet 500 × 0.00328084 ≈ 1.64.
            switch (targetMeasurementUnit)
            {
                case MeasurementUnit.Meters:
                    newMeasurement.Value = newMeasurement.Value * 0.001; // 1 mm = 0.001 m
                    break;
                case MeasurementUnit.Centimeters:
                    newMeasurement.Value = newMeasurement.Value * 0.1; // 1 mm = 0.1 cm
                    break;
                case MeasurementUnit.Yards:
                    newMeasurement.Value = newMeasurement.Value * 0.00109361; // 1 mm = 0.00109361 yd
                    break;
                case MeasurementUnit.Inches:
                    newMeasurement.Value = newMeasurement.Value * 0.0393701; // 1 mm = 0.0393701 in
                    break;
                case MeasurementUnit.Kilometers:
                    newMeasurement.Value = newMeasurement.Value * 0.000001; // 1 mm = 0.000001 km
                    break;
                case MeasurementUnit.Feet:
                    newMeasurement.Value = newMeasurement.Value * 0.00328084; // 1 mm = 0.00328084 ft
                    break;
            }

            return newMeasurement;
        }
    }
}
