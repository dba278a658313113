/*
 * Drives a card through SCardChannel from connect to removal. A reader file holding 176 bytes from
 * Cards.Counting is the only reader listed. A read binary answers 9000 with the page's bytes, and
 * a read past the end answers 6B00 with no data. Once the file is emptied, Transmit gives null and
 * the card counts as absent.
 */
using System.IO;
using System.Linq;
using SpringCardPCSC;
using Xunit;

namespace CardTool.Tests
{
    public class PcscTests
    {
        [Fact]
        public void TheChannelAnswersUntilTheCardIsGone()
        {
            byte[] data = Cards.Counting(176);
            string path = Cards.Put(Cards.Readers(), "Pcsc", Cards.Card(Cards.Atr(3, 3), "04A1B2C3D4E5F6", 4, data));
            Assert.Equal(new[] { "Pcsc" }, SCARD.Readers);
            var channel = new SCardChannel("Pcsc");
            Assert.True(channel.Connect());

            // P2 is the page number. With four-byte pages, page 4 starts at byte 16, as the
            // Skip(16) below expects.
            RAPDU r = channel.Transmit(new CAPDU(0xFF, 0xB0, 0x00, 4, 16));
            Assert.Equal(0x9000, r.SW);
            Assert.Equal(Cards.Hex(data.Skip(16).Take(16).ToArray()), r.data.AsString());
            Assert.Equal("FFB0000410", new CAPDU(0xFF, 0xB0, 0x00, 4, 16).AsString());
            RAPDU status = channel.Transmit(new CAPDU(0xFF, 0xB0, 0x00, 200, 16));
            Assert.Equal("6B00", status.AsString());
            Assert.Empty(status.data.Bytes);

            // Emptying the reader file takes the card out.
            File.WriteAllText(path, "");
            Assert.Null(channel.Transmit(new CAPDU(0xFF, 0xB0, 0x00, 4, 16)));
            Assert.False(channel.CardPresent);
            channel.Disconnect();
        }
    }
}
