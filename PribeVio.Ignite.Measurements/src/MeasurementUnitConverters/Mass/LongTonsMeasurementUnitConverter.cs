using PribeVio.Ignite.Measurements;

namespace PribeVio.Ignite.Measurements.MeasurementUnitConverters.Mass
{
	/// <summary>
	/// Converts a value measured in long tons to the other mass units by one multiplication.
	/// </summary>
	public class LongTonsMeasurementUnitConverter : MeasurementUnitConverter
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
					newMeasurement.Value = newMeasurement.Value * 1016.05; // 1 tn (long ton) = 1016.05 kg
					break;
				case MeasurementUnit.ShortTons:
					// Example: 5 long tons becomes 5.6 short tons, since both are whole-pound
					// multiples (2240 and 2000 lb).
					newMeasurement.Value = newMeasurement.Value * 1.12; // 1 tn (long ton) = 1.12 tn (short ton)
					break;
				case MeasurementUnit.MetricTons:
					newMeasurement.Value = newMeasurement.Value * 1.01605; // 1 tn (long ton) = 1.01605 t (metric ton)
					break;
				case MeasurementUnit.Pounds:
					newMeasurement.Value = newMeasurement.Value * 2240; // 1 tn (long ton) = 2240 lb
					break;
				case MeasurementUnit.Grams:
					newMeasurement.Value = newMeasurement.Value * 1016050; // 1 tn (long ton) = 1,016,050 g
					break;
				case MeasurementUnit.Ounces:
					newMeasurement.Value = newMeasurement.Value * 35840; // 1 tn (long ton) = 35840 oz
					break;
				case MeasurementUnit.Milligrams:
					newMeasurement.Value = newMeasurement.Value * 1016050000; // 1 tn (long ton) = 1,016,050,000 mg
					break;
			}

			return newMeasurement;
		}
	}
}
