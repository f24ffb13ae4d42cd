namespace PribeVio.Ignite.Services.EmailService
{
    /// <summary>
    /// SMTP settings, bound from the configuration section named EmailServerOptions. Nothing is
    /// sent while IsEnabled is false.
    /// </summary>
    public class EmailServerOptions
    {
        public bool EnableSsl { get; set; }

        /// <summary>
        /// Sender address of every message.
        /// </summary>
        public string From { get; set; }

        public bool IsEnabled { get; set; }

        public string Password { get; set; }

        public int Port { get; set; }

        public string Server { get; set; }

        public string UserName { get; set; }
    }
}
