/*
 * Converts a pounds-per-square-inch measurement into another pressure unit. A same-unit request
 * returns the input as passed; any other creates a Measurement with the target unit and source
 * value, which the switch multiplies by the psi-to-target factor.
 */
using System;

namespace PribeVio.Ignite.Measurements.MeasurementUnitConverters.Pressure
{
    public class PoundsPerSquareInchMeasurementUnitConverter : MeasurementUnitConverter
    {
        public override Measurement Convert(Measurement measurement, MeasurementUnit targetMeasurementUnit)
        {
            if (measurement.MeasurementUnit == targetMeasurementUnit) return measurement;

            Measurement newMeasurement = new Measurement(measurement.Value, targetMeasurementUnit);

            // The four factors differ only by powers of ten; e.g. 30 psi to Kilopascals is 30 ×
            // 6.89476 = 206.8428, to Bars 2.068428, and to Pascals 206842.8.
            switch (targetMeasurementUnit)
            {
                case MeasurementUnit.Kilopascals:
                    newMeasurement.Value = newMeasurement.Value * 6.89476; // 1 Psi = 6.89476 kPa
                    break;
                case MeasurementUnit.Bars:
                    newMeasurement.Value = newMeasurement.Value * 0.0689476; // 1 Psi = 0.0689476 Bar
                    break;
                case MeasurementUnit.Pascals:
                    newMeasurement.Value = newMeasurement.Value * 6894.76; // 1 Psi = 6894.76 Pa
                    break;
                case MeasurementUnit.Megapascals:
                    newMeasurement.Value = newMeasurement.Value * 0.00689476; // 1 Psi = 0.00689476 MPa
                    break;
            }

            return newMeasurement;
        }
    }
}
