using System;
using System.IO.Ports;
using System.Threading;

namespace SerialPortLib
{
    /// <summary>
    /// Serial port reader: sends messages and raises ConnectionStatusChanged and MessageReceived.
    /// Mono never raises SerialPort.DataReceived, so a background thread reads while connected.
    /// </summary>
    public class SerialPortInput
    {
        private SerialPort serialPort;
        private Thread readerThread;
        private volatile bool connected;
        private string portName;
        private int baudRate;
        private Parity parity;

        /// <summary>
        /// Raised with true once the port is open, and with false once it is closed or lost.
        /// </summary>
        public event EventHandler<ConnectionStatusChangedEventArgs> ConnectionStatusChanged;

        /// <summary>
        /// Raised on the reader thread with the bytes of each read.
        /// </summary>
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>
        /// true while the port is open.
        /// </summary>
        public bool IsConnected
        {
            get { return connected; }
        }

        /// <summary>
        /// Port settings used by the next Connect; 8 data bits and one stop bit.
        /// </summary>
        public void SetPort(string portName, int baudRate, Parity parity)
        {
            this.portName = portName;
            this.baudRate = baudRate;
            this.parity = parity;
        }

        /// <summary>
        /// Opens the port and starts reading. Throws when the port cannot be opened.
        /// </summary>
        public void Connect()
        {
            serialPort = new SerialPort(portName, baudRate, parity, 8, StopBits.One);
            serialPort.ReadTimeout = 100;
            serialPort.Open();
            connected = true;
            readerThread = new Thread(ReaderTask);
            readerThread.IsBackground = true;
            readerThread.Start();
            OnConnectionStatusChanged(new ConnectionStatusChangedEventArgs(true));
        }

        /// <summary>
        /// Stops reading; the reader thread closes the port.
        /// </summary>
        public void Disconnect()
        {
            connected = false;
            if (readerThread != null)
            {
                readerThread.Join();
            }
        }

        /// <summary>
        /// Writes the message to the port.
        /// </summary>
        public void SendMessage(byte[] message)
        {
            serialPort.Write(message, 0, message.Length);
        }

        private void ReaderTask()
        {
            byte[] buffer = new byte[4096];
            while (connected)
            {
                int count;
                try
                {
                    count = serialPort.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception)
                {
                    count = 0;
                }
                if (count == 0)
                {
                    // A read of nothing, or a failed read: the port is lost.
                    break;
                }
                byte[] message = new byte[count];
                Array.Copy(buffer, message, count);
                OnMessageReceived(new MessageReceivedEventArgs(message));
            }
            connected = false;
            serialPort.Close();
            OnConnectionStatusChanged(new ConnectionStatusChangedEventArgs(false));
        }

        private void OnConnectionStatusChanged(ConnectionStatusChangedEventArgs args)
        {
            if (ConnectionStatusChanged != null)
            {
                ConnectionStatusChanged(this, args);
            }
        }

        private void OnMessageReceived(MessageReceivedEventArgs args)
        {
            if (MessageReceived != null)
            {
                MessageReceived(this, args);
            }
        }
    }
}
