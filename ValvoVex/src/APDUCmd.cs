using System;

namespace ValvoVex
{
	/// <summary>
	/// APDUCmd ist ein der einfachste Weg, Standard Smart Card Befehle zu einer Karte zu senden.
	/// Die einzelnen Bytes die man senden muss, liegen als Byte[], oder in Stringform vor. 
	/// Die einfachste MEthode diese zu senden, ist es APDU-Objekt zu erstellen und sie an die Methode SCardTransmit in einer Instanz von SpringPCSC zu senden.
	/// Default ist ein Konstruktor gegeben worden der leer ist. Die Werte der APDU, so wie alles andere kann zu einem spaeteren Zeitpunkt gwchehen.	
	/// Genauer gesagt kann aus den Teilen einer APDU ein Stream erstellt werden(Byte[])
	/// </summary>
	public class APDUCmd
	{
		/// <summary>
		/// Das CLA-Byte der APDU
		/// </summary>
		private byte _CLA; 
		/// <summary>
		/// Das INS-Byte der APDU
		/// </summary>
		private byte _INS;
		/// <summary>
		/// Das P1-Byte der APDU
		/// </summary>
		private byte _P1;
		/// <summary>
		/// Das P2-Byte der APDU
		/// </summary>
		private byte _P2;
		/// <summary>
		/// Die Anzahl der gesendeten Daten
		/// </summary>
		private byte _LC;
		/// <summary>
		/// Die Daten, die zur Karte gesendet werden
		/// </summary>
		private byte[] _DataIn;
		/// <summary>
		/// Die Laenge des erwarteten Rueckgabe-Puffers
		/// </summary>
		private byte _LE;
		/// <summary>
		/// Die Daten als ein Array
		/// </summary>
		private byte[] _APDUArray;
		/// <summary>
		/// Die Daten als ein String
		/// </summary>
		private string _APDUStr;
		/// <summary>
		/// Die gesendeten Daten als String
		/// </summary>
		private string _DataInStr;

