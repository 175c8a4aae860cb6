/*
 * Packs the contactless transaction parameters into their 19-byte record and back. Each int is
 * written most significant byte first with shifts and rebuilt by summing the shifted bytes, so the
 * two methods mirror each other; date and time are copied as three raw bytes each.
 */
using System;

namespace com.jalrera.mposapi.model
{
    /// <summary>
    /// Contactless transaction parameters as a fixed 19-byte big-endian record: authorised amount
    /// (4), other amount (4), transaction counter (4), transaction type (1), date YYMMDD (3 BCD),
    /// time HHMMSS (3 BCD).
    /// </summary>
    public class CLSS_TRANS_PARAM
    {
        public int ulAmntAuth;
        public int ulAmntOther;
        public int ulTransNo;
        public byte ucTransType;
        public byte[] aucTransDate;
        public byte[] aucTransTime;

        public CLSS_TRANS_PARAM()
        {
            this.aucTransDate = new byte[3];
            this.aucTransTime = new byte[3];
        }

        public byte[] serialToBuffer()
        {
            byte[] bb = new byte[19];
            // Shifting and then casting keeps the low eight bits: 1500 (0x5DC) gives 00 00 05 DC
            // at offsets 0 to 3.
            bb[0] = (byte)(this.ulAmntAuth >> 24);
            bb[1] = (byte)(this.ulAmntAuth >> 16);
            bb[2] = (byte)(this.ulAmntAuth >> 8);
            bb[3] = (byte)(this.ulAmntAuth & 0xFF);
            bb[4] = (byte)(this.ulAmntOther >> 24);
            bb[5] = (byte)(this.ulAmntOther >> 16);
            bb[6] = (byte)(this.ulAmntOther >> 8);
            bb[7] = (byte)(this.ulAmntOther & 0xFF);
            bb[8] = (byte)(this.ulTransNo >> 24);
            bb[9] = (byte)(this.ulTransNo >> 16);
            bb[10] = (byte)(this.ulTransNo >> 8);
            bb[11] = (byte)(this.ulTransNo & 0xFF);
            bb[12] = this.ucTransType;
            Array.Copy(this.aucTransDate, 0, bb, 13, 3);
            Array.Copy(this.aucTransTime, 0, bb, 16, 3);
            return bb;
        }

        public void serialFromBuffer(byte[] bb)
        {
            // Summing the shifted bytes rebuilds the int; a top byte of 0x80 or more gives a
            // negative value, since the fields are signed ints.
            this.ulAmntAuth = (bb[0] << 24) + (bb[1] << 16) + (bb[2] << 8) + bb[3];
            this.ulAmntOther = (bb[4] << 24) + (bb[5] << 16) + (bb[6] << 8) + bb[7];
            this.ulTransNo = (bb[8] << 24) + (bb[9] << 16) + (bb[10] << 8) + bb[11];
            this.ucTransType = bb[12];
            Array.Copy(bb, 13, this.aucTransDate, 0, 3);
            Array.Copy(bb, 16, this.aucTransTime, 0, 3);
        }
    }
}
