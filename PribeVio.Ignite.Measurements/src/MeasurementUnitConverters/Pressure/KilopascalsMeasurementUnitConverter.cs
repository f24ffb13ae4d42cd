/*
 * Converts a kilopascal measurement into another pressure unit; matching units return the input as
 * passed, and other targets get a new Measurement whose copied source value the switch multiplies
 * by the kPa-to-target factor.
 */
using PribeVio.Ignite.Measurements;

namespace PribeVio.Ignite.Measurements.MeasurementUnitConverters.Pressure
{
	public class KilopascalsMeasurementUnitConverter : MeasurementUnitConverter
	{
		public override Measurement Convert(Measurement measurement, MeasurementUnit targetMeasurementUnit)
		{
			if (measurement.MeasurementUnit == targetMeasurementUnit) return measurement;

			Measurement newMeasurement = new Measurement(measurement.Value, targetMeasurementUnit);

			// Example: 200 kPa to Bars is 2, to Pascals 200000, and to PoundsPerSquareInch 200 ×
			// 0.145038 = 29.0076.
			switch (targetMeasurementUnit)
			{
				case MeasurementUnit.PoundsPerSquareInch:
					newMeasurement.Value = newMeasurement.Value * 0.145038; // 1 kPa ≈ 0.145038 Psi
					break;
				case MeasurementUnit.Bars:
					newMeasurement.Value = newMeasurement.Value * 0.01; // 1 kPa = 0.01 Bar
					break;
				case MeasurementUnit.Pascals:
					newMeasurement.Value = newMeasurement.Value * 1000; // 1 kPa = 1000 Pa
					break;
				case MeasurementUnit.Megapascals:
					newMeasurement.Value = newMeasurement.Value * 0.001; // 1 kPa = 0.001 MPa
					break;
			}

			return newMeasurement;
		}
	}
}
