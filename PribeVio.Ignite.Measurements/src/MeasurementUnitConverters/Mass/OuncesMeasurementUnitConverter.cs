/*
 * Converts an ounce measurement into another mass unit. Equal units return the input as passed;
 * for any other target a new Measurement holds the source value under that unit and the switch
 * scales it by the ounce-to-target factor.
 */
using PribeVio.Ignite.Measurements;

namespace PribeVio.Ignite.Measurements.MeasurementUnitConverters.Mass
{
	public class OuncesMeasurementUnitConverter : MeasurementUnitConverter
	{
		public override Measurement Convert(Measurement measurement, MeasurementUnit targetMeasurementUnit)
		{
			if (measurement.MeasurementUnit == targetMeasurementUnit) return measurement;

			Measurement newMeasurement = new Measurement(measurement.Value, targetMeasurementUnit);

			// Example: 32 oz to Pounds is 32 × 0.0625 = 2, to ShortTons 32 × 0.00003125 = 0.001,
			// and to Grams 32 × 28.3495 = 907.184.
			switch (targetMeasurementUnit)
			{
				case MeasurementUnit.Kilograms:
					newMeasurement.Value = newMeasurement.Value * 0.0283495; // 1 oz = 0.0283495 kg
					break;
				case MeasurementUnit.ShortTons:
					newMeasurement.Value = newMeasurement.Value * 0.00003125; // 1 oz = 0.00003125 tn (short ton)
					break;
				case MeasurementUnit.MetricTons:
					newMeasurement.Value = newMeasurement.Value * 0.00002835; // 1 oz = 0.00002835 t (metric ton)
					break;
				case MeasurementUnit.LongTons:
					newMeasurement.Value = newMeasurement.Value * 0.000027902; // 1 oz = 0.000027902 tn (long ton)
					break;
				case MeasurementUnit.Grams:
					newMeasurement.Value = newMeasurement.Value * 28.3495; // 1 oz = 28.3495 g
					break;
				case MeasurementUnit.Pounds:
					newMeasurement.Value = newMeasurement.Value * 0.0625; // 1 oz = 0.0625 lb
					break;
				case MeasurementUnit.Milligrams:
					newMeasurement.Value = newMeasurement.Value * 28349.5; // 1 oz = 28349.5 mg
					break;
			}

			return newMeasurement;
		}
	}
}
