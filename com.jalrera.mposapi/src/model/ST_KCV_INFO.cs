/*
 * Packs a check mode and its check buffer into a 129-byte request, and can fill the buffer from a
 * reply.
 */
using System;
namespace com.jalrera.mposapi.model
{
	public class ST_KCV_INFO
	{
		public byte iCheckMode;
		public byte[] aucCheckBuf;
		public bool isForGetKcv;
		public ST_KCV_INFO ()
		{
			this.aucCheckBuf = new byte[128];
		}
		public byte[] serialToBuffer ()
		{
			byte[] data = new byte[129];
			data [0] = this.iCheckMode;
			if (this.iCheckMode == 0 || this.iCheckMode == 1 || this.iCheckMode == 2) {
				if (this.iCheckMode > 0 || this.isForGetKcv) {
					// Copies the length byte plus that many bytes; aucCheckBuf[0] = 4 gives
					// data[1] = 5. Mode 0 without isForGetKcv sends only the mode byte.
					data [1] = (byte)(this.aucCheckBuf [0] + 1);
					Array.Copy (this.aucCheckBuf, 0, data, 2, data [1]);
				}
			} else {
				int iBodLen2 = this.aucCheckBuf [0];
				// The second length sits at index 2 plus the first length; lengths 8 and 3 give
				// 1+8+1+3+1 = 14 bytes copied.
				int iCHNLen = this.aucCheckBuf [1 + iBodLen2 + 1];
				int iTotalLen = 1 + iBodLen2 + 1 + iCHNLen + 1;
				data [1] = (byte)iTotalLen;
				Array.Copy (this.aucCheckBuf, 0, data, 2, data [1]);
			}
			return data;
		}
		public void serialFromBuffer (byte[] bb)
		{
			// The reply is copied only when isForGetKcv is set.
			if (this.isForGetKcv) {
				Array.Copy (bb, this.aucCheckBuf, bb.Length);
			}
		}
	}
}
