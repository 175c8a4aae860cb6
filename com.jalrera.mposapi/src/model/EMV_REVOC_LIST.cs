/*
 * Holds one revocation list entry and copies it to and from a fixed 9-byte layout: five ucRid
 * bytes, ucIndex, then three ucCertSn bytes.
 */
using com.jalrera.mposapi;

namespace com.jalrera.mposapi.model{
    
	public  class EMV_REVOC_LIST
	{
        //0-4
		public byte[] ucRid;
        //5
		public byte ucIndex;
        //6-8
		public byte[] ucCertSn;

		public EMV_REVOC_LIST()
		{
			ucRid = new byte[5];
			ucCertSn = new byte[3];
		}

        /*******************************************************************
        //convert the object to buffer
        ********************************************************************/
		public byte[] serialToBuffer()
		{
			byte[] bb = new byte[9];
			System.Array.Copy(ucRid, 0, bb, 0, 5);
			bb[5] = ucIndex;
			System.Array.Copy(ucCertSn, 0, bb, 6, 3);
			return bb;
		}


		/*******************************************************************
        //convert bytes to object
        ********************************************************************/
		public void serialFromBuffer(byte[] bb)
		{
			// Reads from index 0 with no length check, so bb needs at least 9 bytes, and the
			// arrays are filled in place.
			System.Array.Copy(bb, 0, ucRid, 0, 5);
			ucIndex = bb[5];
			System.Array.Copy(bb, 6, ucCertSn, 0, 3);
		}
	}
}
