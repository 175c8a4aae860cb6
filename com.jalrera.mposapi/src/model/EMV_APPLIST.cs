/*
 * Holds one EMV application's parameters and converts them to and from a fixed 615-byte layout at
 * the offsets noted on the fields. Proto's app-selection callback takes the record size from
 * serialToBuffer().Length and reads each record with serialFromBuffer at 2 + i * 615. Changing
 * this layout therefore changes how those callbacks are parsed.
 */
using com.jalrera.mposapi;

namespace com.jalrera.mposapi.model{
    
	public  class EMV_APPLIST
	{
        //0-32
		public byte[] AppName;
        //33-49
		public byte[] AID;
        //50
		public byte AidLen;
        //51
		public byte SelFlag;
        //52
		public byte Priority;
        //53
		public byte TargetPer;
        //54
		public byte MaxTargetPer;
        //55
		public byte FloorLimitCheck;
        //56
		public byte RandTransSel;
        //57
		public byte VelocityCheck;
        //58-61
		public int FloorLimit;
        //62-65
		public int Threshold;
        //66-71
		public byte[] TACDenial;
        //72-77
		public byte[] TACOnline;
        //78-83
		public byte[] TACDefault;
        //84-89
		public byte[] AcquierId;
        //90-345
		public byte[] dDOL;
        //346-601
		public byte[] tDOL;
        //602-604
		public byte[] Version;
        //605-614
		public byte[] RiskManData;

		/// <summary>
		/// Array lengths match the byte counts the serializers copy, and Array.Copy throws if a
		/// field is replaced by a shorter array.
		/// </summary>
		public EMV_APPLIST()
		{
			AppName = new byte[33];
			AID = new byte[17];
			TACDenial = new byte[6];
			TACOnline = new byte[6];
			TACDefault = new byte[6];
			AcquierId = new byte[6];
			dDOL = new byte[256];
			tDOL = new byte[256];
			Version = new byte[3];
			RiskManData = new byte[10];
		}

        /*******************************************************************
        //convert the object to buffer
        ********************************************************************/
		public byte[] serialToBuffer()
		{
			byte [] bb = new byte[615];
			System.Array.Copy(AppName, 0, bb, 0, 33);
			System.Array.Copy(AID, 0, bb, 33, 17);
			bb[50] = AidLen;
			bb[51] = SelFlag;
			bb[52] = Priority;
			bb[53] = TargetPer;
			bb[54] = MaxTargetPer;
			bb[55] = FloorLimitCheck;
			bb[56] = RandTransSel;
			bb[57] = VelocityCheck;
			// FloorLimit and Threshold are written big-endian: 5000 is 0x1388, giving 00 00 13 88
			// at bytes 58..61.
			bb[58] = (byte) (FloorLimit >> 24);
			bb[59] = (byte) (FloorLimit >> 16);
			bb[60] = (byte) (FloorLimit >> 8);
			bb[61] = (byte) (FloorLimit & 255);
           
			bb[62] = (byte) (Threshold >> 24);
			bb[63] = (byte) (Threshold >> 16);
			bb[64] = (byte) (Threshold >> 8);
			bb[65] = (byte) (Threshold & 255);
			System.Array.Copy(TACDenial, 0, bb, 66, 6);
			System.Array.Copy(TACOnline, 0, bb, 72, 6);
			System.Array.Copy(TACDefault, 0, bb, 78, 6);
			System.Array.Copy(AcquierId, 0, bb, 84, 6);
			// dDOL and tDOL always take 256 bytes each, so unused space is sent as whatever the
			// array holds, which is zeros after construction.
			System.Array.Copy(dDOL, 0, bb, 90, 256);
			System.Array.Copy(tDOL, 0, bb, 346, 256);
			System.Array.Copy(Version, 0, bb, 602, 3);
			System.Array.Copy(RiskManData, 0, bb, 605, 10);
			return bb;
		}


		/*******************************************************************
        //convert bytes to object
        ********************************************************************/
		public void serialFromBuffer(byte[] bb, int offset)
		{
			// Needs offset + 615 bytes in bb, and AidLen does not limit how many AID bytes are
			// copied.
			System.Array.Copy(bb, offset, AppName, 0, 33);
			System.Array.Copy(bb, offset + 33, AID, 0, 17);
			AidLen = bb[offset + 50];
			SelFlag = bb[offset + 51];
			Priority = bb[offset + 52];
			TargetPer = bb[offset + 53];
			MaxTargetPer = bb[offset + 54];
			FloorLimitCheck = bb[offset + 55];
			RandTransSel = bb[offset + 56];
			VelocityCheck = bb[offset + 57];
			// Bytes are promoted to int before shifting, so a leading byte of 0x80 or more yields
			// a negative value. This matches the bits serialToBuffer wrote from a negative int.
			FloorLimit = (bb[offset + 58] << 24) + (bb[offset + 59] << 16) + (bb[offset + 60] << 8) + (bb[offset + 61]);
			Threshold = (bb[offset + 62] << 24) + (bb[offset + 63] << 16) + (bb[offset + 64] << 8) + (bb[offset + 65]);
			System.Array.Copy(bb, offset + 66, TACDenial, 0, 6);
			System.Array.Copy(bb, offset + 72, TACOnline, 0, 6);
			System.Array.Copy(bb, offset + 78, TACDefault, 0, 6);
			System.Array.Copy(bb, offset + 84, AcquierId, 0, 6);
			System.Array.Copy(bb, offset + 90, dDOL, 0, 256);
			System.Array.Copy(bb, offset + 346, tDOL, 0, 256);
			System.Array.Copy(bb, offset + 602, Version, 0, 3);
			System.Array.Copy(bb, offset + 605, RiskManData, 0, 10);
		}
	}
}
