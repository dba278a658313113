/*
 * Wraps the Windows PC/SC API in winscard.dll as static calls that drive one smart card reader at
 * a time, and builds card commands on top of it. getListReaders opens the status context and lists
 * readers, SetReader picks one by name, and ConnectCard or directConnect store a card handle in
 * nCard. Transmit, Control, GetAtr and Disconnect all use that handle, so a connect must come
 * first. Higher helpers build APDUs for reader data queries, for sector and block reads and writes
 * with stored keys, and for file selection, reading, writing and authentication on Jaycos-named
 * cards. All state lives in static fields shared by every caller, and failures come back as codes,
 * strings or status words rather than exceptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace ValvoVex
{
    /// <summary>
    /// Every member is static and the class is abstract, so it can't be instantiated itself and is
    /// used through the class name; one process drives one reader name and one card handle at a
    /// time.
    /// </summary>
    public abstract class SPCSC
    {
        /// <summary>
        /// PC/SC return codes of the native calls; the success checks and codeToStr read them, the
        /// latter turning a raw uint back into its constant's name.
        /// </summary>
        private const uint SCARD_S_SUCCESS = 0x00000000;
        private const uint SCARD_F_INTERNAL_ERROR = 0x80100001;
        private const uint SCARD_E_CANCELLED = 0x80100002;
        private const uint SCARD_E_INVALID_HANDLE = 0x80100003;
        private const uint SCARD_E_INVALID_PARAMETER = 0x80100004;
        private const uint SCARD_E_INVALID_TARGET = 0x80100005;
        private const uint SCARD_E_NO_MEMORY = 0x80100006;
        private const uint SCARD_F_WAITED_TOO_LONG = 0x80100007;
        private const uint SCARD_E_INSUFFICIENT_BUFFER = 0x80100008;
        private const uint SCARD_E_UNKNOWN_READER = 0x80100009;
        private const uint SCARD_E_TIMEOUT = 0x8010000A;
        private const uint SCARD_E_SHARING_VIOLATION = 0x8010000B;
        private const uint SCARD_E_NO_SMARTCARD = 0x8010000C;
        private const uint SCARD_E_UNKNOWN_CARD = 0x8010000D;
        private const uint SCARD_E_CANT_DISPOSE = 0x8010000E;
        private const uint SCARD_E_PROTO_MISMATCH = 0x8010000F;
        private const uint SCARD_E_NOT_READY = 0x80100010;
        private const uint SCARD_E_INVALID_VALUE = 0x80100011;
        private const uint SCARD_E_SYSTEM_CANCELLED = 0x80100012;
        private const uint SCARD_F_COMM_ERROR = 0x80100013;
        private const uint SCARD_F_UNKNOWN_ERROR = 0x80100014;
        private const uint SCARD_E_INVALID_ATR = 0x80100015;
        private const uint SCARD_E_NOT_TRANSACTED = 0x80100016;
        private const uint SCARD_E_READER_UNAVAILABLE = 0x80100017;
        private const uint SCARD_P_SHUTDOWN = 0x80100018;
        private const uint SCARD_E_PCI_TOO_SMALL = 0x80100019;
        private const uint SCARD_E_READER_UNSUPPORTED = 0x8010001A;
        private const uint SCARD_E_DUPLICATE_READER = 0x8010001B;
        private const uint SCARD_E_CARD_UNSUPPORTED = 0x8010001C;
        private const uint SCARD_E_NO_SERVICE = 0x8010001D;
        private const uint SCARD_E_SERVICE_STOPPED = 0x8010001E;
        private const uint SCARD_E_UNEXPECTED = 0x8010001F;
        private const uint SCARD_E_ICC_INSTALLATION = 0x80100020;
        private const uint SCARD_E_ICC_CREATEORDER = 0x80100021;
        private const uint SCARD_E_UNSUPPORTED_FEATURE = 0x80100022;
        private const uint SCARD_E_DIR_NOT_FOUND = 0x80100023;
        private const uint SCARD_E_FILE_NOT_FOUND = 0x80100024;
        private const uint SCARD_E_NO_DIR = 0x80100025;
        private const uint SCARD_E_NO_FILE = 0x80100026;
        private const uint SCARD_E_NO_ACCESS = 0x80100027;
        private const uint SCARD_E_WRITE_TOO_MANY = 0x80100028;
        private const uint SCARD_E_BAD_SEEK = 0x80100029;
        private const uint SCARD_E_INVALID_CHV = 0x8010002A;
        private const uint SCARD_E_UNKNOWN_RES_MNG = 0x8010002B;
        private const uint SCARD_E_NO_SUCH_CERTIFICATE = 0x8010002C;
        private const uint SCARD_E_CERTIFICATE_UNAVAILABLE = 0x8010002D;
        private const uint SCARD_E_NO_READERS_AVAILABLE = 0x8010002E;
        private const uint SCARD_E_COMM_DATA_LOST = 0x8010002F;
        private const uint SCARD_E_NO_KEY_CONTAINER = 0x80100030;
        private const uint SCARD_W_UNSUPPORTED_CARD = 0x80100065;
        private const uint SCARD_W_UNRESPONSIVE_CARD = 0x80100066;
        private const uint SCARD_W_UNPOWERED_CARD = 0x80100067;
        private const uint SCARD_W_RESET_CARD = 0x80100068;
        private const uint SCARD_W_REMOVED_CARD = 0x80100069;
        private const uint SCARD_W_SECURITY_VIOLATION = 0x8010006A;
        private const uint SCARD_W_WRONG_CHV = 0x8010006B;
        private const uint SCARD_W_CHV_BLOCKED = 0x8010006C;
        private const uint SCARD_W_EOF = 0x8010006D;
        private const uint SCARD_W_CANCELLED_BY_USER = 0x8010006E;
        private const uint SCARD_W_CARD_NOT_AUTHENTICATED = 0x8010006F;
        /// <summary>
        /// The two protocol bits are ORed together as the preferred protocols of ConnectCard and
        /// Reconnect, which lets the reader settle on either one. SCARD_SHARE_DIRECT is a share
        /// mode, used only by directConnect.
        /// </summary>
        public const Int32 SCARD_PROTOCOL_T0 = 0x0001;
        public const Int32 SCARD_PROTOCOL_T1 = 0x0002;
        public const Int32 SCARD_SHARE_DIRECT = 0x0003;
        /// <summary>
        /// Results of this class's own int-returning methods: SPCSC_SUCCESS or SPCSC_ERR from
        /// ConnectCard, Reconnect and SetKey, and TRANSMIT_ERR or AUTH_ERR from AuthenticateJaycos.
        /// </summary>
        public const Int32 TRANSMIT_ERR = -2;
        public const Int32 AUTH_ERR = -3;
        public const Int32 SPCSC_ERR = -1;
        public const Int32 SPCSC_SUCCESS = 0;
        /// <summary>
        /// Key-type bytes; only KEY_TYPE1 is placed in the authenticate data of ReadMif, WriteMif
        /// and UpdateAccessBlock.
        /// </summary>
        public const byte KEY_TYPE1 = 0x0;
        public const byte KEY_TYPE2 = 0x40;
        /// <summary>
        /// Size of the receive buffer in Transmit and Control, 0x104 = 260 bytes; GetAtr also
        /// passes it as the reader-name length.
        /// </summary>
        public const uint MAX_RECV_LEN = 0x104;
        /// <summary>
        /// Card handle written by ConnectCard or directConnect and set to 0 by SetReader; GetHCard
        /// exposes it.
        /// </summary>
        static int nCard = 0;
        /// <summary>
        /// Resource manager context from getListReaders, used by the three status checks and by
        /// directConnect.
        /// </summary>
        static int nContext = 0;
        /// <summary>
        /// Context that owns the handle made by ConnectCard. It is kept apart from nContext, so
        /// reconnecting to the card releases only this one and leaves the status context open.
        /// </summary>
        static int cardContext = 0;
        /// <summary>
        /// Event-state bits reported by GetStatusChange and decoded by StateToStr.
        /// </summary>
        private const uint SCARD_STATE_UNAWARE = 0x00;
        private const uint SCARD_STATE_IGNORE = 0x01;
        private const uint SCARD_STATE_CHANGED = 0x02;
        private const uint SCARD_STATE_UNKNOWN = 0x04;
        private const uint SCARD_STATE_UNAVAILABLE = 0x08;
        private const uint SCARD_STATE_EMPTY = 0x10;
        private const uint SCARD_STATE_PRESENT = 0x20;
        private const uint SCARD_STATE_ATRMATCH = 0x40;
        private const uint SCARD_STATE_EXCLUSIVE = 0x0080;
        private const uint SCARD_STATE_INUSE = 0x0100;
        private const uint SCARD_STATE_MUTE = 0x0200;
        /// <summary>
        /// Reader name from SetReader; while it is empty the three status checks skip the native
        /// call and return "".
        /// </summary>
        static string ReaderName = "";

        /// <summary>
        /// Declarations of winscard.dll entry points; the C# names differ from the native ones,
        /// which are given in EntryPoint.
        /// </summary>
        [DllImport("WinScard.dll", EntryPoint = "SCardEstablishContext")]
        public static extern uint EstablishContext(uint dwScope, Int32 nNotUsed1, Int32 nNotUsed2, ref Int32 phContext);
        [DllImport("WinScard.dll", EntryPoint = "SCardConnect")]
        public static extern uint Connect(Int32 hContext, string cReaderName, uint dwShareMode, uint dwPrefProtocol, ref Int32 phCard, ref Int32 ActiveProtocol);
        /// <summary>
        /// Unicode multi-string listing: with a null buffer the call only writes the needed length,
        /// in characters, into size, which getListReaders uses for its second call.
        /// </summary>
        [DllImport(@"winscard.dll", EntryPoint = "SCardListReaders", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int ListReaders(int context, string groups, string readers, ref int size);
        /// <summary>
        /// Mirrors the native reader-state record field by field, so field order and types must
        /// stay as they are; rgbAtr is marshaled as a fixed 36-byte array.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SCARD_READERSTATE
        {
            internal string szReader;
            internal System.IntPtr pvUserData;
            internal uint dwCurrentState;
            internal uint dwEventState;
            internal uint cbAtr;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 36, ArraySubType = UnmanagedType.U1)]
            internal byte[] rgbAtr;
        };
        /// <summary>
        /// rgReaderState is marshaled both ways: dwCurrentState goes in, and dwEventState, cbAtr
        /// and rgbAtr come back for the status checks to read.
        /// </summary>
        [DllImport(@"winscard.dll", EntryPoint = "SCardGetStatusChange", CharSet = CharSet.Unicode)]
        public static extern uint GetStatusChange(Int32 hContext, Int32 dwTimeout, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] SCARD_READERSTATE[] rgReaderState, uint cReaders);
        [DllImport(@"winscard.dll", EntryPoint = "SCardReconnect")]
        public static extern uint Reconnect(Int32 hCard, uint dwShareMode, uint dwPrefProtocol, uint swInit, ref Int32 ActiveProtocol);
        /// <summary>
        /// Transmit passes IntPtr.Zero for both protocol-control pointers; pcbRecvLength carries
        /// the buffer size in and the number of bytes received out.
        /// </summary>
        [DllImport(@"winscard.dll", EntryPoint = "SCardTransmit", SetLastError = true)]
        internal static extern uint TransmitCard(Int32 hCard, IntPtr pioSendPci, [In] byte[] pbSendBuffer, uint cbSendLength, IntPtr pioRecvPci, [In, Out] byte[] pbRecvBuffer, [In, Out]ref uint pcbRecvLength);
        [DllImport(@"winscard.dll", EntryPoint = "SCardControl", SetLastError = true)]
        internal static extern uint ControlR(Int32 hCard, uint ctlCode, [In] byte[] pbSendBuffer, uint cbSendLength, [In, Out] byte[] pbRecvBuffer, uint RecvBuffsize, out uint pcbRecvLength);
        /// <summary>
        /// Reads the state, protocol and ATR of a connected card; the ATR length is in and out like
        /// the receive length of TransmitCard.
        /// </summary>
        [DllImport(@"winscard.dll", EntryPoint = "SCardStatus", SetLastError = true)]
        internal static extern uint StatusCard(Int32 hCard, IntPtr mszReaderNames, ref uint pcchReaderLen, out uint readerState, out uint protocol, [In, Out] byte[] ATRarray, ref uint ATRarryLength);
        [DllImport(@"WinScard.dll", EntryPoint = "SCardDisconnect")]
        public static extern uint DisconnectCard(Int32 hCard, Int32 Disposition);
        [DllImport(@"WinScard.dll", EntryPoint = "SCardReleaseContext")]
        public static extern uint Release(Int32 Context);

        /// <summary>
        /// Dispositions for DisconnectCard; SCARD_RESET_CARD also serves as the initialization
        /// argument of Reconnect.
        /// </summary>
        public const int SCARD_LEAVE_CARD = 0;
        public const int SCARD_RESET_CARD = 1;
        public const int SCARD_UNPOWER_CARD = 2;
        public const int SCARD_EJECT_CARD = 3;
        //////////////////////////
 


        public static string[] getListReaders()
        {
            uint dwScope = 2; // SCARD_SCOPE_SYSTEM
            Int32 nNotUsed1 = 0;
            Int32 nNotUsed2 = 0;
            // This sets the shared static context that CheckStatus, CheckStatus_Init,
            // CheckStatus_Up and directConnect use, so getListReaders must run before them. The
            // context of an earlier call is released first.
            if (nContext != 0)
                Release(nContext);
            // Cleared so no released context value stays in the field; EstablishContext then
            // writes the new one into it.
            nContext = 0;
            EstablishContext(dwScope, nNotUsed1, nNotUsed2, ref nContext);
            //get list
            Int32 len = 2048;  // initial buffer size for receiving reader information
            Int32 count = 0;
            Collection<String> readerList = new Collection<String>();
            // First call of the two-call pattern: with no buffer it replaces len by the length
            // needed, terminators included. If it fails, no reader is listed and an empty array
            // comes back.
            if (ListReaders(nContext, null, null, ref len) == SCARD_S_SUCCESS)
            {
                // The string is filled with spaces only to give the native call len characters to
                // write into.
                String buffer = new String(' ', len);

                if (ListReaders(nContext, null, buffer, ref len) == SCARD_S_SUCCESS)
                {
                    String tmp = String.Empty;
                    // The reply is a multi-string: names separated by '\0' and ended by an extra
                    // '\0'. Each name is gathered up to its '\0' and added if non-empty, so the
                    // empty final entry is dropped; for "A\0B\0\0" the result is {"A","B"}. A name
                    // with no '\0' after it would not be added.
                    for (int idx = 0; idx < buffer.Length; ++idx)
                    {
                        if (buffer[idx] == '\0')
                        {
                            if (tmp.Length > 0)
                            {
                                readerList.Add(tmp);
                                tmp = String.Empty;
                                ++count;
                            }
                        }
                        else
                        {
                            tmp += new String(buffer[idx], 1);
                        }
                    }
                }
            }
            // count equals the number of names added, so the array is filled exactly.
            string[] outstr = new string[count];
            readerList.CopyTo(outstr, 0);
            return outstr;
        }
        ///////////////////////////
        public static void SetReader(string Name)
        {
            // Only stores the name; nothing is opened. The next ConnectCard or directConnect
            // connects to it, and the status checks query it.
            ReaderName = Name;

            // The old handle is dropped here without a DisconnectCard call, so commands sent
            // before the next connect use handle 0.
            nCard = 0;
        }
        ///////////////////////////
        public static int ConnectCard()
        {
            // Opens a fresh exclusive connection to ReaderName in its own context and returns
            // SPCSC_SUCCESS or SPCSC_ERR; the PC/SC code itself is not passed on.
            uint dwScope = 2; // SCARD_SCOPE_SYSTEM
            Int32 nNotUsed1 = 0;
            Int32 nNotUsed2 = 0;
            // This context is separate from the one used for status checks. The one of the
            // previous connection is released first, with the card handle that belonged to it.
            if (cardContext != 0)
                Release(cardContext);
            // This local hides the static nContext, so the status-check context is left as it is.
            Int32 nContext = 0;

            EstablishContext(dwScope, nNotUsed1, nNotUsed2, ref nContext);
            cardContext = nContext;

            // Exclusive sharing: while connected, no other application can connect to this card
            // through the reader.
            uint dwShareMode = 1; // SCARD_SHARE_EXCLUSIVE
            Int32 activeProtocol = SCARD_PROTOCOL_T0 | SCARD_PROTOCOL_T1;
            uint dwPrefProtocol = (uint)activeProtocol;

            // The handle is stored in the static nCard that every later command uses; the active
            // protocol written back into activeProtocol is not used.
            uint errCode = Connect(nContext, ReaderName, dwShareMode, dwPrefProtocol, ref nCard, ref activeProtocol);
            if (errCode != SCARD_S_SUCCESS)
                return SPCSC_ERR;

            return SPCSC_SUCCESS;
        }
        ///////////////////////////
        public static int Reconnect()
        {

            // Reconnects the existing nCard handle with the card reset (swInit =
            // SCARD_RESET_CARD), still exclusive and accepting T0 or T1; it opens no context, so a
            // prior connect is needed.
            uint dwShareMode = 1; // SCARD_SHARE_EXCLUSIVE
            uint swInit = SCARD_RESET_CARD;
            Int32 activeProtocol = SCARD_PROTOCOL_T0 | SCARD_PROTOCOL_T1;
            uint dwPrefProtocol = (uint)activeProtocol;
            uint errCode = Reconnect(nCard, dwShareMode, dwPrefProtocol, swInit, ref activeProtocol);
            if (errCode != SCARD_S_SUCCESS)
            {
                return SPCSC_ERR;
            }

            return SPCSC_SUCCESS;
        }
        /////////////////////////
        public static int SetKey(byte[] key, byte keyNumber)
        {
            // Appends a 6-byte key and its reader key number to a static table of at most 8
            // entries; a key of another length or a ninth key gives SPCSC_ERR. Duplicates are not
            // checked, so the same key number can be stored twice and LoadKeys sends both.
            if ((key.Length != 6) || (nbKeys > 7))
                return SPCSC_ERR;

            keys[nbKeys] = new byte[6];
            System.Array.Copy(key, keys[nbKeys], 6);
            keyNumbers[nbKeys] = keyNumber;
            nbKeys++;
            // The next ReadMif loads the keys again, the new one with them.
            loaded = false;

            return SPCSC_SUCCESS;
        }
        //////////////////////////////////
        public static APDURsp LoadKey(byte[] key, byte keyNumber)
        {
            // Builds a reader command with class 0xFF, instruction 0x82, P1 0x00, P2 = keyNumber
            // and the key as data, and returns the reply; a failed transmit shows only in what
            // that reply holds.
            APDUCmd APDUIn = new APDUCmd(0xFF, 0x82, 0x00, keyNumber, key);
            APDURsp APDUOut = new APDURsp();

            Transmit(APDUIn, ref APDUOut);

            return APDUOut;
        }
        //////////////////////////////////
        public static string StateToStr(uint State)
        {
            // Tests the bits from the highest, SCARD_STATE_MUTE, downward and returns the text of
            // the first one set, so combined flags give one message: 0x122 (INUSE, PRESENT,
            // CHANGED) yields the INUSE text. xNotUsed is always 0, so a state with none of these
            // bits gives "Unknown state code ".
            uint xNotUsed = SCARD_STATE_UNAWARE;

            if ((State & SCARD_STATE_MUTE) != 0) return "SCARD_STATE_MUTE: Mute card in the reader. Try again";
            if ((State & SCARD_STATE_INUSE) != 0) return "SCARD_STATE_INUSE: There is a card in a reader, avalaible for use";
            if ((State & SCARD_STATE_EXCLUSIVE) != 0) return "SCARD_STATE_EXCLUSIVE: The card inserted is already in use in Exclusive mode";
            if ((State & SCARD_STATE_ATRMATCH) != 0) return "SCARD_STATE_ATRMATCH: inserted card's ATR matches";
            if ((State & SCARD_STATE_PRESENT) != 0) return "SCARD_STATE_PRESENT: Card present. Connect or Reconnect before use ";
            if ((State & SCARD_STATE_EMPTY) != 0) return "SCARD_STATE_EMPTY: No Card found";
            if ((State & SCARD_STATE_UNAVAILABLE) != 0) return "SCARD_STATE_UNAVAILABLE: Status unavailable";
            if ((State & SCARD_STATE_UNKNOWN) != 0) return "SCARD_STATE_UNKNOWN: Reader unknown";
            if ((State & SCARD_STATE_CHANGED) != 0) return "SCARD_STATE_CHANGED: State has changed";
            if ((State & SCARD_STATE_IGNORE) != 0) return "SCARD_STATE_IGNORE: Reader ignored";
            if (xNotUsed != 0) return "SCARD_STATE_UNAWARE: Status wanted";
            return "Unknown state code ";
        }
        ////////////////////////////////
        private static byte[] AtrArray;
        /// <summary>
        /// With AtrArray, the last ATR read by CheckStatus, CheckStatus_Init, CheckStatus_Up or
        /// GetAtr, and its length; GetAtrStr and CurrentATR read them. Both stay unset until one of
        /// those succeeds.
        /// </summary>
        private static uint AtrSz;

        /// <summary>
        /// Reader state kept between CheckStatus_Init and CheckStatus_Up; its dwCurrentState holds
        /// the last state seen, which GetStatusChange compares against.
        /// </summary>
        public static SCARD_READERSTATE[] status_Readers;
        ////////////////////////////////
         
        //////////////////////////
          public static string CheckStatus()
        {
            // One-shot poll: with dwTimeout 0 and dwCurrentState 0 the call reports the reader's
            // current state at once. It returns the state text, an error text, or "" when no
            // reader is set, and caches the ATR; status_Readers is not touched.
            string out_error = "";
            if (ReaderName != "")
            {
                Int32 dwTimeout = 0;
                uint cntReaders = 1;
                SCARD_READERSTATE[] Readers = new SCARD_READERSTATE[1];
                Readers[0] = new SCARD_READERSTATE();
                Readers[0].szReader = ReaderName;
                Readers[0].pvUserData = IntPtr.Zero;
                Readers[0].dwCurrentState = 0;
                Readers[0].dwEventState = 0;
                Readers[0].cbAtr = 0;
                Readers[0].rgbAtr = null;
                uint errCode = 0;
                errCode = GetStatusChange(nContext, dwTimeout, Readers, cntReaders);
                if (errCode != SCARD_S_SUCCESS)
                {
                    // codeToStr gives "" for codes it doesn't list, so such an error shows only
                    // the fixed prefix.
                    out_error = "Error during GetStatusChange()" + codeToStr(errCode);
                }
                else
                {
                    out_error = StateToStr(Readers[0].dwEventState);
                    // Exactly cbAtr bytes are copied from the marshaled array into a new one, and
                    // AtrSz records that count for GetAtrStr.
                    AtrArray = new byte[Readers[0].cbAtr];
                    AtrSz = Readers[0].cbAtr;
                    Array.Copy(Readers[0].rgbAtr, AtrArray, AtrSz);
                }

            }
            return out_error;
        }
        //////////////////////////
        public static string CheckStatus_Init()
        {
            // Same first poll as CheckStatus, but the state record is kept in status_Readers; it
            // must run before CheckStatus_Up, which reuses that record.
            string out_error = "";
            if (ReaderName != "")
            {
                Int32 dwTimeout = 0;
                uint cntReaders = 1;
                status_Readers = new SCARD_READERSTATE[1];
                status_Readers[0] = new SCARD_READERSTATE();
                status_Readers[0].szReader = ReaderName;
                status_Readers[0].pvUserData = IntPtr.Zero;
                status_Readers[0].dwCurrentState = 0;
                status_Readers[0].dwEventState = 0;
                status_Readers[0].cbAtr = 0;
                status_Readers[0].rgbAtr = null;
                uint errCode = 0;
                errCode = GetStatusChange(nContext, dwTimeout, status_Readers, cntReaders);
                if (errCode != SCARD_S_SUCCESS)
                {
                    out_error = "Error during GetStatusChange()" + codeToStr(errCode);
                }
                else
                {
                    // Copying the reported state into dwCurrentState makes the next
                    // GetStatusChange wait for a state different from this one instead of
                    // returning at once.
                    status_Readers[0].dwCurrentState = status_Readers[0].dwEventState;
                    out_error = StateToStr(status_Readers[0].dwEventState);
                    AtrArray = new byte[status_Readers[0].cbAtr];
                    AtrSz = status_Readers[0].cbAtr;
                    Array.Copy(status_Readers[0].rgbAtr, AtrArray, AtrSz);
                }

            }
            return out_error;
            
        }
        //////////////////////////
         public static string CheckStatus_Up()
        {
            // Blocks until the reader's state differs from the one saved in status_Readers, such
            // as a card being inserted or removed; dwTimeout -1 is passed as the infinite wait, so
            // the calling thread is held until then or until the call fails. status_Readers must
            // have been set by CheckStatus_Init.
            string out_error = "";
            if (ReaderName != "")
            {
                Int32 dwTimeout = -1; 
                uint cntReaders = 1;
                uint errCode = 0;
                errCode = GetStatusChange(nContext, dwTimeout, status_Readers, cntReaders);
                if (errCode != SCARD_S_SUCCESS)
                {
                    out_error = "Error during GetStatusChange()" + codeToStr(errCode);
                }
                else
                {
                    // Saving the new state here makes the following CheckStatus_Up wait for the
                    // change after this one.
                    status_Readers[0].dwCurrentState = status_Readers[0].dwEventState;
                    out_error = StateToStr(status_Readers[0].dwEventState);
                    AtrArray = new byte[status_Readers[0].cbAtr];
                    AtrSz = status_Readers[0].cbAtr;
                    Array.Copy(status_Readers[0].rgbAtr, AtrArray, AtrSz);
                }

            }
            return out_error;
            
        }
        //////////////////////////
        public static bool Transmit(APDUCmd APDUIn, ref APDURsp APDUOut)
        {
            // Sends the APDU bytes on nCard and wraps the received bytes in an APDURsp. The reply
            // is built even when the call fails, from however many bytes RecvLength then holds;
            // true means only that the native call succeeded, not that the card's status word is
            // 0x90 0x00.
            byte[] axByteRecv = new byte[MAX_RECV_LEN];
           // RecvLength goes in as the buffer size, 260, and comes back as the count actually
           // received, which sizes the copy below.
           uint RecvLength = (uint)axByteRecv.Length;
           IntPtr Prec = IntPtr.Zero;
            
            
            uint errCode = TransmitCard(nCard, Prec,
                APDUIn.APDUArray, (uint)APDUIn.APDUArray.Length, Prec, axByteRecv, ref RecvLength);

            // Only the first RecvLength bytes are kept, so the response array is exactly as long
            // as the reply.
            byte[] NewByteArray = new byte[RecvLength];
            for (int x = 0; x < RecvLength; x++)
            {
                NewByteArray[x] = axByteRecv[x];
            }
            
            APDUOut = new APDURsp(NewByteArray);
            
            if (errCode != SCARD_S_SUCCESS)
                return false;
          
            return true;
           
        }
        
         /// <summary>
         /// Sends raw bytes to the reader itself with SCardControl and a fixed control code, on the
         /// handle from directConnect or ConnectCard; it returns the PC/SC code, with the reply in
         /// APDUOut.
         /// </summary>
         public static uint Control(byte[] APDUIn, ref APDURsp APDUOut)
        {
            byte[] axByteRecv = new byte[MAX_RECV_LEN];
            uint RecvLength = (uint)axByteRecv.Length;
            uint controlCode = 3219456;
            uint errCode = ControlR(nCard, controlCode, APDUIn, (uint)APDUIn.Length, axByteRecv, MAX_RECV_LEN, out RecvLength);
            // Only the RecvLength bytes the reader returned are copied.
            int count = (int)RecvLength;
            byte[] Newarray = new byte[count];
            for (int i = 0; i < count; i++)
                Newarray[i] = axByteRecv[i];
            APDUOut = new APDURsp(Newarray);
            return errCode;
           
        }
        
        /// <summary>
        /// Asks SCardStatus for the connected card's ATR into a 32-byte buffer; the PC/SC code
        /// comes back as decimal text, so "0" means success.
        /// </summary>
        public static string GetAtr()
        {
            string out_error = "";
            uint ProtocolState = 0;
            uint pdwState = 0;
            uint ATRLength = 32;
            uint szReaderLen = MAX_RECV_LEN;
            byte[] ATRarray = new byte[32];
            // No buffer for the reader names: the call only reports their length in szReaderLen.
            IntPtr szReaderName = IntPtr.Zero;

            out_error = StatusCard(nCard, szReaderName, ref szReaderLen, out pdwState, out ProtocolState, ATRarray, ref ATRLength).ToString();
            // The ATR read is kept, as the status checks keep theirs, for GetAtrStr and CurrentATR.
            if (out_error == "0")
            {
                AtrArray = new byte[ATRLength];
                AtrSz = ATRLength;
                Array.Copy(ATRarray, AtrArray, AtrSz);
            }
            return out_error;
           
        }
        ////////////////////////
        public static string GetAtrStr()
        {
            // Formats the cached ATR as uppercase hex, two digits per byte and no separators:
            // bytes 0x3B, 0x8F give "3B8F". Before any ATR was cached AtrSz is 0 and the result is
            // "".
            string atr = "";
            for (int i = 0; i < AtrSz; i++)
            {
                atr += string.Format("{0:X02}", AtrArray[i]);
            }
            return atr;
        }
        /////////////////////////
        public static byte[] CurrentATR()
        {
            // Returns the cached array itself, so a caller's changes alter what GetAtrStr prints;
            // it is null until an ATR has been cached.
            return AtrArray;
        }
        /////////////////////////
        public static uint directConnect()
        {
            // Connects in direct mode with no preferred protocol, which reaches the reader even
            // with no card present, as Control needs. It uses the status context nContext, so
            // getListReaders must have run, and it returns the PC/SC code itself rather than
            // SPCSC_ERR.
            uint dwShareMode = SCARD_SHARE_DIRECT;
            Int32 activeProtocol = SCARD_PROTOCOL_T0 | SCARD_PROTOCOL_T1;
            uint dwPrefProtocol = 0;
            // nCard is cleared before Connect writes the new handle into it; any previous handle
            // is not disconnected here.
            nCard = 0;

            uint errCode = Connect(nContext, ReaderName, dwShareMode, dwPrefProtocol, ref nCard, ref activeProtocol);
            if (errCode != SCARD_S_SUCCESS)
                return errCode;

            return SCARD_S_SUCCESS;
        }
        ///////////////////////////
        public static void Disconnect()
        {
            // Leaves the card as it is; the old value stays in nCard until the next connect
            // overwrites it.
            DisconnectCard(nCard, SCARD_LEAVE_CARD);
        }
        ///////////////////////////
        public static void Disconnect(int disposition)
        {
            // disposition is one of the SCARD_*_CARD values and is passed through unchecked.
            DisconnectCard(nCard, disposition);
        }
        ///////////////////////////
        public static byte[] GetCardId()
        {
            // Asks the reader for data with class 0xFF and instruction 0xCA; GetCardId,
            // GetCardUid, GetCardType and GetCardSubType differ only in P1 and P3, here P1 0xF0.
            APDUCmd APDUIn = new APDUCmd(0xFF, 0xCA, 0xF0, 0x00, 0x00);

            // Each of these card queries drops the current connection and connects again first,
            // then replies with the data the card returns, or null when the reader or card fails.
            DisconnectCard(nCard, SCARD_LEAVE_CARD);
            if (ConnectCard() != SPCSC_SUCCESS)
                return null;
            APDURsp APDUOut = new APDURsp();
            if (!Transmit(APDUIn, ref APDUOut))
                return null;

            // Only the transmit result is checked, not SW1 and SW2, so a reply carrying an error
            // status still returns its DataOut.
            return APDUOut.DataOut;
        }
        ///////////////////////////
        public static byte[] GetCardUid()
        {
            // Same query with P1 0x00 and P3 0x00.
            APDUCmd APDUIn = new APDUCmd(0xFF, 0xCA, 0x00, 0x00, 0x00);

            DisconnectCard(nCard, SCARD_LEAVE_CARD);
            if (ConnectCard() != SPCSC_SUCCESS)
                return null;
            APDURsp APDUOut = new APDURsp();
            if (!Transmit(APDUIn, ref APDUOut))
                return null;

            return APDUOut.DataOut;
        }
        ///////////////////////////
        public static byte[] GetCardType()
        {
            // Same query with P1 0xF1.
            APDUCmd APDUIn = new APDUCmd(0xFF, 0xCA, 0xF1, 0x00, 0x00);

            DisconnectCard(nCard, SCARD_LEAVE_CARD);
            if (ConnectCard() != SPCSC_SUCCESS)
                return null;
            APDURsp APDUOut = new APDURsp();
            if (!Transmit(APDUIn, ref APDUOut))
                return null;

            return APDUOut.DataOut;
        }
        ///////////////////////////
        public static string GetCardSubType()
        {
            // Same query with P3 0x03; the reply comes back through DataOutStr, a string, rather
            // than DataOut.
            APDUCmd APDUIn = new APDUCmd(0xFF, 0xCA, 0x00, 0x00, 0x03);

            DisconnectCard(nCard, SCARD_LEAVE_CARD);
            if (ConnectCard() != SPCSC_SUCCESS)
                return null;
            APDURsp APDUOut = new APDURsp();
            if (!Transmit(APDUIn, ref APDUOut))
                return null;

            return APDUOut.DataOutStr;
        }
        ///////////////////////////
        public static int GetHCard()
        {
            // Raw handle, 0 when no connection has been made since SetReader.
            return nCard;
        }
        ///////////////////////////
        private static bool loaded = false;
        /// <summary>
        /// Parallel tables filled by SetKey: keys[i] is sent with keyNumbers[i], nbKeys counts the
        /// entries used, and loaded tells whether LoadKeys has run since the last SetKey.
        /// </summary>
        private static byte[][] keys = new byte[8][];
        private static byte[] keyNumbers = new byte[8];
        private static int nbKeys = 0;

        /// <summary>
        /// Sends every stored key in storage order and stops at the first reply whose status is not
        /// 0x90 0x00, returning that reply; otherwise the last reply comes back, or the
        /// default-constructed APDURsp when no key is stored.
        /// </summary>
        public static APDURsp LoadKeys()
        {
            loaded = true;

            APDURsp resp = new APDURsp();
            for (int i = 0; i < nbKeys; i++)
            {
                resp = LoadKey(keys[i], keyNumbers[i]);
                if ((resp.SW1 != 0x90) || (resp.SW2 != 0x00))
                    return resp;
            }

            return resp;
        }
        ///////////////////////////
        public static APDURsp ReadMif(byte sector, byte keyNumber)
        {
            // Keys stored with SetKey are sent to the reader before the first read after they were
            // stored; loaded is set even if loading fails, so there is no retry.
            if (!loaded)
                LoadKeys();

            // Sectors 0 to 31 are 4 blocks apart and 0x30 = 48 bytes are read: sector 5 starts at
            // block 20. From 32 on sectors are 16 blocks apart from 0x80 and 0xF0 = 240 bytes are
            // read: sector 33 starts at 0x90. The byte cast wraps past 255, so sector 40 gives
            // block 0.
            byte blockNr = (byte)(sector * 4);
            byte length = 0x30;

            if (sector >= 32)
            {
                length = 0xF0;
                blockNr = (byte)(0x80 + 0x10 * (sector - 32));
            }
            // Authenticates the sector's first block with reader key keyNumber; the data is 0x01,
            // 0x00, the block, KEY_TYPE1 and the key number. The read is sent only if this returns
            // 0x90 0x00; otherwise the authentication reply is returned.
            APDUCmd APDUIn = new APDUCmd(0xff, 0x86, 0x00, 0x00,
                new byte[5] { 0x01, 0x00, blockNr, KEY_TYPE1, keyNumber });
            APDURsp APDUOut = new APDURsp();
            Transmit(APDUIn, ref APDUOut);

            if ((APDUOut.SW1 == 0x90) && (APDUOut.SW2 == 0x00))
            {
                // Reads length bytes from blockNr; the reply replaces the authentication reply in
                // APDUOut.
                APDUCmd APDUIn2 = new APDUCmd(0xff, 0xB0, 0x00, blockNr, length);
                Transmit(APDUIn2, ref APDUOut);
            }

            return APDUOut;
        }
        ///////////////////////////
        public static APDURsp ClassicReadMif(byte sector)
        {
            // Same sector-to-block mapping and lengths as ReadMif, but a single reader command
            // with instruction 0xF3 carries the block in P2 and the length as P3, with no key
            // loaded or authentication first.
            byte blockNr = (byte)(sector * 4);
            byte length = 0x30;
            if (sector > 31)
            {
                blockNr = (byte)(0x80 + 0x10 * (sector - 32));
                length = 0xF0;
            }

            APDUCmd APDUIn = new APDUCmd(0xff, 0xF3, 0x00, blockNr, length);
            APDURsp APDUOut = new APDURsp();
            Transmit(APDUIn, ref APDUOut);

            return APDUOut;
        }
        ///////////////////////////
        public static APDURsp ClassicWriteMif(byte sector, byte[] dataToWrite)
        {

            // Maps the sector to its first block as ClassicReadMif does and hands dataToWrite to
            // ClassicWriteMifBlock; its length is not checked.
            byte blockNr = (byte)(sector * 4);
            if (sector > 31)
            {
                blockNr = (byte)(0x80 + 0x10 * (sector - 32));
            }

            return ClassicWriteMifBlock(blockNr, dataToWrite);
        }
        ///////////////////////////
        public static APDURsp ClassicWriteMifBlock(byte blockNumber, byte[] dataToWrite)
        {
            // One instruction-0xF4 reader command with the block in P2 and the data as given; the
            // reply is returned unchecked.
            APDUCmd APDUIn = new APDUCmd(0xff, 0xF4, 0x00, blockNumber, dataToWrite);
            APDURsp APDUOut = new APDURsp();
            Transmit(APDUIn, ref APDUOut);

            return APDUOut;
        }
        ///////////////////////////
        public static APDURsp WriteMif(byte sector, byte[] dataToWrite, byte keyNumber)
        {
            // Copies exactly 48 bytes (sectors under 32) or 240 bytes (32 and above) from
            // dataToWrite, so a longer array is cut and a shorter one throws
            // IndexOutOfRangeException. It then authenticates with keyNumber and writes at the
            // sector's first block only on 0x90 0x00.
            byte blockNr = (byte)(sector * 4);
            byte[] dataToSend;
            if (sector < 32)
            {
                dataToSend = new byte[48];
                for (int i = 0; i < 48; i++)
                {
                    dataToSend[i] = dataToWrite[i];
                }

            }
            else
            {
                //SL2
                dataToSend = new byte[240];
                blockNr = (byte)(0x80 + 0x10 * (sector - 32));
                for (int i = 0; i < 240; i++)
                {
                    dataToSend[i] = dataToWrite[i];
                }
            }

            APDUCmd APDUIn = new APDUCmd(0xff, 0x86, 0x00, 0x00,
                new byte[5] { 0x01, 0x00, blockNr, KEY_TYPE1, keyNumber });
            APDURsp APDUOut = new APDURsp();
            Transmit(APDUIn, ref APDUOut);
            // Built before the status check but sent only on success; otherwise the authentication
            // reply is returned.
            APDUCmd APDUIn2 = new APDUCmd(0xff, 0xD6, 0x00, blockNr, dataToSend);

            if ((APDUOut.SW1 == 0x90) && (APDUOut.SW2 == 0x00))
            {
                Transmit(APDUIn2, ref APDUOut);

            }

            return APDUOut;
        }

        ///////////////////////////
        public static APDURsp ClassicUpdateAccessBlock(byte sector, byte[] newKeyA,
            byte[] newKeyB, byte AC0, byte AC1, byte AC2, byte AC3)
        {
            // Writes the sector's last block, the access block: block sector*4+3 below sector 32,
            // so sector 5 gives block 23. Only the three low bits of each AC byte are used, bits
            // 2, 1 and 0; higher bits are ignored.
            byte blockNr = (byte)(sector * 4 + 3);
            if (sector > 31)
            {
                // For sectors 32 and above the access block is the last of the 16-block sector.
                // Example: sector 33 gives block 0x9F.
                blockNr = (byte)(0x80 + ((sector - 32) * 16) + 15);
            }
            BitArray Bitsb0 = new BitArray(new byte[1] { AC0 });
            BitArray Bitsb1 = new BitArray(new byte[1] { AC1 });
            BitArray Bitsb2 = new BitArray(new byte[1] { AC2 });
            BitArray Bitsb3 = new BitArray(new byte[1] { AC3 });

            // Byte 6 of the block: the low nibble holds bit 2 of AC0 to AC3 inverted, the high
            // nibble bit 1 inverted. BitArray puts element 0 in the least significant bit when
            // copied to a byte.
            bool[] newbits1 = new bool[8];
            newbits1[0] = !(Bitsb0[2]);
            newbits1[1] = !(Bitsb1[2]);
            newbits1[2] = !(Bitsb2[2]);
            newbits1[3] = !(Bitsb3[2]);
            newbits1[4] = !(Bitsb0[1]);
            newbits1[5] = !(Bitsb1[1]);
            newbits1[6] = !(Bitsb2[1]);
            newbits1[7] = !(Bitsb3[1]);

            BitArray Bits1 = new BitArray(newbits1);

            // Byte 7: low nibble bit 0 of AC0 to AC3 inverted, high nibble bit 2 as is.
            bool[] newbits2 = new bool[8];
            newbits2[0] = !(Bitsb0[0]);
            newbits2[1] = !(Bitsb1[0]);
            newbits2[2] = !(Bitsb2[0]);
            newbits2[3] = !(Bitsb3[0]);
            newbits2[4] = (Bitsb0[2]);
            newbits2[5] = (Bitsb1[2]);
            newbits2[6] = (Bitsb2[2]);
            newbits2[7] = (Bitsb3[2]);

            BitArray Bits2 = new BitArray(newbits2);

            // Byte 8: low nibble bit 1, high nibble bit 0, both as is. Example: AC0 to AC2 = 0 and
            // AC3 = 1 give bytes 6 to 8 = 0xFF, 0x07, 0x80.
            bool[] newbits3 = new bool[8];
            newbits3[0] = (Bitsb0[1]);
            newbits3[1] = (Bitsb1[1]);
            newbits3[2] = (Bitsb2[1]);
            newbits3[3] = (Bitsb3[1]);
            newbits3[4] = (Bitsb0[0]);
            newbits3[5] = (Bitsb1[0]);
            newbits3[6] = (Bitsb2[0]);
            newbits3[7] = (Bitsb3[0]);

            BitArray Bits3 = new BitArray(newbits3);

            byte[] v1 = new byte[1];
            Bits1.CopyTo(v1, 0);
            byte[] v2 = new byte[1];
            Bits2.CopyTo(v2, 0);
            byte[] v3 = new byte[1];
            Bits3.CopyTo(v3, 0);

            // Byte 9 is always written as 0.
            byte v4 = 0;

            APDURsp APDUOut = new APDURsp();
            //								cla,ins,p1, p2,													p3,lenth
            APDUCmd APDUIn = new APDUCmd(0xff, 0xF4, 0x00, blockNr, new byte[16] { newKeyA[0], newKeyA[1], newKeyA[2], newKeyA[3], newKeyA[4], newKeyA[5], v1[0], v2[0], v3[0], v4, newKeyB[0], newKeyB[1], newKeyB[2], newKeyB[3], newKeyB[4], newKeyB[5] });
            Transmit(APDUIn, ref APDUOut);

            return APDUOut;
        }

        /// <summary>
        /// Same access-byte encoding and block layout as ClassicUpdateAccessBlock, but it
        /// authenticates with keyNumber and writes with instruction 0xD6 only after a 0x90 0x00
        /// reply. The block is sector*4+3 for every sector, with no separate mapping for sectors 32
        /// and above.
        /// </summary>
        public static APDURsp UpdateAccessBlock(byte sector, byte keyNumber, byte[] newKeyA,
            byte[] newKeyB, byte AC0, byte AC1, byte AC2, byte AC3)
        {
            byte blockNr = (byte)(sector * 4 + 3);
            // Authentication is sent before the access bytes are computed; the computation doesn't
            // depend on its reply.
            APDUCmd APDUIn = new APDUCmd(0xff, 0x86, 0x00, 0x00,
                new byte[5] { 0x01, 0x00, blockNr, KEY_TYPE1, keyNumber });
            APDURsp APDUOut = new APDURsp();
            Transmit(APDUIn, ref APDUOut);
            BitArray Bitsb0 = new BitArray(new byte[1] { AC0 });
            BitArray Bitsb1 = new BitArray(new byte[1] { AC1 });
            BitArray Bitsb2 = new BitArray(new byte[1] { AC2 });
            BitArray Bitsb3 = new BitArray(new byte[1] { AC3 });

            bool[] newbits1 = new bool[8];
            newbits1[0] = !(Bitsb0[2]);
            newbits1[1] = !(Bitsb1[2]);
            newbits1[2] = !(Bitsb2[2]);
            newbits1[3] = !(Bitsb3[2]);
            newbits1[4] = !(Bitsb0[1]);
            newbits1[5] = !(Bitsb1[1]);
            newbits1[6] = !(Bitsb2[1]);
            newbits1[7] = !(Bitsb3[1]);

            BitArray Bits1 = new BitArray(newbits1);

            bool[] newbits2 = new bool[8];
            newbits2[0] = !(Bitsb0[0]);
            newbits2[1] = !(Bitsb1[0]);
            newbits2[2] = !(Bitsb2[0]);
            newbits2[3] = !(Bitsb3[0]);
            newbits2[4] = (Bitsb0[2]);
            newbits2[5] = (Bitsb1[2]);
            newbits2[6] = (Bitsb2[2]);
            newbits2[7] = (Bitsb3[2]);

            BitArray Bits2 = new BitArray(newbits2);

            bool[] newbits3 = new bool[8];
            newbits3[0] = (Bitsb0[1]);
            newbits3[1] = (Bitsb1[1]);
            newbits3[2] = (Bitsb2[1]);
            newbits3[3] = (Bitsb3[1]);
            newbits3[4] = (Bitsb0[0]);
            newbits3[5] = (Bitsb1[0]);
            newbits3[6] = (Bitsb2[0]);
            newbits3[7] = (Bitsb3[0]);

            BitArray Bits3 = new BitArray(newbits3);

            byte[] v1 = new byte[1];
            Bits1.CopyTo(v1, 0);
            byte[] v2 = new byte[1];
            Bits2.CopyTo(v2, 0);
            byte[] v3 = new byte[1];
            Bits3.CopyTo(v3, 0);

            byte v4 = 0;

            if ((APDUOut.SW1 == 0x90) && (APDUOut.SW2 == 0x00))
            {
                APDUCmd APDUIn2 = new APDUCmd(0xff, 0xD6, 0x00, blockNr,
                    new byte[16] { newKeyA[0], newKeyA[1], newKeyA[2], newKeyA[3], newKeyA[4], newKeyA[5],
                    v1[0],v2[0],v3[0],v4,
                    newKeyB[0],newKeyB[1],newKeyB[2],newKeyB[3],newKeyB[4],newKeyB[5]});
                Transmit(APDUIn2, ref APDUOut);

            }

            return APDUOut;
        }
        /////////////////////////////
        public static int AuthenticateJaycos()
        {
            // Asks the card for a challenge (instruction 0x84, P3 8), answers with the encrypted
            // challenge, and returns SPCSC_SUCCESS, TRANSMIT_ERR when either exchange fails at the
            // PC/SC level, or AUTH_ERR when the card rejects the answer.
            APDUCmd APDUIn = new APDUCmd(0x00, 0x84, 0x00, 0x00, 0x08);
            APDURsp APDUOut = new APDURsp();
            bool errTrans = Transmit(APDUIn, ref APDUOut);

            // Only the transmit result is checked here; the challenge reply's status word is not.
            if (errTrans == false)
                return TRANSMIT_ERR;


            // placeholder: replace with the card's authentication key
            byte[] key = new byte[16] { 0x01, 0x02, 0x03, 0x04,
                0x05, 0x06, 0x07, 0x08,
                0x09, 0x0A, 0x0B, 0x0C,
                0x0D, 0x0E, 0x0F, 0x10 };

            // A 16-byte key gives two-key triple DES, in ECB mode without an IV. The default PKCS7
            // padding adds a full block to an 8-byte challenge, so encData is 16 bytes and its
            // first 8 are the encrypted challenge itself.
            TripleDES des = TripleDES.Create();
            des.Key = key;
            des.Mode = CipherMode.ECB;
            MemoryStream ms = new MemoryStream();
            CryptoStream encStream = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            encStream.Write(APDUOut.DataOut, 0, APDUOut.DataOut.Length);
            // Closing the CryptoStream flushes the final padded block into ms; reading ms before
            // that would miss it.
            encStream.Close();
            ms.Close();
            // ToArray still returns the contents after the MemoryStream is closed.
            byte[] encData = ms.ToArray();

            // Create the response needed for the authentification
            byte[] respData = new byte[8]{encData[0], encData[1] , encData[2] , encData[3] , 
				encData[4] , encData[5] , encData[6] , encData[7] };

            // EXTERNAL AUTHENTICATE carries the encrypted challenge back to the card.
            APDUIn = new APDUCmd(0x00, 0x82, 0x00, 0x00, respData);
            APDUOut = new APDURsp();
            errTrans = Transmit(APDUIn, ref APDUOut);
            if (errTrans == false)
                return TRANSMIT_ERR;

            // Response ok?
            if ((APDUOut.SW1 == 0x90) && (APDUOut.SW2 == 0x00))
            {
                return SPCSC_SUCCESS;
            }
            else
                return AUTH_ERR;
        }
        ////////////////////////////
        public static byte[] ReadFileJaycos(byte[] filePath, int length)
        {

            // Selects the file by path (instruction 0xA4, P1 0x08), fetches the select reply with
            // GET RESPONSE (0xC0) using SW2 as the length, then reads length bytes in chunks of at
            // most 142 into one array. No status word is checked along the way.
            byte[] completeFile = new byte[length];
            int RDlength = length;
            byte[] DataReceived;
            APDUCmd APDUIn = new APDUCmd(0x00, 0xA4, 0x08, 0x00, filePath);
            APDURsp APDUOut = new APDURsp();
            Transmit(APDUIn, ref APDUOut);

            // SW2 of the select is taken as the count of bytes waiting, as a 0x61 xx status
            // announces; the fetched bytes are not used.
            APDUCmd APDUIn2 = new APDUCmd(0x00, 0xC0, 0x00, 0x00, APDUOut.SW2);
            Transmit(APDUIn2, ref APDUOut);

            bool b = true;
            byte bstartIndex1 = 0x00;
            byte bstartIndex2 = 0x00;
            int i;
            int j = 0x00;

            do
            {
                // Up to 142 bytes left: one last read of exactly RDlength. Otherwise 142 bytes are
                // read and the offset moves by 0x8E = 142. For length 300: 142 bytes at offset 0,
                // 142 at offset 142, then 16 at offset 284.
                if (RDlength < 143)
                {
                    DataReceived = ReadIntoSelectedFileJaycos(bstartIndex1, bstartIndex2, (byte)RDlength);

                    for (i = j; i < (j + RDlength); i++)
                    {
                        // The reply must carry at least RDlength data bytes, or this copy runs
                        // past DataReceived.
                        completeFile[i] = DataReceived[(i - j)];
                    }
                    b = false;
                }
                else
                {
                    DataReceived = ReadIntoSelectedFileJaycos(bstartIndex1, bstartIndex2, 142);
                    for (i = j; i < (j + 142); i++)
                    {
                        completeFile[i] = DataReceived[(i - j)];
                    }

                    RDlength = RDlength - 142;
                    // The new offset is split into P1 (high byte) and P2 (low byte); BitConverter
                    // gives the low byte first on little-endian machines, so 284 = 0x011C gives P1
                    // 0x01, P2 0x1C.
                    byte[] tab = BitConverter.GetBytes(j + 0x8E);

                    j += 0x8E;

                    bstartIndex1 = tab[1];
                    bstartIndex2 = tab[0];
                }
            } while (b == true);

            return completeFile;
        }
        ////////////////////////////
        public static byte[] ReadIntoSelectedFileJaycos(byte startIndex1, byte startIndex2, byte length)
        {
            // One READ BINARY (0xB0) at offset P1:P2 for length bytes; returns DataOut of the
            // reply, with no status check.
            APDURsp APDUOut = new APDURsp();
            APDUCmd APDUIn = new APDUCmd(0x00, 0xB0, startIndex1, startIndex2, length);
            Transmit(APDUIn, ref APDUOut);

            return APDUOut.DataOut;
        }
        /////////////////////////////
        public static APDUCmd WriteFileJaycos(byte[] filePath, byte[] DataToWrite)
        {

            // Mirrors ReadFileJaycos: selects the file, fetches the select reply, then writes
            // DataToWrite in chunks of at most 142 bytes at rising offsets and returns the last
            // command sent, not a card reply. An empty DataToWrite still sends one 0-byte write.
            int WTlength = DataToWrite.Length;

            // One 142-byte buffer is refilled for every full chunk.
            byte[] tmp = new byte[142];
            APDUCmd APDUIn = new APDUCmd(0x00, 0xA4, 0x08, 0x00, filePath);
            APDURsp APDUOut = new APDURsp();
            Transmit(APDUIn, ref APDUOut);

            APDUCmd APDUIn2 = new APDUCmd(0x00, 0xC0, 0x00, 0x00, APDUOut.SW2);
            Transmit(APDUIn2, ref APDUOut);

            bool b = true;
            APDUCmd APDUToReturn;
            byte bstartIndex1 = 0x00;
            byte bstartIndex2 = 0x00;
            int i;
            int j = 0x00;

            do
            {
                // Exactly 142 bytes left also takes this branch, so the last chunk is never empty
                // unless DataToWrite is.
                if (WTlength < 143)
                {

                    byte[] DataToReceive = new byte[WTlength];

                    for (i = j; i < (j + WTlength); i++)
                    {
                        DataToReceive[i - j] = DataToWrite[i];
                    }

                    APDUToReturn = WriteIntoSelectedFileJaycos(bstartIndex1, bstartIndex2, DataToReceive);

                    b = false;
                }
                else
                {
                    for (i = j; i < (j + 142); i++)
                    {
                        tmp[i - j] = DataToWrite[i];
                    }
                    // write one 0x8E-byte chunk
                    APDUToReturn = WriteIntoSelectedFileJaycos(bstartIndex1, bstartIndex2, tmp);
                    //////////////////////////////////////////////////

                    WTlength = WTlength - 142;

                    // Offset split into P1 and P2 as in ReadFileJaycos; the second chunk starts at
                    // P1 0x00, P2 0x8E.
                    byte[] tab = BitConverter.GetBytes(j + 0x8E);

                    j += 0x8E;

                    bstartIndex1 = tab[1];
                    bstartIndex2 = tab[0];
                }
            } while (b == true);

            return APDUToReturn;
        }
        /////////////////////////////
        public static APDUCmd WriteIntoSelectedFileJaycos(byte startIndex1, byte startIndex2, byte[] data)
        {

            // One UPDATE BINARY (0xD6) at offset P1:P2; the reply is discarded and the command
            // itself is returned, so callers don't see the card's status.
            APDURsp APDUOut = new APDURsp();
            APDUCmd APDUIn = new APDUCmd(0x00, 0xD6, startIndex1, startIndex2, data);
            Transmit(APDUIn, ref APDUOut);

            return APDUIn;
        }
        ////////////////////////////
        public static byte[] GetUserDataJaycos()
        {
            // Joins two files: 0x80 = 128 bytes from the first path into bytes 0 to 127, and 0x154
            // = 340 bytes from the second into bytes 128 to 467, 468 in all.
            byte[] UserData = new byte[468];

            byte[] userInfo = ReadFileJaycos(new byte[] { 0x3F, 0x00, 0x91, 0x01, 0x00, 0x01 }, 0x80);
            for (int i = 0; i < 0x80; i++)
            {
                UserData[i] = userInfo[i];
            }
            userInfo = ReadFileJaycos(new byte[] { 0x3F, 0x00, 0x91, 0x01, 0x00, 0x02 }, 0x154);
            for (int i = 0x80; i < 468; i++)
            {
                UserData[i] = userInfo[i - 0x80];
            }

            return UserData;
        }
        ////////////////////////////
        public static APDURsp ClearFileJaycos(byte[] filePath)
        {
            // Selects the file and fetches the select reply as ReadFileJaycos does; it returns
            // that reply when it isn't 0x90 0x00, and otherwise sends instruction 0x0E to erase
            // the file's contents and returns its reply.
            APDUCmd APDUIn = new APDUCmd(0x00, 0xA4, 0x08, 0x00, filePath);
            APDURsp APDUOut = new APDURsp();
            Transmit(APDUIn, ref APDUOut);

            APDUCmd APDUIn2 = new APDUCmd(0x00, 0xC0, 0x00, 0x00, APDUOut.SW2);
            Transmit(APDUIn2, ref APDUOut);
            // Unlike the read and write paths, this one stops on a failed GET RESPONSE.
            if ((APDUOut.SW1 != 0x90) || (APDUOut.SW2 != 0x00))
                return APDUOut;

            APDUCmd APDUIn3 = new APDUCmd(0x00, 0x0E, 0x00, 0x00, 0x00);
            Transmit(APDUIn3, ref APDUOut);

            return APDUOut;
        }
        ////////////////////////////
        public static APDUCmd FormatJaycosCard()
        {
            // Authenticates, then sends the command built from the text "80 E0 3F 00 00" and
            // returns that command; the result of AuthenticateJaycos and the card's reply both go
            // unused.
            AuthenticateJaycos();
            APDURsp APDUOut = new APDURsp();
            APDUCmd APDUIn = new APDUCmd("80 E0 3F 00 00");
            Transmit(APDUIn, ref APDUOut);

            return APDUIn;
        }
        ///////////////////////////
        public static string
            codeToStr(uint code)
        {
            // Maps a PC/SC code to its constant's name, so 0x8010000C gives "SCARD_E_NO_SMARTCARD"
            // and 0 gives "SCARD_S_SUCCESS".
            switch (code)
            {
                case SCARD_S_SUCCESS:
                    return "SCARD_S_SUCCESS";
                case SCARD_F_INTERNAL_ERROR:
                    return "SCARD_F_INTERNAL_ERROR";
                case SCARD_E_CANCELLED:
                    return "SCARD_E_CANCELLED";
                case SCARD_E_INVALID_HANDLE:
                    return "SCARD_E_INVALID_HANDLE";
                case SCARD_E_INVALID_PARAMETER:
                    return "SCARD_E_INVALID_PARAMETER";
                case SCARD_E_INVALID_TARGET:
                    return "SCARD_E_INVALID_TARGET";
                case SCARD_E_NO_MEMORY:
                    return "SCARD_E_NO_MEMORY";
                case SCARD_F_WAITED_TOO_LONG:
                    return "SCARD_F_WAITED_TOO_LONG";
                case SCARD_E_INSUFFICIENT_BUFFER:
                    return "SCARD_E_INSUFFICIENT_BUFFER";
                case SCARD_E_UNKNOWN_READER:
                    return "SCARD_E_UNKNOWN_READER";
                case SCARD_E_TIMEOUT:
                    return "SCARD_E_TIMEOUT";
                case SCARD_E_SHARING_VIOLATION:
                    return "SCARD_E_SHARING_VIOLATION";
                case SCARD_E_NO_SMARTCARD:
                    return "SCARD_E_NO_SMARTCARD";
                case SCARD_E_UNKNOWN_CARD:
                    return "SCARD_E_UNKNOWN_CARD";
                case SCARD_E_CANT_DISPOSE:
                    return "SCARD_E_CANT_DISPOSE";
                case SCARD_E_PROTO_MISMATCH:
                    return "SCARD_E_PROTO_MISMATCH";
                case SCARD_E_NOT_READY:
                    return "SCARD_E_NOT_READY";
                case SCARD_E_INVALID_VALUE:
                    return "SCARD_E_INVALID_VALUE";
                case SCARD_E_SYSTEM_CANCELLED:
                    return "SCARD_E_SYSTEM_CANCELLED";
                case SCARD_F_COMM_ERROR:
                    return "SCARD_F_COMM_ERROR";
                case SCARD_F_UNKNOWN_ERROR:
                    return "SCARD_F_UNKNOWN_ERROR";
                case SCARD_E_INVALID_ATR:
                    return "SCARD_E_INVALID_ATR";
                case SCARD_E_NOT_TRANSACTED:
                    return "SCARD_E_NOT_TRANSACTED";
                case SCARD_E_READER_UNAVAILABLE:
                    return "SCARD_E_READER_UNAVAILABLE";
                case SCARD_P_SHUTDOWN:
                    return "SCARD_P_SHUTDOWN";
                case SCARD_E_PCI_TOO_SMALL:
                    return "SCARD_E_PCI_TOO_SMALL";
                case SCARD_E_READER_UNSUPPORTED:
                    return "SCARD_E_READER_UNSUPPORTED";
                case SCARD_E_DUPLICATE_READER:
                    return "SCARD_E_DUPLICATE_READER";
                case SCARD_E_CARD_UNSUPPORTED:
                    return "SCARD_E_CARD_UNSUPPORTED";
                case SCARD_E_NO_SERVICE:
                    return "SCARD_E_NO_SERVICE";
                case SCARD_E_SERVICE_STOPPED:
                    return "SCARD_E_SERVICE_STOPPED";
                case SCARD_E_UNEXPECTED:
                    return "SCARD_E_UNEXPECTED";
                case SCARD_E_ICC_INSTALLATION:
                    return "SCARD_E_ICC_INSTALLATION";
                case SCARD_E_ICC_CREATEORDER:
                    return "SCARD_E_ICC_CREATEORDER";
                case SCARD_E_UNSUPPORTED_FEATURE:
                    return "SCARD_E_UNSUPPORTED_FEATURE";
                case SCARD_E_DIR_NOT_FOUND:
                    return "SCARD_E_DIR_NOT_FOUND";
                case SCARD_E_FILE_NOT_FOUND:
                    return "SCARD_E_FILE_NOT_FOUND";
                case SCARD_E_NO_DIR:
                    return "SCARD_E_NO_DIR";
                case SCARD_E_NO_FILE:
                    return "SCARD_E_NO_FILE";
                case SCARD_E_NO_ACCESS:
                    return "SCARD_E_NO_ACCESS";
                case SCARD_E_WRITE_TOO_MANY:
                    return "SCARD_E_WRITE_TOO_MANY";
                case SCARD_E_BAD_SEEK:
                    return "SCARD_E_BAD_SEEK";
                case SCARD_E_INVALID_CHV:
                    return "SCARD_E_INVALID_CHV";
                case SCARD_E_UNKNOWN_RES_MNG:
                    return "SCARD_E_UNKNOWN_RES_MNG";
                case SCARD_E_NO_SUCH_CERTIFICATE:
                    return "SCARD_E_NO_SUCH_CERTIFICATE";
                case SCARD_E_CERTIFICATE_UNAVAILABLE:
                    return "SCARD_E_CERTIFICATE_UNAVAILABLE";
                case SCARD_E_NO_READERS_AVAILABLE:
                    return "SCARD_E_NO_READERS_AVAILABLE";
                case SCARD_E_COMM_DATA_LOST:
                    return "SCARD_E_COMM_DATA_LOST";
                case SCARD_E_NO_KEY_CONTAINER:
                    return "SCARD_E_NO_KEY_CONTAINER";
                case SCARD_W_UNSUPPORTED_CARD:
                    return "SCARD_W_UNSUPPORTED_CARD";
                case SCARD_W_UNRESPONSIVE_CARD:
                    return "SCARD_W_UNRESPONSIVE_CARD";
                case SCARD_W_UNPOWERED_CARD:
                    return "SCARD_W_UNPOWERED_CARD";
                case SCARD_W_RESET_CARD:
                    return "SCARD_W_RESET_CARD";
                case SCARD_W_REMOVED_CARD:
                    return "SCARD_W_REMOVED_CARD";
                case SCARD_W_SECURITY_VIOLATION:
                    return "SCARD_W_SECURITY_VIOLATION";
                case SCARD_W_WRONG_CHV:
                    return "SCARD_W_WRONG_CHV";
                case SCARD_W_CHV_BLOCKED:
                    return "SCARD_W_CHV_BLOCKED";
                case SCARD_W_EOF:
                    return "SCARD_W_EOF";
                case SCARD_W_CANCELLED_BY_USER:
                    return "SCARD_W_CANCELLED_BY_USER";
                case SCARD_W_CARD_NOT_AUTHENTICATED:
                    return "SCARD_W_CARD_NOT_AUTHENTICATED";
            }
            // Unlisted codes fall through to an empty string, which callers append as is.
            return "";
        }
        ///////////////////////////
        public static string StatusWordsToStr(byte SW1, byte SW2)
        {
            // Turns the two status bytes of a card reply into a message, chosen by SW1 and, for
            // some values, by SW2. Where SW2 is a count it is printed in decimal: 0x6C 0x10 gives
            // "Lc length incorrect, correct length :16". Any SW1 not listed gives "Unknown error".
            switch (SW1)
            {
                case 0x60:
                    return "null";
                // 0x61 0x1C reads "Still 28 bytes available...", the kind of count ReadFileJaycos
                // passes to GET RESPONSE.
                case 0x61:
                    return "Still " + SW2 + " bytes available. Use GETRESPONSE (C0) to access this data";
                case 0x62:
                    switch (SW2)
                    {
                        case 0x81:
                            return "Warning : returned data may be corrupted";
                        case 0x82:
                            return "Warning : EoF has been reached before ending";
                        case 0x83:
                            return "Warning : selected file invalidated";
                        case 0x84:
                            return "Warning : bad file control information format";
                        default:
                            return "Warning : state unchanged";
                    }

                case 0x63:
                    // The range 0xC0 to 0xCF returns the literal text with "x"; the counter held
                    // in the low nibble of SW2 is not inserted.
                    if ((SW2 >= 0xC0) && (SW2 <= 0xCF))
                        return "Warning : counter value is x";
                    else if (SW2 == 0x81)
                        return "Warning : file filled up with last write";
                    else
                        return "Warning : state unchanged";
                case 0x64:
                    return "Error : state unchanged";
                case 0x65:
                    switch (SW2)
                    {
                        case 0x01:
                            return "Memory failure, problem in writing the EEPROM";
                        case 0x81:
                            return "Error : memory failure";
                        default:
                            return "Error : state changed";
                    }
                case 0x66:
                    return "Security error";
                case 0x67:
                    return "Check error - incorrect byte length";
                case 0x68:
                    switch (SW2)
                    {
                        case 0x81:
                            return "Check error - logical channel not supported";
                        case 0x82:
                            return "Check error : secure messaging not supported";
                        default:
                            return "Check error : request function not supported";
                    }
                case 0x69:
                    switch (SW2)
                    {
                        case 0x81:
                            return "Check error : command incompatible with file structure";
                        case 0x82:
                            return "Check error : security status not statisfied";
                        case 0x83:
                            return "Check error : authentication method blocked";
                        case 0x84:
                            return "Check error : referenced data invalidated";
                        case 0x85:
                            return "Check error : conditions of use not satisfied";
                        case 0x86:
                            return "Check error : command not allowed (no current EF)";
                        case 0x87:
                            return "Check error : Expected SM data objects missing";
                        case 0x88:
                            return "Check error : SM data objects incorrect ";
                        default:
                            return "Unknow command, most probably erroneous typing, protocol violation or incorrect format";
                    }
                case 0x6A:
                    switch (SW2)
                    {
                        case 0x00:
                            return "Check error : P1 or P2 incorrect";
                        case 0x80:
                            return "Check error : parameters in data field incorrect";
                        case 0x81:
                            return "Check error : function not supported";
                        case 0x82:
                            return "Check error : file not found";
                        case 0x83:
                            return "Check error : record not found";
                        case 0x84:
                            return "Check error : insufficient memory space in this file";
                        case 0x85:
                            return "Check error : Lc inconsistant with TLV structure";
                        case 0x86:
                            return "Check error : inconsistant parameters P1-P2";
                        case 0x87:
                            return "Check error : P3 inconsistant with P1-P2";
                        case 0x88:
                            return "Check error : referenced data not found";
                        default:
                            return "Check error : wrong parameters";
                    }
                case 0x6B:
                    return "Check error : reference P1,P2 incorrect";
                case 0x6C:
                    return "Lc length incorrect, correct length :" + SW2;
                case 0x6D:
                    return "Ins invalid or unsupported";
                case 0x6E:
                    return "Cla insupported";
                case 0x6F:
                    return "Undiagnosted error";
                // Only 0x90 0x00 means success here; the other 0x90 values map to the write and
                // PIN messages below.
                case 0x90:
                    switch (SW2)
                    {
                        case 0x00:
                            return "No Error";
                        case 0x01:
                            return "Failed to write EEPROM";
                        case 0x10:
                            return "Wrong PIN (1st try)";
                        case 0x20:
                            return "Wrong PIN(2nd try)";
                        case 0x40:
                            return "Wrong PIN (3rd try)";
                        case 0x80:
                            return "Wrong PIN, card blocked";
                        default:
                            return "Unknown error";
                    }
                case 0x92:
                    switch (SW2)
                    {
                        case 0x00:
                            return "Reference executed ok";
                        case 0x02:
                            return "Failed to write EEPROM";
                        default:
                            return "Unknow error";
                    }
                case 0x94:
                    return "No EF selected";
                case 0x98:
                    switch (SW2)
                    {
                        case 0x02:
                            return "Invalid PIN";
                        case 0x04:
                            return "Wrong PIN presentation";
                        case 0x06:
                            return "PIN cancelled";
                        case 0x08:
                            return "PIN inactivated";
                        case 0x10:
                            return "Security condition unsatisfied";
                        case 0x20:
                            return "PIN inactive";
                        default:
                            return "Unknown error";
                    }
                default:
                    return "Unknown error";
            }
        }

    }
}
