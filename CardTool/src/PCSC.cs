using System;
using ValvoVex;

namespace SpringCardPCSC
{
    /// <summary>
    /// The reader and card channel the windows share, and the readers of the system.
    /// </summary>
    public static class SCARD
    {
        public static SCardReader DefaultReader;
        public static SCardChannel DefaultCardChannel;

        public static string[] Readers
        {
            get { return SPCSC.getListReaders(); }
        }
    }

    /// <summary>
    /// A reader, seen through the status checks of SPCSC.
    /// </summary>
    public class SCardReader
    {
        public SCardReader(string name)
        {
            SPCSC.SetReader(name);
        }

        public string StatusAsString
        {
            get { return SPCSC.CheckStatus(); }
        }

        public CardBuffer CardAtr
        {
            get
            {
                SPCSC.CheckStatus();
                return new CardBuffer(SPCSC.CurrentATR() ?? new byte[0]);
            }
        }
    }

    /// <summary>
    /// The connection to the card in a reader, through SPCSC.
    /// </summary>
    public class SCardChannel
    {
        private bool connected;

        public SCardChannel(string name)
        {
            SPCSC.SetReader(name);
        }

        public bool Connect()
        {
            connected = SPCSC.ConnectCard() == SPCSC.SPCSC_SUCCESS;
            return connected;
        }

        public void Disconnect()
        {
            SPCSC.Disconnect();
            connected = false;
        }

        /// <summary>
        /// Gives the card's answer, or null when the exchange fails.
        /// </summary>
        public RAPDU Transmit(CAPDU command)
        {
            RAPDU response = null;
            return Transmit(command, ref response) ? response : null;
        }

        public bool Transmit(CAPDU command, ref RAPDU response)
        {
            APDURsp answer = null;
            bool ok = SPCSC.Transmit(command, ref answer);
            response = new RAPDU(answer.ToByteArray() ?? new byte[0]);
            return ok;
        }

        /// <summary>
        /// Sends a command to the reader itself. Without a card connection, one is opened in
        /// direct mode for it.
        /// </summary>
        public CardBuffer Control(CardBuffer command)
        {
            bool direct = !connected && SPCSC.directConnect() == SPCSC.SPCSC_SUCCESS;
            APDURsp answer = null;
            SPCSC.Control(command.Bytes, ref answer);
            if (direct)
                SPCSC.Disconnect();
            return new CardBuffer(answer.ToByteArray() ?? new byte[0]);
        }

        public bool CardPresent
        {
            get { return !SPCSC.CheckStatus().Contains("EMPTY"); }
        }
    }

    /// <summary>
    /// A command to the card.
    /// </summary>
    public class CAPDU : APDUCmd
    {
        public CAPDU(string apdu) : base(apdu) { }
        public CAPDU(byte cla, byte ins, byte p1, byte p2, byte le) : base(cla, ins, p1, p2, le) { }
        public CAPDU(byte cla, byte ins, byte p1, byte p2, byte[] data) : base(cla, ins, p1, p2, data) { }
        public CAPDU(byte cla, byte ins, byte p1, byte p2, string data) : base(cla, ins, p1, p2, data) { }

        public string AsString()
        {
            return CardBuffer.ToHex(ToByteArray());
        }
    }

    /// <summary>
    /// The card's answer: its data, then SW1 and SW2.
    /// </summary>
    public class RAPDU : APDURsp
    {
        public RAPDU(byte[] bytes) : base(bytes) { }

        public byte[] Bytes
        {
            get { return APDUArray ?? new byte[0]; }
        }

        public CardBuffer data
        {
            get { return new CardBuffer(DataOut ?? new byte[0]); }
        }

        public int SW
        {
            get { return SW1 * 256 + SW2; }
        }

        public string SWString
        {
            get { return SPCSC.StatusWordsToStr(SW1, SW2); }
        }

        public string AsString()
        {
            return CardBuffer.ToHex(Bytes);
        }
    }

    /// <summary>
    /// Bytes written as hex without spaces.
    /// </summary>
    public class CardBuffer
    {
        public byte[] Bytes;

        public CardBuffer(byte[] bytes)
        {
            Bytes = bytes;
        }

        public CardBuffer(string hex)
        {
            hex = hex.Replace(" ", "");
            Bytes = new byte[hex.Length / 2];
            for (int i = 0; i < Bytes.Length; i++)
                Bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
        }

        public string AsString()
        {
            return ToHex(Bytes);
        }

        internal static string ToHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }
    }
}
