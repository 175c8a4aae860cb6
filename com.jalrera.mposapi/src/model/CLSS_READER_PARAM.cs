/*
 * Holds reader-level contactless parameters and converts them to and from one fixed 314-byte
 * layout. serialToBuffer writes every field in declaration order, with integers big-endian, and
 * serialFromBuffer reads the same positions back, so the two methods must change together. Each
 * byte-array field has a size fixed in the constructor. Both methods copy exactly that many bytes,
 * whatever any length field says.
 */
using System;

namespace com.jalrera.mposapi.model
{
    public class CLSS_READER_PARAM
    {
        public int ulReferCurrCon;       /*!< Reference currency conversion */
        /// <summary>
        /// Carries the merchant text length separately, because aucMchNameLoc is always copied as
        /// its full 257 bytes.
        /// </summary>
        public short usMchLocLen;         /*<! Length of Merchant Name and Location */
        public byte[] aucMchNameLoc;        /*<! Merchant name and location */
        public byte[] aucMerchCatCode;      /*<! Merchant Category Code */
        public byte[] aucMerchantID;        /*<! Merchant Identifier */
        public byte[] AcquierId;           /*<! Acquirer ID */
        public byte[] aucTmID;             /*<! Terminal ID */
        public byte ucTmType;             /*<! Terminal Type */
        public byte[] aucTmCap;             /*<! Terminal Capabilities */
        public byte[] aucTmCapAd;           /*<! Additional Terminal Capabilities */
        public byte[] aucTmCntrCode;        /*<! Terminal Country Code */
        public byte[] aucTmTransCur;        /*<! Transaction Currency Code */
        public byte ucTmTransCurExp;      /*<! Transaction Currency Exponent */
        public byte[] aucTmRefCurCode;      /*<! Reference Currency Code */
        public byte ucTmRefCurExp;        /*<! Reference Currency Exponent */
        public byte[] aucRFU;               /*<! Reserved for Future Use */


        /// <summary>
        /// These array lengths are part of the byte layout. Assigning a shorter array to any field
        /// makes Array.Copy throw ArgumentException in either method. With a longer array, only the
        /// first bytes up to the fixed count are written.
        /// </summary>
        public CLSS_READER_PARAM()
        {
            aucMchNameLoc = new byte[256 + 1];
            aucMerchCatCode = new byte[2];
            aucMerchantID = new byte[15];
            AcquierId = new byte[6];
            aucTmID = new byte[8];
            aucTmCap = new byte[3];
            aucTmCapAd = new byte[5];
            aucTmCntrCode = new byte[2];
            aucTmTransCur = new byte[2];
            aucTmRefCurCode = new byte[2];
            aucRFU = new byte[3];
        }

        public byte[] serialToBuffer()
        {
            int nIdx = 0;
            // 314 = 4 + 2 + 257 + 2 + 15 + 6 + 8 + 1 + 3 + 5 + 2 + 2 + 1 + 2 + 1 + 3, the sum of
            // every field written below.
            byte[] bb = new byte[314];

            bb[nIdx++] = (byte)(ulReferCurrCon >> 24);
            bb[nIdx++] = (byte)(ulReferCurrCon >> 16);
            bb[nIdx++] = (byte)(ulReferCurrCon >> 8);
            bb[nIdx++] = (byte)(ulReferCurrCon);

            // The length is written as two big-endian bytes, so 258 gives 0x01, 0x02.
            bb[nIdx++] = (byte)(usMchLocLen / 256);
            bb[nIdx++] = (byte)(usMchLocLen % 256);
            Array.Copy(aucMchNameLoc, 0, bb, nIdx, 256 + 1);
            nIdx += 256 + 1;
            Array.Copy(aucMerchCatCode, 0, bb, nIdx, 2);
            nIdx += 2;
            Array.Copy(aucMerchantID, 0, bb, nIdx, 15);
            nIdx += 15;
            Array.Copy(AcquierId, 0, bb, nIdx, 6);
            nIdx += 6;
            Array.Copy(aucTmID, 0, bb, nIdx, 8);
            nIdx += 8;
            bb[nIdx++] = ucTmType;
            Array.Copy(aucTmCap, 0, bb, nIdx, 3);
            nIdx += 3;
            Array.Copy(aucTmCapAd, 0, bb, nIdx, 5);
            nIdx += 5;
            Array.Copy(aucTmCntrCode, 0, bb, nIdx, 2);
            nIdx += 2;
            Array.Copy(aucTmTransCur, 0, bb, nIdx, 2);
            nIdx += 2;
            bb[nIdx++] = ucTmTransCurExp;
            Array.Copy(aucTmRefCurCode, 0, bb, nIdx, 2);
            nIdx += 2;
            bb[nIdx++] = ucTmRefCurExp;
            Array.Copy(aucRFU, 0, bb, nIdx, 3);
            nIdx += 3;

            return bb;
        }

        /// <summary>
        /// bb must hold at least 314 bytes in the layout serialToBuffer produces; a shorter array
        /// makes an index or Array.Copy throw.
        /// </summary>
        public void serialFromBuffer(byte[] bb)
        {
            int nIdx = 0;

            // Masking each byte with 255 keeps it in 0–255 before shifting, and the four bytes
            // rebuild the value big-endian, mirroring serialToBuffer.
            ulReferCurrCon = ((bb[nIdx++] & 255) << 24) + ((bb[nIdx++] & 255) << 16) + ((bb[nIdx++] & 255) << 8) + (bb[nIdx++] & 255);

            // Bytes 0x01, 0x02 give 258; a high byte of 0x80 or more gives a negative value after
            // the cast to short.
            usMchLocLen = (short)(((bb[nIdx++] & 255) << 8) + (bb[nIdx++] & 255));
            Array.Copy(bb, nIdx, aucMchNameLoc, 0, 256 + 1);
            nIdx += 256 + 1;
            Array.Copy(bb, nIdx, aucMerchCatCode, 0, 2);
            nIdx += 2;
            Array.Copy(bb, nIdx, aucMerchantID, 0, 15);
            nIdx += 15;
            Array.Copy(bb, nIdx, AcquierId, 0, 6);
            nIdx += 6;
            Array.Copy(bb, nIdx, aucTmID, 0, 8);
            nIdx += 8;
            ucTmType = bb[nIdx++];
            Array.Copy(bb, nIdx, aucTmCap, 0, 3);
            nIdx += 3;
            Array.Copy(bb, nIdx, aucTmCapAd, 0, 5);
            nIdx += 5;
            Array.Copy(bb, nIdx, aucTmCntrCode, 0, 2);
            nIdx += 2;
            Array.Copy(bb, nIdx, aucTmTransCur, 0, 2);
            nIdx += 2;
            ucTmTransCurExp = bb[nIdx++];
            Array.Copy(bb, nIdx, aucTmRefCurCode, 0, 2);
            nIdx += 2;
            ucTmRefCurExp = bb[nIdx++];
            Array.Copy(bb, nIdx, aucRFU, 0, 3);
            nIdx += 3;
        }
    }
}
