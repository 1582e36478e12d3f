/*
 * Checks and decodes fixed-layout heat meter frames into JSON text. CheckData sorts a buffer into
 * a search reply, a valid data frame or an error, while GetJSON reads fields at fixed byte
 * offsets, using GetDateTime for the timestamp. GetInstance hands out one shared, lazily created
 * object.
 */
using System;

namespace SmartMeter_Amr_Demo
{
    /// <summary>
    /// 解析热量表数据
    /// </summary>
    public class ParseHeatData : ParseData,IParseData
    {
        private static ParseHeatData parseHeatDataInstance = null;

        /// <summary>
        /// Creates the object on the first call and returns that same object on every later call.
        /// </summary>
        public new static IParseData GetInstance()
        {
            if (parseHeatDataInstance == null)
            {
                parseHeatDataInstance = new ParseHeatData();
            }
            return parseHeatDataInstance;
        }

        /// <summary>
        /// 检查数据是否完整，是否过长
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns>0校验正确，1校验错误，2寻表回复</returns>
        public new int CheckData(byte[] bytes)
        {
            // The length test keeps index 3 in range; this four-byte pattern is returned as 2
            // without any checksum test.
            if (bytes.Length > 3 && bytes[0] == 0x68 && bytes[1] == 0x99 && bytes[2] == 0x99 && bytes[3] == 0x68)
            {
                //寻表回复报文
                return 2;
            }
            // A data frame needs at least 61 bytes so that index 60 exists. Any buffer that
            // matches neither pattern, or fails the sum, falls through to 1.
            if (bytes.Length > 60 && bytes[0] == 0xFE && bytes[1]== 0xFE && bytes[2] == 0x68 && bytes[60] == 0x16)
            {
                int sumCheck = 0;
                // Sums bytes 2 to 58; only the low eight bits are compared with byte 59. For
                // example, a sum of 0x1234 must match 0x34.
                for (int i = 2; i < 59; i++)
                {
                    sumCheck += bytes[i];
                }
                if (bytes[59] == (byte)sumCheck)
                {
                    return 0;
                }
            }
            return 1;
        }

        public new string GetJSON(byte[] bytes, string options)
        {
            // string.Format reads braces as placeholders, so the template carries square brackets.
            // The Replace calls then turn every bracket in the result into a brace, including any
            // that come from inserted values.
            return string.Format(JSON,
                GetMeter(bytes),
                GetCategory(bytes),
                0,
                GetDataFromBCD(bytes, 15, 19, 2),
                GetDataFromBCD(bytes, 20, 24, 2),
                GetDataFromBCD(bytes, 25, 29, 2),
                GetDataFromBCD(bytes, 30, 34, 2),
                GetDataFromBCD(bytes, 35, 39, 2),
                GetDataFromBCD(bytes, 40, 43, 2),
                GetDataFromBCD(bytes, 43, 46, 2),
                GetDataFromBCD(bytes, 46, 49, 0),
                GetDateTime(bytes)
            ).Replace("[", "{").Replace("]", "}");
        }

        public long GetDateTime(byte[] bytes)
        {
            long dateTime = 0;
            // Appends the seven BCD bytes at indexes 50 to 56 as two decimal places each, so
            // 0x20 adds 20.
            for (int i = 50; i < 57; i++)
            {
                // Shifts earlier digits two places left, so reading 0x12 and then 0x34 gives 1234.
                dateTime *= 100;
                dateTime += BCDToInt(bytes[i]);
            }
            return dateTime;
        }
    }
}
