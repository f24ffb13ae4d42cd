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
                // Keeps Value as is and only sets the target unit; the following Convert then sees
                // matching units.
                Measurement baseMeasurement = new(measurement.Value, targetMeasurementUnit);
                baseMeasurement = baseMeasurement.Convert(targetMeasurementUnit);
                return baseMeasurement;
            }
        }
    }
}
