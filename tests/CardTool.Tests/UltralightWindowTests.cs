/*
 * Opens the card window on a 176-byte card of 4-byte pages and edits it through the hex and text
 * boxes, checking the card file after each write. Dispose closes every window, so each test starts
 * with none open.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CardTool.Tests
{
    public class UltralightWindowTests : IDisposable
    {
        private readonly string dir = Cards.Readers();

        public void Dispose()
        {
            Ui.CloseAll();
        }

        [Fact]
        public void PagesAreReadAndWrittenUnderTheUltralightRules()
        {
            byte[] data = Cards.Counting(176);
            string card = Cards.Put(dir, "Ultralight", Cards.Card(Cards.Atr(3, 3), "04A1B2C3D4E5F6", 4, data));
            var main = Windows.Start("Ultralight");
            var window = Windows.OpenCard<RWMifUlFrm>(main);

            // 176 bytes in 4-byte pages give 44 hex lines, one per page.
            Assert.Equal(Enumerable.Range(0, 44).Select(p => Windows.Spaced(data, p, 4)), Windows.HexLines(window));

            // Overwrites the first byte of page 5, which is byte 5 × 4 = 20 of the card; byte 21
            // must keep its value.
            Windows.Type(window, "richTextBoxHex", 5, "AB");
            Windows.Click(window, "writeToolStripMenuItem");
            Ui.Until(() => Cards.Data(card)[20] == 0xAB, "page 5 written");
            Assert.Equal(data[21], Cards.Data(card)[21]);

            Windows.Type(window, "richTextBoxHex", 1, "CD");
            Assert.Equal("Data from this line cannot be changed.", Ui.Answer());
            Ui.Until(() => Windows.HexLines(window)[1] == Windows.Spaced(data, 1, 4), "page 1 rolled back");

            // Writing pages 3 and 40 asks for confirmation, and cancelling leaves the card as it
            // was, so below only byte 20 differs from the start.
            foreach (int page in new[] { 3, 40 })
            {
                Windows.Type(window, "richTextBoxHex", page, "EF");
                Windows.Click(window, "writeToolStripMenuItem");
                Assert.StartsWith("It is not recommended", Ui.Answer(DialogResult.Cancel));
            }
            Assert.Equal(data, Cards.Data(card).Select((b, i) => i == 20 ? data[20] : b).ToArray());

            // A letter typed over the dots of page 6 changes its byte alone.
            Windows.Type(window, "richTextBoxASCII", 6, "Z");
            Windows.Click(window, "writeToolStripMenuItem");
            // Page 6 starts at byte 24; bytes 25 to 27 must keep their values.
            Ui.Until(() => Cards.Data(card)[24] == (byte)'Z', "page 6 written");
            Assert.Equal(data.Skip(25).Take(3), Cards.Data(card).Skip(25).Take(3));

            // Up with the caret at the very start of a box leaves it there.
            foreach (string box in new[] { "richTextBoxHex", "richTextBoxASCII" })
                Assert.Equal(0, Windows.UpAtStart(window, box));

            Windows.Click(window, "aboutToolStripMenuItem");
            var about = Ui.Open<AboutBoxFrm>();
            Ui.Do(() => about.Close());
            Windows.Click(window, "quitToolStripMenuItem");
            Ui.Until(() => window.IsDisposed, "the Ultralight window closed");
            // Once the card window is gone, the main window's status timer runs.
            Assert.True(Ui.Do(() => Ui.Field<System.Windows.Forms.Timer>(main, "timerStatus").Enabled));
        }

        [Fact]
        public void RemovingTheCardStopsEditing()
        {
            string card = Cards.Put(dir, "Ultralight Removed", Cards.Card(Cards.Atr(3, 3), "04A1B2C3D4E5F6", 4, Cards.Counting(176)));
            var window = Windows.OpenCard<RWMifUlFrm>(Windows.Start("Ultralight Removed"));

            // Emptying the reader file takes the card away. The window reports it in a message box
            // and in its status label, and makes the hex box read-only.
            File.WriteAllText(card, "");
            Assert.Equal("Card has been removed.\nRead/Write operations disabled.", Ui.Answer());
            Ui.Until(() => Ui.Field<ToolStripStatusLabel>(window, "toolStripLabel").Text == "CARD HAS BEEN REMOVED. READ/WRITE OPERATIONS DISABLED.", "the removal shown");
            Assert.True(Ui.Do(() => Ui.Field<RichTextBox>(window, "richTextBoxHex").ReadOnly));
        }
    }
}
