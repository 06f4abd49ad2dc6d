using System.Text;
using Xunit;

namespace MS41_ECU_Portal.Tests
{
    public class ECUOptionsTests
    {
        // A 24 KB bin with CAL ID "12" at 0x0E and known option bytes at 0x04 to 0x08
        private static byte[] MakeBin(byte b4, byte b5, byte b6, byte b7, byte b8)
        {
            byte[] fileBytes = new byte[24576];
            Encoding.ASCII.GetBytes("12").CopyTo(fileBytes, 0x0E);
            fileBytes[0x04] = b4;
            fileBytes[0x05] = b5;
            fileBytes[0x06] = b6;
            fileBytes[0x07] = b7;
            fileBytes[0x08] = b8;
            return fileBytes;
        }

        [Fact]
        public void Load_ReadsEveryOptionLabel()
        {
            // VANOS on, Knock off, O2 bits 3/4 = 0/1, ASC on, AKF off, CRC bit 4 clear, ORVR on, IACV on, Muff off, Evap 1/0/0, EWS bit 7 set
            byte[] fileBytes = MakeBin(0x20, 0x00, 0x10, 0x81, 0x14 | 0x80);

            Assert.Equal("Enabled", new ECUOptions(ref fileBytes, "VANOS", 0x04, 5).State);
            Assert.Equal("Disabled", new ECUOptions(ref fileBytes, "Knock", 0x05, 7).State);
            Assert.Equal("2 Channel", new ECUOptions(ref fileBytes, "O2Chan", 0x06, 3, 4).State);
            Assert.Equal("Enabled", new ECUOptions(ref fileBytes, "ASC", 0x07, 0).State);
            Assert.Equal("Disabled", new ECUOptions(ref fileBytes, "AKF", 0x07, 3).State);
            Assert.Equal("Enabled", new ECUOptions(ref fileBytes, "CRC24KB", 0x07, 4).State);
            Assert.Equal("Enabled", new ECUOptions(ref fileBytes, "ORVR", 0x07, 7).State);
            Assert.Equal("Enabled", new ECUOptions(ref fileBytes, "IACV", 0x08, 2).State);
            Assert.Equal("Disabled", new ECUOptions(ref fileBytes, "Muff", 0x08, 3).State);
            Assert.Equal("Enabled", new ECUOptions(ref fileBytes, "Evap", 0x08, 4, 5, 6).State);
            Assert.Equal("Disabled", new ECUOptions(ref fileBytes, "EWS", 0x08, 7).State);
        }

        [Fact]
        public void Toggle_FlipsOnlyItsBit_AndBack()
        {
            byte[] fileBytes = MakeBin(0xFF, 0x5A, 0xA5, 0x3C, 0xC3);
            byte[] original = (byte[])fileBytes.Clone();
            ECUOptions vanos = new ECUOptions(ref fileBytes, "VANOS", 0x04, 5);

            Assert.Equal("Disabled", vanos.Toggle(ref fileBytes));
            Assert.Equal(0xDF, fileBytes[0x04]);

            Assert.Equal("Enabled", vanos.Toggle(ref fileBytes));
            Assert.Equal(original, fileBytes);
        }

        [Fact]
        public void Toggle_WritesMultiBitAndInvertedPatterns()
        {
            byte[] fileBytes = MakeBin(0x00, 0x00, 0x10, 0x10, 0x10 | 0x80);

            // O2Chan from 2 to 1 channel: bit 3 = 1, bit 4 = 0
            ECUOptions o2Chan = new ECUOptions(ref fileBytes, "O2Chan", 0x06, 3, 4);
            Assert.Equal("1 Channel", o2Chan.Toggle(ref fileBytes));
            Assert.Equal(0x08, fileBytes[0x06]);

            // Evap disabled clears bits 4 to 6; enabled again writes 1, 0, 0
            fileBytes[0x08] |= 0x60;
            ECUOptions evap = new ECUOptions(ref fileBytes, "Evap", 0x08, 4, 5, 6);
            Assert.Equal("Disabled", evap.Toggle(ref fileBytes));
            Assert.Equal(0x80, fileBytes[0x08]);
            Assert.Equal("Enabled", evap.Toggle(ref fileBytes));
            Assert.Equal(0x90, fileBytes[0x08]);

            // A set bit reads as Disabled for CRC24KB and EWS, and toggling clears it
            ECUOptions crc = new ECUOptions(ref fileBytes, "CRC24KB", 0x07, 4);
            ECUOptions ews = new ECUOptions(ref fileBytes, "EWS", 0x08, 7);
            Assert.Equal("Disabled", crc.State);
            Assert.Equal("Disabled", ews.State);
            Assert.Equal("Enabled", ews.Toggle(ref fileBytes));
            Assert.Equal(0x10, fileBytes[0x08]);
        }
    }
}
