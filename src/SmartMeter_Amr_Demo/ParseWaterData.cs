/*
 * Validates 37-byte water-meter frames by their 8-bit sum and turns them into a JSON object
 * holding the meter number, category, two BCD readings and a 14-digit timestamp. Its methods hide
 * the base ones with new, so calls through a ParseData-typed reference reach the base versions
 * instead.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using SerialPortLib;

namespace SmartMeter_Amr_Demo
{
    public class ParseWaterData : ParseData, IParseData
    {
        private static ParseWaterData parseWaterDataInstance;
        public new static IParseData GetInstance()
        {
            if (parseWaterDataInstance == null)
            {
                parseWaterDataInstance = new ParseWaterData();
            }
            return parseWaterDataInstance;
        }

        public new int CheckData(byte[] bytes)
        {
            if (bytes.Length > 3 && bytes[0] == 0x68 && bytes[1] == 0x99 && bytes[2] == 0x99 && bytes[3] == 0x68)
            {
                return 2;
            }
            else if (bytes.Length > 36 && bytes[0] == 0xFE && bytes[1] == 0xFE && bytes[2] == 0x68 && bytes[36] == 0x16)
            {
                // Returns 0 only when the frame starts with FE FE 68, byte 36 is 0x16, and byte 35
                // equals the low byte of the sum of bytes 2 to 34.
                int sum = 0;
                for (int i = 2; i < 35; i++)
                {
                    sum += bytes[i];
                }
                if (bytes[35] == (byte) sum)
                {
                    return 0;
                }
                
            }
            return 1;
        }

        public new string GetJSON(byte[] bytes, string options)
        {
            // data1 and data2 are bytes 16 to 19 and 21 to 24 divided by 100, and data9 is the
            // timestamp; the bracket swap turns the template into a JSON object.
            return string.Format(JSON,
                GetMeter(bytes),
                GetCategory(bytes),
                0,
                GetDataFromBCD(bytes, 15, 19, 2),
                GetDataFromBCD(bytes, 20, 24, 2),
                0,
                0,
                0,
                0,
                0,
                0,
                GetDateTime(bytes)
                ).Replace("[", "{").Replace("]", "}");
        }

        /// <summary>
        /// Joins bytes 26 to 32 as BCD, first byte most significant, into 14 digits, so 12 34 56 78
        /// 90 12 34 gives 12345678901234.
        /// </summary>
        public long GetDateTime(byte[] bytes)
        {
            long dateTime = 0;
            for (int i = 26; i < 33; i++)
            {
                dateTime *= 100;
                dateTime += BCDToInt(bytes[i]);
            }
            return dateTime;
        }
    }
}
