/*
 * Checks the parsers against fixed meter frames: the shared ParseData recognizer that sorts a
 * frame into a result code, the heat and water parsers that check it and turn it into JSON, and
 * the static hex, checksum and BCD helpers. StartTests also writes HeatFrame and WaterFrame onto a
 * serial link, so changing them changes that test's expected output.
 */
using System.ComponentModel;
using SmartMeter_Amr_Demo;
using Xunit;

namespace SmartMeter_Amr_Demo.Tests
{
    public class ParserTests
    {
        internal const string HeatFrame = "FEFE682078563412000000812E1F90003412000005785600000500100000175002000035004523012C0075005045003412002026121323072600006616";
        internal const string WaterFrame = "FEFE68102143658700000081161F9000503412002C000012002C202612132307260000C916";
        /// <summary>
        /// Both the shared recognizer and the heat and water parsers answer this short reply with
        /// 2.
        /// </summary>
        private static readonly byte[] SearchReply = ParseData.HexStrToBytes("68999968");

        /// <summary>
        /// Each parser must accept its own frame with 0 and give exactly json. It must give 2 for
        /// the search reply and 1 for three inputs: the frame cut to its first 30 bytes (60 hex
        /// characters), a two-byte fragment, and the frame with the byte at checksumIndex raised by
        /// one.
        /// </summary>
        private static void AssertReading(IParseData parser, string frame, int checksumIndex, string json)
        {
            byte[] bytes = ParseData.HexStrToBytes(frame);
            Assert.Equal(0, parser.CheckData(bytes));
            Assert.Equal(json, parser.GetJSON(bytes, null));
            Assert.Equal(2, parser.CheckData(SearchReply));
            Assert.Equal(1, parser.CheckData(ParseData.HexStrToBytes(frame.Substring(0, 60))));
            Assert.Equal(1, parser.CheckData(ParseData.HexStrToBytes("6899")));
            bytes[checksumIndex]++;
            Assert.Equal(1, parser.CheckData(bytes));
        }

        [Fact]
        public void HeatMeterReading()
        {
            AssertReading(ParseHeatData.GetInstance(), HeatFrame, 59,
                "{\"meter\":\"12345678\", \"category\":\"20\", \"result\":\"0\", \"data1\":\"12.34\", \"data2\":\"56.78\", \"data3\":\"10\", \"data4\":\"2.5\", \"data5\":\"12345\", \"data6\":\"75\", \"data7\":\"45.5\", \"data8\":\"1234\", \"data9\":\"20261213230726\"}");
        }

        [Fact]
        public void WaterMeterReading()
        {
            AssertReading(ParseWaterData.GetInstance(), WaterFrame, 35,
                "{\"meter\":\"87654321\", \"category\":\"10\", \"result\":\"0\", \"data1\":\"1234.5\", \"data2\":\"1200\", \"data3\":\"0\", \"data4\":\"0\", \"data5\":\"0\", \"data6\":\"0\", \"data7\":\"0\", \"data8\":\"0\", \"data9\":\"20261213230726\"}");
        }

        [Fact]
        public void FrameRecognition()
        {
            ParseData parser = ParseData.GetInstance();
            Assert.Equal(2, parser.CheckData(SearchReply));
            byte[] shortFrame = ParseData.HexStrToBytes("FE68201234567800000001039012AB0016");
            // A result of 3 also means CheckData rewrote the array in place, as the next assert
            // shows, which is why Program clones each received frame.
            Assert.Equal(3, parser.CheckData(shortFrame));
            Assert.Equal("FEFE68201234567800000001039012AB00", ParseData.BytesToHexStr(shortFrame));
            // 0x20 and 0x10 fall in the ranges Program uses to pick the heat parser (0x20 to 0x29)
            // or the water parser (0x10 to 0x19).
            Assert.Equal(0x20, parser.CheckData(ParseData.HexStrToBytes(HeatFrame)));
            Assert.Equal(0x10, parser.CheckData(ParseData.HexStrToBytes(WaterFrame.Substring(4))));
            Assert.Equal(1, parser.CheckData(ParseData.HexStrToBytes("0102030405060708090A0B0C0D0E0F10111213141516")));
            Assert.Equal(1, parser.CheckData(ParseData.HexStrToBytes("FEFE68201234567800000001039012AB")));
            Assert.Equal(1, parser.CheckData(ParseData.HexStrToBytes("6899")));

            byte[] heat = ParseData.HexStrToBytes(HeatFrame);
            // GetMeter gives "0" for a frame this short and null for the next one, while
            // GetCategory returns decimal 20 where CheckData gave 0x20.
            Assert.Equal("12345678", parser.GetMeter(heat));
            Assert.Equal("0", parser.GetMeter(ParseData.HexStrToBytes("FEFE682078563412000016")));
            Assert.Null(parser.GetMeter(ParseData.HexStrToBytes("FEFE682078A6341200000081")));
            Assert.Equal("FEFE68207856341216", parser.GetUUID(ParseData.HexStrToBytes("FEFE682078563412160000")));
            Assert.Equal(20, parser.GetCategory(heat));
            Assert.Equal(0, parser.GetCategory(SearchReply));
        }

        [Fact]
        public void CommandFramesAndHex()
        {
            // The 14-byte command gains two bytes, E7 and 16, making the 16 bytes StartTests reads
            // off the link.
            Assert.Equal("6820785634120000000103901F00E716", ParseData.BytesToHexStr(ParseData.HexStrToBytesWithMod_188("6820785634120000000103901F00")));
            Assert.Equal("010203040506070D16", ParseData.BytesToHexStr(ParseData.HexStrToBytesWithMod_1434("01020304050607")));
            Assert.Null(ParseData.HexStrToBytesWithMod_188(""));
            Assert.Null(ParseData.HexStrToBytesWithMod_1434(""));
            Assert.Equal(new byte[] { 0xAB, 0x01 }, ParseData.HexStrToBytes("ab01"));
            Assert.Null(ParseData.BytesToHexStr(new byte[0]));
            Assert.Equal("78563412", ParseData.FormatMeter(12345678));
        }

        [Fact]
        public void BcdValues()
        {
            ParseData parser = ParseData.GetInstance();
            byte[] bytes = ParseData.HexStrToBytes("0034120000");
            // Four bytes from offset 0 with two decimals give 12.34, while asking for five bytes
            // gives 0.
            Assert.Equal(12.34, parser.GetDataFromBCD(bytes, 0, 4, 2), 6);
            Assert.Equal(0, parser.GetDataFromBCD(bytes, 0, 5, 2));
            Assert.Equal(25, ParseData.BCDToInt(0x25));
        }

        [Fact]
        public void SettingsRowNotifiesOnlyOnChange()
        {
            tDalvivik1434 row = new tDalvivik1434();
            int count = 0;
            string name = null;
            row.PropertyChanged += delegate(object sender, PropertyChangedEventArgs e) { count++; name = e.PropertyName; };
            // Assigning the same value again must not raise PropertyChanged a second time.
            row.Addr = "12345678";
            row.Addr = "12345678";
            Assert.Equal(1, count);
            Assert.Equal("Addr", name);
        }
    }
}
