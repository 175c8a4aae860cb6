/*
 * Holds contactless AID parameters and maps them to and from a fixed 12-byte layout: ulTermFLmt as
 * four big-endian bytes, two single bytes, the 5-byte aucCvmReq, then ucEnDDAVerNo.
 */
using System;

namespace com.jalrera.mposapi.model
{    
    public class CLSS_VISA_AID_PARAM
    {
        public int ulTermFLmt;
        public byte ucDomesticOnly;
        public byte ucCvmReqNum;
        public byte[] aucCvmReq;
        public byte ucEnDDAVerNo;

        public CLSS_VISA_AID_PARAM()
        {
            aucCvmReq = new byte[5];
        }

        public byte[] serialToBuffer() 
        {
            int nIdx = 0;
            byte[] bb = new byte[12];

            bb[nIdx++] = (byte) (ulTermFLmt >> 24);
            bb[nIdx++] = (byte) (ulTermFLmt >> 16);
            bb[nIdx++] = (byte) (ulTermFLmt >> 8);
            bb[nIdx++] = (byte) (ulTermFLmt);
            bb[nIdx++] = ucDomesticOnly;
            bb[nIdx++] = ucCvmReqNum;
            Array.Copy(aucCvmReq,0, bb, nIdx, 5);
            nIdx += 5;
            bb[nIdx++] = (byte) ucEnDDAVerNo;

            return bb;
        }

        /// <summary>
        /// bb needs at least 12 bytes, and aucCvmReq must stay 5 bytes long, since both methods
        /// copy exactly 5.
        /// </summary>
        public void serialFromBuffer(byte[] bb) 
        {
            int nIdx = 0;

            ulTermFLmt = ((bb[nIdx++] & 255) << 24) + ((bb[nIdx++] & 255) << 16) + ((bb[nIdx++]& 255) << 8) + (bb[nIdx++] & 255);

            ucDomesticOnly = bb[nIdx++];
            ucCvmReqNum = bb[nIdx++];
            Array.Copy(bb,nIdx, aucCvmReq,0, 5);
            nIdx += 5;
            ucEnDDAVerNo = bb[nIdx++];
        }
    }
}
