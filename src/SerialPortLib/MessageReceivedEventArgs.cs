namespace SerialPortLib
{
    /// <summary>
    /// Dataset for Event DataReceived triggered by SerialPortInput.
    /// </summary>
    public class MessageReceivedEventArgs
    {
        /// <summary>
        /// Binary message. Do not modify this array! Create copy instead!
        /// </summary>
        public readonly byte[] Data;

        /// <summary>
        /// Stores the array passed in as is. No copy is made here.
        /// </summary>
        public MessageReceivedEventArgs(byte[] data)
        {
            Data = data;
        }
    }
}
