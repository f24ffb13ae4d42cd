using PribeVio.Ignite.Measurements;

namespace PribeVio.Ignite.Measurements.MeasurementUnitConverters.Mass
{
	/// <summary>
	/// Converts a value measured in short tons to the other mass units by one multiplication.
	/// </summary>
	public class ShortTonsMeasurementUnitConverter : MeasurementUnitConverter
	{
		public override Measurement Convert(Measurement measurement, MeasurementUnit targetMeasurementUnit)
		{
			// Same unit returns the very same instance, not a copy, so changing the result changes
			// the input.
			if (measurement.MeasurementUnit == targetMeasurementUnit) return measurement;

			Measurement newMeasurement = new Measurement(measurement.Value, targetMeasurementUnit);

			// A target not listed here keeps the input value but is labelled with the target unit.
			switch (targetMeasurementUnit)
			{
				case MeasurementUnit.Kilograms:
					newMeasurement.Value = newMeasurement.Value * 907.185; // 1 tn (short ton) = 907.185 kg
					break;
				case MeasurementUnit.Pounds:
					// Example: 1.5 short tons becomes 3000 lb; exact, unlike the metric factors
					// which are rounded.
					newMeasurement.Value = newMeasurement.Value * 2000; // 1 tn (short ton) = 2000 lb
					break;
				case MeasurementUnit.MetricTons:
					newMeasurement.Value = newMeasurement.Value * 0.907185; // 1 tn (short ton) = 0.907185 t (metric ton)
					break;
				case MeasurementUnit.LongTons:
					newMeasurement.Value = newMeasurement.Value * 0.892857; // 1 tn (short ton) = 0.892857 tn (long ton)
					break;
				case MeasurementUnit.Grams:
					newMeasurement.Value = newMeasurement.Value * 907185; // 1 tn (short ton) = 907,185 g
					break;
				case MeasurementUnit.Ounces:
					newMeasurement.Value = newMeasurement.Value * 32000; // 1 tn (short ton) = 32,000 oz
					break;
				case MeasurementUnit.Milligrams:
					newMeasurement.Value = newMeasurement.Value * 907200000; // 1 tn (short ton) ≈ 907,200,000 mg
					break;
			}

			return newMeasurement;
		}
	}
}
