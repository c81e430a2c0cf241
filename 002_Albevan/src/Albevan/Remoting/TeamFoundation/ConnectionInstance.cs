namespace Albevan.Remoting.TeamFoundation
{
    /// <summary>
    /// Stored a single server connection
    /// </summary>
    public class ConnectionInstance
    {
        /// <summary>
        /// Static field, so every caller shares one connection; it stays null until something
        /// assigns it.
        /// </summary>
        private static TFServerConnection connection;
        /// <summary>
        /// The single server connection
        /// </summary>
        public static TFServerConnection Connection
        {
            get { return connection; }
            set { connection = value; }
        }
    }
}
