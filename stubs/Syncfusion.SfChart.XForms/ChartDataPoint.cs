// Stands in for Syncfusion.SfChart.XForms.ChartDataPoint of the Syncfusion.Xamarin.SfChart package.
namespace Syncfusion.SfChart.XForms
{
    /// <summary>
    /// One point of a chart series: an x value (a category or a number) and its y value.
    /// </summary>
    public class ChartDataPoint
    {
        public ChartDataPoint(object xValue, double yValue)
        {
            XValue = xValue;
            YValue = yValue;
        }

        public object XValue { get; }

        public double YValue { get; }
    }
}
