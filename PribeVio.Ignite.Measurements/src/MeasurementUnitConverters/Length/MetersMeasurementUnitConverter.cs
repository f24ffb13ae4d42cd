/*
 * Converts a metre measurement into another length unit, returning early on a matching unit and
 * otherwise scaling a fresh target-unit Measurement by the metre-to-target factor picked in the
 * switch.
 */
using System;

namespace PribeVio.Ignite.Measurements.MeasurementUnitConverters.Length
{
	public class MetersMeasurementUnitConverter : MeasurementUnitConverter
	{
		public override Measurement Convert(Measurement measurement, MeasurementUnit targetMeasurementUnit)
		{
			if (measurement.MeasurementUnit == targetMeasurementUnit) return measurement;

			// The new measurement starts with the source value, so each case only has to multiply
			// it in place.
			Measurement newMeasurement = new Measurement(measurement.Value, targetMeasurementUnit);

			// Example: 1.5 m to Centimeters is 150, and to Feet 1.5 × 3.28084 = 4.92126.
			switch (targetMeasurementUnit)
			{
				case MeasurementUnit.Feet:
					newMeasurement.Value = newMeasurement.Value * 3.28084; // 1 m = 3.28084 ft
					break;
				case MeasurementUnit.Centimeters:
					newMeasurement.Value = newMeasurement.Value * 100; // 1 m = 100 cm
					break;
				case MeasurementUnit.Yards:
					newMeasurement.Value = newMeasurement.Value * 1.09361; // 1 m = 1.09361 yd
					break;
				case MeasurementUnit.Inches:
					newMeasurement.Value = newMeasurement.Value * 39.3701; // 1 m = 39.3701 in
					break;
				case MeasurementUnit.Kilometers:
					newMeasurement.Value = newMeasurement.Value * 0.001; // 1 m = 0.001 km
					break;
				case MeasurementUnit.Millimeters:
					newMeasurement.Value = newMeasurement.Value * 1000; // 1 m = 1000 mm
					break;
			}

			return newMeasurement;
		}
	}
}
