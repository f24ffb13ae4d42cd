/*
 * Converts a pound measurement into another mass unit. A matching unit returns the input as
 * passed; otherwise a new Measurement takes the target unit and source value, and the switch
 * multiplies that value by the pound-to-target factor.
 */
using PribeVio.Ignite.Measurements;

namespace PribeVio.Ignite.Measurements.MeasurementUnitConverters.Mass
{
	public class PoundsMeasurementUnitConverter : MeasurementUnitConverter
	{
		public override Measurement Convert(Measurement measurement, MeasurementUnit targetMeasurementUnit)
		{
			if (measurement.MeasurementUnit == targetMeasurementUnit) return measurement;

			Measurement newMeasurement = new Measurement(measurement.Value, targetMeasurementUnit);

			// Example: 4 lb to Ounces is 4 × 16 = 64, to Kilograms 4 × 0.453592 = 1.814368, and to
			// ShortTons 4 × 0.0005 = 0.002.
			switch (targetMeasurementUnit)
			{
				case MeasurementUnit.Kilograms:
					newMeasurement.Value = newMeasurement.Value * 0.453592; // 1 lb = 0.453592 kg
					break;
				case MeasurementUnit.ShortTons:
					newMeasurement.Value = newMeasurement.Value * 0.0005; // 1 lb = 0.0005 tn (short ton)
					break;
				case MeasurementUnit.MetricTons:
					newMeasurement.Value = newMeasurement.Value * 0.000453592; // 1 lb = 0.000453592 t (metric ton)
					break;
				case MeasurementUnit.LongTons:
					newMeasurement.Value = newMeasurement.Value * 0.000446429; // 1 lb = 0.000446429 tn (long ton)
					break;
				case MeasurementUnit.Grams:
					newMeasurement.Value = newMeasurement.Value * 453.592; // 1 lb = 453.592 g
					break;
				case MeasurementUnit.Ounces:
					newMeasurement.Value = newMeasurement.Value * 16; // 1 lb = 16 oz
					break;
				case MeasurementUnit.Milligrams:
					newMeasurement.Value = newMeasurement.Value * 453592; // 1 lb = 453,592 mg
					break;
			}

			return newMeasurement;
		}
	}
}
