/*
 * Holds one AID list entry and copies it to and from a fixed 20-byte layout: the length byte, 17
 * AID bytes, then the two single-byte settings.
 */
using com.jalrera.mposapi;
using System;

namespace com.jalrera.mposapi.model{
    
	public  class CLSS_TM_AID_LIST
	{
        //0
		public byte ucAidLen;
        //1-17
		public byte[] aucAID;
        //18
		public byte ucSelFlg;
        //19
		public byte ucKernType;

		public CLSS_TM_AID_LIST()
		{
			aucAID = new byte[17];
		}

        /*******************************************************************
        //convert the object to buffer
        ********************************************************************/
		public byte[] serialToBuffer()
		{
			byte[] bb = new byte[20];
			bb[0] = ucAidLen;
			// All 17 AID bytes are copied whatever ucAidLen says, so bytes past the used length
			// travel too; serialFromBuffer does the same in reverse.
			Array.Copy(aucAID, 0, bb, 1, 17);
			bb[18] = ucSelFlg;
			bb[19] = ucKernType;
			return bb;
		}


		/*******************************************************************
        //convert bytes to object
        ********************************************************************/
		public void serialFromBuffer(byte[] bb)
		{
			ucAidLen = bb[0];
			Array.Copy(bb, 1, aucAID, 0, 17);
			ucSelFlg = bb[18];
			ucKernType = bb[19];
		}
	}
}
