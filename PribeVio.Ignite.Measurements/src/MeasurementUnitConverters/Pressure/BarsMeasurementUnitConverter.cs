/*
 * Converts a bar measurement into another pressure unit, returning the input as passed when units
 * match and otherwise scaling a new target-unit Measurement by the bar-to-target factor.
 */
using PribeVio.Ignite.Measurements;

namespace PribeVio.Ignite.Measurements.MeasurementUnitConverters.Pressure
{
	public class BarsMeasurementUnitConverter : MeasurementUnitConverter
	{
		public override Measurement Convert(Measurement measurement, MeasurementUnit targetMeasurementUnit)
		{
			if (measurement.MeasurementUnit == targetMeasurementUnit) return measurement;

			Measurement newMeasurement = new Measurement(measurement.Value, targetMeasurementUnit);

			// Example: 2.5 bar to Kilopascals is 250, to Pascals 250000, to Megapascals 0.25, and
			// to PoundsPerSquareInch 2.5 × 14.5038 = 36.2595.
			switch (targetMeasurementUnit)
			{
				case MeasurementUnit.Kilopascals:
					newMeasurement.Value = newMeasurement.Value * 100; // 1 Bar = 100 kPa
					break;
				case MeasurementUnit.PoundsPerSquareInch:
					newMeasurement.Value = newMeasurement.Value * 14.5038; // 1 Bar ≈ 14.5038 Psi
					break;
				case MeasurementUnit.Pascals:
					newMeasurement.Value = newMeasurement.Value * 100000; // 1 Bar = 100,000 Pa
					break;
				case MeasurementUnit.Megapascals:
					newMeasurement.Value = newMeasurement.Value * 0.1; // 1 Bar = 0.1 MPa
					break;
			}

			return newMeasurement;
		}
	}
}
