/*
 * Converts the Mastercard reader settings to and from their 298-byte record. serialToBuffer and
 * serialFromBuffer walk the same offsets in the same order, so a field that is added or moved must
 * change in both methods and in the 298 size. The constructor's array sizes equal the copy
 * lengths, so an array replaced by a shorter one makes the copies throw.
 */
using System;

namespace com.jalrera.mposapi.model
{
    /// <summary>
    /// Reader settings for the Mastercard kernel, a fixed 298-byte record. The fields are those of
    /// CLSS_READER_PARAM, each behind a flag byte that tells the kernel whether the value is set;
    /// the byte offsets are given in the field comments.
    /// </summary>
    public class CLSS_READER_PARAM_MC
    {
        //0
        public byte ucMchNameLocFlg;
        //1-2
        public short usMchLocLen;
        //3-259
        public byte[] aucMchNameLoc;
        //260
        public byte ucMerchCatCodeFlg;
        //261-262
        public byte[] aucMerchCatCode;
        //263
        public byte ucMerchantIDFlg;
        //264-278
        public byte[] aucMerchantID;
        //279
        public byte ucTmIDFlg;
        //280-287
        public byte[] aucTmID;
        //288
        public byte ucTmTypeFlg;
        //289
        public byte ucTmType;
        //290
        public byte ucTmCntrCodeFlg;
        //291-292
        public byte[] aucTmCntrCode;
        //293
        public byte ucTmTransCurFlg;
        //294-295
        public byte[] aucTmTransCur;
        //296
        public byte ucTmTransCurExpFlg;
        //297
        public byte ucTmTransCurExp;

        public CLSS_READER_PARAM_MC()
        {
            // 256 + 1 gives 257 bytes, the span of offsets 3 to 259 that both methods copy.
            aucMchNameLoc = new byte[256 + 1];
            aucMerchCatCode = new byte[2];
            aucMerchantID = new byte[15];
            aucTmID = new byte[8];
            aucTmCntrCode = new byte[2];
            aucTmTransCur = new byte[2];
        }

        public byte[] serialToBuffer()
        {
            byte[] bb = new byte[298];
            bb[0] = ucMchNameLocFlg;
            // The length is stored big-endian: 300 gives bb[1] = 1 and bb[2] = 44.
            bb[1] = (byte)(usMchLocLen / 256);
            bb[2] = (byte)(usMchLocLen % 256);
            // The whole 257-byte array is copied, so this field always fills offsets 3 to 259
            // whatever usMchLocLen holds.
            Array.Copy(aucMchNameLoc, 0, bb, 3, 257);
            bb[260] = ucMerchCatCodeFlg;
            Array.Copy(aucMerchCatCode, 0, bb, 261, 2);
            bb[263] = ucMerchantIDFlg;
            Array.Copy(aucMerchantID, 0, bb, 264, 15);
            bb[279] = ucTmIDFlg;
            Array.Copy(aucTmID, 0, bb, 280, 8);
            bb[288] = ucTmTypeFlg;
            bb[289] = ucTmType;
            bb[290] = ucTmCntrCodeFlg;
            Array.Copy(aucTmCntrCode, 0, bb, 291, 2);
            bb[293] = ucTmTransCurFlg;
            Array.Copy(aucTmTransCur, 0, bb, 294, 2);
            bb[296] = ucTmTransCurExpFlg;
            bb[297] = ucTmTransCurExp;
            return bb;
        }

        public void serialFromBuffer(byte[] bb)
        {
            ucMchNameLocFlg = bb[0];
            // Reverses the split above: bytes 1 and 44 give 300; values above 32767 turn negative
            // in the short cast.
            usMchLocLen = (short)((bb[1] << 8) + bb[2]);
            // bb must hold at least 298 bytes, or these copies and reads throw.
            Array.Copy(bb, 3, aucMchNameLoc, 0, 257);
            ucMerchCatCodeFlg = bb[260];
            Array.Copy(bb, 261, aucMerchCatCode, 0, 2);
            ucMerchantIDFlg = bb[263];
            Array.Copy(bb, 264, aucMerchantID, 0, 15);
            ucTmIDFlg = bb[279];
            Array.Copy(bb, 280, aucTmID, 0, 8);
            ucTmTypeFlg = bb[288];
            ucTmType = bb[289];
            ucTmCntrCodeFlg = bb[290];
            Array.Copy(bb, 291, aucTmCntrCode, 0, 2);
            ucTmTransCurFlg = bb[293];
            Array.Copy(bb, 294, aucTmTransCur, 0, 2);
            ucTmTransCurExpFlg = bb[296];
            ucTmTransCurExp = bb[297];
        }
    }
}
