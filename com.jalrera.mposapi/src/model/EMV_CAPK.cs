/*
 * Converts a certification authority public key to and from its 284-byte record. Both methods use
 * the same fixed offsets, and the modulus is always copied in full at 248 bytes.
 */
namespace com.jalrera.mposapi.model{

	/// <summary>
	/// Certification authority public key, serialized as a fixed 284-byte record.
	/// </summary>
	public class EMV_CAPK
	{
        //0-4
		public byte[] RID;
        //5
		public byte KeyID;
        //6
		public byte HashInd;
        //7
		public byte ArithInd;
        //8
		public byte ModulLen;
        //9-256
		public byte[] Modul;
        //257
		public byte ExponentLen;
        //258-260
		public byte[] Exponent;
        //261-263, YYMMDD
		public byte[] ExpDate;
        //264-283
		public byte[] CheckSum;

		public EMV_CAPK()
		{
			RID = new byte[5];
			Modul = new byte[248];
			Exponent = new byte[3];
			ExpDate = new byte[3];
			CheckSum = new byte[20];
		}

		public byte[] serialToBuffer()
		{
			byte[] bb = new byte[284];
			System.Array.Copy(RID, 0, bb, 0, 5);
			bb[5] = KeyID;
			bb[6] = HashInd;
			bb[7] = ArithInd;
			// ModulLen is copied as it is and does not limit the modulus copy below; unused
			// modulus bytes go out as the array holds them, zero in a new instance.
			bb[8] = ModulLen;
			System.Array.Copy(Modul, 0, bb, 9, 248);
			bb[257] = ExponentLen;
			System.Array.Copy(Exponent, 0, bb, 258, 3);
			System.Array.Copy(ExpDate, 0, bb, 261, 3);
			System.Array.Copy(CheckSum, 0, bb, 264, 20);
			return bb;
		}

		public void serialFromBuffer(byte[] bb)
		{
			System.Array.Copy(bb, 0, RID, 0, 5);
			KeyID = bb[5];
			HashInd = bb[6];
			ArithInd = bb[7];
			ModulLen = bb[8];
			System.Array.Copy(bb, 9, Modul, 0, 248);
			ExponentLen = bb[257];
			System.Array.Copy(bb, 258, Exponent, 0, 3);
			System.Array.Copy(bb, 261, ExpDate, 0, 3);
			System.Array.Copy(bb, 264, CheckSum, 0, 20);
		}
	}
}
