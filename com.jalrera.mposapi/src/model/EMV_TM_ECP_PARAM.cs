namespace com.jalrera.mposapi.model
{
    /// <summary>
    /// Serialized as 7 bytes: three flags, then the limit as 4 big-endian bytes.
    /// </summary>
    public class EMV_TM_ECP_PARAM
    {
        //ECTSupport
        public byte ucECTSIFlg;          //ucECTSIFlg = 1 CardAVN indicate  ,  要求终端支持8,9域。
        public byte ucECTSIVal;         //指示8，9域  的存在情况。       8域和9域同时存在，则置为0x03，只存在8域，则置0x01， 只存在9域，则置0x02

        //DOL
        public byte ucECTTLFlg;          //flag of ECTTransLimit, if this value is set to 0x01, the value of the following ECTTransLimit will be used
        /// <summary>
        /// Held as a signed int, so limits above 0x7FFFFFFF read back as negative numbers; the 4
        /// bytes themselves round-trip unchanged.
        /// </summary>
        public int ulECTTLVal;          //ECTTransLimit, its range is between 0x00000000~0xFFFFFFFF

        public byte[] serialToBuffer()
        {
            byte[] b = new byte[7];
            b[0] = ucECTSIFlg;
            b[1] = ucECTSIVal;
            b[2] = ucECTTLFlg;
            b[3] = (byte)(ulECTTLVal >> 24);
            b[4] = (byte)(ulECTTLVal >> 16);
            b[5] = (byte)(ulECTTLVal >> 8);
            b[6] = (byte)(ulECTTLVal & 0xFF);

            return b;
        }

        public void serialFromBuffer(byte[] bb)
        {
            ucECTSIFlg = bb[0];
            ucECTSIVal = bb[1];
            ucECTTLFlg = bb[2];
            ulECTTLVal = (bb[3] << 24) + (bb[4] << 16) + (bb[5] << 8) + bb[6];
        }
    }
}
