using System;

namespace ValvoVex
{
	/// <summary>
	/// Holds one reply from the card: the whole reply as bytes and as spaced hex, split into
	/// trailing status bytes SW1 and SW2 and any data before them.
	/// </summary>
	public class APDURsp
	{
		public const int MAX_RECV_LEN = 260;

		private byte[] _APDUArray;
		private string _APDUStr;

		private byte[] _DataOut;
		private byte _SW1;
		private byte _SW2;


		private string _DataOutStr;
		public APDURsp(byte[] retBuf)
		{
			// An empty reply leaves every field at its default, so ToString and APDUArray return
			// null.
			if(retBuf.Length == 0)
				return;

			_APDUStr = createStrFromByteArray(retBuf);
			_APDUArray = retBuf;

			// A reply of one or two bytes carries only status bytes, so DataOut and DataOutStr
			// stay null. A one-byte reply sets SW1 and leaves SW2 at zero.
			if (retBuf.Length <= 2)
			{
				_SW1 = retBuf[0];
				if (retBuf.Length == 2)
					_SW2 = retBuf[1];
			}
			else
			{
				// The last two bytes are status, so a reply of 5 bytes gives 3 data bytes.
				_DataOut = new byte[retBuf.Length-2];
				for(int i = 0; i<retBuf.Length-2; i++)
				{
					_DataOut[i] = retBuf[i];
				}
				_DataOutStr = createStrFromByteArray(_DataOut);
				_SW1 = retBuf[retBuf.Length-2];
				_SW2 = retBuf[retBuf.Length-1];
			}
		}

		public APDURsp()
		{
		}

		/// <summary>
		/// Writes each byte as two upper-case hex digits with single spaces between, e.g. {0x90,
		/// 0x00} gives "90 00".
		/// </summary>
		private string createStrFromByteArray(byte[] byteArray)
		{
			string ret = "";

			if(byteArray.Length <= 0)
				return ret;

			for (int i = 0; i<byteArray.Length-1; i++)
				ret += String.Format("{0:X02}", byteArray[i])+" ";

			ret += String.Format("{0:X02}", byteArray[byteArray.Length-1]);
			return ret;
		}
		private byte[] createByteArrayFromStr(string Str)
		{
			if (Str.Contains(" ")==false)
			{
				string newStr = "";

				// Without spaces the text is cut into pairs, so "9000" becomes "90 00 ". An odd
				// length makes Substring throw on the last single digit.
				for (int i = 0; i<Str.Length; i+=2)
					newStr += (Str.Substring(i, 2)+" ");

				Str = newStr;
			}

			char[] ca = new char[]{' '};
			string str2 = Str;
			// The trailing space added above is dropped so Split yields no empty last entry, which
			// int.Parse would reject.
			if (Str.EndsWith(" "))
				str2 = Str.Substring(0, Str.Length-1);

			string[] str = str2.Split(ca);
			byte[] byteArray = new byte[str.Length];

			for (int i = 0; i<str.Length; i++)
				byteArray[i] = Convert.ToByte(int.Parse(str[i], System.Globalization.NumberStyles.HexNumber));

			return byteArray;
		}
		override public string ToString()
		{
			return this._APDUStr;
		}
		public byte[] ToByteArray()
		{
			return this._APDUArray;
		}
		/// <summary>
		/// Zieht ggf. die zuruckbekommenen Daten aus dem APDURsp-Objekt hernaus
		/// </summary>
		public byte[] DataOut{get{return this._DataOut;}}
		/// <summary>
		/// Gibt SW1 als byte zuruck
		/// </summary>
		public byte SW1{get{return this._SW1;}}
		/// <summary>
		/// Gibt SW2 als byte zuruck
		/// </summary>
		public byte SW2{get{return this._SW2;}}
		/// <summary>
		/// gibt ggf. die zuruckbekommenen Daten in Stringform zuruck
		/// </summary>
		public string DataOutStr{get{return this._DataOutStr;}}
		/// <summary>
		/// Gibt die gesamte APDU als Array zuruck
		/// </summary>
		public byte[] APDUArray{get{return this._APDUArray;}}
		/// <summary>
		/// Gibt die gesamte APDU in in Stringform zuruck
		/// </summary>
		public string APDUStr{get{return this._APDUStr;}}
	}
}
