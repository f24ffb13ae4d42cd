/*
 * Handles counted quantities by returning the given measurement untouched, whatever target unit is
 * requested, so no scaling happens.
 */
using System;

namespace PribeVio.Ignite.Measurements.MeasurementUnitConverters.Count
{
    public class CountMeasurementUnitConverter : MeasurementUnitConverter
    {
        public override Measurement Convert(Measurement measurement, MeasurementUnit targetMeasurementUnit)
        {
            return measurement;
        }
    }
}