		/// <summary>
		/// Erstellt eine neue APDUCmd mit jeweiliger Class, Instruction, Parameter1 und Parameter2
		/// </summary>
		/// <param name="Class">CLA-Byte der APDU </param>
		/// <param name="Instruction">INS-Byte der APDU</param>
		/// <param name="Parameter1">P1-Byte der APDU</param>
		/// <param name="Parameter2">P2-Byte der APDU</param>
		public APDUCmd(byte Class, byte Instruction, byte Parameter1, byte Parameter2)
		{
			// Four-byte command with no data and no length bytes.
			this._CLA = Class;
			this._INS = Instruction;
			this._P1 = Parameter1;
			this._P2 = Parameter2;
			this._APDUArray = new byte[]{Class, Instruction, Parameter1, Parameter2};
			_APDUStr = createStrFromByteArray(this._APDUArray);
		}
		/// <summary>
		/// Erstellt eine neue APDUCmd mit jeweiliger Class, Instruction, Parameter1, Parameter2 und Command-Data als Byte[].
		/// </summary>
		/// <param name="Class">CLA-Byte der APDU </param>
		/// <param name="Instruction">INS-Byte der APDU</param>
		/// <param name="Parameter1">P1-Byte der APDU</param>
		/// <param name="Parameter2">P2-Byte der APDU</param>
		/// <param name="CommandData">Command-Data ist ein Byte[], welche die zu sendenden Daten enthaelt</param>
		public APDUCmd(byte Class, byte Instruction, byte Parameter1, byte Parameter2, byte[] CommandData)
		{
			this._CLA = Class;
			this._INS = Instruction;
			this._P1 = Parameter1;
			this._P2 = Parameter2;
			// The cast keeps only the low byte, so 256 data bytes would give LC 0 while the array
			// still holds all 256.
			this._LC = (byte)CommandData.Length;
			this._DataIn = CommandData;
			this._DataInStr = createStrFromByteArray(this._DataIn);
			// Five header bytes (CLA, INS, P1, P2, LC) precede the data, so 3 data bytes give an
			// array of 8.
			this._APDUArray = new byte[5+CommandData.Length];
			_APDUArray[0] = Class;
			_APDUArray[1] = Instruction;
			_APDUArray[2] = Parameter1;
			_APDUArray[3] = Parameter2;
			_APDUArray[4] = (byte)CommandData.Length;
			for (int i = 0; i<CommandData.Length; i++)
				_APDUArray[i+5] = CommandData[i];
			_APDUStr = createStrFromByteArray(_APDUArray);
		}
		/// <summary>
		/// Erstellt eine neue APDUCmd mit jeweiliger Class, Instruction, Parameter1, Parameter2 und Command-Data als String.
		/// </summary>
		/// <param name="Class">CLA-Byte der APDU </param>
		/// <param name="Instruction">INS-Byte der APDU</param>
		/// <param name="Parameter1">P1-Byte der APDU</param>
		/// <param name="Parameter2">P2-Byte der APDU</param>
		/// <param name="CommandData">Command-Data ist ein String, welcher die zu sendenden Daten enthaelt. Der String muss entweder mit ' ' Leerzeichen zwischen jeweils zwei Bytes, oder aber ohne beliebigen Tokens eingegeben werden</param>
		public APDUCmd(byte Class, byte Instruction, byte Parameter1, byte Parameter2, string CommandData)
		{
			this._CLA = Class;
			this._INS = Instruction;
			this._P1 = Parameter1;
			this._P2 = Parameter2;
			// The data string is parsed first because LC and the array size both come from its
			// byte count.
			this._DataIn = createByteArrayFromStr(CommandData);
			this._LC = (byte)this._DataIn.Length;
			this._DataInStr = createStrFromByteArray(this._DataIn);
			this._APDUArray = new byte[5+this._DataIn.Length];
			_APDUArray[0] = Class;
			_APDUArray[1] = Instruction;
			_APDUArray[2] = Parameter1;
			_APDUArray[3] = Parameter2;
			_APDUArray[4] = (byte)_DataIn.Length;
			for (int i = 0; i<this._DataIn.Length; i++)
				_APDUArray[i+5] = _DataIn[i];
			_APDUStr = createStrFromByteArray(_APDUArray);
		}
		/// <summary>
		/// Erstellt eine neue APDUCmd mit jeweiliger Class, Instruction, Parameter1, Parameter2 und LengthExpected.
		/// </summary>
		/// <param name="Class">CLA-Byte der APDU </param>
		/// <param name="Instruction">INS-Byte der APDU</param>
		/// <param name="Parameter1">P1-Byte der APDU</param>
		/// <param name="Parameter2">P2-Byte der APDU</param>
		/// <param name="LengthExpected">LengthExpected gibt die Laenge des zuruck erwarteten Puffers an. Bei den meisten Standard-Zugriffen ist der Wert 0x00 erwartet</param>
		public APDUCmd(byte Class, byte Instruction, byte Parameter1, byte Parameter2, byte LengthExpected)
		{
			this._CLA = Class;
			this._INS = Instruction;
			this._P1 = Parameter1;
			this._P2 = Parameter2;
			this._LE = LengthExpected;
			// Without data, the fifth byte is LE, not LC.
			this._APDUArray = new byte[]{Class, Instruction, Parameter1, Parameter2, LengthExpected};
			_APDUStr = createStrFromByteArray(_APDUArray);
		}
		/// <summary>
		/// Erstellt eine neue APDUCmd mit jeweiliger Class, Instruction, Parameter1, Parameter2 und Command-Data als Byte[].
		/// </summary>
		/// <param name="Class">CLA-Byte der APDU </param>
		/// <param name="Instruction">INS-Byte der APDU</param>
		/// <param name="Parameter1">P1-Byte der APDU</param>
		/// <param name="Parameter2">P2-Byte der APDU</param>
		/// <param name="CommandData">Command-Data ist ein Byte[], welche die zu sendenden Daten enthaelt</param>
		/// <param name="LengthExpected">LengthExpected gibt die Laenge des zuruck erwarteten Puffers an. Bei den meisten Standard-Zugriffen ist der Wert 0x00 erwartet</param>
		public APDUCmd(byte Class, byte Instruction, byte Parameter1, byte Parameter2, byte[] CommandData, byte LengthExpected)
		{
			this._CLA = Class;
			this._INS = Instruction;
			this._P1 = Parameter1;
			this._P2 = Parameter2;
			this._LC = (byte)CommandData.Length;
			this._DataIn = CommandData;
			this._DataInStr = createStrFromByteArray(this._DataIn);
			this._LE = LengthExpected;
			// One byte more than the data-only form, for LE at the end: 3 data bytes give 9 bytes.
			this._APDUArray = new byte[6+CommandData.Length];
			_APDUArray[0] = Class;
			_APDUArray[1] = Instruction;
			_APDUArray[2] = Parameter1;
			_APDUArray[3] = Parameter2;
			_APDUArray[4] = (byte)CommandData.Length;
			for (int i = 0; i<CommandData.Length; i++)
				_APDUArray[i+5] = CommandData[i];
			// LE sits right after the data, at index 5 plus the data length.
			_APDUArray[CommandData.Length+5] = LengthExpected;
			_APDUStr = createStrFromByteArray(_APDUArray);
		}
		/// <summary>
		/// Erstellt eine neue APDUCmd mit jeweiliger Class, Instruction, Parameter1, Parameter2 und Command-Data als String.
		/// </summary>
		/// <param name="Class">CLA-Byte der APDU </param>
		/// <param name="Instruction">INS-Byte der APDU</param>
		/// <param name="Parameter1">P1-Byte der APDU</param>
		/// <param name="Parameter2">P2-Byte der APDU</param>
		/// <param name="CommandData">Command-Data ist ein String, welcher die zu sendenden Daten enthaelt. Der String muss entweder mit ' ' Leerzeichen zwischen jeweils zwei Bytes, oder aber ohne beliebigen Tokens eingegeben werden</param>
		/// <param name="LengthExpected">LengthExpected gibt die Laenge des zuruck erwarteten Puffers an. Bei den meisten Standard-Zugriffen ist der Wert 0x00 erwartet</param>
		public APDUCmd(byte Class, byte Instruction, byte Parameter1, byte Parameter2, string CommandData, byte LengthExpected)
		{
			this._CLA = Class;
			this._INS = Instruction;
			this._P1 = Parameter1;
			this._P2 = Parameter2;
			this._DataIn = createByteArrayFromStr(CommandData);
			this._LC = (byte)this._DataIn.Length;
			this._DataInStr = createStrFromByteArray(this._DataIn);
			this._LE = LengthExpected;
			this._APDUArray = new byte[6+this._DataIn.Length];
			_APDUArray[0] = Class;
			_APDUArray[1] = Instruction;
			_APDUArray[2] = Parameter1;
			_APDUArray[3] = Parameter2;
			_APDUArray[4] = (byte)_DataIn.Length;
			for (int i = 0; i<this._DataIn.Length; i++)
				_APDUArray[i+5] = _DataIn[i];
			_APDUArray[this._DataIn.Length+5] = LengthExpected;
			_APDUStr = createStrFromByteArray(_APDUArray);
		}
		/// <summary>
		/// Erstellt ein neues APDUCmd Object. Defaultkonstruktor ohne irgendwelche Parameter
		/// </summary>
		public APDUCmd(){}
		/// <summary>
		/// Erstellt ein neues APDUCmd Object, welches alle Konstituenten einer APDU aus einem String bezieht.
		/// Die Aufteilung der Konsituenten ist im Projektdokument beschrieben.
		/// </summary>
		/// <param name="RawApdu">RawApdu ist ein String, welcher die gesamte APDU enthaelt. Der String muss entweder mit ' ' Leerzeichen zwischen jeweils zwei Bytes, oder aber ohne beliebigen Tokens eingegeben werden</param>
		public APDUCmd(string RawApdu)
		{
			//Converting the RawApdu-String and putting all byte-values into the _APDUArray (byte[])
			byte[] tmpApduArray = createByteArrayFromStr(RawApdu);
			// The stored string is the caller's text as given, not reformatted, so ToString may
			// differ in spacing or "0x" prefixes from the other constructors.
			this._APDUArray = tmpApduArray;
			this._APDUStr = RawApdu;
			//Account for difference between Command- and Response-Message because of return length and without cmd-data
			if (tmpApduArray.Length >= 4)
			{
				this._CLA = tmpApduArray[0];
				this._INS = tmpApduArray[1];
				this._P1 = tmpApduArray[2];
				this._P2 = tmpApduArray[3];
			}
			// Exactly five bytes are read as header plus LE, never as header plus LC.
			if (tmpApduArray.Length == 5)
				this._LE = tmpApduArray[4];

			if (tmpApduArray.Length > 5)
			{
				// Past five bytes, byte 4 is taken as LC and sizes the data buffer.
				this._LC = tmpApduArray[4];
				this._DataIn = new byte[_LC];
				// More bytes than header plus LC means one trailing LE byte is present. With LC 2
				// and 8 bytes total, bytes 5 and 6 are data and byte 7 is LE.
				if (tmpApduArray.Length > _LC+5)
				{
					if (tmpApduArray.Length-2 >= 5)
					{
						// Copies everything between the header and the last byte, so the count
						// must equal LC or the copy goes past the buffer.
						for (int i = 5; i<(tmpApduArray.Length-1); i++)
							_DataIn[i-5] = tmpApduArray[i];
						
					}
					this._DataInStr = createStrFromByteArray(this._DataIn);
					this._LE = tmpApduArray[tmpApduArray.Length-1];
				}
				else
				{
					// Without LE all bytes after the header are data, which must fit in LC bytes.
					for (int i = 5; i<(tmpApduArray.Length); i++)
						_DataIn[i-5] = tmpApduArray[i];
					this._DataInStr = createStrFromByteArray(this._DataIn);
				}
			}
		}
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
		private byte[] createByteArrayFromStr(string StrIn)
		{
			// Removes every "0x" so prefixed input like "0x00 0xA4" parses the same as "00 A4".
			string Str = StrIn.Replace("0x", "");
			// Only inputs with no spaces at all are split into pairs; mixed spacing is split on
			// single spaces as is, so doubled spaces give empty entries that int.Parse rejects.
			if (Str.Contains(" ")==false)
			{
				string newStr = "";

				for (int i = 0; i<Str.Length; i+=2)
					newStr += (Str.Substring(i, 2)+" ");

				Str = newStr;
			}
			char[] ca = new char[]{' '};
			string str2 = Str;
			if (Str.EndsWith(" "))
				str2 = Str.Substring(0, Str.Length-1);

			string[] str = str2.Split(ca);
			byte[] byteArray = new byte[str.Length];

			// Each entry is parsed as hex and must fit in a byte; larger values make
			// Convert.ToByte throw.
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
		/// Gibt dass CLA-Byte zuruck
		/// </summary>
		public byte CLA{get{return _CLA;}}
		/// <summary>
		/// Gibt dass INS-Byte zuruck
		/// </summary>
		public byte INS{get{return _INS;}}
		/// <summary>
		/// Gibt dass P1-Byte zuruck
		/// </summary>
		public byte P1{get{return _P1;}}
		/// <summary>
		/// Gibt dass P2-Byte zuruck
		/// </summary>
		public byte P2{get{return _P2;}}
		/// <summary>
		/// Gibt dass LC-Byte zuruck
		/// </summary>
		public byte LC{get{return _LC;}}
		/// <summary>
		/// Gibt die gesendeten Daten als Byte Array zuruck
		/// </summary>
		public byte[] DataIn{get{return _DataIn;}}
		/// <summary>
		/// Gibt LE in Byteforma zuruck
		/// </summary>
		public byte LE{get{return _LE;}}
		/// <summary>
		/// Gibt die gesamte APDU als Byte Array zuruck
		/// </summary>
		public byte[] APDUArray{get{return _APDUArray;}}
		/// <summary>
		/// Gibt die gesamte APDU in in Stringform zuruck
		/// </summary>
		public string APDUStr{get{return _APDUStr;}}
		/// <summary>
		/// gibt ggf. die gesendeten Daten in Stringform zuruck
		/// </summary>
		public string DataInStr{get{return _DataInStr;}}
	}
}
