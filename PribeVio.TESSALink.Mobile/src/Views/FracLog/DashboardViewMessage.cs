namespace PribeVio.TESSALink.Mobile.Views.FracLog
{
    /// <summary>
    /// Opens the frac-log dashboard with the customer logo shown in its header.
    /// </summary>
    public class DashboardViewMessage
    {
        public DashboardViewMessage(byte[] customerLogo)
        {
            CustomerLogo = customerLogo;
        }

        public byte[] CustomerLogo { get; set; }
    }
}
