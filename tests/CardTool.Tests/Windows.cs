using System.Linq;
using System.Windows.Forms;
using SpringCardPCSC;

namespace CardTool.Tests
{
    /// <summary>
    /// The program's windows as a user reaches them: the main window with a reader chosen, and the
    /// card window its Read Card button opens.
    /// </summary>
    public static class Windows
    {
        public static ReaderStatusFrm Start(string reader)
        {
            SCARD.DefaultReader = null;
            Ui.Post(() => new ReaderStatusFrm().Show());
            var main = Ui.Open<ReaderStatusFrm>();
            Choose(Ui.Open<ChooseReaderFrm>(), reader);
            Ui.Until(() => Text(main, "ReaderNameTb") == reader, "the reader chosen");
            return main;
        }

        public static void Choose(ChooseReaderFrm dialog, string reader, bool? byDefault = null)
        {
            Ui.Do(() =>
            {
                Ui.Field<ComboBox>(dialog, "ReadercomboBox").SelectedItem = reader;
                if (byDefault.HasValue)
                    Ui.Field<CheckBox>(dialog, "checkBoxAuto").Checked = byDefault.Value;
                Ui.Field<Button>(dialog, "buttonOK").PerformClick();
            });
        }

        public static T OpenCard<T>(ReaderStatusFrm main) where T : Form
        {
            Button read = Ui.Field<Button>(main, "buttonRead");
            Ui.Until(() => read.Enabled, "Read Card enabled");
            Ui.Post(() => read.PerformClick());
            return Ui.Open<T>();
        }

        public static string Text(Form f, string control)
        {
            return Ui.Do(() => Ui.Field<Control>(f, control).Text);
        }

        public static string[] HexLines(Form f)
        {
            return Ui.Do(() => Ui.Field<RichTextBox>(f, "richTextBoxHex").Lines);
        }

        /// <summary>A block of the data as the hex box shows it.</summary>
        public static string Spaced(byte[] data, int block, int size)
        {
            return string.Join(" ", data.Skip(block * size).Take(size).Select(b => b.ToString("X2")));
        }

        /// <summary>Types over the start of a line of a box, as the user does.</summary>
        public static void Type(Form f, string box, int line, string text)
        {
            Ui.Post(() =>
            {
                RichTextBox tb = Ui.Field<RichTextBox>(f, box);
                tb.Select(tb.GetFirstCharIndexFromLine(line), text.Length);
                tb.SelectedText = text;
            });
        }

        /// <summary>Releases Up with the caret at the very start of a box; returns where the caret is then.</summary>
        public static int UpAtStart(Form f, string box)
        {
            return Ui.Do(() =>
            {
                RichTextBox tb = Ui.Field<RichTextBox>(f, box);
                tb.Select(0, 0);
                Ui.Raise(tb, "OnKeyUp", new KeyEventArgs(Keys.Up));
                return tb.SelectionStart;
            });
        }

        public static void Click(Form f, string item)
        {
            Ui.Post(() => Ui.Field<ToolStripItem>(f, item).PerformClick());
        }
    }
}
