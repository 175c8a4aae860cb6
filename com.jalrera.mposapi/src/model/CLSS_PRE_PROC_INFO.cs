using System;

namespace com.jalrera.mposapi.model
{
    /// <summary>
    /// Contactless pre-processing limits and flags, packed into a fixed 49-byte big-endian record.
    /// </summary>
    public class CLSS_PRE_PROC_INFO
	{
        public int ulTermFLmt;                /*!< Terminal Floor Limit */
        public int ulRdClssTxnLmt;       /*!< Transaction Limit */
        public int ulRdCVMLmt;           /*!< CVM Required Limit */
        public int ulRdClssFLmt;          /*!< Floor Limit */

        public byte[] aucAID;          /*!< AID */
        public byte ucAidLen;            /*!< AID Length */
        public byte ucKernType;            /*!< Kernel Type*/
        public byte ucCrypto17Flg;        /*!< Capk Flag */
        /**
         * Conditionsof use:
transaction
amount Irrelevant
Any (including 0)
Non-zero
Indicates whether a zero amount is allowed. For a terminal not implementing multiple-tap
transaction protection for AMEX transactions, **only a read with an amount may be allowed. The
Kernel does not complete a terminal transaction where this indicator is Yes and a non-zero amount
is the transaction amount.
         */
        public byte ucZeroAmtNoAllowed;   /*!< zero amount indicater */

        public byte ucStatusCheckFlg;      /*!< Indicates whether or not the Reader supports the Status Check function defined in EMV Contactless */

        public byte[] aucReaderTTQ;        /*!< Terminal Transaction Qualifiers*/

        // ¸÷ÖÖ·¶Î§Öµ¸ß¹Ü½çÅÐ¶Ï±êÖ¾ 1-ÈíÆ÷Éý¸ß¹Ü½ç,2-Ò»°ãÄ£Ê½¹Ü½ç,3-½ôÆÈÄ£Ê½¹Ü½ç,ÆäËüÖµÎª· ¹Ü½ç[1¡¢2¡¢3¡¢4]
        public byte ucTermFLmtFlg;          /*!< Set the Terminal Floor Limit */
        public byte ucRdClssTxnLmtFlg;      /*!< Set the Transaction Limit */
        public byte ucRdCVMLmtFlg;          /*!< Set the CVM Required Limit */
        public byte ucRdClssFLmtFlg;        /*!< Set the Floor Limit */

        public byte[] aucRFU;               /*!< Reserved for future use */
  
        /// <summary>
        /// The odd sizes (17, 5, 2) are part of the layout. They are copied in full, so ucAidLen
        /// must say how many AID bytes are meaningful.
        /// </summary>
        public CLSS_PRE_PROC_INFO()
        {
            aucAID =new byte[16 + 1];
            aucReaderTTQ =new byte[4 +1];
            aucRFU =new byte[1 +1];
        }

        /// <summary>
        /// Four 4-byte limits, then the 17-byte AID, five flag bytes, the 5-byte TTQ, four limit
        /// flags and the 2-byte RFU: 16+17+5+5+4+2 = 49.
        /// </summary>
        public byte[] serialToBuffer() 
        {
            int nIdx = 0;
            byte[] bb = new byte[48 + 1];

            // Big-endian. For example, 10000 (0x2710) is written as 00 00 27 10.
            bb[nIdx++] = (byte) (ulTermFLmt >> 24);
            bb[nIdx++] = (byte) (ulTermFLmt >> 16);
            bb[nIdx++] = (byte) (ulTermFLmt >> 8);
            bb[nIdx++] = (byte) (ulTermFLmt);
            bb[nIdx++] = (byte) (ulRdClssTxnLmt >> 24);
            bb[nIdx++] = (byte) (ulRdClssTxnLmt >> 16);
            bb[nIdx++] = (byte) (ulRdClssTxnLmt >> 8);
            bb[nIdx++] = (byte) (ulRdClssTxnLmt);
            bb[nIdx++] = (byte) (ulRdCVMLmt >> 24);
            bb[nIdx++] = (byte) (ulRdCVMLmt >> 16);
            bb[nIdx++] = (byte) (ulRdCVMLmt >> 8);
            bb[nIdx++] = (byte) (ulRdCVMLmt);
            bb[nIdx++] = (byte) (ulRdClssFLmt >> 24);
            bb[nIdx++] = (byte) (ulRdClssFLmt >> 16);
            bb[nIdx++] = (byte) (ulRdClssFLmt >> 8);
            bb[nIdx++] = (byte) (ulRdClssFLmt);

            Array.Copy(aucAID, 0, bb, nIdx, 16 + 1);
            nIdx += 16 + 1;
            bb[nIdx++] = ucAidLen;
            bb[nIdx++] = ucKernType;
            bb[nIdx++] = ucCrypto17Flg;
            bb[nIdx++] = ucZeroAmtNoAllowed;
            bb[nIdx++] = ucStatusCheckFlg;

            Array.Copy(aucReaderTTQ, 0, bb, nIdx, 4 + 1);
            nIdx += 4 + 1;
            bb[nIdx++] = ucTermFLmtFlg;
            bb[nIdx++] = ucRdClssTxnLmtFlg;
            bb[nIdx++] = ucRdCVMLmtFlg;
            bb[nIdx++] = ucRdClssFLmtFlg;
            Array.Copy(aucRFU, 0, bb, nIdx, 1 + 1);
            nIdx += 1 + 1;

            return bb;
        }
	
	    /// <summary>
	    /// This must mirror serialToBuffer field for field. bb needs at least 49 bytes or
	    /// Array.Copy and the indexer throw.
	    /// </summary>
	    public  void serialFromBuffer(byte[] bb) 
        {
            int nIdx = 0;

            ulTermFLmt = ((bb[nIdx++] & 255) << 24) + ((bb[nIdx++] & 255) << 16) + ((bb[nIdx++] & 255) << 8) + (bb[nIdx++] & 255);
            ulRdClssTxnLmt = ((bb[nIdx++] & 255) << 24) + ((bb[nIdx++] & 255) << 16) + ((bb[nIdx++] & 255) << 8) + (bb[nIdx++] & 255);
            ulRdCVMLmt = ((bb[nIdx++] & 255) << 24) + ((bb[nIdx++] & 255) << 16) + ((bb[nIdx++] & 255) << 8) + (bb[nIdx++] & 255);
            ulRdClssFLmt = ((bb[nIdx++] & 255) << 24) + ((bb[nIdx++] & 255) << 16) + ((bb[nIdx++] & 255) << 8) + (bb[nIdx++] & 255);
            Array.Copy(bb, nIdx, aucAID, 0, 16 + 1);
            nIdx += 16 + 1;

            ucAidLen = bb[nIdx++];
            ucKernType = bb[nIdx++];
            ucCrypto17Flg = bb[nIdx++];
            ucZeroAmtNoAllowed = bb[nIdx++];
            ucStatusCheckFlg = bb[nIdx++];
            Array.Copy(bb, nIdx, aucReaderTTQ, 0, 4 + 1);
            nIdx += 4 + 1;
            ucTermFLmtFlg = bb[nIdx++];
            ucRdClssTxnLmtFlg = bb[nIdx++];
            ucRdCVMLmtFlg = bb[nIdx++];
            ucRdClssFLmtFlg = bb[nIdx++];
            Array.Copy(bb, nIdx, aucRFU, 0, 1 + 1);
            nIdx += 1 + 1;
	    }
    }
}
