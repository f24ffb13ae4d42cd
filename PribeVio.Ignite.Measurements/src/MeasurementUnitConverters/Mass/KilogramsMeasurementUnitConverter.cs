/*
 * Converts a kilogram measurement into another mass unit. A same-unit request returns the input as
 * passed; any other builds a Measurement carrying the target unit and the source value, and the
 * switch multiplies it by the kg-to-target factor.
 */
using PribeVio.Ignite.Measurements;

namespace PribeVio.Ignite.Measurements.MeasurementUnitConverters.Mass
{
	public class KilogramsMeasurementUnitConverter : MeasurementUnitConverter
	{
		public override Measurement Convert(Measurement measurement, MeasurementUnit targetMeasurementUnit)
		{
			if (measurement.MeasurementUnit == targetMeasurementUnit) return measurement;

			Measurement newMeasurement = new Measurement(measurement.Value, targetMeasurementUnit);

			// Example: 3 kg to Pounds is 3 × 2.20462 = 6.61386, to Grams 3000, to Ounces 3 ×
			// 35.274 = 105.822, and to ShortTons 3 × 0.00110231 ≈ 0.0033069.
			switch (targetMeasurementUnit)
			{
				case MeasurementUnit.Pounds:
					newMeasurement.Value = newMeasurement.Value * 2.20462; // 1 kg = 2.20462 lb
					break;
				case MeasurementUnit.ShortTons:
					newMeasurement.Value = newMeasurement.Value * 0.00110231; // 1 kg = 0.00110231 tn (short ton)
					break;
				case MeasurementUnit.MetricTons:
					newMeasurement.Value = newMeasurement.Value * 0.001; // 1 kg = 0.001 t (metric ton)
					break;
				case MeasurementUnit.LongTons:
					newMeasurement.Value = newMeasurement.Value * 0.000984207; // 1 kg = 0.000984207 tn (long ton)
					break;
				case MeasurementUnit.Grams:
					newMeasurement.Value = newMeasurement.Value * 1000; // 1 kg = 1000 g
					break;
				case MeasurementUnit.Ounces:
					newMeasurement.Value = newMeasurement.Value * 35.274; // 1 kg = 35.274 oz
					break;
				case MeasurementUnit.Milligrams:
					newMeasurement.Value = newMeasurement.Value * 1000000; // 1 kg = 1,000,000 mg
					break;
			}

			return newMeasurement;
		}
	}
}
