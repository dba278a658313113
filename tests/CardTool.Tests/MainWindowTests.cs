/*
 * UI tests of the reader status window and its reader chooser, driven by card files written into
 * the readers folder each test gets from Cards.Readers. A card is inserted, swapped or removed by
 * rewriting its file, and the tests wait for the status, ATR, UID and type boxes and the Read Card
 * button to follow. Reader choice is checked through the chooser dialog, its reload and its
 * default-reader box, with SCARD.DefaultReader cleared where a test needs the dialog to open.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CardTool.Tests
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own readers folder.
    /// </summary>
    public class MainWindowTests : IDisposable
    {
        private readonly string dir = Cards.Readers();

        public void Dispose()
        {
            // Closes any window the test left open, so the next test finds none.
            Ui.CloseAll();
        }

        private static string Status(Form main)
        {
            // The status text begins with the reader state, such as SCARD_STATE_PRESENT or
            // SCARD_STATE_EMPTY.
            return Windows.Text(main, "CardStatusTb");
        }

        [Fact]
        public void ShowsTheCardAndItsSubtypeThenClearsThemWhenTheReaderEmpties()
        {
            // Atr(0x0B, 0x0014) is expected to show as ICODE SLI, with the subtype box visible.
            string card = Cards.Put(dir, "Main ICODE", Cards.Card(Cards.Atr(0x0B, 0x0014), "E004010012345678", 4, Cards.Counting(112)));
            var main = Windows.Start("Main ICODE");
            Button read = Ui.Field<Button>(main, "buttonRead");

            // Read Card turning on marks the card as recognised; the other boxes are filled by
            // then.
            Ui.Until(() => read.Enabled, "Read Card enabled");
            Assert.StartsWith("SCARD_STATE_PRESENT", Status(main));
            Assert.Equal(Cards.Atr(0x0B, 0x0014), Windows.Text(main, "CardAtrTb"));
            Assert.Equal("E004010012345678", Windows.Text(main, "CardUidTb"));
            Assert.Equal("ICODE SLI", Windows.Text(main, "CardTypeTb"));
            Assert.Equal("NXP ICODE SLI", Windows.Text(main, "SubTypeTb"));
            Assert.True(Ui.Do(() => Ui.Field<TextBox>(main, "SubTypeTb").Visible));

            // Writing an empty file takes the card out.
            File.WriteAllText(card, "");
            Ui.Until(() => Status(main).StartsWith("SCARD_STATE_EMPTY"), "the empty state");
            Assert.Equal("", Windows.Text(main, "CardAtrTb") + Windows.Text(main, "CardUidTb") + Windows.Text(main, "CardTypeTb"));
            // With the card gone, Read Card turns off and the subtype box hides.
            Assert.False(Ui.Do(() => read.Enabled || Ui.Field<TextBox>(main, "SubTypeTb").Visible));

            // A card with a UID shorter than three bytes still shows its type.
            File.WriteAllText(card, Cards.Card(Cards.Atr(0x0B, 0x0014), "0102", 4, Cards.Counting(112)));
            Ui.Until(() => Windows.Text(main, "CardTypeTb") == "ICODE SLI", "the type of a card with a short UID");
            // The UID 0102 is two bytes, fewer than three.
            Assert.Equal("0102", Windows.Text(main, "CardUidTb"));

            // A card taken out while its UID is read leaves the reader polled.
            File.WriteAllText(card, "");
            Ui.Until(() => Status(main).StartsWith("SCARD_STATE_EMPTY"), "the empty state");
            // The 1500 ms delay against the 600 ms sleep puts the removal inside the slowed
            // exchanges after insertion.
            Environment.SetEnvironmentVariable("PCSC_DELAY_MS", "1500");
            File.WriteAllText(card, Cards.Card(Cards.Atr(0x0B, 0x0014), "E004010012345678", 4, Cards.Counting(112)));
            System.Threading.Thread.Sleep(600);
            File.WriteAllText(card, "");
            // Cleared before waiting so the recovery is not slowed.
            Environment.SetEnvironmentVariable("PCSC_DELAY_MS", null);
            // timerStatus on again shows polling resumed after the failed read.
            Ui.Until(() => Status(main).StartsWith("SCARD_STATE_EMPTY") && Ui.Field<Timer>(main, "timerStatus").Enabled, "the empty state after the UID read failed");
        }

        [Fact]
        public void ReadCardStaysOffForATypeTheIniFileDoesNotList()
        {
            // Atr(0x07, 0x0006) shows as SR176; the test expects Read Card to stay disabled for
            // it.
            Cards.Put(dir, "Main SR176", Cards.Card(Cards.Atr(0x07, 0x0006), "D002010012345678", 2, Cards.Counting(30)));
            var main = Windows.Start("Main SR176");

            // Waiting for the UID makes sure the type has been looked up before the button is
            // checked.
            Ui.Until(() => Windows.Text(main, "CardUidTb") == "D002010012345678", "the UID");
            Assert.Equal("SR176", Windows.Text(main, "CardTypeTb"));
            Assert.False(Ui.Do(() => Ui.Field<Button>(main, "buttonRead").Enabled));
        }

        [Fact]
        public void ChangeReaderReloadsTheListAndSwitchesToTheNewReadersCard()
        {
            Cards.Put(dir, "Main A", Cards.Card(Cards.Atr(3, 1), "A1B2C3D4", 16, Cards.Classic(64)));
            var main = Windows.Start("Main A");
            Ui.Until(() => Windows.Text(main, "CardUidTb") == "A1B2C3D4", "the first reader's card");

            // Posted so the test can drive the chooser the click opens.
            Ui.Post(() => Ui.Field<Button>(main, "buttonChangeReader").PerformClick());
            var dialog = Ui.Open<ChooseReaderFrm>();
            // Reader B is created only after the dialog opened, so it can appear only through
            // Reload.
            Cards.Put(dir, "Main B", Cards.Card(Cards.Atr(3, 3), "04A1B2C3D4E5F6", 4, Cards.Counting(176)));
            Ui.Do(() => Ui.Field<Button>(dialog, "buttonReload").PerformClick());
            Assert.Equal(new[] { "Main A", "Main B" }, Ui.Do(() => Ui.Field<ComboBox>(dialog, "ReadercomboBox").Items.Cast<string>().ToArray()));

            Windows.Choose(dialog, "Main B");
            // Choosing B switches the main window to its card, an Ultralight by Atr(3, 3).
            Ui.Until(() => Windows.Text(main, "CardUidTb") == "04A1B2C3D4E5F6", "the new reader's card");
            Assert.Equal("Main B", Windows.Text(main, "ReaderNameTb"));
            Assert.Equal("MIFARE Ultralight", Windows.Text(main, "CardTypeTb"));
            Assert.True(Ui.Do(() => main.Visible));
            // Opening this card gives the Ultralight read/write window and not RWCardFrm.
            Windows.OpenCard<RWMifUlFrm>(main);
        }

        [Fact]
        public void TheDefaultReaderBoxLetsTheNextStartSkipTheDialog()
        {
            Cards.Put(dir, "Main Default", "");
            // Cleared so the new main window has no reader and opens the chooser.
            SpringCardPCSC.SCARD.DefaultReader = null;
            Ui.Post(() => new ReaderStatusFrm().Show());
            // The third argument ticks the default-reader box.
            Windows.Choose(Ui.Open<ChooseReaderFrm>(), "Main Default", true);
            // Closing everything makes the next main window start from the saved setting.
            Ui.CloseAll();
            try
            {
                Ui.Post(() => new ReaderStatusFrm().Show());
                var main = Ui.Open<ReaderStatusFrm>();
                Ui.Until(() => Windows.Text(main, "ReaderNameTb") == "Main Default", "the saved reader");
                // No visible chooser means the saved default was used.
                Assert.Empty(Ui.Do(() => Application.OpenForms.OfType<ChooseReaderFrm>().Where(f => f.Visible).ToList()));
            }
            finally
            {
                // Unchecking the box on the next choice takes the default away again.
                var main = Ui.Open<ReaderStatusFrm>();
                Ui.Post(() => Ui.Field<Button>(main, "buttonChangeReader").PerformClick());
                Windows.Choose(Ui.Open<ChooseReaderFrm>(), "Main Default", false);
            }
            Ui.CloseAll();
            Windows.Start("Main Default");
        }

        [Fact]
        public void ClosingTheFirstDialogWithoutOkClosesTheMainWindow()
        {
            Cards.Put(dir, "Main Closed", "");
            // Cleared so the main window opens the chooser at start.
            SpringCardPCSC.SCARD.DefaultReader = null;
            Ui.Post(() => new ReaderStatusFrm().Show());
            var main = Ui.Open<ReaderStatusFrm>();
            var dialog = Ui.Open<ChooseReaderFrm>();

            // Closing the chooser without OK is expected to dispose the main window as well.
            Ui.Do(() => dialog.Close());
            Ui.Until(() => main.IsDisposed, "the main window closed");
        }
    }
}
