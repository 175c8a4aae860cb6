/*
 * Holds an application label entry and copies it to and from a fixed 296-byte layout, with the AID
 * length byte placed last, after the 17 AID bytes.
 */
using com.jalrera.mposapi;

namespace com.jalrera.mposapi.model{

	public class EMV_APPLABEL_LIST
	{
        //0-16
		public byte[] aucAppPreName;
        //17-33
		public byte[] aucAppLabel;
        //34-277
		public byte[] aucIssDiscrData;
        //278-294
		public byte[] aucAID;
        //295
		public byte ucAidLen;

		public EMV_APPLABEL_LIST()
		{
			aucAppPreName = new byte[17];
			aucAppLabel = new byte[17];
			aucIssDiscrData = new byte[244];
			aucAID = new byte[17];
		}

		public byte[] serialToBuffer()
		{
			byte[] bb = new byte[296];
			System.Array.Copy(aucAppPreName, 0, bb, 0, 17);
			System.Array.Copy(aucAppLabel, 0, bb, 17, 17);
			System.Array.Copy(aucIssDiscrData, 0, bb, 34, 244);
			System.Array.Copy(aucAID, 0, bb, 278, 17);
			bb[295] = ucAidLen;
			return bb;
		}


		/// <summary>
		/// Reading starts at offset, so records packed one after another can be parsed in place:
		/// record i begins at base + 296 * i.
		/// </summary>
		public void serialFromBuffer(byte[] bb, int offset)
		{
			System.Array.Copy(bb, offset, aucAppPreName, 0, 17);
			System.Array.Copy(bb, offset + 17, aucAppLabel, 0, 17);
			System.Array.Copy(bb, offset + 34, aucIssDiscrData, 0, 244);
			System.Array.Copy(bb, offset + 278, aucAID, 0, 17);
			ucAidLen = bb[offset + 295];
		}
	}
}
