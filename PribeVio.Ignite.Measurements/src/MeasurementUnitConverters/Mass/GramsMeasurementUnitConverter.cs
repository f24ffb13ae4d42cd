/*
 * Converts a gram measurement into another mass unit, including three kinds of ton. Matching units
 * return the input as passed; otherwise a new Measurement with the target unit and source value is
 * scaled by the gram-to-target factor chosen in the switch.
 */
using PribeVio.Ignite.Measurements;

namespace PribeVio.Ignite.Measurements.MeasurementUnitConverters.Mass
{
	public class GramsMeasurementUnitConverter : MeasurementUnitConverter
	{
		public override Measurement Convert(Measurement measurement, MeasurementUnit targetMeasurementUnit)
		{
			if (measurement.MeasurementUnit == targetMeasurementUnit) return measurement;

			Measurement newMeasurement = new Measurement(measurement.Value, targetMeasurementUnit);

			// Example: 2500 g to Kilograms is 2.5, to Pounds 2500 × 0.00220462 ≈ 5.5116, and to
			// MetricTons 2500 × 0.000001 = 0.0025.
			switch (targetMeasurementUnit)
			{
				case MeasurementUnit.Kilograms:
					newMeasurement.Value = newMeasurement.Value * 0.001; // 1 g = 0.001 kg
					break;
				case MeasurementUnit.ShortTons:
					newMeasurement.Value = newMeasurement.Value * 0.00000110231; // 1 g = 0.00000110231 tn (short ton)
					break;
				case MeasurementUnit.MetricTons:
					newMeasurement.Value = newMeasurement.Value * 0.000001; // 1 g = 0.000001 t (metric ton)
					break;
				case MeasurementUnit.LongTons:
					newMeasurement.Value = newMeasurement.Value * 0.000000984207; // 1 g = 0.000000984207 tn (long ton)
					break;
				case MeasurementUnit.Pounds:
					newMeasurement.Value = newMeasurement.Value * 0.00220462; // 1 g = 0.00220462 lb
					break;
				case MeasurementUnit.Ounces:
					newMeasurement.Value = newMeasurement.Value * 0.035274; // 1 g = 0.035274 oz
					break;
				case MeasurementUnit.Milligrams:
					newMeasurement.Value = newMeasurement.Value * 1000; // 1 g = 1000 mg
					break;
			}

			return newMeasurement;
		}
	}
}
