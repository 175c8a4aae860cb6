using System;

namespace com.jalrera.mposapi.model
{
	/// <summary>
	/// EMV Candidate List
	/// </summary>
	public class EMV_CANDLIST
	{
		public byte[] aucAppPreName;   /* Application Prefer Name or Label, AN16, optional */
		public byte[] aucAppLabel;     /* Application Label, AN16. optional */
		public byte[] aucIssDiscrData; /* Issuer discretionary Data, Max 243 Bytes, Optional */
		public byte[] aucAID;          /* Terminal Supported AID, B5-B16 */
		public byte ucAidLen;         /* Terminal Supported AID Length(5-16) */
		public byte ucPriority;       /* 0 for Auto Select. 1 for confirmation */

		public EMV_CANDLIST()
		{
			aucAppPreName = new byte[17];
			aucAppLabel = new byte[17];
			aucIssDiscrData = new byte[244];
			aucAID = new byte[17];
		}

		/// <summary>
		/// Fixed 297-byte layout: three 17-byte text fields plus a 244-byte data field and a
		/// 17-byte AID, each one byte longer than its data so it can end in a zero byte.
		/// </summary>
		public byte[] serialToBuffer()
		{
			byte[] bb = new byte[297];

			Array.Copy(aucAppPreName, 0, bb, 0, 17);
			Array.Copy(aucAppLabel, 0, bb, 17, 17);
			Array.Copy(aucIssDiscrData, 0, bb, 34, 244);
			Array.Copy(aucAID, 0, bb, 278, 17);
			bb[295] = ucAidLen;
			bb[296] = ucPriority;
			return bb;
		}

		/// <summary>
		/// Reads one 297-byte entry starting at offset, so several candidates can be unpacked from
		/// one buffer.
		/// </summary>
		public void serialFromBuffer(byte[] bb, int offset)
		{
			Array.Copy(bb, offset, aucAppPreName, 0, 17);
			Array.Copy(bb, offset + 17, aucAppLabel, 0, 17);
			Array.Copy(bb, offset + 34, aucIssDiscrData, 0, 244);
			Array.Copy(bb, offset + 278, aucAID, 0, 17);
			ucAidLen = bb[offset + 295];
			ucPriority = bb[offset + 296];
		}
	}
}
