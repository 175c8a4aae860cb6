/*
 * Holds a command APDU and converts it to and from a flat layout: 4 command bytes, Lc as two
 * big-endian bytes, Lc data bytes, then Le as two big-endian bytes. An Lc of 5 gives 13 bytes.
 */
using com.jalrera.mposapi;

namespace com.jalrera.mposapi.model{

	public class APDU_SEND
	{
		public byte[] Command;

		public short Lc;

		public byte[] DataIn;

		public short Le;

		public APDU_SEND()
		{
			Command = new byte[4];
			DataIn = new byte[512];
		}


		public APDU_SEND(byte[] cmd, byte[] data, short lc, short le)
		{
			Command = cmd;
			DataIn = data;
			Lc = lc;
			Le = le;
		}

		public byte[] serialToBuffer()
		{
			byte[] bb = new byte[this.Lc + 8];
			System.Array.Copy(Command, 0, bb, 0, 4);
			bb[4] = (byte) (Lc / 256);
			bb[5] = (byte) (Lc % 256);
			System.Array.Copy(DataIn, 0, bb, 6, Lc);
			bb[Lc + 6] = (byte) (Le / 256);
			bb[Lc + 7] = (byte) (Le % 256);
			return bb;
		}

		/// <summary>
		/// Data is copied into the existing DataIn, so Lc must not exceed its length, which is 512
		/// after the default constructor.
		/// </summary>
		public void serialFromBuffer(byte[] bb)
		{
			System.Array.Copy(bb, 0, Command, 0, 4);
			Lc = (short) (bb[4] * 256 + bb[5]);
			System.Array.Copy(bb, 6, DataIn, 0, Lc);
			Le = (short) (bb[Lc + 6] * 256 + bb[Lc + 7]);
		}
	}
}
