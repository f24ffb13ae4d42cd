/*
 * Converts a pascal measurement into another pressure unit. Matching units return the input as
 * passed; for others the source value goes into a new Measurement under the target unit and is
 * scaled by the Pa-to-target factor.
 */
using PribeVio.Ignite.Measurements;

namespace PribeVio.Ignite.Measurements.MeasurementUnitConverters.Pressure
{
	public class PascalsMeasurementUnitConverter : MeasurementUnitConverter
	{
		public override Measurement Convert(Measurement measurement, MeasurementUnit targetMeasurementUnit)
		{
			if (measurement.MeasurementUnit == targetMeasurementUnit) return measurement;

			Measurement newMeasurement = new Measurement(measurement.Value, targetMeasurementUnit);

			// Example: 101325 Pa to Kilopascals is 101.325, and to Bars 1.01325.
			switch (targetMeasurementUnit)
			{
				case MeasurementUnit.Kilopascals:
					newMeasurement.Value = newMeasurement.Value * 0.001; // 1 Pa = 0.001 kPa
					break;
				case MeasurementUnit.Bars:
					newMeasurement.Value = newMeasurement.Value * 0.00001; // 1 Pa = 0.00001 Bar
					break;
				case MeasurementUnit.PoundsPerSquareInch:
					newMeasurement.Value = newMeasurement.Value * 0.000145038; // 1 Pa ≈ 0.000145038 Psi
					break;
				case MeasurementUnit.Megapascals:
					newMeasurement.Value = newMeasurement.Value * 0.000001; // 1 Pa = 0.000001 MPa
					break;
			}

			return newMeasurement;
		}
	}
}
