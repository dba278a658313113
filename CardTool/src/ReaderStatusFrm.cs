/*
 * Shows the live state of a PC/SC card reader and lets the user open a read form for a recognised
 * card. On each tick a timer starts a worker thread that reads the reader status, cuts it at the
 * first comma and invokes onStatusChange on the UI thread. onStatusChange switches the status
 * icons and either clears card state through Reset or calls GetAtr, which derives type_card
 * through GetCardType. GetAtr enables Read Card only when type_card names a section of
 * type_card.ini. Card fields stay cached until Reset, so the UID is fetched once per inserted
 * card.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using SpringCardPCSC;

namespace CardTool
{
    public partial class ReaderStatusFrm : Form
    {
        public ReaderStatusFrm()
        {
            SplashFrm sp = new SplashFrm();
            sp.Show();

            ThStatusDeleg = new ThreadFinishedDelegate(onStatusChange);
            // The section lists are loaded before any control exists; neither loader touches the
            // form's controls.
            CardSubType();
            GetTypes();
            // This also enables timerStatus, so polling starts here; ticks do nothing while
            // SCARD.DefaultReader is null.
            InitializeComponent();
        }

        public void SetReader(string readerName)
        {
            ReaderNameTb.Text = readerName;
            // The card of the new reader is read afresh.
            Reset();
            /**************************/
            /* CREATE A READER        */
            /**************************/
            SCARD.DefaultReader = new SCardReader(readerName);
            // Both the status polling and GetUID go through these static defaults, so switching
            // reader redirects all later card access.
            SCARD.DefaultCardChannel = new SCardChannel(readerName);
        }

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,
            string key, string def,
            StringBuilder retVal,
            int size, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileSectionNames(byte[] retVal,
            int size, string filePath);  
   
        /// <summary>
        /// Size in bytes of the buffer that receives the double-null-terminated list of section
        /// names; a longer list is cut off.
        /// </summary>
        private const int max_sections = 255;

        public SCardChannel CardChannel;

        private string card_subtype = "";
        private string card_uid = "";
        private string type_card = "";

        private RWCardFrm readFrm;

        private Thread StatusThread;

        public ThreadFinishedDelegate ThStatusDeleg;

        public string StatusStr = "";

        private string AtrStr;
        /// <summary>
        /// Offset of the 4-character key inside the ATR string; the ATR string needs at least 30
        /// characters for a key to be read.
        /// </summary>
        private int pixnnIndex = 26;

        private string[] subtype_sections;
        private string[] type_sections;

        private void buttonChangeReader_Click(object sender, EventArgs e)
        {
            ChooseReaderFrm chooseReaderFrm = new ChooseReaderFrm(this, false);
            chooseReaderFrm.ShowDialog();
        }

        /********************************/
        /* TEST CARD PRESENCE THREADING */
        /********************************/
        public delegate void ThreadFinishedDelegate();

        /// <summary>
        /// Runs on a worker thread, so it only reads the reader and stores the result in StatusStr;
        /// all control updates go through Invoke.
        /// </summary>
        public void ThStatusProc()
        {
            if (SCARD.DefaultReader == null)
            {
                return;
            }

            // Keeps only the text before the first comma, so onStatusChange matches the leading
            // state word.
            StatusStr = SCARD.DefaultReader.StatusAsString;

            /* Remove characters from status */
            if (StatusStr.Contains(","))
            {
                StatusStr = StatusStr.Remove(StatusStr.IndexOf(','));
            }

            try
            {
                this.Invoke(ThStatusDeleg);
            }
            catch (Exception)
            {
                //Abort if the frm is closed
            }
        }

        /// <summary>
        /// Each tick starts a new thread; with no Interval set, the WinForms default of 100 ms
        /// applies.
        /// </summary>
        private void timerStatus_Tick(object sender, EventArgs e)
        {
            StatusThread = new Thread(ThStatusProc);
            StatusThread.Start();
        }

        /// <summary>
        /// The checks are separate ifs, not else-ifs: a status text holding several words runs each
        /// matching branch in this order.
        /// </summary>
        public void onStatusChange()
        {
            CardStatusTb.Text = StatusStr;

            /* No Reader is connected */
            if (CardStatusTb.Text == "")
            {
                pictureBoxAbs.Hide();
                pictureBoxAl.Hide();
                pictureBoxC.Hide();
                pictureBoxP.Hide();

                Reset();
            }

            if (CardStatusTb.Text.Contains("PRESENT"))
            {
                pictureBoxAbs.Hide();
                pictureBoxAl.Hide();
                pictureBoxC.Hide();
                pictureBoxP.Show();                
                
                // While the card stays present this runs on every tick, but the cached card_uid
                // and type_card keep the UID from being read again.
                GetAtr();
            }

            if (CardStatusTb.Text.Contains("INUSE"))
            {
                pictureBoxAbs.Hide();
                pictureBoxAl.Hide();
                pictureBoxC.Show();
                pictureBoxP.Hide();
                
                GetAtr();
            }

            if (CardStatusTb.Text.Contains("EMPTY"))
            {
                pictureBoxAbs.Show();
                pictureBoxAl.Hide();
                pictureBoxC.Hide();
                pictureBoxP.Hide();

                Reset();
            }
        }

        /// <summary>
        /// Clearing card_uid and type_card makes the next GetAtr read the UID and derive the type
        /// anew.
        /// </summary>
        public void Reset()
        {
            buttonRead.Enabled = false;
            SubTypeTb.Visible = false;
            SubTypeLabel.Visible = false;

            CardAtrTb.Text = "";
            CardTypeTb.Text = "";

            card_subtype = "";
            card_uid = "";
            CardUidTb.Text = "";
            type_card = "";
        }

        public void GetAtr()
        {
            AtrStr = SCARD.DefaultReader.CardAtr.AsString();
            CardAtrTb.Text = AtrStr;

            GetCardType();

            bool found = false;

            for (int i = 0; i < type_sections.Length; ++i)
            {
                if (type_sections[i] == type_card)
                {
                    found = true;
                }
            }

            // An empty or missing type_card.ini splits into a single empty name, which would match
            // an empty type_card, so that case is forced off.
            if (type_card == "")
            {
                found = false;
            }

            buttonRead.Enabled = found;
        }

        public string GetUID()
        {
            CAPDU c = new CAPDU("FF CA 00 00 00");

            // The timer is stopped so no status poll starts while the channel is connected. It runs
            // again, and the channel is closed, even when the card goes before it answers.
            timerStatus.Enabled = false;
            RAPDU r;
            try
            {
                SCARD.DefaultCardChannel.Connect();
                r = SCARD.DefaultCardChannel.Transmit(c);

                // The full UID, with spaces, is shown; only the return value is shortened.
                CardUidTb.Text = r.data.AsString();
            }
            finally
            {
                SCARD.DefaultCardChannel.Disconnect();
                timerStatus.Enabled = true;
            }

            // Returns the first 6 hex digits without spaces, e.g. "04 A1 B2 C3" gives "04A1B2",
            // or the whole UID when it is shorter.
            string uid = r.data.AsString().Replace(" ", "");
            return uid.Length < 6 ? uid : uid.Substring(0, 6);
        }

        public void GetCardType()
        {
            // card_uid holds the shortened UID, at most 6 hex digits with no spaces.
            if (card_uid == "") card_uid = GetUID(); // New_card

            if (AtrStr.Length >= pixnnIndex + 4)
            {
                // For an ATR string of 30 characters, Substring(26, 4) takes characters 26 to 29
                // and looks them up in the PIXNN section; a missing key shows "".
                CardTypeTb.Text = IniReadValue("PIXNN", AtrStr.Substring(pixnnIndex, 4));

                bool found = false;
                for (int i = 0; i < subtype_sections.Length; ++i)
                {
                    if (subtype_sections[i] == AtrStr.Substring(pixnnIndex, 4))
                    {
                        found = true;
                    }
                }

                // type_card is set only once per card. If the key is a section of sub_types.ini,
                // the UID becomes the type and the subtype is looked up by UID. Otherwise the
                // 4-character key is the type.
                if (type_card == "")
                {
                    if (found == true && card_subtype == "")
                    {
                        GetSubtype(AtrStr.Substring(pixnnIndex, 4), card_uid);
                        type_card = card_uid.Replace(" ", "");
                    }
                    else
                    {
                        type_card = AtrStr.Substring(pixnnIndex, 4);
                    }
                }
            }
        }

        public string IniReadValue(string Section, string Key)
        {
            StringBuilder sb = new StringBuilder(500);
            // Values longer than 499 characters are cut to fit the 500-character buffer; the file
            // is read from the executable's folder.
            GetPrivateProfileString(Section, Key, "", sb, 500, Application.StartupPath + "/pix_values.ini");
            return sb.ToString();
        }

        public string IniSubTypeValue(string Section, string Key)
        {
            StringBuilder sb = new StringBuilder(500);
            GetPrivateProfileString(Section, Key, "", sb, 500, Application.StartupPath + "/sub_types.ini");
            return sb.ToString();
        }

        public string CardSubType()
        {
            byte[] buffer = new byte[max_sections];
            int bufLen = GetPrivateProfileSectionNames(buffer, max_sections, Application.StartupPath + "/sub_types.ini");
            string secStr = "";

            // Decodes the section names, drops the trailing nulls and splits on '\0'; with no
            // sections this gives one empty string.
            subtype_sections = System.Text.Encoding.Default.GetString(buffer, 0, bufLen).TrimEnd(new char[1]).Split(new char[1]);

            for (int i = 0; i < subtype_sections.Length; ++i)
            {
                secStr += subtype_sections[i] + " ";
            }

            // The constructor ignores this space-joined list; only subtype_sections is used later.
            return secStr;
        }

        public string GetTypes()
        {
            byte[] buffer = new byte[max_sections];
            int bufLen = GetPrivateProfileSectionNames(buffer, max_sections, Application.StartupPath + "/type_card.ini");
            string secStr = "";

            type_sections = System.Text.Encoding.Default.GetString(buffer, 0, bufLen).TrimEnd(new char[1]).Split(new char[1]);

            for (int i = 0; i < type_sections.Length; ++i)
            {
                secStr += type_sections[i] + " ";
            }

            return secStr;
        }

        public void GetSubtype(string section, string uid)
        {
            // The UID is the key inside the section named by the ATR key; an unknown UID gives "",
            // which leaves card_subtype empty.
            SubTypeTb.Text = IniSubTypeValue(section, uid.Replace(" ", ""));
            card_subtype = SubTypeTb.Text;

            SubTypeTb.Visible = true;
            SubTypeLabel.Visible = true;
        }

        private void buttonRead_Click(object sender, EventArgs e)
        {
            // Polling stays off while the read form is open; Restart_Timer clears card state and
            // turns it back on.
            timerStatus.Enabled = false;

            // Type "0003" opens its own form; any other recognised type is handed to RWCardFrm.
            if (type_card == "0003")
            {
                RWMifUlFrm ulF = new RWMifUlFrm(this);
                ulF.Show();
            }
            else
            {
                readFrm = new RWCardFrm(type_card, this);
                readFrm.Show();
            }
        }

        public void Restart_Timer()
        {
            Reset();
            timerStatus.Enabled = true;
        }

        private void ReaderStatusFrm_Shown(object sender, EventArgs e)
        {
            ChooseReaderFrm chooseReaderFrm = new ChooseReaderFrm(this, true);
            chooseReaderFrm.ReadRegister();

            // The chooser is shown as a dialog only when no stored reader name is found or connect
            // is false; otherwise the stored reader is used directly.
            if ((chooseReaderFrm.ReaderName == "") || (chooseReaderFrm.connect == false))
            {
                chooseReaderFrm.ShowDialog();
            }
            else
            {
                SetReader(chooseReaderFrm.ReaderName);
            }
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AboutBoxFrm aboutFrm = new AboutBoxFrm();
            aboutFrm.Show();
        }
    }
}
