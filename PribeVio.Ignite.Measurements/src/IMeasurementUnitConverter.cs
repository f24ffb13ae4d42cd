/*
 * Contract for re-expressing a measurement in a requested target unit.
 */
using System;

namespace PribeVio.Ignite.Measurements
{
    public interface IMeasurementUnitConverter
    {
        Measurement Convert(Measurement measurement, MeasurementUnit targetMeasurementUnit);
    }
}
