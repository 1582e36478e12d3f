using System;
using System.IO.Ports;
using SerialPortLib;

namespace SmartMeter_Amr_Demo
{
    /// <summary>
    /// The start: opens the serial port, sends each typed command and prints each frame received.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// SmartMeter_Amr_Demo.exe PORT [BAUD]; each line read is a command's hex without its
        /// checksum.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: SmartMeter_Amr_Demo.exe PORT [BAUD]");
                return 1;
            }
            SerialPortInput serialPort = new SerialPortInput();
            // The meters' line settings: 2400 baud unless BAUD is given, even parity.
            serialPort.SetPort(args[0], args.Length > 1 ? int.Parse(args[1]) : 2400, Parity.Even);
            serialPort.ConnectionStatusChanged += SerialPort_ConnectionStatusChanged;
            serialPort.MessageReceived += SerialPort_MessageReceived;
            try
            {
                serialPort.Connect();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
            string line;
            while (serialPort.IsConnected && (line = Console.ReadLine()) != null)
            {
                byte[] command = ParseData.HexStrToBytesWithMod_188(line);
                if (command != null)
                {
                    serialPort.SendMessage(command);
                }
            }
            serialPort.Disconnect();
            return 0;
        }

        private static void SerialPort_ConnectionStatusChanged(object sender, ConnectionStatusChangedEventArgs args)
        {
            Console.WriteLine(args.Connected ? "Connected" : "Disconnected");
        }

        private static void SerialPort_MessageReceived(object sender, MessageReceivedEventArgs args)
        {
            Console.WriteLine(ParseData.BytesToHexStr(args.Data));
            // CheckData may rewrite the frame in place, so it works on a copy.
            byte[] bytes = (byte[])args.Data.Clone();
            int result = ParseData.GetInstance().CheckData(bytes);
            IParseData parser = null;
            if (result >= 0x10 && result <= 0x19)
            {
                parser = ParseWaterData.GetInstance();
            }
            else if (result >= 0x20 && result <= 0x29)
            {
                parser = ParseHeatData.GetInstance();
            }
            if (parser != null)
            {
                result = parser.CheckData(bytes);
                if (result == 0)
                {
                    Console.WriteLine(parser.GetJSON(bytes, null));
                    return;
                }
            }
            Console.WriteLine(result);
        }
    }
}
