using System;

namespace com.jalrera.mposapi.model
{
    /// <summary>
    /// Contactless kernel AID settings in a fixed 819-byte record. Each +1 in an array size is part
    /// of the wire width.
    /// </summary>
    public class CLSS_MC_AID_PARAM_MC
    {
        public int FloorLimit;        /*!< Floor Limit, Used for Terminal Risk Management */        
        public int Threshold;         /*!< Threshold Value for Biased Random Selection */
        public short usUDOLLen;        /*!< User specify DOL length */
        public byte[] uDOL = new byte[255 + 1];              /*!< User specified DOL */
        public byte TargetPer;           /*!< Target Percentage Random Selection */
        public byte MaxTargetPer;        /*!< Max Target Percentage for Biased Random Selection */
        public byte FloorLimitCheck;     /*!< Flag to Check FloorLimit or Not */
        public byte RandTransSel;        /*!< Flag to Select Transaction for Random Transaction Selection*/
        public byte VelocityCheck;       /*!< Flag to check Velocity */
        public byte[] TACDenial= new byte[5 + 1];        /*!< TAC-Denial, Used for Terminal Action Analysis */
        public byte[] TACOnline = new byte[5 + 1];       /*!< TAC-Online, Used for Terminal Action Analysis */
        public byte[] TACDefault = new byte[5 + 1];      /*!< TAC-Default, Used for Terminal Action Analysis */
        public byte[] AcquirerId = new byte[5 + 1];      /*!< Acquire Identifier, Used for Terminal Action Analysis  */
        public byte[] dDOL = new byte[255 + 1];              /*!< Default DOL for DDA, if Card Lacks of DDOL */
        public byte[] tDOL = new byte[255 + 1];              /*!< Default DOL for TC Hash Value, if card Lacks of TDOL */
        public byte[] Version = new byte[2 + 1];         /*!< Terminal EMV Version Number*/
        public byte ForceOnline;         /*!< Used for Force Transaction to Online*/
        public byte[] MagAvn = new byte[2 + 1];          /*!< support for extended data */
        public byte ucMagSupportFlg;   //bit0=1ÊÇ·ñÖ§³ÖÎÞ½Ó´¥²ÁÌõ½»Ò×µÄ°æ±¾¿¨AVN(88²ÎÊý)
        public byte ucMagStrCVMCapWithCVM;   //(89²ÎÊý)ÓÐCVMÊ±Ö§³ÖµÄ÷ÊÖ¤Îª²Î¿¼80XX,×îºóÒ»¸ö×Ö½ÚµÄÐÅÏ¢;
        public byte ucMagStrCVMCapNoCVM;   //(8A²ÎÊý)ÎÞCVMÊ±Ö§³ÖµÄ÷ÊÖ¤Îª²Î¿¼80XX,×îºóÒ»¸ö×Ö½ÚµÄÐÅÏ¢
        public byte ucKernelConfig;
        public byte ucRFU;
  
        public CLSS_MC_AID_PARAM_MC()
        {

        }

