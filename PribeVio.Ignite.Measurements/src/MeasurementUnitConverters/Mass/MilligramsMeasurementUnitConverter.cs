/*
 * Converts a milligram measurement into another mass unit. Matching units return the input as
 * passed; otherwise the source value is placed in a new Measurement under the target unit and
 * multiplied by the mg-to-target factor from the switch.
 */
using PribeVio.Ignite.Measurements;

namespace PribeVio.Ignite.Measurements.MeasurementUnitConverters.Mass
{
	public class MilligramsMeasurementUnitConverter : MeasurementUnitConverter
	{
		public override Measurement Convert(Measurement measurement, MeasurementUnit targetMeasurementUnit)
		{
			if (measurement.MeasurementUnit == targetMeasurementUnit) return measurement;

			Measurement newMeasurement = new Measurement(measurement.Value, targetMeasurementUnit);

			// Factors for the ton targets are very small, so results for ordinary inputs are tiny:
			// 5000 mg to MetricTons is 5000 × 0.000000001 = 0.000005, while to Grams it is 5000 ×
			// 0.001 = 5.
			switch (targetMeasurementUnit)
			{
				case MeasurementUnit.Kilograms:
					newMeasurement.Value = newMeasurement.Value * 0.000001; // 1 mg = 0.000001 kg
					break;
				case MeasurementUnit.ShortTons:
					newMeasurement.Value = newMeasurement.Value * 0.0000000011023; // 1 mg = 0.0000000011023 tn (short ton)
					break;
				case MeasurementUnit.MetricTons:
					newMeasurement.Value = newMeasurement.Value * 0.000000001; // 1 mg = 0.000000001 t (metric ton)
					break;
				case MeasurementUnit.LongTons:
					newMeasurement.Value = newMeasurement.Value * 0.00000000098421; // 1 mg = 0.00000000098421 tn (long ton)
					break;
				case MeasurementUnit.Grams:
					newMeasurement.Value = newMeasurement.Value * 0.001; // 1 mg = 0.001 g
					break;
				case MeasurementUnit.Ounces:
					newMeasurement.Value = newMeasurement.Value * 0.000035274; // 1 mg = 0.000035274 oz
					break;
				case MeasurementUnit.Pounds:
					newMeasurement.Value = newMeasurement.Value * 0.0000022046; // 1 mg = 0.0000022046 lb
					break;
			}

			return newMeasurement;
		}
	}
}
