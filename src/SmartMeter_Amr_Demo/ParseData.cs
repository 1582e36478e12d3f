/*
 * Decodes meter frames read from the serial port and builds outgoing command frames. In incoming
 * frames, numbers are packed BCD at fixed offsets, stored least significant byte first. GetMeter,
 * GetDataFromBCD and GetCategory read those numbers, while CheckData classifies a frame and may
 * rewrite the caller's array in place to add missing 0xFE lead bytes. Outgoing, hex text becomes
 * bytes; the _188 and _1434 variants then append an 8-bit sum checksum and a 0x16 terminator.
 * ParseWaterData hides GetInstance, CheckData and GetJSON with its own versions.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using SerialPortLib;

namespace SmartMeter_Amr_Demo
{
    /** 所有解析器的父类 */
    public class ParseData : IParseData
    {
        /// <summary>
        /// Square brackets stand in for braces so string.Format does not read them as placeholders;
        /// callers swap them to { and } after formatting. Placeholders 0 to 11 map to meter,
        /// category, result and data1 to data9.
        /// </summary>
        public string JSON = "[\"meter\":\"{0}\", \"category\":\"{1}\", \"result\":\"{2}\", \"data1\":\"{3}\", \"data2\":\"{4}\", \"data3\":\"{5}\", \"data4\":\"{6}\", \"data5\":\"{7}\", \"data6\":\"{8}\", \"data7\":\"{9}\", \"data8\":\"{10}\", \"data9\":\"{11}\"]";

        /// <summary>
        /// Created on the first call to GetInstance and then reused by every later caller.
        /// </summary>
        private static ParseData parseDataInstance;
        public static ParseData GetInstance()
        {
            if (null == parseDataInstance)
            {
                parseDataInstance = new ParseData();
            }
            return parseDataInstance;
        }

        /// <summary>
        /// Reads the meter number from bytes 4 to 7 as packed BCD, lowest pair first, so 78 56 34
        /// 12 gives 12345678. Frames of 11 bytes or fewer yield "0".
        /// </summary>
        public string GetMeter(byte[] bytes)
        {
            int meter = 0;
            int ratio = 1;
            if (bytes.Length <= 11)
            {
                return Convert.ToString(meter);
            }

            for (int i = 4; i < 8; i++)
            {
                int data = bytes[i];
                // A nibble above 9 is not a decimal digit, so the whole number is rejected with
                // null.
                if(data >= 0xA0 || (data & 0x0F) > 9)
                {
                    return null;
                }
                // The hex text of a BCD byte reads as its decimal digits, so 0x12 becomes "12" and
                // then 12; ratio grows by 100 for each byte.
                meter += Convert.ToInt32(Convert.ToString(data, 16)) * ratio;
                ratio *= 100;
            }

            return Convert.ToString(meter);
        }

        /// <summary>
        /// Hex text of the frame up to the first 0x16 byte or its end, with "16" appended as the
        /// terminator.
        /// </summary>
        public string GetUUID(byte[] bytes)
        {
            int i = 0;
            StringBuilder builder = new StringBuilder();
            while (i < bytes.Length && bytes[i] != 0x16)
            {
                string hex = Convert.ToString(bytes[i], 16);
                if (hex.Length < 2)
                {
                    // Pads single-digit hex such as 0x5 to "05" so every byte takes two
                    // characters.
                    builder.Append(0);
                }
                builder.Append(hex.ToUpper());
                i++;
            }
            builder.Append("16");
            return builder.ToString();
        }

        /// <summary>
        /// Returns 2 for a 68 99 99 68 header, 3 for a 16 to 20 byte frame with the 1F 90 00 marker
        /// or a 0x16 at offset 16, the byte after FE FE 68 for other frames, and 1 otherwise. It
        /// may modify the caller's array.
        /// </summary>
        public int CheckData(byte[] bytes)
        {
            if (bytes.Length > 3 && bytes[0] == 0x68 && bytes[1] == 0x99 && bytes[2] == 0x99 && bytes[3] == 0x68)
            {
                return 2;
            }
            else if(bytes.Length > 15 && bytes.Length < 21)
            {
                int a = 0;
                // a moves every offset by one when a single 0xFE lead byte is already present.
                if (bytes[1] == 0xFE)
                {
                    a = 1;
                }
                if ((bytes[12 + a] == 0x1F &&
                    bytes[13 + a] == 0x90 &&
                    bytes[14 + a] == 0x00) ||
                    (bytes.Length > 16 + a && bytes[16 + a] == 0x16))
                {
                    if (bytes[1] != 0xFE)
                    {
                        // Shifts the frame right by one, dropping its last byte, so it starts with
                        // 0xFE like frames that already had one.
                        for (int i = bytes.Length - 1; i >= 1; i--)
                        {
                            bytes[i] = bytes[i - 1]; 
                        }
                        bytes[0] = 0xFE;
                    }
                    return 3;
                }
            }
            else if (bytes.Length > 3)
            {
                if (bytes[0] == 0x68)
                {
                    // A frame starting at 0x68 is shifted right by two, losing its last two bytes,
                    // and gets FE FE in front so the check below accepts it.
                    for (int i = bytes.Length - 1; i >= 2; i--)
                    {
                        bytes[i] = bytes[i - 2];
                    }
                    bytes[0] = bytes[1] = 0xFE;
                }
                if (bytes[0] == 0xFE && bytes[1] == 0xFE && bytes[2] == 0x68)
                {
                    // Returns the raw byte after 0x68, not BCD-decoded as GetCategory does.
                    return bytes[3];
                }
            }
            return 1;
        }

        public string GetJSON(byte[] bytes, string options)
        {
            // The base version returns null; ParseWaterData hides it with one that fills JSON.
            return null;
        }

        /** 压缩 BCD 转 BIN */
        public double GetDataFromBCD(byte[] bytes, int start, int end, int pow)
        {
            try
            {
                double value = 0;
                // Walks from end down to start+1, so the start byte itself is excluded and end is
                // the most significant byte. Example: bytes 16 to 19 = 45 23 01 00 with pow 2 give
                // 12345 / 100 = 123.45.
                for (int j = end; j > start; j--)
                {
                    value *= 100;
                    value += BCDToInt(bytes[j]);
                }
                return value / Math.Pow(10, pow);
            }
            catch (Exception){
            }
            // An out-of-range index lands here and yields 0 instead of an exception.
            return 0;
        }

        protected double GetDataFromHex(byte[] bytes, int start, int end, int pow)
        {
            try
            {
                    double value = 0;
                    for (int j = end; j > start; j--)
                    {
                        value *= 100;
                        // Adds each raw byte value without BCD decoding, while still scaling by
                        // 100 per byte.
                        value += bytes[j];
                    }
                    return value / Math.Pow(10, pow);
                
            }
            catch (Exception)
            {
            }
            return 0;
        }

        public int GetCategory(byte[] bytes)
        {
            // Returns 0 unless the frame starts with FE FE 68; a matching frame needs at least
            // four bytes.
            if (bytes[0] == 0xFE && bytes[1] == 0xFE && bytes[2] == 0x68)
            {
                return BCDToInt(bytes[3]);
            }
            return 0;
        }


        /** BCD 转 二进制 */
        public static int BCDToInt(byte value)
        {
            // Example: 0x47 gives 4 * 10 + 7 = 47.
            return ((value & 0xF0) >> 4) * 10 + (value & 0x0F);
        }

        /// <summary>
        /// Writes the lowest two digits first to match the byte order in frames, so 12345678
        /// becomes "78563412". Digits beyond the eighth are dropped.
        /// </summary>
        public static string FormatMeter(int number)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < 4; i++)
            {
                builder.Append(string.Format("{0:d2}", number % 100));
                number /= 100;
            }
            return builder.ToString();
        }

        public static string BytesToHexStr(byte[] src)
        {
            StringBuilder stringBuilder = new StringBuilder("");
            // Returns null, not an empty string, for null or empty input.
            if (src == null || src.Length <= 0)
            {
                return null;
            }
            for (int i = 0; i < src.Length; i++)
            {
                String hv = Convert.ToString(src[i], 16);
                if (hv.Length < 2)
                {
                    stringBuilder.Append(0);
                }
                stringBuilder.Append(hv.ToUpper());
            }
            return stringBuilder.ToString();
        }

        /**
         * Convert hex string to byte[]
         * 
         * @param hexStr
         *            the hex string
         * @return byte[]
         */
        public static byte[] HexStrToBytesWithMod_188(string hexStr)
        {
            if (hexStr == null || hexStr.Equals(""))
            {
                return null;
            }
            hexStr = hexStr.ToUpper();
            // An odd trailing character is ignored.
            int length = hexStr.Length / 2;
            char[] hexChars = hexStr.ToArray();
            // The two extra bytes hold the checksum and the 0x16 terminator.
            byte[] d = new byte[length + 2];
            int mod = 0;
            for (int i = 0; i < length; i++)
            {
                int pos = i * 2;
                d[i] = (byte)(charToByte(hexChars[pos]) << 4 | charToByte(hexChars[pos + 1]));
                // The first byte is left out of the sum. Example: "FE6801" gives FE 68 01 69 16.
                if (i != 0)
                {
                    mod += d[i];
                }
            }
            // Only the low 8 bits of the sum are kept.
            d[length] = (byte)(mod);
            d[length + 1] = 0x16;
            return d;
        }

        public static byte[] HexStrToBytesWithMod_1434(string hexStr)
        {
            if (hexStr == null || hexStr.Equals(""))
            {
                return null;
            }
            hexStr = hexStr.ToUpper();
            int length = hexStr.Length / 2;
            char[] hexChars = hexStr.ToArray();
            byte[] d = new byte[length + 2];
            int mod = 0;
            for (int i = 0; i < length; i++)
            {
                int pos = i * 2;
                d[i] = (byte)(charToByte(hexChars[pos]) << 4 | charToByte(hexChars[pos + 1]));
                // Only bytes from index 5 onward enter the checksum.
                if (i >= 5)
                {
                    mod += d[i];
                }
            }
            d[length] = (byte)(mod);
            d[length + 1] = 0x16;
            return d;
        }

        public static byte[] HexStrToBytes(string hexStr)
        {
            if (hexStr == null || hexStr.Equals(""))
            {
                return null;
            }
            hexStr = hexStr.ToUpper();
            int length = hexStr.Length / 2;
            char[] hexChars = hexStr.ToArray();
            byte[] d = new byte[length];
            for (int i = 0; i < length; i++)
            {
                int pos = i * 2;
                d[i] = (byte)(charToByte(hexChars[pos]) << 4 | charToByte(hexChars[pos + 1]));
            }
            return d;
        }

        private static byte charToByte(char c)
        {
            // Finds only upper-case letters, which is why callers upper-case the text first.
            return (byte)"0123456789ABCDEF".IndexOf(c);
        }

    }
}
