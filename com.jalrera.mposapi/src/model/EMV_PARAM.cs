using System;

namespace com.jalrera.mposapi.model
{
	/// <summary>
	/// EMV-related Parameters
	/// </summary>
	public class EMV_PARAM
	{
		public byte[] MerchName; /* Merchant Name, A256 */
		public byte[] MerchCateCode; /* Merchant Category Code, H4 */
		public byte[] MerchId; /* Merchant Id, AN15 */
		public byte[] TermId; /* Terminal Id, AN8 */
		public byte TerminalType;
		public byte[] Capability; /* Terminal Capability, H6 */
		public byte[] ExCapability; /* Extended Terminal Capability, H10 */
		public byte TransCurrExp;
		public byte ReferCurrExp;
		public byte[] ReferCurrCode; /* Refer currency code,H4 */
		public byte[] CountryCode; /* Terminal Country Code, H4 */
		public byte[] TransCurrCode; /* Transaction Currency Code, H4 */
		public int ReferCurrCon; /* Refer Currency Conversion */
		public byte TransType; /* Transaction Type */
		public byte ForceOnline; /* 1: enable force online */
		public byte GetDataPIN; /* 1: enable getdata PIN*/
		public byte SurportPSESel;  /* If terminal supports PSE method, 1: yes, 0: no  */

		public	EMV_PARAM()
		{
			MerchName = new byte[256];
			MerchCateCode = new byte[2];
			MerchId = new byte[15];
			TermId = new byte[8];
			Capability = new byte[3];
			ExCapability = new byte[5];
			ReferCurrCode = new byte[2];
			CountryCode = new byte[2];
			TransCurrCode = new byte[2];
		}

		/// <summary>
		/// Packs the fields into the fixed 306-byte layout the device expects; each array must hold
		/// at least its declared size or Array.Copy throws.
		/// </summary>
		public byte[] serialToBuffer()
		{
			byte[] bb = new byte[306];

			Array.Copy(MerchName, 0, bb, 0, 256);
			Array.Copy(MerchCateCode, 0, bb, 256, 2);
			Array.Copy(MerchId, 0, bb, 258, 15);
			Array.Copy(TermId, 0, bb, 273, 8);
			bb[281] = TerminalType;
			Array.Copy(Capability, 0, bb, 282, 3);
			Array.Copy(ExCapability, 0, bb, 285, 5);
			bb[290] = TransCurrExp;
			bb[291] = ReferCurrExp;
			Array.Copy(ReferCurrCode, 0, bb, 292, 2);
			Array.Copy(CountryCode, 0, bb, 294, 2);
			Array.Copy(TransCurrCode, 0, bb, 296, 2);
			// ReferCurrCon goes out big-endian, most significant byte first at offset 298.
			bb[298] = (byte)((ReferCurrCon >> 24) & 0xff);
			bb[299] = (byte)((ReferCurrCon >> 16) & 0xff);
			bb[300] = (byte)((ReferCurrCon >> 8) & 0xff);
			bb[301] = (byte)(ReferCurrCon & 0xff);
			bb[302] = TransType;
			bb[303] = ForceOnline;
			bb[304] = GetDataPIN;
			bb[305] = SurportPSESel;
			return bb;
		}

		/// <summary>
		/// Reads the same 306-byte layout back; bb must hold at least 306 bytes.
		/// </summary>
		public void serialFromBuffer(byte[] bb)
		{
			Array.Copy(bb, 0, MerchName, 0, 256);
			Array.Copy(bb, 256, MerchCateCode, 0, 2);
			Array.Copy(bb, 258, MerchId, 0, 15);
			Array.Copy(bb, 273, TermId, 0, 8);
			TerminalType = bb[281];
			Array.Copy(bb, 282, Capability, 0, 3);
			Array.Copy(bb, 285, ExCapability, 0, 5);
			TransCurrExp = bb[290];
			ReferCurrExp = bb[291];
			Array.Copy(bb, 292, ReferCurrCode, 0, 2);
			Array.Copy(bb, 294, CountryCode, 0, 2);
			Array.Copy(bb, 296, TransCurrCode, 0, 2);
			// Rebuilds the value big-endian; a high byte of 0x80 or more gives a negative int,
			// matching the bits that were written.
			ReferCurrCon = (bb[298] << 24) + (bb[299] << 16) + (bb[300] << 8) + bb[301];
			TransType = bb[302];
			ForceOnline = bb[303];
			GetDataPIN = bb[304];
			SurportPSESel = bb[305];
		}
	}
}
