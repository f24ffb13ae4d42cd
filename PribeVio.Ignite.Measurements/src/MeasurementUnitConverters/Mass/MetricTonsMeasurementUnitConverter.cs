using PribeVio.Ignite.Measurements;

namespace PribeVio.Ignite.Measurements.MeasurementUnitConverters.Mass
{
	/// <summary>
	/// Converts a value measured in metric tons to the other mass units by one multiplication.
	/// </summary>
	public class MetricTonsMeasurementUnitConverter : MeasurementUnitConverter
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
					newMeasurement.Value = newMeasurement.Value * 1000; // 1 t (metric ton) = 1000 kg
					break;
				case MeasurementUnit.ShortTons:
					newMeasurement.Value = newMeasurement.Value * 1.10231; // 1 t (metric ton) = 1.10231 tn (short ton)
					break;
				case MeasurementUnit.Pounds:
					// Example: 2 t becomes 4409.24 lb; the factor is rounded, so results are
					// approximate.
					newMeasurement.Value = newMeasurement.Value * 2204.62; // 1 t (metric ton) = 2204.62 lb
					break;
				case MeasurementUnit.LongTons:
					newMeasurement.Value = newMeasurement.Value * 0.984207; // 1 t (metric ton) = 0.984207 tn (long ton)
					break;
				case MeasurementUnit.Grams:
					newMeasurement.Value = newMeasurement.Value * 1000000; // 1 t (metric ton) = 1,000,000 g
					break;
				case MeasurementUnit.Ounces:
					newMeasurement.Value = newMeasurement.Value * 35274; // 1 t (metric ton) = 35,274 oz
					break;
				case MeasurementUnit.Milligrams:
					newMeasurement.Value = newMeasurement.Value * 1000000000; // 1 t (metric ton) = 1,000,000,000 mg
					break;
			}

			return newMeasurement;
		}
	}
}
