/*
 * UI tests of the card read/write window, driven by card files in the folder named by
 * PCSC_READERS_DIR. Each test writes a card file, starts the main window on that reader, opens the
 * card window and waits on what its boxes show. Memory and MIFARE Classic layouts come from Cards,
 * so each expected hex line is derived from the same bytes the card holds, and writes are checked
 * by reading the file back. Message boxes are answered through Ui.Answer, and waits on the windows
 * go through Ui.Until with a description for the failure. PCSC_DELAY_MS slows the card exchanges
 * for the tests that need a read still running.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CardTool.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own readers folder through
    /// dir and its own Dispose.
    /// </summary>
    public class CardWindowTests : IDisposable
    {
        /// <summary>
        /// Cards.Readers also points PCSC_READERS_DIR at this folder and clears any delay, so Open,
        /// which reads the variable, writes into the same folder.
        /// </summary>
        private readonly string dir = Cards.Readers();

        public void Dispose()
        {
            // Clearing the delay here keeps a test that fails with PCSC_DELAY_MS set from slowing
            // the tests after it; CloseAll then drops the windows it left open.
            Environment.SetEnvironmentVariable("PCSC_DELAY_MS", null);
            Ui.CloseAll();
        }

        /// <summary>
        /// Writes the card into the current readers folder, starts the main window on that reader
        /// and returns the card window it opens; the folder comes from the variable, not the
        /// instance field, so the method can stay static.
        /// </summary>
        private static RWCardFrm Open(string reader, string content)
        {
            Cards.Put(Environment.GetEnvironmentVariable("PCSC_READERS_DIR"), reader, content);
            return Windows.OpenCard<RWCardFrm>(Windows.Start(reader));
        }

        private static void WaitForLine(Form f, int line, string text)
        {
            // Checking the line count first keeps the index in range while the hex box is still
            // filling.
            Ui.Until(() => Windows.HexLines(f).Length > line && Windows.HexLines(f)[line] == text, "line " + line + " reading " + text);
        }

        [Fact]
        public void MemoryCardReadInOneCommand()
        {
            // 112 bytes in blocks of 4 give 28 blocks, so the last hex line is 27.
            byte[] data = Cards.Counting(112);
            var window = Open("Card ICODE", Cards.Card(Cards.Atr(0x0B, 0x0014), "E004010012345678", 4, data));

            // Waiting for the last line makes sure the whole read is shown before all lines are
            // compared.
            WaitForLine(window, 27, Windows.Spaced(data, 27, 4));
            Assert.Equal(Enumerable.Range(0, 28).Select(b => Windows.Spaced(data, b, 4)), Windows.HexLines(window));
            // Counting(112) starts with the bytes 1 and 8, neither printable, so the ASCII box
            // shows both as dots.
            Assert.Equal("..", Ui.Do(() => Ui.Field<RichTextBox>(window, "richTextBoxASCII").Lines[0].Substring(0, 2)));
            Assert.EndsWith(" : ICODE SLI", Ui.Do(() => window.Text));
            // The block box ends with the number of the last block, 27.
            Assert.Equal("27", Ui.Do(() => Ui.Field<RichTextBox>(window, "richTextBoxBlock").Lines.Last()));
        }

        [Fact]
        public void MemoryCardReadInSeveralCommandsShowsEachChunkAtItsBlocks()
        {
            byte[] data = Cards.Counting(512);
            var window = Open("Card SRIX", Cards.Card(Cards.Atr(0x07, 0x0007), "D002330012345678", 4, data));

            WaitForLine(window, 127, Windows.Spaced(data, 127, 4));
            Assert.Equal(Enumerable.Range(0, 128).Select(b => Windows.Spaced(data, b, 4)), Windows.HexLines(window));
        }

        [Fact]
        public void ClassicCardReadBySectorNamesTheKeyOfEachSectorAndKeepsEachOnItsRows()
        {
            // 64 blocks of 16 make 16 sectors of 4; block 3 of each sector is its trailer holding
            // keys A and B, FF bytes by default.
            byte[] data = Cards.Classic(64);
            // Sector 1 opens with no key the reader holds, sector 2 with key B only.
            Array.Copy(Cards.Bytes("A0A1A2A3A4A5FF078069B0B1B2B3B4B5"), 0, data, 7 * 16, 16);
            // Block 11 is the trailer of sector 2; overwriting its first 6 bytes changes key A
            // alone, and key B keeps its default.
            Array.Copy(Cards.Bytes("112233445566"), 0, data, 11 * 16, 6);
            var window = Open("Card Classic", Cards.Card(Cards.Atr(3, 1), "A1B2C3D4", 16, data));

            // Block 62 is the last data block; block 63 is a trailer.
            WaitForLine(window, 62, Windows.Spaced(data, 62, 16));
            string[] lines = Windows.HexLines(window);
            for (int b = 0; b < 64; b++)
                Assert.Equal(b % 4 == 3 || b / 4 == 1 ? Windows.Spaced(new byte[16], 0, 16) : Windows.Spaced(data, b, 16), lines[b]);
            string info = Ui.Do(() => Ui.Field<RichTextBox>(window, "richTextBoxInfo").Text);
            // The info box names the key slot and key letter that opened each sector, and a
            // refusal for sector 1, which gets no key line.
            Assert.Contains("Key to read sector 0 :\nkey in EEPROM - A - 00", info);
            Assert.Contains("security status not statisfied", info);
            Assert.DoesNotContain("Key to read sector 1 :", info);
            Assert.Contains("Key to read sector 2 :\nkey in EEPROM - B - 00", info);
            // A key line for sector 15 shows the read went on past the refused sector.
            Assert.Contains("Key to read sector 15 :", info);

            // A line of a sector read after the failed one is written to its own block.
            Windows.Type(window, "richTextBoxHex", 8, "AB");
            // Block 8 opens sector 2, so the typed AB lands at byte 128.
            Windows.Click(window, "writeToolStripMenuItem");
            string card = Path.Combine(dir, "Card Classic");
            Ui.Until(() => Cards.Data(card)[8 * 16] == 0xAB, "block 8 written");
            // Only the typed byte changes; bytes 129 to 143 of block 8 keep the card's values.
            Assert.Equal(data.Skip(8 * 16 + 1).Take(15), Cards.Data(card).Skip(8 * 16 + 1).Take(15));

            // A block the card refuses to write keeps the bytes it has: leaving the line rolls back to them.
            Windows.Type(window, "richTextBoxHex", 4, "AB");
            // Block 4 is in sector 1, which no key opened, so the card refuses this write.
            Windows.Click(window, "writeToolStripMenuItem");
            // Editing the line again leaves it unrecorded, which is what makes leaving it ask.
            Windows.Type(window, "richTextBoxHex", 4, "CD");
            Ui.Post(() =>
            {
                RichTextBox hex = Ui.Field<RichTextBox>(window, "richTextBoxHex");
                hex.SelectionStart = hex.GetFirstCharIndexFromLine(6) + 1;
                Ui.Raise(hex, "OnKeyUp", new KeyEventArgs(Keys.Down));
            });
            Assert.Equal("You haven't recorded line 4\nWould you like to write it to card ?", Ui.Answer(DialogResult.No));
            Assert.Equal(Windows.Spaced(new byte[16], 0, 16), Windows.HexLines(window)[4]);
            Assert.Equal(data.Skip(4 * 16).Take(16), Cards.Data(card).Skip(4 * 16).Take(16));
        }

        [Fact]
        public void EditedLinesAreWrittenToTheCardUnderTheBlockRules()
        {
            // 128 blocks of 4 bytes; byte offsets below are the block times 4, e.g. block 30
            // starts at byte 120.
            byte[] data = Cards.Counting(512);
            // The same folder Open would use; the path is kept to read the card back.
            string card = Cards.Put(dir, "Card Write", Cards.Card(Cards.Atr(0x07, 0x0007), "D002330012345678", 4, data));
            var window = Windows.OpenCard<RWCardFrm>(Windows.Start("Card Write"));
            WaitForLine(window, 127, Windows.Spaced(data, 127, 4));

            // A green line, from the hex box with Card > Write.
            Windows.Type(window, "richTextBoxHex", 30, "AB");
            Windows.Click(window, "writeToolStripMenuItem");
            Ui.Until(() => Cards.Data(card)[120] == 0xAB, "block 30 written");

            // The last block of a red range a-b is red too: the edit rolls back.
            Windows.Type(window, "richTextBoxHex", 6, "CD");
            // The refusal comes as soon as the line is typed, before any write.
            Assert.Equal("Data from this line cannot be changed.", Ui.Answer());
            // The line goes back to the card's bytes for block 6.
            WaitForLine(window, 6, Windows.Spaced(data, 6, 4));

            // An orange line asks first: Cancel leaves the card, OK writes.
            Windows.Type(window, "richTextBoxHex", 7, "EF");
            Windows.Click(window, "writeToolStripMenuItem");
            // Cancel keeps byte 28, the start of block 7, as the card had it.
            Assert.StartsWith("It is not recommended", Ui.Answer(DialogResult.Cancel));
            Assert.Equal(data[28], Cards.Data(card)[28]);
            // The cancelled edit has to be typed again before the write that is answered OK.
            Windows.Type(window, "richTextBoxHex", 7, "EF");
            Windows.Click(window, "writeToolStripMenuItem");
            Ui.Answer(DialogResult.OK);
            Ui.Until(() => Cards.Data(card)[28] == 0xEF, "block 7 written");

            // From the ASCII box, leaving the line and answering Yes: the bytes shown as dots stay.
            Windows.Type(window, "richTextBoxASCII", 16, "Z");
            Ui.Post(() =>
            {
                RichTextBox ascii = Ui.Field<RichTextBox>(window, "richTextBoxASCII");
                ascii.SelectionStart = ascii.GetFirstCharIndexFromLine(17) + 2;
                Ui.Raise(ascii, "OnKeyUp", new KeyEventArgs(Keys.Down));
            });
            Assert.Equal("You haven't recorded line 16\nWould you like to write it to card ?", Ui.Answer(DialogResult.Yes));
            // Block 16 starts at byte 64, and Z is the line's first character, so only that byte
            // takes its code.
            Ui.Until(() => Cards.Data(card)[64] == (byte)'Z', "block 16 written");
            // Bytes 65 to 67 hold 200, 207 and 214 (i times 7 plus 1, modulo 256), and the test
            // expects the card to keep them.
            Assert.Equal(data.Skip(65).Take(3), Cards.Data(card).Skip(65).Take(3));

            // Up with the caret at the very start of a box leaves it there.
            foreach (string box in new[] { "richTextBoxHex", "richTextBoxASCII" })
                Assert.Equal(0, Windows.UpAtStart(window, box));
        }

        [Fact]
        public void KeysSetInTheDialogOpenTheSectorsOfACardWithAnotherKey()
        {
            // Every trailer carries the keys A0 to A5 and B0 to B5, so the keys that opened the
            // default Classic card open none of these sectors.
            byte[] data = Cards.Classic(64, "A0A1A2A3A4A5", "B0B1B2B3B4B5");
            var window = Open("Card Keys", Cards.Card(Cards.Atr(3, 1), "A1B2C3D4", 16, data));
            Ui.Until(() => Ui.Do(() => Ui.Field<RichTextBox>(window, "richTextBoxInfo").Text).Contains("security status not statisfied"), "the refused reads");
            // Block 1 shows zeros because sector 0 could not be read.
            Assert.Equal(Windows.Spaced(new byte[16], 0, 16), Windows.HexLines(window)[1]);

            Windows.Click(window, "setKeysToolStripMenuItem");
            var keys = Ui.Open<KeysFrm>();
            // Posted because OK leads to a message box that Ui.Answer below must answer.
            Ui.Post(() =>
            {
                // Spaces between the bytes are accepted: this key is expected to load into slot
                // 01.
                Ui.Field<TextBox>(keys, "key01Tb").Text = "A0 A1 A2 A3 A4 A5";
                // Two bytes are too short for a key, so slot 02 is expected to stay empty.
                Ui.Field<TextBox>(keys, "key02Tb").Text = "A0A1";
                Ui.Field<Button>(keys, "OKBut").PerformClick();
            });
            // One key is loaded: the short one leaves its slot empty.
            Assert.Equal("9000", Ui.Answer());
            Ui.Until(() => keys.IsDisposed, "the keys dialog closed");
            // Each loaded key is logged with its slot in brackets and its bytes spaced.
            Assert.Contains("Loading key [01] A0 A1 A2 A3 A4 A5\n", Ui.Do(() => Ui.Field<RichTextBox>(window, "richTextBoxInfo").Text));
            Assert.DoesNotContain("Loading key [02]", Ui.Do(() => Ui.Field<RichTextBox>(window, "richTextBoxInfo").Text));

            Windows.Click(window, "readToolStripMenuItem");
            WaitForLine(window, 62, Windows.Spaced(data, 62, 16));
            // The second read opens sector 15 with the loaded key, RAM slot 01, key A.
            Assert.Contains("Key to read sector 15 :\nkey in RAM - A - 01", Ui.Do(() => Ui.Field<RichTextBox>(window, "richTextBoxInfo").Text));
        }

        [Fact]
        public void PauseStopsTheReadMidwayAndReadGoesOn()
        {
            byte[] data = Cards.Classic(64);
            // 150 ms per exchange keeps the read running long enough to pause it partway.
            Environment.SetEnvironmentVariable("PCSC_DELAY_MS", "150");
            var window = Open("Card Pause", Cards.Card(Cards.Atr(3, 1), "A1B2C3D4", 16, data));
            // Kept so the finally block can resume and join the read thread whatever the
            // assertions do.
            Thread reading = Ui.Field<Thread>(window, "ReadThread");
            try
            {
                // Read while the read runs leaves the card to it.
                Windows.Click(window, "readToolStripMenuItem");
                // 700 ms at this delay is enough for sector 0 but not the whole card, as the two
                // checks below rely on.
                Thread.Sleep(700);
                Windows.Click(window, "pauseToolStripMenuItem");
                WaitForLine(window, 1, Windows.Spaced(data, 1, 16));
                Assert.Equal(Windows.Spaced(new byte[16], 0, 16), Windows.HexLines(window)[60]);

                // Without the delay the continued read finishes quickly.
                Environment.SetEnvironmentVariable("PCSC_DELAY_MS", null);
                Windows.Click(window, "readToolStripMenuItem");
                WaitForLine(window, 62, Windows.Spaced(data, 62, 16));
                // Every data line now shows the card; trailers still show zeros.
                Assert.Equal(Enumerable.Range(0, 64).Select(b => b % 4 == 3 ? Windows.Spaced(new byte[16], 0, 16) : Windows.Spaced(data, b, 16)), Windows.HexLines(window));
                // Splitting on the sector 15 line gives 2 parts when it appears once, so sector 15
                // was logged once across the paused and the continued read.
                Assert.Equal(2, Ui.Do(() => Ui.Field<RichTextBox>(window, "richTextBoxInfo").Text).Split(new[] { "Key to read sector 15 :" }, StringSplitOptions.None).Length);
            }
            finally
            {
#pragma warning disable 618
                // The paused thread is never resumed by the program; it is here, and ends before the
                // next test changes the readers under it.
                if ((reading.ThreadState & ThreadState.Suspended) != 0)
                    reading.Resume();
#pragma warning restore 618
                // Bounded at 15 seconds, so a thread that does not end cannot hang the test run.
                reading.Join(15000);
            }
        }

        [Fact]
        public void AfterAPauseClosingTheWindowsEndsTheProgram()
        {
            Cards.Put(dir, "Card Paused", Cards.Card(Cards.Atr(3, 1), "A1B2C3D4", 16, Cards.Classic(64)));
            // Environment variables pass to the child process, so it reads the same readers folder
            // at the same delay.
            Environment.SetEnvironmentVariable("PCSC_DELAY_MS", "150");
            // The windows run in a process of their own, which has to end once they are closed.
            var start = new System.Diagnostics.ProcessStartInfo(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName, "\"" + typeof(Program).Assembly.Location + "\" --pause-and-quit \"Card Paused\"") { UseShellExecute = false };
            // The child runs the current executable with the test assembly, the --pause-and-quit
            // switch and the reader name as arguments.
            using (var process = System.Diagnostics.Process.Start(start))
            {
                // A child still running after 30 seconds is killed so it does not outlive the
                // test, and the assert then fails.
                bool ended = process.WaitForExit(30000);
                if (!ended)
                    process.Kill();
                Assert.True(ended, "the program still runs after its windows closed");
                // Exit code 0 means the run ended normally once its windows closed.
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>In that process: opens the card, pauses the read and closes both windows.</summary>
        public static void PauseAndQuit(string reader)
        {
            var main = Windows.Start(reader);
            var window = Windows.OpenCard<RWCardFrm>(main);
            // The same 700 ms as the pause test, so the read is still running when pause is
            // clicked.
            Thread.Sleep(700);
            Windows.Click(window, "pauseToolStripMenuItem");
            // Quitting while the read is paused; the main window is then closed as well.
            Windows.Click(window, "quitToolStripMenuItem");
            Ui.Until(() => window.IsDisposed, "the card window closed");
            Ui.Do(() => main.Close());
            Ui.Until(() => main.IsDisposed, "the main window closed");
        }

        [Fact]
        public void EmptyingTheReaderStopsEditingAndClosingRestartsTheMainWindow()
        {
            byte[] data = Cards.Counting(112);
            string card = Cards.Put(dir, "Card Removed", Cards.Card(Cards.Atr(0x0B, 0x0014), "E004010012345678", 4, data));
            var main = Windows.Start("Card Removed");
            var window = Windows.OpenCard<RWCardFrm>(main);
            WaitForLine(window, 27, Windows.Spaced(data, 27, 4));

            // An empty card file is an empty reader, as the main window tests also use.
            File.WriteAllText(card, "");
            Assert.Equal("Card has been removed.\nRead/Write operations disabled.", Ui.Answer());
            // Both boxes turn read-only after the message, so no edit can be written.
            Ui.Until(() => Ui.Field<RichTextBox>(window, "richTextBoxHex").ReadOnly && Ui.Field<RichTextBox>(window, "richTextBoxASCII").ReadOnly, "read-only boxes");
            // The main window's status timer stays off while the card window is open.
            Assert.False(Ui.Do(() => Ui.Field<System.Windows.Forms.Timer>(main, "timerStatus").Enabled));

            Windows.Click(window, "quitToolStripMenuItem");
            Ui.Until(() => window.IsDisposed, "the card window closed");
            // Once the card window closes, the main window polls again and shows the empty state.
            Ui.Until(() => Windows.Text(main, "CardStatusTb").StartsWith("SCARD_STATE_EMPTY"), "the main window polling again");
        }

        [Fact]
        public void TheAboutBoxOpensFromEachWindow()
        {
            byte[] data = Cards.Counting(112);
            // Path.GetFileName of the written path gives back the reader name.
            var main = Windows.Start(Path.GetFileName(Cards.Put(dir, "Card About", Cards.Card(Cards.Atr(0x0B, 0x0014), "E004010012345678", 4, data))));
            var window = Windows.OpenCard<RWCardFrm>(main);
            // The same steps run for the main window's menu item and for the card window's.
            foreach (var item in new[] { Tuple.Create<Form, string>(main, "aboutToolStripMenuItem"), Tuple.Create<Form, string>(window, "aboutToolStripMenuItem") })
            {
                Windows.Click(item.Item1, item.Item2);
                var about = Ui.Open<AboutBoxFrm>();
                Assert.StartsWith("Version ", Windows.Text(about, "labelVersion"));
                Ui.Do(() => Ui.Field<Button>(about, "buttonOK").PerformClick());
                // OK closes the box, so the wait is on Visible going false.
                Ui.Until(() => !about.Visible, "the about box closed");
            }
        }
    }
}