        public byte[] serialToBuffer() 
        {
            int nIdx = 0;

            // 8 + 2 + 256 + 5 + 4*6 + 256 + 256 + 3 + 1 + 3 + 5 = 819, which is the 815 + 3 + 1
            // written here.
            byte[] bb = new byte[815 + 3+1];

            bb[nIdx++] = (byte) (FloorLimit >> 24);
            bb[nIdx++] = (byte) (FloorLimit >> 16);
            bb[nIdx++] = (byte) (FloorLimit >> 8);
            bb[nIdx++] = (byte) (FloorLimit);
            bb[nIdx++] = (byte) (Threshold >> 24);
            bb[nIdx++] = (byte) (Threshold >> 16);
            bb[nIdx++] = (byte) (Threshold >> 8);
            bb[nIdx++] = (byte) (Threshold);
            // usUDOLLen is sent as two bytes, high byte first. The full 256-byte uDOL is copied
            // whatever the length.
            bb[nIdx++] = (byte) (usUDOLLen / 256);
            bb[nIdx++] = (byte) (usUDOLLen % 256);

            Array.Copy(uDOL,0, bb, nIdx, 255 + 1);
            nIdx += 255 + 1;

            bb[nIdx++] = TargetPer;
            bb[nIdx++] = MaxTargetPer;
            bb[nIdx++] = FloorLimitCheck;
            bb[nIdx++] = RandTransSel;
            bb[nIdx++] = VelocityCheck;
            Array.Copy(TACDenial ,0, bb, nIdx, 5 + 1);
            nIdx += 5 + 1;
            Array.Copy(TACOnline,0, bb, nIdx, 5 + 1);
            nIdx += 5 + 1;
            Array.Copy(TACDefault,0, bb, nIdx, 5 + 1);
            nIdx += 5 + 1;
            Array.Copy(AcquirerId,0, bb, nIdx, 5 + 1);
            nIdx += 5 + 1;

            Array.Copy(dDOL,0, bb, nIdx, 255 + 1);
            nIdx += 255 + 1;
            Array.Copy(tDOL,0, bb, nIdx, 255 + 1);
            nIdx += 255 + 1;

            Array.Copy(Version,0, bb, nIdx, 2 + 1);
            nIdx += 2 + 1;

            bb[nIdx++] = ForceOnline;

            Array.Copy(MagAvn,0, bb, nIdx, 2 + 1);
            nIdx += 2 + 1;

            bb[nIdx++] = ucMagSupportFlg;
            bb[nIdx++] = ucMagStrCVMCapWithCVM;
            bb[nIdx++] = ucMagStrCVMCapNoCVM;
            bb[nIdx++] = ucKernelConfig;
            bb[nIdx++] = ucRFU;

            return bb;
        }

        /// <summary>
        /// Unlike the other records, this one does not mask bytes with &amp; 255. A C# byte is
        /// already unsigned, so the result is the same big-endian value.
        /// </summary>
        public void serialFromBuffer(byte[] bb) 
        {
            int nIdx = 0;

            FloorLimit = (bb[nIdx++] << 24) + (bb[nIdx++] << 16) + (bb[nIdx++] << 8) + bb[nIdx++];
            Threshold = (bb[nIdx++] << 24) + (bb[nIdx++] << 16) + (bb[nIdx++] << 8) + bb[nIdx++];
            // The cast to short wraps lengths above 32767 to negative values.
            usUDOLLen = (short) ((bb[nIdx++] << 8) + bb[nIdx++]);
            Array.Copy(bb,nIdx, uDOL,0, 255 + 1);
            nIdx += 255 + 1;
            TargetPer = bb[nIdx++];
            MaxTargetPer = bb[nIdx++];
            FloorLimitCheck = bb[nIdx++];
            RandTransSel = bb[nIdx++];
            VelocityCheck = bb[nIdx++];
            Array.Copy(bb,nIdx, TACDenial,0, 5 + 1);
            nIdx += 5 + 1;
            Array.Copy(bb,nIdx, TACOnline,0, 5 + 1);
            nIdx += 5 + 1;
            Array.Copy(bb,nIdx, TACDefault,0, 5 + 1);
            nIdx += 5 + 1;
            Array.Copy(bb,nIdx, AcquirerId,0, 5 + 1);
            nIdx += 5 + 1;
            Array.Copy(bb,nIdx, dDOL,0, 255 + 1);
            nIdx += 255 + 1;
            Array.Copy(bb,nIdx, tDOL,0, 255 + 1);
            nIdx += 255 + 1;
            Array.Copy(bb,nIdx, Version,0, 2 + 1);
            nIdx += 2 + 1;

            ForceOnline = bb[nIdx++];

            Array.Copy(bb,nIdx, MagAvn,0, 2 + 1);
            nIdx += 2 + 1;

            ucMagSupportFlg = bb[nIdx++];
            ucMagStrCVMCapWithCVM = bb[nIdx++];
            ucMagStrCVMCapNoCVM = bb[nIdx++];
            ucKernelConfig = bb[nIdx++];
            ucRFU = bb[nIdx++];
        }
    }
}
