/*
 * Starts the main window as the program does and checks what comes up with it: the splash, the
 * main window and the reader chooser. The chooser's list holds every reader file, even one with no
 * card in it.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CardTool.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowOpensWithTheReaderDialogListingTheReaders()
        {
            string dir = Cards.Readers();
            Cards.Put(dir, "Start A", Cards.Card(Cards.Atr(3, 1), "A1B2C3D4", 16, Cards.Classic(64)));
            Cards.Put(dir, "Start B", "");

            // Posted, since the chooser opens modally and an Invoke would wait until it closed.
            Ui.Post(() => new ReaderStatusFrm().Show());
            var splash = Ui.Open<SplashFrm>();
            var main = Ui.Open<ReaderStatusFrm>();
            var dialog = Ui.Open<ChooseReaderFrm>();

            Assert.Equal(new[] { "Start A", "Start B" }, Ui.Do(() => Ui.Field<ComboBox>(dialog, "ReadercomboBox").Items.Cast<string>().ToArray()));
            Assert.True(Ui.Do(() => main.Visible));
            // The splash goes by itself, the dialog still open.
            Ui.Until(() => splash.IsDisposed, "the splash closed");
            Ui.CloseAll();
        }
    }
}
