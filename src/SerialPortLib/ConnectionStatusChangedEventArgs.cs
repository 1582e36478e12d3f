namespace SerialPortLib
{
    /// <summary>
    /// Event Dataset for Event ConnectionStatusChanged triggered by SerialPortInput
    /// </summary>
    public class ConnectionStatusChangedEventArgs
    {
        /// <summary>
        /// Serialport is connected (true) or dosconnected (false)
        /// </summary>
        public readonly bool Connected;


        /// <summary>
        /// true means connected. The value is fixed at construction.
        /// </summary>
        public ConnectionStatusChangedEventArgs(bool state)
        {
            Connected = state;
        }
    }
}
