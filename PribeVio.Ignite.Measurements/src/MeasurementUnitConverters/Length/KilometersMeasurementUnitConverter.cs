/*
 * Converts a kilometre measurement into another length unit: a matching unit returns early,
 * otherwise a new Measurement takes the target unit and source value, and the switch scales it by
 * the km-to-target factor.
 */
using System;

namespace PribeVio.Ignite.Measurements.MeasurementUnitConverters.Length
{
	public class KilometersMeasurementUnitConverter : MeasurementUnitConverter
	{
		public override Measurement Convert(Measurement measurement, MeasurementUnit targetMeasurementUnit)
		{
			// Equal units need no scaling; the input is returned as passed.
			if (measurement.MeasurementUnit == targetMeasurementUnit) return measurement;

			Measurement newMeasurement = new Measurement(measurement.Value, targetMeasurementUnit);

			// Example: 2.5 km to Meters is 2.5 × 1000 = 2500, and to Feet 2.5 × 3280.84 = 8202.1.
			switch (targetMeasurementUnit)
			{
				case MeasurementUnit.Meters:
					newMeasurement.Value = newMeasurement.Value * 1000; // 1 km = 1000 m
					break;
				case MeasurementUnit.Centimeters:
					newMeasurement.Value = newMeasurement.Value * 100000; // 1 km = 100,000 cm
					break;
				case MeasurementUnit.Yards:
					newMeasurement.Value = newMeasurement.Value * 1093.61; // 1 km = 1093.61 yd
					break;
				case MeasurementUnit.Inches:
					newMeasurement.Value = newMeasurement.Value * 39370.1; // 1 km = 39370.1 in
					break;
				case MeasurementUnit.Feet:
					newMeasurement.Value = newMeasurement.Value * 3280.84; // 1 km = 3280.84 ft
					break;
				case MeasurementUnit.Millimeters:
					newMeasurement.Value = newMeasurement.Value * 1000000; // 1 km = 1,000,000 mm
					break;
			}

			return newMeasurement;
		}
	}
}
