/*
 * Calls the static SPCSC API and the APDUCmd and APDURsp classes against card files that Cards
 * writes into a readers folder, then checks the answers and the files. SPCSC keeps the chosen
 * reader, a key count and a loaded flag in statics, so tests run one at a time under the
 * assembly's setting and the constructor resets that state. A test usually picks a reader through
 * Reader, connects, sends commands, reads the card file back through Cards and disconnects.
 * LastKey opens its own direct connection, and the tests call it only after disconnecting.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ValvoVex;
using Xunit;

namespace CardTool.Tests
{
    /// <summary>
    /// SPCSC, APDUCmd and APDURsp as a caller of the library uses them, on the stand-in's cards.
    /// </summary>
    public class ValvoVexTests
    {
        /// <summary>
        /// Paths of the two files IsoCard puts on its card, written as hex; the file tests pass
        /// them through Cards.Bytes.
        /// </summary>
        private const string Path1 = "3F0091010001";
        private const string Path2 = "3F0091010002";
        private readonly string dir = Cards.Readers();
        /// <summary>
        /// Six-byte key loaded into reader slot 1 before a trailer is rewritten.
        /// </summary>
        private readonly byte[] transport = Cards.Bytes("FFFFFFFFFFFF");

        public ValvoVexTests()
        {
            // The stored keys are the library's static state: each test starts with none.
            typeof(SPCSC).GetField("nbKeys", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
            // The loaded flag is cleared along with the count, so no test starts with it set by an
            // earlier one.
            typeof(SPCSC).GetField("loaded", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        }

        /// <summary>
        /// Writes the card file, refreshes the reader list, selects the reader by name and returns
        /// the file's path, which a test empties or rewrites to take the card out or put it back.
        /// </summary>
        private string Reader(string name, string content)
        {
            string path = Cards.Put(dir, name, content);
            SPCSC.getListReaders();
            SPCSC.SetReader(name);
            return path;
        }

        /// <summary>
        /// Status words as four hex digits: SW1 0x90 and SW2 0x00 give "9000".
        /// </summary>
        private static string Words(APDURsp r)
        {
            return r.SW1.ToString("X2") + r.SW2.ToString("X2");
        }

        /// <summary>
        /// Opens a direct connection, sends a two-byte control command, closes the connection and
        /// returns byte 1 of the reply.
        /// </summary>
        private static byte LastKey()
        {
            APDURsp answer = null;
            SPCSC.directConnect();
            SPCSC.Control(new byte[] { 0x58, 0x33 }, ref answer);
            SPCSC.Disconnect();
            return answer.APDUArray[1];
        }

        /// <summary>
        /// Card text with ATR, UID and KEY lines, then Path1 holding Cards.Counting(128) and Path2
        /// holding Cards.Counting(340) reversed. The key passed decides whether AuthenticateJaycos
        /// succeeds.
        /// </summary>
        private string IsoCard(string key)
        {
            return "ATR " + Cards.Atr(0, 0) + "\nUID 01020304\nKEY " + key + "\nFILE " + Path1 + " " + Cards.Hex(Cards.Counting(128)) +
                   "\nFILE " + Path2 + " " + Cards.Hex(Cards.Counting(340).Reverse().ToArray()) + "\n";
        }

        [Fact]
        public void CommandsAreBuiltFromPartsOrRawTextAndAnswersSplitDataFromStatus()
        {
            // Header CLA INS P1 P2, then Lc = 2 for the two data bytes.
            byte[] select = { 0x00, 0xA4, 0x04, 0x00, 0x02, 0x3F, 0x00 };
            Assert.Equal(select, new APDUCmd(0x00, 0xA4, 0x04, 0x00, new byte[] { 0x3F, 0x00 }).ToByteArray());
            Assert.Equal(select, new APDUCmd(0x00, 0xA4, 0x04, 0x00, "3F 00").ToByteArray());
            // A trailing Le argument, here 0x10, follows the data.
            Assert.Equal(new byte[] { 0x00, 0xA4, 0x04, 0x00, 0x02, 0x3F, 0x00, 0x10 }, new APDUCmd(0x00, 0xA4, 0x04, 0x00, "3F00", 0x10).ToByteArray());
            Assert.Equal(new byte[] { 0x00, 0xA4, 0x04, 0x00, 0x02, 0x3F, 0x00, 0x10 }, new APDUCmd(0x00, 0xA4, 0x04, 0x00, new byte[] { 0x3F, 0x00 }, 0x10).ToByteArray());
            // A single byte after the header is Le, with no Lc or data: five bytes in all.
            Assert.Equal(new byte[] { 0x00, 0xB0, 0x00, 0x04, 0x10 }, new APDUCmd(0x00, 0xB0, 0x00, 0x04, (byte)0x10).ToByteArray());
            // The header alone gives four bytes.
            Assert.Equal(new byte[] { 0x80, 0xE0, 0x3F, 0x00 }, new APDUCmd(0x80, 0xE0, 0x3F, 0x00).ToByteArray());

            // Spaced, 0x-prefixed and packed text all parse to the same seven bytes, and ToString
            // gives back the text as it was given.
            foreach (string raw in new[] { "00 A4 04 00 02 3F 00", "0x00 0xA4 0x04 0x00 0x02 0x3F 0x00", "00A40400023F00" })
            {
                var c = new APDUCmd(raw);
                Assert.Equal(select, c.ToByteArray());
                Assert.Equal(new byte[] { 0x00, 0xA4, 0x04, 0x00, 0x02 }, new[] { c.CLA, c.INS, c.P1, c.P2, c.LC });
                Assert.Equal("3F 00", c.DataInStr);
                Assert.Equal(raw, c.ToString());
            }
            // Lc = 2 takes 3F 00 as data, so the eighth byte, 0x10, is read as Le.
            var withLe = new APDUCmd("00A40400023F0010");
            Assert.Equal(new byte[] { 0x3F, 0x00 }, withLe.DataIn);
            Assert.Equal(0x10, withLe.LE);
            // With five bytes and no data, the fifth is Le rather than Lc.
            Assert.Equal(0x10, new APDUCmd("00 B0 00 00 10").LE);
            Assert.Equal("00 A4 04 00 02 3F 00", new APDUCmd(0x00, 0xA4, 0x04, 0x00, "3F00").APDUStr);

            // The last two bytes are the status words; what comes before them is DataOut.
            var answer = new APDURsp(new byte[] { 0x01, 0x02, 0x90, 0x00 });
            Assert.Equal(new byte[] { 0x01, 0x02 }, answer.DataOut);
            Assert.Equal("01 02", answer.DataOutStr);
            Assert.Equal("01 02 90 00", answer.ToString());
            Assert.Equal("9000", Words(answer));
            var status = new APDURsp(new byte[] { 0x6A, 0x82 });
            // A status-only answer has a null DataOut, not an empty one.
            Assert.Null(status.DataOut);
            Assert.Equal("6A82", Words(status));
            // An empty reply gives null bytes back.
            Assert.Null(new APDURsp(new byte[0]).ToByteArray());
        }

        [Fact]
        public void ReadersAreListedAndConnected()
        {
            // A reader file with no content lists a reader with no card.
            Cards.Put(dir, "VV Empty", "");
            Reader("VV Card", Cards.Card(Cards.Atr(3, 2), "A1B2C3D4", 16, Cards.Classic(256)));
            Assert.Equal(new[] { "VV Card", "VV Empty" }, SPCSC.getListReaders());

            Assert.Equal(SPCSC.SPCSC_SUCCESS, SPCSC.ConnectCard());
            Assert.NotEqual(0, SPCSC.GetHCard());
            // GetAtr gives a result code as decimal text: "0" while connected, and 0x80100003 in
            // decimal once disconnected. GetAtrStr gives the ATR itself.
            Assert.Equal("0", SPCSC.GetAtr());
            Assert.Equal(Cards.Atr(3, 2), SPCSC.GetAtrStr());
            Assert.Contains("INUSE", SPCSC.CheckStatus());
            Assert.Equal(SPCSC.SPCSC_SUCCESS, SPCSC.Reconnect());
            SPCSC.Disconnect();
            Assert.Equal(0x80100003u.ToString(), SPCSC.GetAtr());
            // Reconnect needs a live connection; after Disconnect it fails.
            Assert.Equal(SPCSC.SPCSC_ERR, SPCSC.Reconnect());

            SPCSC.SetReader("VV Empty");
            // With no card there is no handle and ConnectCard fails, yet directConnect reaches the
            // reader itself and returns 0.
            Assert.Equal(0, SPCSC.GetHCard());
            Assert.Equal(SPCSC.SPCSC_ERR, SPCSC.ConnectCard());
            Assert.Equal(0u, SPCSC.directConnect());
            SPCSC.Disconnect(SPCSC.SCARD_LEAVE_CARD);

            SPCSC.SetReader("VV Unknown");
            // A name not in the folder gives 0x80100009 from directConnect.
            Assert.Equal(0x80100009u, SPCSC.directConnect());

            // Removing the folder leaves no readers.
            Directory.Delete(dir, true);
            Assert.Empty(SPCSC.getListReaders());
        }

        [Fact]
        public void StatusFollowsTheCardGoingInAndOut()
        {
            string atr = Cards.Atr(3, 1);
            string card = Cards.Card(atr, "A1B2C3D4", 16, Cards.Classic(64));
            string path = Reader("VV Status", card);
            Assert.StartsWith("SCARD_STATE_PRESENT", SPCSC.CheckStatus());
            Assert.Equal(atr, SPCSC.GetAtrStr());
            Assert.Equal(Cards.Bytes(atr), SPCSC.CurrentATR());

            File.WriteAllText(path, "");
            // CheckStatus_Init reads the state as it is now. The threads below change the file 300
            // ms later, and CheckStatus_Up returns the state after that change.
            Assert.StartsWith("SCARD_STATE_EMPTY", SPCSC.CheckStatus_Init());
            // With the card gone, CurrentATR is empty rather than null.
            Assert.Empty(SPCSC.CurrentATR());
            var insert = new Thread(() => { Thread.Sleep(300); File.WriteAllText(path, card); });
            insert.Start();
            Assert.StartsWith("SCARD_STATE_PRESENT", SPCSC.CheckStatus_Up());
            Assert.Equal(Cards.Bytes(atr), SPCSC.CurrentATR());
            var remove = new Thread(() => { Thread.Sleep(300); File.WriteAllText(path, ""); });
            remove.Start();
            Assert.StartsWith("SCARD_STATE_EMPTY", SPCSC.CheckStatus_Up());

            // StateToStr names a raw state word; 0 gives the unknown text, with its trailing
            // space.
            Assert.StartsWith("SCARD_STATE_INUSE", SPCSC.StateToStr(0x0122));
            Assert.StartsWith("SCARD_STATE_MUTE", SPCSC.StateToStr(0x0220));
            Assert.StartsWith("SCARD_STATE_CHANGED", SPCSC.StateToStr(0x02));
            Assert.Equal("Unknown state code ", SPCSC.StateToStr(0));
        }

        [Fact]
        public void CardInformationComesFromTheCard()
        {
            // The two Atr arguments come back from GetCardType as 0B, then 00 14.
            string atr = Cards.Atr(0x0B, 0x0014);
            string path = Reader("VV Info", Cards.Card(atr, "E004010012345678", 4, Cards.Counting(112)));
            SPCSC.ConnectCard();

            Assert.Equal(Cards.Bytes("E004010012345678"), SPCSC.GetCardUid());
            Assert.Equal(Cards.Bytes(atr), SPCSC.GetCardId());
            Assert.Equal(new byte[] { 0x0B, 0x00, 0x14 }, SPCSC.GetCardType());
            // The subtype is the first three UID bytes, spaced.
            Assert.Equal("E0 04 01", SPCSC.GetCardSubType());

            // With the card gone, there is nothing to give.
            File.WriteAllText(path, "");
            // Once the card file is emptied, GetCardId and GetCardUid give null.
            Assert.Null(SPCSC.GetCardId());
            Assert.Null(SPCSC.GetCardUid());
            SPCSC.Disconnect();
        }

        [Fact]
        public void KeysAreStoredUpToEightAndLoadedIntoTheReader()
        {
            byte[] key = Cards.Bytes("A0A1A2A3A4A5");
            Reader("VV Keys", Cards.Card(Cards.Atr(3, 1), "A1B2C3D4", 16, Cards.Classic(64, "A0A1A2A3A4A5", "B0B1B2B3B4B5")));
            // A key must be six bytes; five are refused.
            Assert.Equal(SPCSC.SPCSC_ERR, SPCSC.SetKey(new byte[5], 0));
            // Slots 0 to 6 get one key and slot 7 gets the first key the card was built with. Slot
            // 8 is refused, so there are eight slots at most.
            for (byte slot = 0; slot < 7; slot++)
                Assert.Equal(SPCSC.SPCSC_SUCCESS, SPCSC.SetKey(Cards.Bytes("C0C1C2C3C4C5"), slot));
            Assert.Equal(SPCSC.SPCSC_SUCCESS, SPCSC.SetKey(key, 0x07));
            Assert.Equal(SPCSC.SPCSC_ERR, SPCSC.SetKey(key, 0x08));

            SPCSC.ConnectCard();
            // LoadKeys puts the stored keys into the reader, and sector 1 then reads with them.
            Assert.Equal("9000", Words(SPCSC.LoadKeys()));
            Assert.Equal("9000", Words(SPCSC.ClassicReadMif(1)));
            SPCSC.Disconnect();
            Assert.Equal(0x87, LastKey());

            SPCSC.ConnectCard();
            Assert.Equal("9000", Words(SPCSC.LoadKey(Cards.Bytes("B0B1B2B3B4B5"), 0x02)));
            // LoadKey with a five-byte key answers 6700.
            Assert.Equal("6700", Words(SPCSC.LoadKey(new byte[5], 0x03)));
            SPCSC.Disconnect();
        }

        [Fact]
        public void SectorsAreReadAndWrittenWithStoredAndReaderKeys()
        {
            byte[] data = Cards.Classic(64, "A0A1A2A3A4A5", "B0B1B2B3B4B5");
            string card = Reader("VV Sectors", Cards.Card(Cards.Atr(3, 1), "A1B2C3D4", 16, data));
            // Stored in slot 1, the slot that ReadMif and WriteMif name below.
            SPCSC.SetKey(Cards.Bytes("A0A1A2A3A4A5"), 0x01);
            SPCSC.ConnectCard();

            // Sector 1 starts at block 4, byte 4 × 16 = 64, and its three data blocks make 48
            // bytes; the trailer after them is not returned.
            APDURsp read = SPCSC.ReadMif(1, 0x01);
            Assert.Equal(data.Skip(64).Take(48), read.DataOut);
            byte[] written = Cards.Counting(48);
            Assert.Equal("9000", Words(SPCSC.WriteMif(1, written, 0x01)));
            Assert.Equal(written, Cards.Data(card).Skip(64).Take(48));
            // Slot 5 holds no key in this test, so the read is refused with 6982.
            Assert.Equal("6982", Words(SPCSC.ReadMif(2, 0x05)));

            Assert.Equal(data.Skip(128).Take(48), SPCSC.ClassicReadMif(2).DataOut);
            Assert.Equal("9000", Words(SPCSC.ClassicWriteMif(3, Cards.Counting(48))));
            // Block 13 is the second block of sector 3 (blocks 12 to 15), so bytes 16 to 31 of the
            // sector's 48 data bytes turn to 0x5A, as the expected array built below shows.
            Assert.Equal("9000", Words(SPCSC.ClassicWriteMifBlock(13, Enumerable.Repeat((byte)0x5A, 16).ToArray())));
            byte[] blocks = Cards.Counting(48);
            Array.Copy(Enumerable.Repeat((byte)0x5A, 16).ToArray(), 0, blocks, 16, 16);
            Assert.Equal(blocks, Cards.Data(card).Skip(192).Take(48));
            SPCSC.Disconnect();
            Assert.Equal(0x81, LastKey());
        }

        [Fact]
        public void NewKeysInTheTrailerOpenTheSectorWithTheNewKeyOnly()
        {
            byte[] newA = Cards.Bytes("D0D1D2D3D4D5"), newB = Cards.Bytes("E0E1E2E3E4E5");
            string card = Reader("VV Trailer", Cards.Card(Cards.Atr(3, 2), "A1B2C3D4", 16, Cards.Classic(256)));
            SPCSC.ConnectCard();
            // The transport key in slot 1 opens sector 1 so its trailer can be rewritten.
            SPCSC.LoadKey(transport, 0x01);

            Assert.Equal("9000", Words(SPCSC.UpdateAccessBlock(1, 0x01, newA, newB, 0, 0, 0, 1)));
            // Sector 1's trailer is block 7, bytes 112 to 127: new key A, four access bytes, then
            // new key B.
            Assert.Equal(Cards.Bytes("D0D1D2D3D4D5FF078000E0E1E2E3E4E5"), Cards.Data(card).Skip(7 * 16).Take(16));
            // The key in slot 1 no longer opens the sector.
            Assert.Equal("6982", Words(SPCSC.ReadMif(1, 0x01)));

            // On a 256-block card, sectors 0 to 31 take 4 blocks each and later sectors take 16.
            // Sector 33 therefore starts at block 128 + 16 = 144, and its trailer is block 159.
            // Data block 144 stays untouched.
            Assert.Equal("9000", Words(SPCSC.ClassicUpdateAccessBlock(33, newA, newB, 0, 0, 0, 1)));
            Assert.Equal(Cards.Bytes("D0D1D2D3D4D5FF078000E0E1E2E3E4E5"), Cards.Data(card).Skip(159 * 16).Take(16));
            Assert.Equal(Cards.Classic(256).Skip(144 * 16).Take(16), Cards.Data(card).Skip(144 * 16).Take(16));
            Assert.Equal("6982", Words(SPCSC.ClassicReadMif(33)));

            // With the new key A in slot 2, both sectors read again; sector 33 gives its 15 data
            // blocks, 240 bytes.
            SPCSC.LoadKey(newA, 0x02);
            Assert.Equal("9000", Words(SPCSC.ReadMif(1, 0x02)));
            Assert.Equal(Cards.Classic(256).Skip(144 * 16).Take(240), SPCSC.ClassicReadMif(33).DataOut);
            SPCSC.Disconnect();
        }

        [Fact]
        public void IsoFilesAreReadWrittenAndErasedAfterAuthentication()
        {
            string card = Reader("VV Iso", IsoCard("0102030405060708090A0B0C0D0E0F10"));
            SPCSC.ConnectCard();
            // Authentication comes first, before the file commands below.
            Assert.Equal(SPCSC.SPCSC_SUCCESS, SPCSC.AuthenticateJaycos());

            Assert.Equal(Cards.Counting(340).Reverse(), SPCSC.ReadFileJaycos(Cards.Bytes(Path2), 340));
            // User data is Path1's 128 bytes followed by Path2's 340.
            Assert.Equal(Cards.Counting(128).Concat(Cards.Counting(340).Reverse()), SPCSC.GetUserDataJaycos());
            byte[] written = Enumerable.Range(0, 340).Select(i => (byte)(i / 3)).ToArray();
            APDUCmd last = SPCSC.WriteFileJaycos(Cards.Bytes(Path2), written);
            // The write goes out in more than one command. The last one has offset P1P2 = 0x011C =
            // 284 and Lc = 56, so it ends at byte 340.
            Assert.Equal(new byte[] { 0x01, 0x1C, 56 }, new[] { last.P1, last.P2, last.LC });
            Assert.Equal(written, Cards.FileData(card, Path2));

            Assert.Equal("9000", Words(SPCSC.ClearFileJaycos(Cards.Bytes(Path1))));
            Assert.Equal(new byte[128], Cards.FileData(card, Path1));
            // A path that is not on the card answers 6986.
            Assert.Equal("6986", Words(SPCSC.ClearFileJaycos(Cards.Bytes("3F0091010009"))));
            // FormatJaycosCard returns the command it sent, and it zeroes Path2 as well.
            Assert.Equal("80 E0 3F 00 00", SPCSC.FormatJaycosCard().ToString());
            Assert.Equal(new byte[340], Cards.FileData(card, Path2));
            SPCSC.Disconnect();
        }

        [Fact]
        public void AnotherKeyIsRefusedAndTheCardIsNotFormatted()
        {
            string card = Reader("VV Iso Other", IsoCard("1112131415161718191A1B1C1D1E1F20"));
            SPCSC.ConnectCard();
            // A key other than the card's gives AUTH_ERR, and formatting then leaves the files as
            // they were.
            Assert.Equal(SPCSC.AUTH_ERR, SPCSC.AuthenticateJaycos());
            SPCSC.FormatJaycosCard();
            Assert.Equal(Cards.Counting(128), Cards.FileData(card, Path1));
            SPCSC.Disconnect();
            // Without a connection, authentication answers TRANSMIT_ERR.
            Assert.Equal(SPCSC.TRANSMIT_ERR, SPCSC.AuthenticateJaycos());
        }

        [Fact]
        public void CodesAndStatusWordsAreNamed()
        {
            Assert.Equal("SCARD_W_REMOVED_CARD", SPCSC.codeToStr(0x80100069));
            Assert.Equal("SCARD_S_SUCCESS", SPCSC.codeToStr(0));
            // An unknown code gives an empty string.
            Assert.Equal("", SPCSC.codeToStr(0x12345678));
            Assert.Equal("Warning : file filled up with last write", SPCSC.StatusWordsToStr(0x63, 0x81));
            Assert.Equal("Warning : counter value is x", SPCSC.StatusWordsToStr(0x63, 0xC2));
            Assert.Equal("Warning : state unchanged", SPCSC.StatusWordsToStr(0x63, 0x00));
            // The length in SW2 is printed in decimal: 0x10 gives 16.
            Assert.Equal("Still 16 bytes available. Use GETRESPONSE (C0) to access this data", SPCSC.StatusWordsToStr(0x61, 0x10));
            Assert.Equal("Check error : file not found", SPCSC.StatusWordsToStr(0x6A, 0x82));
            Assert.Equal("No Error", SPCSC.StatusWordsToStr(0x90, 0x00));
            // Unlisted status words give the generic text.
            Assert.Equal("Unknown error", SPCSC.StatusWordsToStr(0x12, 0x34));
        }
    }
}
