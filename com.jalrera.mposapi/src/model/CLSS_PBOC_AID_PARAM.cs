/*
 * Packs a contactless floor limit into an 8-byte buffer and back: four big-endian limit bytes,
 * then four reserved bytes.
 */
using System;

namespace com.jalrera.mposapi.model
{
	/// <summary>
	/// contactless pboc aid configuration
	/// </summary>
	public class CLSS_PBOC_AID_PARAM
	{
		public int ulTermFLmt;                    /* terminal floor limit                                    */
		public byte[] aucRFU;                      /* RFU                                                     */

		public CLSS_PBOC_AID_PARAM()
		{
			aucRFU = new byte[4];
		}

		public byte[] serialToBuffer()
		{
			byte[] bb = new byte[8];
			bb[0] = (byte)((ulTermFLmt >> 24) & 0xff);
			bb[1] = (byte)((ulTermFLmt >> 16) & 0xff);
			bb[2] = (byte)((ulTermFLmt >> 8) & 0xff);
			bb[3] = (byte)(ulTermFLmt & 0xff);
			Array.Copy(aucRFU, 0, bb, 4, 4);
			return bb;
		}

		public void serialFromBuffer(byte[] bb)
		{
			// Bytes 00 00 27 10 give 10000; a first byte of 0x80 or more yields a negative limit.
			ulTermFLmt = (bb[0] << 24) + (bb[1] << 16) + (bb[2] << 8) + bb[3];
			Array.Copy(bb, 4, aucRFU, 0, 4);
		}
	}

}
