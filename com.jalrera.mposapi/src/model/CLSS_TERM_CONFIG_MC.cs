/*
 * Holds a terminal configuration record and copies it to and from a fixed 34-byte layout in which
 * each value follows its Flg byte, at the offsets noted on the fields.
 */
using com.jalrera.mposapi;
using System;

namespace com.jalrera.mposapi.model{
    
	public  class CLSS_TERM_CONFIG_MC
	{
        //0
		public byte ucMaxLifeTimeTornFlg;
        //1-2
		public byte[] aucMaxLifeTimeTorn;
        //3
		public byte ucMaxNumberTornFlg;
        //4
		public byte ucMaxNumberTorn;
        //5
		public byte ucBalanceBeforeGACFlg;
        //6-11
		public byte[] aucBalanceBeforeGAC;
        //12
		public byte ucBalanceAfterGACFlg;
        //13-18
		public byte[] aucBalanceAfterGAC;
        //19
		public byte ucMobileSupFlg;
        //20
		public byte ucMobileSup;
        //21
		public byte ucHoldTimeValueFlg;
        //22
		public byte ucHoldTimeValue;
        //23
		public byte ucInterDevSerNumFlg;
        //24-27
		public byte[] aucInterDevSerNum;
        //28
		public byte ucKernelIDFlg;
        //29
		public byte ucKernelID;
        //30
		public byte ucMsgHoldTimeFlg;
        //31-33
		public byte[] aucMsgHoldTime;

		/// <summary>
		/// These array lengths must match the fixed lengths the serializers copy. A field
		/// reassigned to a shorter array makes Array.Copy throw, and extra bytes in a longer one
		/// are ignored.
		/// </summary>
		public CLSS_TERM_CONFIG_MC()
		{
		    aucMaxLifeTimeTorn = new byte[2];
		    aucBalanceBeforeGAC = new byte[6];
		    aucBalanceAfterGAC = new byte[6];
		    aucInterDevSerNum = new byte[4];
		    aucMsgHoldTime = new byte[3];
		}

        /*******************************************************************
        //convert the object to buffer
        ********************************************************************/
		public byte[] serialToBuffer()
		{
			// Multi-byte values are copied as stored, with no byte-order change, so their order is
			// whatever the arrays hold.
			byte[] bb = new byte[34];
			bb[0] = ucMaxLifeTimeTornFlg;
			Array.Copy(aucMaxLifeTimeTorn, 0, bb, 1, 2);
			bb[3] = ucMaxNumberTornFlg;
			bb[4] = ucMaxNumberTorn;
			bb[5] = ucBalanceBeforeGACFlg;
			Array.Copy(aucBalanceBeforeGAC, 0, bb, 6, 6);
			bb[12] = ucBalanceAfterGACFlg;
			Array.Copy(aucBalanceAfterGAC, 0, bb, 13, 6);
			bb[19] = ucMobileSupFlg;
			bb[20] = ucMobileSup;
			bb[21] = ucHoldTimeValueFlg;
			bb[22] = ucHoldTimeValue;
			bb[23] = ucInterDevSerNumFlg;
			Array.Copy(aucInterDevSerNum, 0, bb, 24, 4);
			bb[28] = ucKernelIDFlg;
			bb[29] = ucKernelID;
			bb[30] = ucMsgHoldTimeFlg;
			Array.Copy(aucMsgHoldTime, 0, bb, 31, 3);
			return bb;
		}


		/*******************************************************************
        //convert bytes to object
        ********************************************************************/
		public void serialFromBuffer(byte[] bb)
		{
			// Reads from index 0 with no length check, so bb needs at least 34 bytes. Every Flg
			// and value is loaded whatever the flag holds, and the arrays are filled in place
			// rather than replaced.
			ucMaxLifeTimeTornFlg = bb[0];
			Array.Copy(bb, 1, aucMaxLifeTimeTorn, 0, 2);
			ucMaxNumberTornFlg = bb[3];
			ucMaxNumberTorn = bb[4];
			ucBalanceBeforeGACFlg = bb[5];
			Array.Copy(bb, 6, aucBalanceBeforeGAC, 0, 6);
			ucBalanceAfterGACFlg = bb[12];
			Array.Copy(bb, 13, aucBalanceAfterGAC, 0, 6);
			ucMobileSupFlg = bb[19];
			ucMobileSup = bb[20];
			ucHoldTimeValueFlg = bb[21];
			ucHoldTimeValue = bb[22];
			ucInterDevSerNumFlg = bb[23];
			Array.Copy(bb, 24, aucInterDevSerNum, 0, 4);
			ucKernelIDFlg = bb[28];
			ucKernelID = bb[29];
			ucMsgHoldTimeFlg = bb[30];
			Array.Copy(bb, 31, aucMsgHoldTime, 0, 3);
		}
	}
}
