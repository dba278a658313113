/*
 * Reads a card's memory through the SpringCardPCSC default card channel, shows it as block
 * numbers, hex and ASCII in side-by-side rich text boxes, and writes edited lines back to the
 * card. The constructor takes block count, block size, read length and the per-block write classes
 * from type_card.ini for the card type, then starts ReadFullCard on a background thread.
 * ReadFullCard picks ReadCard or ReadMifareCard by type and hands FullLoadDataTable to the UI
 * thread with Invoke. cardContent is the shared local copy of the card: the views are built from
 * it, rolled back from it, and updated only after a write returns 90 00. Edits in either box are
 * mirrored to the other, with checkLine switched off during programmatic changes and
 * CurrentLineChanged holding the one pending line, while a timer thread watches for card removal.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Text.RegularExpressions;

using SpringCardPCSC;

namespace CardTool
{
    public partial class RWCardFrm : Form
    {
        /// <summary>
        /// Upper bound for the single-command path of ReadCard: the whole card is read in one
        /// command only while nb_blocks * sz_blocks stays below this value.
        /// </summary>
        private int MAX_DATA_OUT = 254;

        /// <summary>
        /// Pixel width per byte column, used by CreateWriteButtons to place each write button to
        /// the right of the grid.
        /// </summary>
        private int COL_WIDTH = 25;
        private int ROW_HEIGHT = 23;
        private int COL_HEADER_HEIGHT = 8;
        /// <summary>
        /// Replaced by the LE value from the ini file; it caps the length asked for in ReadCard's
        /// single command and is the chunk size in ReadCard_Sequential.
        /// </summary>
        private int le_max = 254;

        /// <summary>
        /// Card type key: it names the ini section to read, and the values "0001", "0002", "0200"
        /// and "0400" select the Mifare read path and the 0xF4 write command.
        /// </summary>
        private string type = "";

        /// <summary>
        /// Log text built up by ReadMifareCard, decodeKey and Transmit's error path;
        /// FullLoadDataTable copies it into richTextBoxInfo.
        /// </summary>
        private string InfoText = "";
        /// <summary>
        /// Set by Transmit: lastApduIn is the last command as text, and lastApduOut is the response
        /// followed by its status-word text.
        /// </summary>
        private string lastApduIn = "";
        private string lastApduOut = "";
        /// <summary>
        /// Grid row edited but not yet written, or -1; set in cardContent_CellEndEdit and cleared
        /// after each write or prompt.
        /// </summary>
        private int CurrentLine = -1;
        /// <summary>
        /// Line of the hex/ASCII boxes with unwritten changes, or -1. While it is set, TextChanged
        /// mirrors edits only on this line, and moving the caret to another line prompts a write or
        /// rollback.
        /// </summary>
        private int CurrentLineChanged = -1;
        private int fontSize = 20;
        /// <summary>
        /// Pixels per text line for sizing the boxes: 64 blocks give (int)(14.32 * 64) = 916 px,
        /// above the 240 px minimum.
        /// </summary>
        private float ciLineHeight = 14.32f;
        private int minAscii = 24;
        private int minHeight = 240;
        /// <summary>
        /// Per-byte widths: 21 px for a hex pair and its space, 9 px for an ASCII character, so
        /// 16-byte blocks make the hex box 336 px and the ASCII box 144 px wide.
        /// </summary>
        private int ciHexWidth = 21;
        private int ciAsciiWidth = 9;

        public String StatusStr = "";

        private DataTable CardDataTable;
        private DataTable CardAsciiTable;
        /// <summary>
        /// Block count and block size from the ini file; block i occupies cardContent[i *
        /// sz_blocks] to cardContent[i * sz_blocks + sz_blocks - 1].
        /// </summary>
        private int nb_blocks;
        private int sz_blocks;
        /// <summary>
        /// Local copy of the card, nb_blocks * sz_blocks bytes; it is the reference for rollbacks
        /// and for deciding whether a cell changed.
        /// </summary>
        private byte[] cardContent;
        /// <summary>
        /// Owner form, whose Restart_Timer is called when this form closes.
        /// </summary>
        private ReaderStatusFrm parentFrm;
        /// <summary>
        /// One entry per block, indexed by block number; red blocks leave a null entry.
        /// </summary>
        private Button[] WritingButtons;
        /// <summary>
        /// Key slot name (hex text) to key value as hex text; an empty value means the slot is
        /// unset and is skipped when loading or trying keys.
        /// </summary>
        private NameValueCollection keys;
        private KeysFrm KeysDlg;
        /// <summary>
        /// Bytes read so far; ReadMifareCard derives its starting sector from it, so a repeated
        /// read continues after the last sector that succeeded.
        /// </summary>
        private int cpt_read_done;
        /// <summary>
        /// Gate for both TextChanged handlers: false while the code itself rewrites box text, so
        /// those changes are not treated as user edits or mirrored back.
        /// </summary>
        private bool checkLine;
        private GraphicsPath mousePath;
        /// <summary>
        /// Per block, "green" (writable), "orange" (write only after a warning) or "red"
        /// (read-only).
        /// </summary>
        private string[] writable;
        /// <summary>
        /// Created once by the first StartReading or butRead_Click; later reads run on the UI
        /// thread while this field stays non-null.
        /// </summary>
        private Thread ReadThread;
        /// <summary>
        /// Points at FullLoadDataTable; ReadFullCard passes it to Invoke so the views are rebuilt
        /// on the UI thread.
        /// </summary>
        public ThreadFinishedDelegate ThReadDeleg;
        private Thread StatusThread;
        /// <summary>
        /// Points at onCardRemoved; ThStatusProc passes it to Invoke from the status thread.
        /// </summary>
        public StatusThreadFinishedDelegate ThStatusDeleg;

        public delegate void StatusThreadFinishedDelegate();
        public delegate void ThreadFinishedDelegate();

        /// <summary>
        /// Win32 ini-file reader, wrapped by IniReadValue.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// The order matters: ReadIniFiles must fill nb_blocks and sz_blocks before cardContent and
        /// writable are sized, and writable must start all green before WritableBlocks marks
        /// exceptions.
        /// </summary>
        public RWCardFrm(string type_card, ReaderStatusFrm parent)
        {
            InitializeComponent();

            // Each wheel handler moves focus to panelMain, so the wheel scrolls the whole
            // auto-scrolling panel and the four boxes stay in step.
            this.richTextBoxASCII.MouseWheel += new MouseEventHandler(this.richTextBoxASCII_MouseWheel);
            this.richTextBoxHex.MouseWheel += new MouseEventHandler(this.richTextBoxHex_MouseWheel);
            this.richTextBoxBlock.MouseWheel += new MouseEventHandler(this.richTextBoxBlock_MouseWheel);
            this.richTextBoxInfo.MouseWheel += new MouseEventHandler(this.richTextBoxInfo_MouseWheel);

            // Eight key slots, all unset; names are parsed as hex by setKeys, so "10" becomes slot
            // 0x10.
            keys = new NameValueCollection();
            keys.Add("00", "");
            keys.Add("01", "");
            keys.Add("02", "");
            keys.Add("03", "");
            keys.Add("10", "");
            keys.Add("11", "");
            keys.Add("12", "");
            keys.Add("13", "");

            parentFrm = parent;

            type = type_card;
            cpt_read_done = 0;

            this.ThStatusDeleg = new StatusThreadFinishedDelegate(onCardRemoved);
            // Fills nb_blocks, sz_blocks, le_max and the card name from the section named by type.
            ReadIniFiles();

            // Sized from the ini geometry: 64 blocks of 16 bytes give 1024 bytes and 64 writable
            // entries.
            cardContent = new byte[sz_blocks * nb_blocks];
            writable = new string[nb_blocks];

            for (int i = 0; i < (sz_blocks * nb_blocks); i++)
            {
                cardContent[i] = 0x00;
            }

            ThReadDeleg = new ThreadFinishedDelegate(FullLoadDataTable);

            // All blocks start green; WritableBlocks then applies ORANGE and afterwards RED, so a
            // block in both lists ends up red.
            for (int i = 0; i < nb_blocks; i++) writable[i] = "green";

            this.WritableBlocks();
            // The read thread hands its result over with Invoke, which needs the window's handle.
            this.CreateHandle();
            // ReadThread is still null here, so this starts the background read.
            this.StartReading();
        }
        /// <summary>
        /// All four wheel handlers do the same thing; see the comment where they are attached.
        /// </summary>
        private void richTextBoxInfo_MouseWheel(object sender, MouseEventArgs e) { this.panelMain.Focus(); }
        private void richTextBoxBlock_MouseWheel(object sender, MouseEventArgs e) { this.panelMain.Focus(); }
        private void richTextBoxHex_MouseWheel(object sender, MouseEventArgs e) { this.panelMain.Focus(); }
        private void richTextBoxASCII_MouseWheel(object sender, MouseEventArgs e) { this.panelMain.Focus(); }
        /// <summary>
        /// Reads the type's ini section. An absent NB, SZ or LE key reads as an empty string, and
        /// Convert.ToInt32 then throws a FormatException out of the constructor.
        /// </summary>
        public void ReadIniFiles()
        {
            nb_blocks = Convert.ToInt32(IniReadValue(type, "NB"));
            sz_blocks = Convert.ToInt32(IniReadValue(type, "SZ"));
            cardTypeTb.Text = IniReadValue(type, "Name");

            // The window title gains the Name value, giving "Card Tool - Read/Write Card :
            // <Name>".
            this.Text = this.Text + " : " + cardTypeTb.Text;

            le_max = Convert.ToInt32(IniReadValue(type, "LE"));
        }

        /// <summary>
        /// Each of ORANGE and RED is "NO", an inclusive range "a-b", a comma list "a,b,c" or a
        /// single block number. A dash is checked before a comma, and an absent key reads as empty,
        /// which is not "NO" and makes Convert.ToInt32 throw.
        /// </summary>
        public void WritableBlocks()
        {
            // orange blocks (warning to user) and red blocks (read-only)
            char[] delimiterChars1 = { '-' };
            char[] delimiterChars2 = { ',' };

            string list_block_orange;
            string[] tableau_block;

            int block1, block2;

            list_block_orange = IniReadValue(type, "ORANGE");

            if (list_block_orange != "NO")
            {
                if (list_block_orange.Contains("-"))
                {
                    tableau_block = list_block_orange.Split(delimiterChars1);
                    block1 = Convert.ToInt32(tableau_block[0]);
                    block2 = Convert.ToInt32(tableau_block[1]);

                    // Inclusive bounds: "4-6" marks blocks 4, 5 and 6.
                    for (int i = block1; i < block2 + 1; i++)
                        writable[i] = "orange";
                }
                else if (list_block_orange.Contains(","))
                {
                    tableau_block = list_block_orange.Split(delimiterChars2);

                    for (int i = 0; i < tableau_block.Length; i++)
                        writable[Convert.ToInt32(tableau_block[i])] = "orange";
                }
                else writable[Convert.ToInt32(list_block_orange)] = "orange";
            }

            string list_block_red;
            string[] tableau_block_red;

            // RED is applied after ORANGE, so red overrides orange for any block in both lists.
            list_block_red = IniReadValue(type, "RED");

            if (list_block_red != "NO")
            {
                if (list_block_red.Contains("-"))
                {
                    tableau_block_red = list_block_red.Split(delimiterChars1);
                    int block1_red, block2_red;
                    block1_red = Convert.ToInt32(tableau_block_red[0]);
                    block2_red = Convert.ToInt32(tableau_block_red[1]);
                    for (int i = block1_red; i < block2_red + 1; i++)
                        writable[i] = "red";
                }
                else if (list_block_red.Contains(","))
                {
                    tableau_block_red = list_block_red.Split(delimiterChars2);
                    for (int i = 0; i < tableau_block_red.Length; i++)
                        writable[Convert.ToInt32(tableau_block_red[i])] = "red";
                }
                else writable[Convert.ToInt32(list_block_red)] = "red";
            }
        }

        /// <summary>
        /// Runs on ReadThread the first time and on the UI thread for later reads. Four type codes
        /// take the sector-by-sector Mifare path and all other types take ReadCard.
        /// </summary>
        public void ReadFullCard()
        {
            if (type != "0001" && type != "0002" && type != "0200" && type != "0400")
            {
                ReadCard();
            }
            else
            {
                ReadMifareCard(type);
            }
            // Invoke runs FullLoadDataTable on the UI thread; it needs the handle created in the
            // constructor, and any exception, for example after the form is gone, is swallowed.
            try
            {
                Invoke(ThReadDeleg);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns the value from type_card.ini in the application's startup folder, or "" when the
        /// key is absent; the 500-character buffer bounds the value length.
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            StringBuilder temp = new StringBuilder(500);
            GetPrivateProfileString(Section, Key, "", temp, 500, Application.StartupPath + "/type_card.ini");
            return temp.ToString();
        }


        /// <summary>
        /// Reads the card in one command when it fits, or in chunks when le_max is smaller than the
        /// card. Example: 16 blocks of 4 bytes give 64 bytes, so the command is "FF B0 00 00 40".
        /// </summary>
        public void ReadCard()
        {
            if (nb_blocks > 0 && sz_blocks > 0 && ((sz_blocks * nb_blocks) < MAX_DATA_OUT) && le_max >= (sz_blocks * nb_blocks))
            {
                // The total fits in one byte here because the condition keeps it below
                // MAX_DATA_OUT (254).
                byte nb_bytes = (byte)(sz_blocks * nb_blocks);
                string totalblockstr = "FF B0 00 00 " + String.Format("{0:X02}", nb_bytes);

                CAPDU ReadCommand = new CAPDU(totalblockstr);
                RAPDU Response = ConnectAndTransmit(ReadCommand);
                // The response is the data plus two status bytes; only a full-length answer
                // replaces cardContent and marks all bytes as read, otherwise the buffer keeps its
                // earlier content.
                if (Response.Bytes.Length == ((nb_blocks * sz_blocks) + 2))
                {
                    cardContent = Response.data.Bytes;
                    cpt_read_done = nb_blocks * sz_blocks;
                }
            }
            else if (le_max < (sz_blocks * nb_blocks))
            {
                ReadCard_Sequential();
            }
        }

        /// <summary>
        /// Reads le_max bytes per command, with the start block number derived from the byte
        /// offset, then reads the remainder. Example: 100 blocks of 4 bytes and le_max 128 give 3
        /// full reads at blocks 0, 32 and 64, then 16 bytes at block 96.
        /// </summary>
        public void ReadCard_Sequential()
        {
            int index = 0; // index in the card content buffer
            int i, k, j;
            int nb_read = 0;

            // reading all full packets
            for (i = 0; i < ((sz_blocks * nb_blocks) / le_max); i++)
            {
                // P1 and P2 carry the first block number split into high and low bytes.
                CAPDU ReadCommand = new CAPDU(0xFF, 0xB0, (byte)(((index / sz_blocks) & 0xFF00) >> 8), (byte)((index / sz_blocks) & 0xFF), (byte)le_max);
                RAPDU Response = ConnectAndTransmit(ReadCommand);
                // A reply that is not 90 00, or carries no data, ends the loop of full chunks.
                if (Response.Bytes.Length > 2 && Response.SW1 == 0x90 && Response.SW2 == 0x00)
                {
                    for (j = 0; j < Response.data.Bytes.Length; j++)
                    {
                        cardContent[index + j] = Response.data.Bytes[j];
                    }
                    // index advances by le_max on success, and the next P1/P2 is index /
                    // sz_blocks.
                    index += le_max;
                    cpt_read_done = index;
                    nb_read++;
                }
                else break;
            }
            // reading last data
            k = (sz_blocks * nb_blocks) % le_max;
            if (k > 0) // if modulo is == 0, no more data to read
            {
                // Same command as the full chunks, but the length is the remainder k.
                CAPDU ReadCommand = new CAPDU(0xFF, 0xB0, (byte)(((index / sz_blocks) & 0xFF00) >> 8), (byte)((index / sz_blocks) & 0xFF), (byte)k);
                RAPDU Response = ConnectAndTransmit(ReadCommand);
                if (Response.Bytes.Length > 2 && Response.SW1 == 0x90 && Response.SW2 == 0x00)
                {
                    for (j = 0; j < Response.data.Bytes.Length; j++)
                    {
                        cardContent[index + j] = Response.data.Bytes[j];
                    }
                    cpt_read_done = index + j - 1;
                }
            }
        }

        /// <summary>
        /// Reads sector by sector with a 0xF3 command. Sectors 0–31 start at block sector*4 and ask
        /// for 0x30 bytes (three 16-byte blocks); sectors 32 and up start at 0x80 + 16*(sector-32)
        /// and ask for 0xF0 bytes (fifteen blocks). After each sector, index moves one more block
        /// so the unread block keeps its row.
        /// </summary>
        public void ReadMifareCard(string type)
        {
            int nb_sectors = 0x10, i, j;
            RAPDU Response;
            int index = cpt_read_done;

            int start_block = 0;

            // Resumes from cpt_read_done: with 16-byte blocks a small sector fills 0x40 bytes and
            // a large one 0x100. Example: 0x900 bytes read gives (0x900 - 0x800) / 0x100 + 0x20 =
            // sector 33.
            if (cpt_read_done > 0)
            {
                if (cpt_read_done <= 0x800)
                {
                    start_block = cpt_read_done / 0x40;
                }
                else
                {
                    start_block = ((cpt_read_done - 0x800) / 0x100) + 0x20;
                }
            }

            // nb_sectors is the sector count the loop stops at: 0x10 by default and 0x28 (40) for
            // these two types.
            if (type == "0002" || type == "0200")
            {
                nb_sectors = 0x28;
            }

            // nb_sectors is 0x10 (16 sectors) unless the type sets it to 0x28 (40).
            for (byte sector = (byte)(start_block); sector < nb_sectors; sector++)
            {
                byte block_numb = (byte)(sector * 4);
                byte block_read = 0x30;
                if (sector > 31)
                {
                    block_numb = (byte)(0x80 + 16 * (sector - 32));
                    block_read = 0xF0;
                }
                CAPDU ReadCommand = new CAPDU(0xFF, 0xF3, 0x00, block_numb, block_read);
                Response = ConnectAndTransmit(ReadCommand);

                if (Response.Bytes.Length > 2 && Response.SW1 == 0x90 && Response.SW2 == 0x00)
                {
                    for (j = 0; j < Response.data.Bytes.Length; j++)
                    {
                        cardContent[index + j] = Response.data.Bytes[j];
                    }
                    // The read data is copied at the current offset, then index skips past it and
                    // the extra block. Example: a small sector advances 48 + 16 = 64 bytes.
                    index = index + Response.data.Bytes.Length;
                    // on saute les blocs 3, 7, 11 et 15 qui ne doivent pas être lu
                    index += sz_blocks;

                    cpt_read_done = index;

                    // After each sector that reads, the log names the sector, and getLastAuthKey
                    // appends which key the reader used.
                    InfoText += "\n\nKey to read sector " + sector + " :\n";
                    getLastAuthKey();
                }
                else
                {
                    // A sector that fails keeps its rows, so the later sectors stay in place.
                    // cpt_read_done stays after the last sector read: a later call tries it again.
                    index += block_read + sz_blocks;
                }
            }
        }

        //method to read mifare card by trying keys stored in keys table

        public RAPDU AuthAndReadMif(byte sector)
        {
            // Tries the set keys in slots 0–3 and then 16–19, connecting before each try. It keeps
            // the connection and stops at the first 90 00, and disconnects after each failure.
            // byteToString maps 0–3 to "00"–"03" and 16–19 to "10"–"13", matching the names in
            // keys.
            RAPDU Response = null;
            byte j;
            for (j = 0; j < 4; j++)
            {
                if (keys[byteToString(j)] != "")
                {
                    MessageBox.Show(byteToString(j) + ": Trying with key :" + keys[byteToString(j)]);
                    // The slot number j goes into P2 of the command; the sector argument only
                    // appears in the InfoText line.
                    SCARD.DefaultCardChannel.Connect();
                    Response = SCARD.DefaultCardChannel.Transmit(new CAPDU(0xFF, 0xF3, 0x00, j, keys[byteToString(j)]));
                    MessageBox.Show("RESp : " + Response.AsString());
                    if (Response.SW1 == 0x90 && Response.SW2 == 0x00)
                    {
                        lastApduOut = Response.AsString();
                        InfoText += "Reading sector " + sector + " with key " + j + " (" + keys[byteToString(j)] + ") ";
                        break;
                    }
                    else
                    {
                        SCARD.DefaultCardChannel.Disconnect();
                    }
                }
            }
            // The second range runs only when no key in slots 0–3 gave 90 00, or none was set
            // (Response still null).
            if (Response == null || Response.SW1 != 0x90 || Response.SW2 != 0x00)
            {
                for (j = 16; j < 20; j++)
                {
                    if (keys[byteToString(j)] != "")
                    {
                        SCARD.DefaultCardChannel.Connect();
                        Response = SCARD.DefaultCardChannel.Transmit(new CAPDU(0xFF, 0xF3, 0x00, j, keys[byteToString(j)]));
                        if (Response.SW1 == 0x90 && Response.SW2 == 0x00)
                        {
                            lastApduOut = Response.AsString();
                            InfoText += "Reading sector " + sector + " with key " + j + " (" + keys[byteToString(j)] + ") ";
                            break;
                        }
                        else
                        {
                            SCARD.DefaultCardChannel.Disconnect();
                        }
                    }
                }
            }
            // Null when no slot held a key; otherwise the last response, whether it succeeded or
            // not.
            return Response;
        }

        // Loading data in the text boxes
        public void FullLoadDataTable()
        {
            // Resizes the boxes for the card geometry and rebuilds block numbers, hex and ASCII
            // from cardContent. checkLine is false during the rebuild, so the appends do not run
            // the TextChanged mirroring.
            int i, j;
            int k = 0;
            checkLine = false;
            NbBlocksTb.Text = this.nb_blocks.ToString();
            SizeBlocksTb.Text = this.sz_blocks.ToString();

            // The ASCII box is at least minAscii wide and every box at least minHeight tall: 1
            // block of 2 bytes still gives 24 × 240 px.
            int newAsciiWidth = ciAsciiWidth * sz_blocks;
            if (newAsciiWidth < minAscii) newAsciiWidth = minAscii;
            int newHeight = (int)(ciLineHeight * nb_blocks);
            if (newHeight < minHeight) newHeight = minHeight;

            CardDataTable = new DataTable();
            CardAsciiTable = new DataTable();
            richTextBoxASCII.Size = new Size(newAsciiWidth, newHeight);
            richTextBoxHex.Size = new Size(ciHexWidth * sz_blocks, newHeight);
            richTextBoxBlock.Size = new Size(richTextBoxBlock.Size.Width, newHeight);
            richTextBoxInfo.Size = new Size(richTextBoxInfo.Size.Width, newHeight);
            // The boxes sit left to right, each 5 px after the previous one's right edge.
            richTextBoxASCII.Location = new Point(richTextBoxHex.Location.X + richTextBoxHex.Size.Width + 5, richTextBoxASCII.Location.Y);
            richTextBoxInfo.Location = new Point(richTextBoxASCII.Location.X + richTextBoxASCII.Size.Width + 5, richTextBoxInfo.Location.Y);

            richTextBoxBlock.Clear();
            richTextBoxASCII.Clear();
            richTextBoxHex.Clear();

            // One text line per block: hex bytes joined by single spaces, one character per byte
            // in ASCII. A block 41 42 43 44 gives "41 42 43 44" and "ABCD".
            for (i = 0; i < nb_blocks; i++)
            {
                richTextBoxBlock.AppendText(i.ToString());
                for (j = 0; j < sz_blocks; j++)
                {
                    richTextBoxHex.AppendText(String.Format("{0:X02}", cardContent[k]));
                    if (j < (sz_blocks - 1))
                    {
                        richTextBoxHex.AppendText(" ");
                    }
                    richTextBoxASCII.AppendText(byteToAscii(cardContent[k]));
                    k++;
                }
                // Newlines go only between lines, never after the last one; GetLine and the
                // rollbacks measure the last line up to the end of the text because of this.
                if (i < (nb_blocks - 1))
                {
                    richTextBoxBlock.AppendText("\n");
                    richTextBoxASCII.AppendText("\n");
                    richTextBoxHex.AppendText("\n");
                }
            }
            richTextBoxInfo.Text = InfoText;

            ApduRecvTb.Text = lastApduOut;
            ApduSentTb.Text = lastApduIn;
            // From here, user edits in the hex and ASCII boxes are mirrored and checked.
            checkLine = true;
            this.panelMain.Focus();
        }

        /// <summary>
        /// For the four Mifare type codes only, sends a control buffer to the reader and, when the
        /// two-byte reply starts with 0, decodes its second byte into InfoText.
        /// </summary>
        private void getLastAuthKey()
        {
            if (type == "0001" || type == "0002" || type == "0200" || type == "0400")
            {
                CardBuffer reply = SCARD.DefaultCardChannel.Control(new CardBuffer("5833"));

                if (reply.Bytes.Length == 2 && reply.Bytes[0] == 0)
                {
                    decodeKey(reply.Bytes[1]);
                }
            }
        }

        /// <summary>
        /// Bit 7 adds "key in RAM", bit 6 adds "key in EEPROM", bit 5 picks B over A, and the low
        /// four bits are the slot. Example: 0xA3 gives "key in RAM - B - 03".
        /// </summary>
        private void decodeKey(byte key)
        {
            byte ram = 1 << 7;
            byte eeprom = 1 << 6;
            byte A_and_B = 1 << 5;
            byte slot = (byte)(key & 0x0F);

            if ((key & ram) > 0)
            {
                InfoText += "key in RAM ";
            }
            if ((key & eeprom) > 0)
            {
                InfoText += "key in EEPROM ";
            }
            if ((key & A_and_B) > 0)
            {
                InfoText += "- B ";
            }
            else
            {
                InfoText += "- A ";
            }
            // Slots 0–15 are all below 0x20, so byteToString always renders them as two hex
            // digits.
            InfoText += "- " + byteToString(slot) + "\n";
        }

        /// <summary>
        /// Bytes 0x20–0x7F show as their character and all others as "."; 0x41 gives "A" and 0x0A
        /// gives ".". A real 0x2E also shows ".", and LineFromAsciiTbToHexTb handles this overlap.
        /// </summary>
        public String byteToAscii(byte value)
        {
            if ((value < 0x20) || (value > 0x7F))
            {
                return ".";
            }
            return Convert.ToChar(value).ToString();
        }

        /// <summary>
        /// Same range test as byteToAscii, but bytes outside it become two hex digits instead of a
        /// dot; 0x10 gives "10" and 0x41 gives "A".
        /// </summary>
        public String byteToString(byte value)
        {
            if ((value < 0x20) || (value > 0x7F))
            {
                return String.Format("{0:X02}", value);
            }
            return Convert.ToChar(value).ToString();
        }

        /// <summary>
        /// Handler for orange blocks: after OK, finds the block whose button sent the click and
        /// writes it. Red blocks have null entries and never match.
        /// </summary>
        private void WritingButtonW_Click(object sender, EventArgs e)
        {
            DialogResult result = MessageBox.Show("It is not recommended that you write data on this block.\nMake sure that you have fully understood card documentation before writing.\nContinue anyway?", "Warning", MessageBoxButtons.OKCancel);

            if (result == DialogResult.Cancel) return;
            else
            {
                for (int i = 0; i < nb_blocks; i++)
                {
                    if (sender.Equals(WritingButtons[i]))
                    {
                        WriteBlock(i);
                    }
                }
            }
        }

        /// <summary>
        /// Handler for green blocks: writes the block whose button sent the click, without a
        /// warning.
        /// </summary>
        private void WritingButton_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < nb_blocks; i++)
            {
                if (sender.Equals(WritingButtons[i]))
                {
                    WriteBlock(i);
                }
            }
        }

        /// <summary>
        /// Builds a write command from the block's grid cells, parsed as hex. The block number is
        /// split into P1 (high byte) and P2 (low byte): block 300 gives P1 0x01 and P2 0x2C. The
        /// four Mifare type codes use 0xF4 and all other types use 0xD6.
        /// </summary>
        public void WriteBlock(int block)
        {
            byte[] writeDatas = new byte[sz_blocks];
            for (int j = 0; j < sz_blocks; j++)
            {
                writeDatas[j] = Convert.ToByte(int.Parse(this.cardContentDg.Rows[block].Cells[j].Value.ToString(),
                                                                                                                   System.Globalization.NumberStyles.HexNumber));
            }
            CAPDU write;

            if (type != "0001" && type != "0002" && type != "0200" && type != "0400")
            {
                write = new CAPDU(0xFF,
                                  0xD6,
                                  (byte)((block & 0xFF00) >> 8),
                                  (byte)(block & 0xFF),
                                  writeDatas);
            }
            else
            {
                write = new CAPDU(0xFF,
                                  0xF4,
                                  (byte)((block & 0xFF00) >> 8),
                                  (byte)(block & 0xFF),
                                  writeDatas);
            }
            // The command is shown before it is sent; the dialog is informational and does not
            // cancel.
            MessageBox.Show("Writing data to card with APDU :\n" + write.AsString());
            RAPDU resp = ConnectAndTransmit(write);

            this.ApduSentTb.Text = lastApduIn;
            this.ApduRecvTb.Text = lastApduOut;

            // The pending grid row is cleared whether or not the card accepted the data.
            this.CurrentLine = -1;
            // The local copy takes the bytes only once the card has taken them.
            for (int j = 0; j < sz_blocks && resp.SW1 == 0x90 && resp.SW2 == 0x00; j++)
            {
                this.cardContent[((block) * sz_blocks) + j] = Convert.ToByte(int.Parse(this.cardContentDg.Rows[block].Cells[j].Value.ToString(),
                                                                                                 System.Globalization.NumberStyles.HexNumber));

                this.CardAsciiDg.Rows[block].Cells[j].Value = this.byteToAscii(this.cardContent[((block) * sz_blocks) + j]);
            }
        }

        /// <summary>
        /// Same write as WriteBlock, but the data comes from the line's first sz_blocks tokens in
        /// richTextBoxHex. GetLine also moves that box's selection. The command and response are
        /// logged in the info box, and cardContent changes only on 90 00.
        /// </summary>
        public void WriteLine(int line)
        {
            byte[] writeDatas = new byte[sz_blocks];
            // richTextBoxHex treatment to extract datas (hex values)
            string[] s1 = GetLine(this.richTextBoxHex, line).Split('\n');
            // The line text is split on single spaces, so "0A 1B 2C 3D" gives 0x0A, 0x1B, 0x2C and
            // 0x3D.
            string[] s2 = s1[0].Split(' ');
            for (int i = 0; i < sz_blocks; i++)
            {
                writeDatas[i] = Convert.ToByte(int.Parse(s2[i],
                                                                                   System.Globalization.NumberStyles.HexNumber));
            }
            CAPDU write;
            if (type != "0001" && type != "0002" && type != "0200" && type != "0400")
            {
                write = new CAPDU(0xFF,
                                  0xD6,
                                  (byte)((line & 0xFF00) >> 8),
                                  (byte)(line & 0xFF),
                                  writeDatas);
            }
            else
            {
                write = new CAPDU(0xFF,
                                  0xF4,
                                  (byte)((line & 0xFF00) >> 8),
                                  (byte)(line & 0xFF),
                                  writeDatas);
            }
            RAPDU resp = ConnectAndTransmit(write);

            this.richTextBoxInfo.Text += "Sending " + lastApduIn + "\n";
            this.richTextBoxInfo.Text += "Received " + lastApduOut + "\n";
            // move cursor to end of textbox
            this.richTextBoxInfo.Select(this.richTextBoxInfo.Text.Length, 0);
            this.richTextBoxInfo.ScrollToCaret();

            // The grid's pending row is reset here too; the caller, write(), clears
            // CurrentLineChanged.
            this.CurrentLine = -1;

            // The local copy takes the written bytes once the card has taken them, so later
            // rollbacks and comparisons use them.
            for (int j = 0; j < sz_blocks && resp.SW1 == 0x90 && resp.SW2 == 0x00; j++)
            {
                this.cardContent[((line) * sz_blocks) + j] = writeDatas[j];
            }
        }

        /// <summary>
        /// Each command opens its own connection to the card and closes it afterwards, so no card
        /// session lasts from one command to the next.
        /// </summary>
        public RAPDU ConnectAndTransmit(CAPDU ApduIn)
        {
            SCARD.DefaultCardChannel.Connect();
            RAPDU resp = Transmit(ApduIn);
            SCARD.DefaultCardChannel.Disconnect();
            return resp;
        }

        /// <summary>
        /// Every command and response passes through here, which keeps lastApduIn and lastApduOut
        /// current for the status boxes and the status bar.
        /// </summary>
        public RAPDU Transmit(CAPDU ApduIn)
        {
            RAPDU ApduOut = null;
            SCARD.DefaultCardChannel.Transmit(ApduIn, ref ApduOut);
            this.lastApduIn = ApduIn.AsString();
            this.lastApduOut = ApduOut.AsString() + " - " + ApduOut.SWString;
            // Any status other than 90 00 is appended to InfoText, which the info box shows at the
            // next FullLoadDataTable.
            if (ApduOut.SW1 != 0x90 || ApduOut.SW2 != 0x00)
            {
                string errStr = "Error while sending " + ApduIn.AsString() + " :\n " + ApduOut.AsString() + " - " + ApduOut.SWString;
                InfoText += errStr + "\n";
            }

            return ApduOut;
        }

        /// <summary>
        /// Turns hex text into bytes: "0x" prefixes and spaces are removed, and the digits are
        /// regrouped in pairs. Example: "0xFF 0xA0" becomes "FFA0", then "FF A0", then { 0xFF, 0xA0
        /// }. An odd digit count makes Substring throw on the last pair, and an empty string makes
        /// int.Parse throw.
        /// </summary>
        private byte[] createByteArrayFromStr(string StrIn)
        {
            string strOut = StrIn.Replace("0x", "").Replace(" ", "");
            // Spaces were removed on the line above, so this test always passes and the pairing
            // below always runs.
            if (!strOut.Contains(" "))
            {
                string space = "";
                for (int j = 0; j < strOut.Length; j += 2)
                {
                    space += strOut.Substring(j, 2) + " ";
                }
                strOut = space;
            }
            char[] delimiterChars = { ' ' };
            String temp = strOut;
            if (strOut.EndsWith(" "))
            {
                temp = strOut.Substring(0, strOut.Length - 1);
            }
            string[] words = temp.Split(delimiterChars);
            byte[] byteArray = new byte[words.Length];
            for (int i = 0; i < words.Length; i++)
            {
                byteArray[i] = Convert.ToByte(int.Parse(words[i],
                                System.Globalization.NumberStyles.HexNumber));
            }

            return byteArray;
        }

        /// <summary>
        /// Formats bytes as two-digit hex joined by single spaces, with no trailing space; an empty
        /// array gives "".
        /// </summary>
        private string createStrFromByteArray(byte[] byteArray)
        {
            string str = "";
            if (byteArray.Length <= 0) return str;
            for (int i = 0; i < (byteArray.Length - 1); i++)
            {
                str += String.Format("{0:X02}", byteArray[i]) + " ";
            }
            str += String.Format("{0:X02}", byteArray[byteArray.Length - 1]);
            return str;
        }

        /// <summary>
        /// Opens the key dialog without blocking, passing this form and the current keys
        /// collection.
        /// </summary>
        private void SetKeysBut_Click(object sender, EventArgs e)
        {
            KeysDlg = new KeysFrm(this, keys);
            KeysDlg.Show();
        }

        /// <summary>
        /// Replaces the stored keys, then loads each non-empty key into the reader with an 0x82
        /// command whose P2 is the slot name parsed as hex: "12" gives 0x12. Each load's response
        /// is shown in a dialog and logged.
        /// </summary>
        public void setKeys(NameValueCollection keys_in)
        {
            keys = keys_in;
            foreach (string key in keys_in.AllKeys)
            {
                if (keys_in[key] != "")
                {
                    CAPDU cmd = new CAPDU(0xFF, 0x82, 0x00, Convert.ToByte(int.Parse(key, System.Globalization.NumberStyles.HexNumber))
                                                        , createByteArrayFromStr(keys_in[key]));
                    RAPDU resp = ConnectAndTransmit(cmd);
                    MessageBox.Show(resp.AsString());
                    this.richTextBoxInfo.Text += "Loading key [" + key + "] " + keys_in[key] + "\n";
                    // move cursor to end of textbox
                    this.richTextBoxInfo.Select(this.richTextBoxInfo.Text.Length, 0);
                    this.richTextBoxInfo.ScrollToCaret();
                }
            }
        }



        /// <summary>
        /// Adds a write button for each non-red block to the right of the grid. With 16-byte
        /// blocks, X is 287 + 25*16 + 15 = 702, and Y moves down 22 px per block. Orange blocks get
        /// the warning handler.
        /// </summary>
        public void CreateWriteButtons()
        {
            WritingButtons = new Button[nb_blocks];
            for (int i = 0; i < nb_blocks; i++)
            {
                if (this.writable[i] != "red")
                {
                    this.WritingButtons[i] = new Button();
                    this.WritingButtons[i].Location = new System.Drawing.Point(this.cardContentDg.Location.X + (this.COL_WIDTH * this.sz_blocks) + 15, this.cardContentDg.Location.Y + ((i + 1) * 22));
                    this.WritingButtons[i].Name = "button" + i.ToString();
                    this.WritingButtons[i].Size = new System.Drawing.Size(41, 22);
                    this.WritingButtons[i].Image = CardTool.Properties.Resources.rec_icon;
                    this.WritingButtons[i].UseVisualStyleBackColor = true;
                    if (writable[i] == "orange")
                        this.WritingButtons[i].Click += new System.EventHandler(this.WritingButtonW_Click);
                    else
                        this.WritingButtons[i].Click += new System.EventHandler(this.WritingButton_Click);
                    this.Controls.Add(this.WritingButtons[i]);
                }
            }
        }

        /// <summary>
        /// A three-state toggle driven by the button's text: start a background read, suspend it
        /// and show what was read, or read again on the UI thread.
        /// </summary>
        private void butRead_Click(object sender, EventArgs e)
        {
            MessageBox.Show("butRead is Disabled!");
            if (butRead.Text == "Start Reading")
            {
                butRead.Text = "Stop Reading";
                ReadThread = new Thread(new ThreadStart(this.ReadFullCard));
                // A paused read is never resumed; it must not keep the program alive.
                ReadThread.IsBackground = true;
                ReadThread.Start();
            }
            else if (butRead.Text == "Stop Reading")
            {
                // Suspends the reader thread, closes the card connection and rebuilds the views
                // from the bytes read so far.
                butRead.Text = "Resume Reading";
                if (ReadThread != null)
                {
                    try
                    {
                        ReadThread.Suspend();
                        SCARD.DefaultCardChannel.Disconnect();
                        this.FullLoadDataTable();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
            else
            {
                // Instead of resuming the suspended thread, this reads again synchronously on the
                // UI thread; ReadMifareCard continues from cpt_read_done.
                if (ReadThread != null)
                {
                    try
                    {
                        ReadFullCard();
                        this.FullLoadDataTable();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
        }


        /// <summary>
        /// Accepts one or two hex digits. Bad input restores the cell from cardContent. A value
        /// whose text differs from the two-digit form of the stored byte marks the row as pending,
        /// so "a" over 0x0A counts as a change.
        /// </summary>
        private void cardContentDg_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            string hexInp = System.Convert.ToString(this.cardContentDg.Rows[e.RowIndex].Cells[e.ColumnIndex].Value);
            Regex InputCheck = new Regex("^[0-9a-fA-F]{1,2}$");
            if (!InputCheck.IsMatch(hexInp))
            {
                MessageBox.Show("Only hexadecimal values between 0 and FF allowed.");
                this.cardContentDg.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = String.Format("{0:X02}", this.cardContent[(e.RowIndex * sz_blocks) + e.ColumnIndex]);
            }
            else if (this.cardContentDg.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString() != String.Format("{0:X02}", this.cardContent[(e.RowIndex * sz_blocks) + e.ColumnIndex]))
            {
                this.CurrentLine = e.RowIndex;
            }
        }


        /// <summary>
        /// Edits on red rows are cancelled. When a different row is still pending, the user
        /// chooses: No restores its cells from cardContent, Yes writes it (after a warning for
        /// orange rows). The pending mark is cleared either way.
        /// </summary>
        private void cardContentDg_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (this.writable[e.RowIndex] == "red")
            {
                MessageBox.Show("Cells from this line cannot be changed");
                e.Cancel = true;
            }

            if (this.CurrentLine != -1 && this.CurrentLine != e.RowIndex)
            {
                string query = "You haven't recorded block " + this.CurrentLine + "\n" +
                               "Would you like to write it to card ?";

                DialogResult result = MessageBox.Show(query, "Record", MessageBoxButtons.YesNo);

                if (result == DialogResult.No)
                {
                    for (int j = 0; j < sz_blocks; j++)
                    {
                        cardContentDg.Rows[this.CurrentLine].Cells[j].Value = String.Format("{0:X02}", this.cardContent[(this.CurrentLine * sz_blocks) + j]);
                    }
                }
                else
                {
                    if (this.writable[this.CurrentLine] == "orange")
                    {
                        DialogResult res = MessageBox.Show("It is not recommended that you write data on this block.\nMake sure that you have fully understood card documentation before writing.\nContinue anyway?", "Warning", MessageBoxButtons.OKCancel);
                        if (res != DialogResult.Cancel)
                            this.WriteBlock(this.CurrentLine);
                    }
                    else
                        this.WriteBlock(this.CurrentLine);
                }
                this.CurrentLine = -1;
            }
        }


        private void ButStart_Click(object sender, EventArgs e)
        {
            StartReading();
        }

        /// <summary>
        /// The first call starts ReadThread; later calls read on the UI thread and then refresh,
        /// once ReadThread has ended or is paused.
        /// </summary>
        private void StartReading()
        {
            // A read still running and not suspended makes this a no-op, so repeated clicks do not
            // start a second read.
            if (ReadThread != null && ReadThread.IsAlive && (ReadThread.ThreadState & ThreadState.Suspended) == 0)
            {
                return;
            }
            if (ReadThread != null)
            {
                try
                {
                    // Here ReadFullCard runs on the UI thread, so its Invoke calls
                    // FullLoadDataTable directly before the explicit call below.
                    ReadFullCard();
                    this.FullLoadDataTable();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else
            {
                ReadThread = new Thread(new ThreadStart(this.ReadFullCard));
                // A paused read is never resumed; it must not keep the program alive.
                ReadThread.IsBackground = true;
                ReadThread.Start();
            }
        }

        /// <summary>
        /// Suspends the read and shows the bytes read so far. Suspending a thread that has already
        /// finished throws, and the message is shown.
        /// </summary>
        private void butPause_Click(object sender, EventArgs e)
        {
            if (ReadThread != null)
            {
                try
                {
                    ReadThread.Suspend();
                    SCARD.DefaultCardChannel.Disconnect();
                    this.FullLoadDataTable();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Mirrors a user edit of the hex box into the ASCII box, but only on the pending line or
        /// when no line is pending. An edit on a red line is undone from cardContent and the
        /// pending mark is cleared.
        /// </summary>
        private void richTextBoxHex_TextChanged(object sender, EventArgs e)
        {
            // Captured before the mirroring, because GetLine changes the selection;
            // LineFromHexTbToAsciiTb restores the caret from this value.
            int cursor = this.richTextBoxHex.SelectionStart;
            if (this.checkLine)
            {
                if (this.CurrentLineChanged == -1 || this.CurrentLineChanged == this.richTextBoxHex.GetLineFromCharIndex(this.richTextBoxHex.SelectionStart))
                {
                    this.CurrentLineChanged = this.richTextBoxHex.GetLineFromCharIndex(this.richTextBoxHex.SelectionStart);
                    this.toolStripLabel.Text = "You are modifying line " + this.CurrentLineChanged;
                    if (this.writable[this.richTextBoxHex.GetLineFromCharIndex(this.richTextBoxHex.SelectionStart)] == "red")
                    {
                        MessageBox.Show("Data from this line cannot be changed.");
                        RollBackLineHex(this.richTextBoxHex, this.CurrentLineChanged);
                        this.CurrentLineChanged = -1;
                        return;
                    }
                    LineFromHexTbToAsciiTb(this.CurrentLineChanged, cursor);
                }
            }
        }

        /// <summary>
        /// Selects the single character at the given position in the hex box.
        /// </summary>
        private void checkHex(int cursor)
        {
            this.richTextBoxHex.Select(cursor, 1);
        }

        /// <summary>
        /// Selects line Line in Tb and returns its text. Other lines stop one character before the
        /// next line's start, leaving out the newline; the last line runs to the end. Example: with
        /// 4-byte blocks, "00 11 22 33" at 0 and the next line at 12 give 11 characters.
        /// </summary>
        private string GetLine(RichTextBox Tb, int Line)
        {
            int firstChar, numChar;

            firstChar = Tb.GetFirstCharIndexFromLine(Line);
            if (Line != nb_blocks - 1) // if it's not the last line
            {
                numChar = Tb.GetFirstCharIndexFromLine(Line + 1) - Tb.GetFirstCharIndexFromLine(Line) - 1; // num caract = first caract index of next line - 1
            }
            else
            {
                numChar = Tb.Text.Length - Tb.GetFirstCharIndexFromLine(Line);
            }
            Tb.Select(firstChar, numChar);
            return Tb.SelectedText;
        }

        /// <summary>
        /// Replaces line Line with the hex of cardContent, with checkLine off so the replacement is
        /// not taken as an edit. The line's extent is measured in richTextBoxHex, so callers pass
        /// that box.
        /// </summary>
        private void RollBackLineHex(RichTextBox Tb, int Line)
        {
            int firstChar, numChar;

            firstChar = Tb.GetFirstCharIndexFromLine(Line);
            if (Line != nb_blocks - 1) // if it's not the last line
            {
                numChar = richTextBoxHex.GetFirstCharIndexFromLine(Line + 1) - richTextBoxHex.GetFirstCharIndexFromLine(Line) - 1; // num caract = first caract index of next line - 1
            }
            else
            {
                numChar = richTextBoxHex.Text.Length - richTextBoxHex.GetFirstCharIndexFromLine(Line);
            }
            Tb.Select(firstChar, numChar);
            string newLine = "";
            for (int j = 0; j < sz_blocks; j++)
            {
                newLine += String.Format("{0:X02}", this.cardContent[(Line * sz_blocks) + j]);
                if (j < (sz_blocks - 1))
                {
                    newLine += " ";
                }
            }

            this.checkLine = false;
            Tb.SelectedText = newLine;
            this.checkLine = true;
        }

        /// <summary>
        /// ASCII counterpart of RollBackLineHex: one byteToAscii character per byte, measured in
        /// richTextBoxASCII.
        /// </summary>
        private void RollBackLineAscii(RichTextBox Tb, int Line)
        {
            int firstChar, numChar;

            firstChar = Tb.GetFirstCharIndexFromLine(Line);
            if (Line != nb_blocks - 1) // if it's not the last line
            {
                numChar = richTextBoxASCII.GetFirstCharIndexFromLine(Line + 1) - richTextBoxASCII.GetFirstCharIndexFromLine(Line) - 1; // num caract = first caract index of next line - 1
            }
            else
            {
                numChar = richTextBoxASCII.Text.Length - richTextBoxASCII.GetFirstCharIndexFromLine(Line);
            }
            Tb.Select(firstChar, numChar);
            string newLine = "";
            for (int j = 0; j < sz_blocks; j++)
            {
                newLine += byteToAscii(this.cardContent[(Line * sz_blocks) + j]);
            }
            checkLine = false;
            Tb.SelectedText = newLine;
            checkLine = true;
        }

        /// <summary>
        /// Rebuilds line Line of the ASCII box from its hex tokens. An empty token, left by doubled
        /// spaces, becomes two spaces. The ASCII line is replaced with checkLine off, and the hex
        /// caret goes back to cursorPosition.
        /// </summary>
        private void LineFromHexTbToAsciiTb(int Line, int cursorPosition)
        {
            string LineContent = GetLine(this.richTextBoxHex, Line);

            string AsciiLine = "";
            string[] words = LineContent.Split(' ');
            for (int j = 0; j < sz_blocks; j++)
            {
                // Only the first sz_blocks tokens are used; extra tokens after a trailing space
                // are ignored.
                if (words[j] != "")
                    AsciiLine += byteToAscii(Convert.ToByte(int.Parse(words[j], System.Globalization.NumberStyles.HexNumber)));
                else
                    AsciiLine += "  ";
            }

            int numChar;
            if (Line != nb_blocks - 1) // if it's not the last line
            {
                numChar = richTextBoxASCII.GetFirstCharIndexFromLine(Line + 1) - richTextBoxASCII.GetFirstCharIndexFromLine(Line) - 1; // num caract = first caract index of next line - 1
            }
            else
            {
                numChar = richTextBoxASCII.Text.Length - richTextBoxASCII.GetFirstCharIndexFromLine(Line);
            }
            richTextBoxASCII.Select(richTextBoxASCII.GetFirstCharIndexFromLine(Line), numChar);

            this.checkLine = false;
            richTextBoxASCII.SelectedText = AsciiLine;
            this.checkLine = true;

            richTextBoxHex.DeselectAll();
            richTextBoxHex.SelectionStart = cursorPosition;
        }


        /// <summary>
        /// Each character becomes two hex digits and a space. The (byte) cast keeps only the low 8
        /// bits of the character code. A character that still shows the byte of the hex line, such
        /// as the dot of a non-printable byte, keeps that byte.
        /// </summary>
        private void LineFromAsciiTbToHexTb(int Line, int cursorPosition)
        {
            string LineContent = GetLine(this.richTextBoxASCII, Line);
            // The current hex tokens of the same line, read before it is rewritten, supply the
            // bytes that a dot or an unchanged character stands for.
            string[] words = GetLine(this.richTextBoxHex, Line).Split(' ');
            string HexLine = "";

            for (int j = 0; j < sz_blocks; j++)
            {
                byte value = (byte)LineContent[j];
                // Example: typing "." over byte 0x00 keeps 0x00 because byteToAscii(0x00) is ".",
                // while typing "A" gives 0x41.
                byte old = words[j] != "" ? Convert.ToByte(int.Parse(words[j], System.Globalization.NumberStyles.HexNumber)) : value;
                if (byteToAscii(old) == LineContent[j].ToString())
                    value = old;
                // Unlike FullLoadDataTable, every byte here is followed by a space, the last one
                // too; readers of the line ignore tokens after sz_blocks.
                HexLine +=
                    String.Format("{0:X02}", value) + " ";
            }

            int numChar;
            if (Line != nb_blocks - 1) // if it's not the last line
            {
                numChar = richTextBoxHex.GetFirstCharIndexFromLine(Line + 1) - richTextBoxHex.GetFirstCharIndexFromLine(Line) - 1; // num caract = first caract index of next line - 1
            }
            else
            {
                numChar = richTextBoxHex.Text.Length - richTextBoxHex.GetFirstCharIndexFromLine(Line);
            }
            richTextBoxHex.Select(richTextBoxHex.GetFirstCharIndexFromLine(Line), numChar);

            this.checkLine = false;
            richTextBoxHex.SelectedText = HexLine;
            this.checkLine = true;

            richTextBoxASCII.DeselectAll();
            richTextBoxASCII.SelectionStart = cursorPosition;
        }

        /// <summary>
        /// ASCII counterpart of richTextBoxHex_TextChanged, with the same pending-line and red-line
        /// rules, mirroring into the hex box.
        /// </summary>
        private void richTextBoxASCII_TextChanged(object sender, EventArgs e)
        {
            int cursor = this.richTextBoxASCII.SelectionStart;
            if (this.checkLine)
            {
                if (this.CurrentLineChanged == -1 || this.CurrentLineChanged == this.richTextBoxASCII.GetLineFromCharIndex(this.richTextBoxASCII.SelectionStart))
                {
                    this.CurrentLineChanged = this.richTextBoxASCII.GetLineFromCharIndex(this.richTextBoxASCII.SelectionStart);
                    this.toolStripLabel.Text = "You are modifying line " + this.CurrentLineChanged;
                    if (this.writable[this.richTextBoxASCII.GetLineFromCharIndex(this.richTextBoxASCII.SelectionStart)] == "red")
                    {
                        MessageBox.Show("Data from this line cannot be changed.");
                        RollBackLineAscii(this.richTextBoxASCII, this.CurrentLineChanged);
                        this.CurrentLineChanged = -1;
                        return;
                    }
                    LineFromAsciiTbToHexTb(this.CurrentLineChanged, cursor);
                }
            }
        }

        /// <summary>
        /// Spaces are not allowed, so a click between hex pairs moves the selection onto a digit.
        /// </summary>
        private void richTextBoxHex_Click(object sender, EventArgs e)
        {
            skipSpacesBack(richTextBoxHex, false);
        }

        /// <summary>
        /// Writes the pending line: from the Write menu (Ctrl+S) or after Yes in the leave-line
        /// prompt. An orange line needs OK, and Cancel restores both boxes. The pending mark is
        /// cleared in every case except when nothing was pending.
        /// </summary>
        private void write()
        {
            if (this.CurrentLineChanged == -1)
            {
                MessageBox.Show("Nothing to write");
                return;
            }

            if (this.writable[this.CurrentLineChanged] == "orange")
            {
                DialogResult result = MessageBox.Show("It is not recommended that you write data on this block.\nMake sure that you have fully understood card documentation before writing.\nContinue anyway?", "Warning", MessageBoxButtons.OKCancel);
                if (result != DialogResult.Cancel)
                    this.WriteLine(this.CurrentLineChanged);
                else
                {
                    // The line not written shows the card's bytes again.
                    RollBackLineHex(this.richTextBoxHex, this.CurrentLineChanged);
                    RollBackLineAscii(this.richTextBoxASCII, this.CurrentLineChanged);
                }
            }
            else
                this.WriteLine(this.CurrentLineChanged);
            this.toolStripLabel.Text = "Writing line " + this.CurrentLineChanged + " returned : " + this.lastApduOut;
            this.CurrentLineChanged = -1;
        }

        /// <summary>
        /// Selects the character at the caret and, if it is a newline (or a space when spaceAllowed
        /// is false), steps back one character. It steps once only: in "00 11" with the caret on
        /// the space, the second "0" gets selected.
        /// </summary>
        private void skipSpacesBack(RichTextBox Tb, bool spaceAllowed)
        {
            int selectionStart = Tb.SelectionStart;
            this.SelectOneChar(Tb);
            if (Tb.SelectedText == Convert.ToChar(0x0A).ToString()) // if we're in an empty space we move the cursor until we find a char
            {
                Tb.Select(selectionStart - 1, 1);
            }
            if ((!spaceAllowed) && (Tb.SelectedText == " "))
            {
                Tb.Select(selectionStart - 1, 1);
            }
        }

        /// <summary>
        /// Forward counterpart of skipSpacesBack: steps one character forward from a newline or a
        /// disallowed space.
        /// </summary>
        private void skipSpacesFw(RichTextBox Tb, bool spaceAllowed)
        {
            int selectionStart = Tb.SelectionStart;
            this.SelectOneChar(Tb);
            if (Tb.SelectedText == Convert.ToChar(0x0A).ToString()) // if we're in an empty space we move the cursor until we find a char
            {
                Tb.Select(selectionStart + 1, 1);
            }
            if ((!spaceAllowed) && (Tb.SelectedText == " "))
            {
                Tb.Select(selectionStart + 1, 1);
            }
        }

        /// <summary>
        /// Left is handled here by stepping back past spaces. Every key other than Right, Up, Down,
        /// A–F, the digit keys and the keypad digits is suppressed, so Backspace, Delete, Space and
        /// Enter cannot change the layout of the hex text.
        /// </summary>
        private void richTextBoxHex_KeyDown(object sender, KeyEventArgs e)
        {
            int cursor = this.richTextBoxHex.SelectionStart;
            if (e.KeyCode == Keys.Left && cursor > 0)
            {
                richTextBoxHex.SelectionStart = cursor - 1;
                this.skipSpacesBack(richTextBoxHex, false);
            }
            else if (
                (e.KeyCode != Keys.Right) &&
                (e.KeyCode != Keys.Up) &&
                (e.KeyCode != Keys.Down) &&
                (e.KeyCode != Keys.A) &&
                (e.KeyCode != Keys.B) &&
                (e.KeyCode != Keys.C) &&
                (e.KeyCode != Keys.D) &&
                (e.KeyCode != Keys.E) &&
                (e.KeyCode != Keys.F) &&
                (e.KeyCode != Keys.D0) &&
                (e.KeyCode != Keys.D1) &&
                (e.KeyCode != Keys.D2) &&
                (e.KeyCode != Keys.D3) &&
                (e.KeyCode != Keys.D4) &&
                (e.KeyCode != Keys.D5) &&
                (e.KeyCode != Keys.D6) &&
                (e.KeyCode != Keys.D7) &&
                (e.KeyCode != Keys.D8) &&
                (e.KeyCode != Keys.D9) &&
                (e.KeyCode != Keys.NumPad0) &&
                (e.KeyCode != Keys.NumPad1) &&
                (e.KeyCode != Keys.NumPad2) &&
                (e.KeyCode != Keys.NumPad3) &&
                (e.KeyCode != Keys.NumPad4) &&
                (e.KeyCode != Keys.NumPad5) &&
                (e.KeyCode != Keys.NumPad6) &&
                (e.KeyCode != Keys.NumPad7) &&
                (e.KeyCode != Keys.NumPad8) &&
                (e.KeyCode != Keys.NumPad9)
                )
            {
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Up and Down move the caret back one character, unless it is at the start, so that
        /// skipSpacesFw lands it on a digit.
        /// Moving off a pending line asks whether to write it: No restores both boxes from
        /// cardContent, Yes writes it. The caret is restored after the dialog.
        /// </summary>
        private void richTextBoxHex_KeyUp(object sender, KeyEventArgs e)
        {
            if (((e.KeyCode == Keys.Down) || (e.KeyCode == Keys.Up)) && this.richTextBoxHex.SelectionStart > 0)
            {
                this.richTextBoxHex.SelectionStart -= 1;
            }
            // Runs after every key release, so the caret ends on a single selected digit rather
            // than on a space or newline.
            this.skipSpacesFw(richTextBoxHex, false);

            int cursor = this.richTextBoxHex.SelectionStart;

            // Only real user caret moves count: a pending line and a caret now on another line
            // trigger the prompt.
            if (this.checkLine && this.CurrentLineChanged != -1 && this.CurrentLineChanged != this.richTextBoxHex.GetLineFromCharIndex(this.richTextBoxHex.SelectionStart))
            {
                string query = "You haven't recorded line " + this.CurrentLineChanged + "\n" +
                               "Would you like to write it to card ?";

                DialogResult result = MessageBox.Show(query, "Record", MessageBoxButtons.YesNo);

                if (result == DialogResult.No)
                {
                    RollBackLineHex(this.richTextBoxHex, this.CurrentLineChanged);
                    RollBackLineAscii(this.richTextBoxASCII, this.CurrentLineChanged);
                }
                else
                {
                    write();
                }
                CurrentLineChanged = -1;

                // The prompt and any write move the caret, so the position saved after the skip is
                // restored.
                richTextBoxHex.SelectionStart = cursor;
                SelectOneChar(richTextBoxHex);
            }
        }

        /// <summary>
        /// Spaces are allowed here because a space is a valid ASCII byte (0x20).
        /// </summary>
        private void richTextBoxASCII_Click(object sender, EventArgs e)
        {
            this.skipSpacesBack(this.richTextBoxASCII, true);
        }

        /// <summary>
        /// Leaves exactly one character selected, stepping back at the end of the text. Typing then
        /// replaces the selected character, so a line keeps its length while being edited.
        /// </summary>
        private void SelectOneChar(RichTextBox Tb)
        {
            int Position = Tb.SelectionStart;
            if (Position == Tb.Text.Length)
            {
                Position--;
            }
            Tb.DeselectAll();
            Tb.Select(Position, 1);
        }

        /// <summary>
        /// Same as richTextBoxHex_KeyUp, except that spaces are valid stopping points in the ASCII
        /// box.
        /// </summary>
        private void richTextBoxASCII_KeyUp(object sender, KeyEventArgs e)
        {
            if (((e.KeyCode == Keys.Down) || (e.KeyCode == Keys.Up)) && this.richTextBoxASCII.SelectionStart > 0)
            {
                this.richTextBoxASCII.SelectionStart -= 1;
            }
            this.skipSpacesFw(richTextBoxASCII, true);
            int cursor = this.richTextBoxASCII.SelectionStart;

            if (this.checkLine && this.CurrentLineChanged != -1 && this.CurrentLineChanged != this.richTextBoxASCII.GetLineFromCharIndex(this.richTextBoxASCII.SelectionStart))
            {
                string query = "You haven't recorded line " + this.CurrentLineChanged + "\n" +
                               "Would you like to write it to card ?";

                DialogResult result = MessageBox.Show(query, "Record", MessageBoxButtons.YesNo);

                if (result == DialogResult.No)
                {
                    RollBackLineHex(this.richTextBoxHex, this.CurrentLineChanged);
                    RollBackLineAscii(this.richTextBoxASCII, this.CurrentLineChanged);
                }
                else
                {
                    write();
                }
                this.CurrentLineChanged = -1;

                richTextBoxASCII.SelectionStart = cursor;
                SelectOneChar(richTextBoxASCII);
            }
        }

        /// <summary>
        /// Backspace and Delete are suppressed so each ASCII line keeps one character per byte;
        /// Left steps back with spaces allowed.
        /// </summary>
        private void richTextBoxASCII_KeyDown(object sender, KeyEventArgs e)
        {
            int cursor = richTextBoxASCII.SelectionStart;
            if ((e.KeyCode == Keys.Back) || (e.KeyCode == Keys.Delete))
            {
                e.SuppressKeyPress = true;
            }
            if (e.KeyCode == Keys.Left)
            {
                if (cursor > 0)
                {
                    richTextBoxASCII.SelectionStart = cursor - 1;
                    this.skipSpacesBack(richTextBoxASCII, true);
                }
            }
        }

        /// <summary>
        /// Runs on a short-lived thread for each timer tick; when the card is gone it hands
        /// onCardRemoved to the UI thread with Invoke and ignores Invoke failures.
        /// </summary>
        public void ThStatusProc()
        {
            // if nfc card removed while on read-write window, catch the event and close the window
            if (!SCARD.DefaultCardChannel.CardPresent)
            {
                try
                {
                    Invoke(ThStatusDeleg);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// The timer is enabled in the designer and keeps its default interval; each tick starts a
        /// new presence-check thread until CardRemoved stops the timer.
        /// </summary>
        private void timerCard_Tick(object sender, EventArgs e)
        {
            // run this consistently only while on read/write window
            this.StatusThread = new Thread(new ThreadStart(this.ThStatusProc));
            StatusThread.Start();
        }

        public void onCardRemoved()
        {
            CardRemoved();
        }

        /// <summary>
        /// Stops the timer first so no further checks run, tells the user, and makes the hex and
        /// ASCII boxes read-only.
        /// </summary>
        public void CardRemoved()
        {
            timerCard.Enabled = false;
            MessageBox.Show("Card has been removed." + "\n" + "Read/Write operations disabled.");
            this.richTextBoxHex.ReadOnly = true;
            this.richTextBoxASCII.ReadOnly = true;
            this.toolStripLabel.Text = "CARD HAS BEEN REMOVED. READ/WRITE OPERATIONS DISABLED.";
        }

        // Click Events

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AboutBoxFrm about = new AboutBoxFrm();
            about.Show();
        }

        /// <summary>
        /// The Read menu item follows the same path as the play button.
        /// </summary>
        private void readToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartReading();
        }

        /// <summary>
        /// The Pause menu item does the same as butPause_Click.
        /// </summary>
        private void pauseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (ReadThread != null)
            {
                try
                {
                    ReadThread.Suspend();
                    SCARD.DefaultCardChannel.Disconnect();
                    this.FullLoadDataTable();
                }
                catch (Exception ex2)
                {
                    MessageBox.Show(ex2.Message);
                }
            }
        }

        /// <summary>
        /// The Set keys menu item does the same as SetKeysBut_Click.
        /// </summary>
        private void setKeysToolStripMenuItem_Click(object sender, EventArgs e)
        {
            KeysDlg = new KeysFrm(this, keys);
            KeysDlg.Show();
        }

        /// <summary>
        /// Close raises FormClosing, which restarts the parent's timer before the form is disposed.
        /// </summary>
        private void quitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
            Dispose();
        }

        /// <summary>
        /// Also reached with Ctrl+S, the shortcut set on this menu item.
        /// </summary>
        private void writeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            write();
        }

        /// <summary>
        /// Below the 792 px design width, the hex, ASCII and info boxes each lose a third of the
        /// shortfall, down to 50 px, and are laid out again left to right. Example: width 690 takes
        /// 34 px from each box, so with 16-byte blocks hex is 302, ASCII 110 and info 221. At 792
        /// px or wider nothing changes.
        /// </summary>
        private void panelMain_Resize(object sender, EventArgs e)
        {
            if (this.panelMain.Size.Width < 792)
            {
                int hexSpacing = ((792 - this.panelMain.Size.Width) / 3);
                int newHexWidth = (ciHexWidth * sz_blocks) - hexSpacing;
                if (newHexWidth < 50) newHexWidth = 50;
                richTextBoxHex.Size = new Size(newHexWidth, richTextBoxHex.Size.Height);
                int newAsciiWidth = (ciAsciiWidth * sz_blocks) - hexSpacing;
                if (newAsciiWidth < 50) newAsciiWidth = 50;
                richTextBoxASCII.Location = new Point(richTextBoxHex.Location.X + richTextBoxHex.Size.Width + 5, richTextBoxASCII.Location.Y);
                richTextBoxASCII.Size = new Size(newAsciiWidth, richTextBoxASCII.Size.Height);
                richTextBoxInfo.Location = new Point(richTextBoxASCII.Location.X + richTextBoxASCII.Size.Width + 5, richTextBoxInfo.Location.Y);
                // The designer's width of 255 px, so that repeated resizes do not add up.
                int newInfoWidth = 255 - hexSpacing;
                if (newInfoWidth < 50) newInfoWidth = 50;
                richTextBoxInfo.Size = new Size(newInfoWidth, richTextBoxInfo.Size.Height);
            }
        }

        /// <summary>
        /// Lets the parent form restart its own timer once this window closes.
        /// </summary>
        private void RWCardFrm_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.parentFrm.Restart_Timer();
        }
    }
}
