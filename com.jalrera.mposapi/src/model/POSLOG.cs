/*
 * Holds a transaction log entry and converts it to and from a layout of 92 fixed bytes, then the
 * serialized stTranCurrency, then uiTimeOut as four big-endian bytes. The currency block's size is
 * whatever CURRENCY_CONFIG.serialToBuffer returns, so the position of the timeout follows from it.
 */
using com.jalrera.mposapi;

namespace com.jalrera.mposapi.model{

	public class POSLOG
	{
		public byte[] szAmount;

		public byte[] ulAmntOther;

		public byte[] ulSTAN;

		public byte ucPreTransType;

		public byte[] szDateTime;

		public byte[] uPosTID;

		public byte[] uMerchantID;

		public byte[] ucPosTransType;
        
		public CURRENCY_CONFIG stTranCurrency;

		public int uiTimeOut;

		public POSLOG()
		{
			szAmount = new byte[13];
			ulAmntOther = new byte[13];
			ulSTAN = new byte[12];
			szDateTime = new byte[15];
			uPosTID = new byte[12];
			uMerchantID = new byte[16];
			ucPosTransType = new byte[10];
			stTranCurrency = new CURRENCY_CONFIG();
		}

		public byte[] serialToBuffer()
		{
			byte[] currencybuf;
			currencybuf = stTranCurrency.serialToBuffer();
			// With a currency block of n bytes the buffer is 96 + n long, and the timeout sits at
			// 92 + n through 95 + n.
			byte[] bb = new byte[92 + currencybuf.Length + 4];
			System.Array.Copy(szAmount, 0, bb, 0, 13);
			System.Array.Copy(ulAmntOther, 0, bb, 13, 13);
			System.Array.Copy(ulSTAN, 0, bb, 26, 12);
			bb[38] = ucPreTransType;
			System.Array.Copy(szDateTime, 0, bb, 39, 15);
			System.Array.Copy(uPosTID, 0, bb, 54, 12);
			System.Array.Copy(uMerchantID, 0, bb, 66, 16);
			System.Array.Copy(ucPosTransType, 0, bb, 82, 10);
			System.Array.Copy(currencybuf, 0, bb, 92, currencybuf.Length);

			bb[92 + currencybuf.Length] = (byte) (uiTimeOut >> 24);
			bb[92 + currencybuf.Length + 1] = (byte) (uiTimeOut >> 16);
			bb[92 + currencybuf.Length + 2] = (byte) (uiTimeOut >> 8);
			bb[92 + currencybuf.Length + 3] = (byte) (uiTimeOut & 255);
		    return bb;
		}

		public void serialFromBuffer(byte[] bb)
		{
			System.Array.Copy(bb, 0, szAmount, 0, 13);
			System.Array.Copy(bb, 13, ulAmntOther, 0, 13);
			System.Array.Copy(bb, 26, ulSTAN, 0, 12);
			ucPreTransType = bb[38];
			System.Array.Copy(bb, 39, szDateTime, 0, 15);
			System.Array.Copy(bb, 54, uPosTID, 0, 12);
			System.Array.Copy(bb, 66, uMerchantID, 0, 16);
			System.Array.Copy(bb, 82, ucPosTransType, 0, 10);
			// serialToBuffer is called only to get a buffer of the right size, which is then
			// overwritten from bb and parsed. The block is therefore read at the size the current
			// stTranCurrency serializes to.
			byte[] currencybuf = stTranCurrency.serialToBuffer();
			System.Array.Copy(bb, 92, currencybuf, 0, currencybuf.Length);
			stTranCurrency.serialFromBuffer(currencybuf);
			uiTimeOut = (bb[92 + currencybuf.Length] << 24) + (bb[92 + currencybuf.Length + 1] << 16) + (bb[92 + currencybuf.Length + 2] << 8) + (bb[92 + currencybuf.Length + 3]);
		}
	}
}
