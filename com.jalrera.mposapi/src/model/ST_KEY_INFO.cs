/*
 * Converts source and destination key fields to and from a 29-byte layout: four type and index
 * bytes, the key length at byte 4, then up to 24 key bytes from byte 5.
 */
using System;
namespace com.jalrera.mposapi.model
{
	public class ST_KEY_INFO
	{
		public byte ucSrcKeyType;
		public byte ucSrcKeyIdx;
		public byte ucDstKeyType;
		public byte ucDstKeyIdx;
		public byte iDstKeyLen;
		public byte[] aucDstKeyValue;
		public ST_KEY_INFO ()
		{
			this.aucDstKeyValue = new byte[24];
		}
		public byte[] serialToBuffer ()
		{
			byte[] data = new byte[29];
			data [0] = this.ucSrcKeyType;
			data [1] = this.ucSrcKeyIdx;
			data [2] = this.ucDstKeyType;
			data [3] = this.ucDstKeyIdx;
			data [4] = this.iDstKeyLen;
			// Only iDstKeyLen bytes are copied and the rest stay zero; the length must not exceed
			// 24.
			Array.Copy (this.aucDstKeyValue, 0, data, 5, this.iDstKeyLen);
			return data;
		}
		public void serialFromBuffer (byte[] bb)
		{
			this.ucSrcKeyType = bb [0];
			this.ucSrcKeyIdx = bb [1];
			this.ucDstKeyType = bb [2];
			this.ucDstKeyIdx = bb [3];
			this.iDstKeyLen = bb [4];
			// The length comes from bb[4], so bb must hold 5 plus that many bytes.
			Array.Copy (bb, 5, this.aucDstKeyValue, 0, bb [4]);
		}
	}
}
