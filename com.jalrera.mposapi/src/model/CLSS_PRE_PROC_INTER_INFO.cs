using System;

namespace com.jalrera.mposapi.model
{
	/// <summary>
	/// Terminal Pre-Processing of Integration Configuration
	/// </summary>
	public class CLSS_PRE_PROC_INTER_INFO
	{
		public byte[] aucAID;                               /* Application Identifier                           */
		public byte ucAidLen;                              /* Length of the AID (5-16)                         */
		public byte ucZeroAmtFlg;                          /* Allow zero amount transaction flg                */
		public byte ucStatusCheckFlg;                      /* Allow Status check transaction flg               */
		public byte[] aucReaderTTQ;                         /* Reader Transaction Type Qualifier(TTQ)           */
		public byte ucCLAppNotAllowed;                     /* used by the Terminal to indicate whether the     */
		/* transaction should be re-attempted using another */
		/* interface                                        */
		public byte ucTermFLmtExceed;                      /* The Terminal Floor Limit Exceeded flg            */
		public byte ucRdCLTxnLmtExceed;                    /* The Contactless Transactin Limit Exceeded flg    */
		public byte ucRdCVMLmtExceed;                      /* The CVM Required Limit Exceeded flg              */
		public byte ucRdCLFLmtExceed;                      /* Transaction Amount exceeds CL Floor Limit flg    */
		public byte ucTermFLmtFlg;                         /* Terminal Floor Limit exceeds zero flg            */
		public byte[] aucTermFLmt;                          /* Terminal Floor Limit from termial configuraion   */
		public byte[] aucRFU;                               /* Reserved for future use, should always be 0x00   */

		public CLSS_PRE_PROC_INTER_INFO()
		{
			aucAID = new byte[17];
			aucReaderTTQ = new byte[5];
			aucTermFLmt = new byte[5];
			aucRFU = new byte[2];
		}

		/// <summary>
		/// Packs into the fixed 38-byte layout; the AID takes 17 bytes even though ucAidLen says
		/// how many of them count.
		/// </summary>
		public byte[] serialToBuffer()
		{
			byte[] bb = new byte[38];

			Array.Copy(aucAID, 0, bb, 0, 17);
			bb[17] = ucAidLen;
			bb[18] = ucZeroAmtFlg;
			bb[19] = ucStatusCheckFlg;
			// TTQ occupies bytes 20 to 24, so the flag bytes that follow start at 25.
			Array.Copy(aucReaderTTQ, 0, bb, 20, 5);
			bb[25] = ucCLAppNotAllowed;
			bb[26] = ucTermFLmtExceed;
			bb[27] = ucRdCLTxnLmtExceed;
			bb[28] = ucRdCVMLmtExceed;
			bb[29] = ucRdCLFLmtExceed;
			bb[30] = ucTermFLmtFlg;
			// The floor limit is copied as 5 raw bytes, not converted from a number, so the caller
			// must fill it in the device's own format.
			Array.Copy(aucTermFLmt, 0, bb, 31, 5);
			Array.Copy(aucRFU, 0, bb, 36, 2);
			return bb;
		}

		/// <summary>
		/// bb must hold at least 38 bytes in the same order serialToBuffer writes them.
		/// </summary>
		public void serialFromBuffer(byte[] bb)
		{
			Array.Copy(bb, 0, aucAID, 0, 17);
			ucAidLen = bb[17];
			ucZeroAmtFlg = bb[18];
			ucStatusCheckFlg = bb[19];
			Array.Copy(bb, 20, aucReaderTTQ, 0, 5);
			ucCLAppNotAllowed = bb[25];
			ucTermFLmtExceed = bb[26];
			ucRdCLTxnLmtExceed = bb[27];
			ucRdCVMLmtExceed = bb[28];
			ucRdCLFLmtExceed = bb[29];
			ucTermFLmtFlg = bb[30];
			Array.Copy(bb, 31, aucTermFLmt, 0, 5);
			Array.Copy(bb, 36, aucRFU, 0, 2);
		}
	}
}
