/*
 * Converts a megapascal measurement into another pressure unit; a matching unit returns the input
 * as passed, otherwise a new target-unit Measurement holding the source value is multiplied by the
 * MPa-to-target factor.
 */
using PribeVio.Ignite.Measurements;

namespace PribeVio.Ignite.Measurements.MeasurementUnitConverters.Pressure
{
	public class MegapascalsMeasurementUnitConverter : MeasurementUnitConverter
	{
		public override Measurement Convert(Measurement measurement, MeasurementUnit targetMeasurementUnit)
		{
			if (measurement.MeasurementUnit == targetMeasurementUnit) return measurement;

			Measurement newMeasurement = new Measurement(measurement.Value, targetMeasurementUnit);

			// Example: 0.5 MPa to Kilopascals is 500, to Bars 5, and to PoundsPerSquareInch 0.5 ×
			// 145.038 = 72.519.
			switch (targetMeasurementUnit)
			{
				case MeasurementUnit.Kilopascals:
					newMeasurement.Value = newMeasurement.Value * 1000; // 1 MPa = 1000 kPa
					break;
				case MeasurementUnit.Bars:
					newMeasurement.Value = newMeasurement.Value * 10; // 1 MPa = 10 Bar
					break;
				case MeasurementUnit.Pascals:
					newMeasurement.Value = newMeasurement.Value * 1000000; // 1 MPa = 1,000,000 Pa
					break;
				case MeasurementUnit.PoundsPerSquareInch:
					newMeasurement.Value = newMeasurement.Value * 145.038; // 1 MPa ≈ 145.038 Psi
					break;
			}

			return newMeasurement;
		}
	}
}
