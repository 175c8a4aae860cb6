/*
 * Converts a contactless transaction log entry to and from its 236-byte record. The fields lie end
 * to end in declaration order, each copied at its full array size, so both methods must keep the
 * same offsets, and a size change in the constructor must be matched in both copy lists.
 */
namespace com.jalrera.mposapi.model{

	/// <summary>
	/// Contactless transaction log entry, a fixed 236-byte record: 130 bytes of fixed fields, a
	/// 4-byte big-endian length of the ICC data, then up to 102 bytes of ICC data.
	/// </summary>
	public class TRAN_LOG
	{
		public byte[] szAmount;

		public byte[] szOtherAmount;

		public byte[] szPan;

		public byte ucPanSeqNo;

		public byte[] szDateTime;

		public byte ucTransType;

		public byte[] szAppLabel;

		public byte[] sAID;

		public byte ucAIDLen;

		public byte[] sAppCrypto;

		public byte[] sTVR;

		public byte[] sTSI;

		public byte[] sATC;

		public byte[] szAuthCode;

		public byte[] szRspCode;

		public byte[] szExpDate;

		public int uiIccDataLen;

		public byte[] sIccData;

		public TRAN_LOG()
		{
			// These sizes equal the copy lengths in both methods; a smaller array makes the copies
			// throw.
			szAmount = new byte[13];
			szOtherAmount = new byte[13];
			szPan = new byte[20];
			szDateTime = new byte[15];
			szAppLabel = new byte[17];
			sAID = new byte[17];
			sAppCrypto = new byte[8];
			sTVR = new byte[5];
			sTSI = new byte[2];
			sATC = new byte[2];
			szAuthCode = new byte[7];
			szRspCode = new byte[3];
			szExpDate = new byte[5];
			sIccData = new byte[102];
		}

		public byte[] serialToBuffer()
		{
			byte[] bb = new byte[236];
			// Offsets run back to back: amount at 0, other amount at 13, PAN at 26, each start
			// being the previous start plus its length.
			System.Array.Copy(szAmount, 0, bb, 0, 13);
			System.Array.Copy(szOtherAmount, 0, bb, 13, 13);
			System.Array.Copy(szPan, 0, bb, 26, 20);
			bb[46] = ucPanSeqNo;
			System.Array.Copy(szDateTime, 0, bb, 47, 15);
			bb[62] = ucTransType;
			System.Array.Copy(szAppLabel, 0, bb, 63, 17);
			System.Array.Copy(sAID, 0, bb, 80, 17);
			bb[97] = ucAIDLen;
			System.Array.Copy(sAppCrypto, 0, bb, 98, 8);
			System.Array.Copy(sTVR, 0, bb, 106, 5);
			System.Array.Copy(sTSI, 0, bb, 111, 2);
			System.Array.Copy(sATC, 0, bb, 113, 2);
			System.Array.Copy(szAuthCode, 0, bb, 115, 7);
			System.Array.Copy(szRspCode, 0, bb, 122, 3);
			System.Array.Copy(szExpDate, 0, bb, 125, 5);
			// The ICC data length is written big-endian: 102 gives 00 00 00 66 at offsets 130 to
			// 133.
			bb[130] = (byte) (uiIccDataLen >> 24);
			bb[131] = (byte) (uiIccDataLen >> 16);
			bb[132] = (byte) (uiIccDataLen >> 8);
			bb[133] = (byte) (uiIccDataLen & 255);
			// sIccData is always copied as all 102 bytes, whatever uiIccDataLen says.
			System.Array.Copy(sIccData, 0, bb, 134, 102);
			return bb;
		}

		public void serialFromBuffer(byte[] bb)
		{
			System.Array.Copy(bb, 0, szAmount, 0, 13);
			System.Array.Copy(bb, 13, szOtherAmount, 0, 13);
			System.Array.Copy(bb, 26, szPan, 0, 20);
			ucPanSeqNo = bb[46];
			System.Array.Copy(bb, 47, szDateTime, 0, 15);
			ucTransType = bb[62];
			System.Array.Copy(bb, 63, szAppLabel, 0, 17);
			System.Array.Copy(bb, 80, sAID, 0, 17);
			ucAIDLen = bb[97];
			System.Array.Copy(bb, 98, sAppCrypto, 0, 8);
			System.Array.Copy(bb, 106, sTVR, 0, 5);
			System.Array.Copy(bb, 111, sTSI, 0, 2);
			System.Array.Copy(bb, 113, sATC, 0, 2);
			System.Array.Copy(bb, 115, szAuthCode, 0, 7);
			System.Array.Copy(bb, 122, szRspCode, 0, 3);
			System.Array.Copy(bb, 125, szExpDate, 0, 5);
			// The length is taken as sent and does not limit the 102-byte copy that follows.
			uiIccDataLen = (bb[130] << 24) + (bb[131] << 16) + (bb[132] << 8) + bb[133];
			System.Array.Copy(bb, 134, sIccData, 0, 102);
		}
	}
}
