namespace PribeVio.Ignite.Measurements
{
    public abstract class MeasurementUnitConverter : IMeasurementUnitConverter
    {
        /// <summary>
        /// Returns the input instance unchanged when it is already in the target unit.
        /// </summary>
        public virtual Measurement Convert(Measurement measurement, MeasurementUnit targetMeasurementUnit)
        {
            if(measurement.MeasurementUnit == targetMeasurementUnit)
            {
                return measurement;
            }
            else
            {
                // Copies the measurement in its own unit; the following Convert then scales it
                // through the converter registered for that unit.
                Measurement baseMeasurement = new(measurement.Value, measurement.MeasurementUnit);
                baseMeasurement = baseMeasurement.Convert(targetMeasurementUnit);
                return baseMeasurement;
            }
        }
    }
}
