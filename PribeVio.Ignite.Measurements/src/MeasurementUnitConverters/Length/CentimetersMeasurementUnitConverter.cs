/*
 * Converts a centimetre measurement to another length unit by scaling its value with a fixed
 * factor per target. A matching unit short-circuits; otherwise a new Measurement is built carrying
 * the target unit and the source value, and the switch multiplies that value in place.
 */
using System;

namespace PribeVio.Ignite.Measurements.MeasurementUnitConverters.Length
{
    public class CentimetersMeasurementUnitConverter : MeasurementUnitConverter
    {
        public override Measurement Convert(Measurement measurement, MeasurementUnit targetMeasurementUnit)
        {
            // When source and target units match, the input is returned as passed and nothing is
            // built or scaled.
            if (measurement.MeasurementUnit == targetMeasurementUnit) return measurement;

            Measurement newMeasurement = new Measurement(measurement.Value, targetMeasurementUnit);

            // Factors are cm-to-target; e.g. 250 cm to Meters gives 250 × 0.01 = 2.5, and to
            // Inches 250 × 0.393701 ≈ 98.43.
            switch (targetMeasurementUnit)
            {
                case MeasurementUnit.Meters:
                    newMeasurement.Value = newMeasurement.Value * 0.01; // 1 cm = 0.01 m
                    break;
                case MeasurementUnit.Feet:
                    newMeasurement.Value = newMeasurement.Value * 0.0328084; // 1 cm = 0.0328084 ft
                    break;
                case MeasurementUnit.Yards:
                    newMeasurement.Value = newMeasurement.Value * 0.0109361; // 1 cm = 0.0109361 yd
                    break;
                case MeasurementUnit.Inches:
                    newMeasurement.Value = newMeasurement.Value * 0.393701; // 1 cm = 0.393701 in
                    break;
                case MeasurementUnit.Kilometers:
                    newMeasurement.Value = newMeasurement.Value * 0.00001; // 1 cm = 0.00001 km
                    break;
                case MeasurementUnit.Millimeters:
                    newMeasurement.Value = newMeasurement.Value * 10; // 1 cm = 10 mm
                    break;
            }

            return newMeasurement;
        }
    }
}
