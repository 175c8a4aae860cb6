/*
 * Holds a card's answer to an APDU and converts it to and from the fixed 516-byte record, with
 * both methods using the same offsets.
 */
namespace com.jalrera.mposapi.model{

	/// <summary>
	/// APDU answer layout: LenOut big-endian (2 bytes), data (512 bytes), SWA, SWB; 516 bytes.
	/// </summary>
	public class APDU_RESP
	{
		public short LenOut;

		public byte[] DataOut;

		public byte SWA;

		public byte SWB;

		public APDU_RESP()
		{
			DataOut = new byte[512];
		}

		public byte[] serialToBuffer()
		{
			byte[] bb = new byte[516];
			// LenOut is split big-endian: 300 gives bb[0] = 1 and bb[1] = 44.
			bb[0] = (byte) (LenOut / 256);
			bb[1] = (byte) (LenOut % 256);
			System.Array.Copy(DataOut, 0, bb, 2, 512);
			bb[514] = SWA;
			bb[515] = SWB;
			return bb;
		}

		public void serialFromBuffer(byte[] bb)
		{
			LenOut = (short) (bb[0] * 256 + bb[1]);
			System.Array.Copy(bb, 2, DataOut, 0, 512);
			SWA = bb[514];
			SWB = bb[515];
		}
	}
}
