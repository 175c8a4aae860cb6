using System;

namespace com.jalrera.mposapi.model
{
    /// <summary>
    /// Serialized as 6 bytes. The two-byte AIP sits at offsets 3 to 4, and the bypass-all flag is
    /// last.
    /// </summary>
    public class EMV_MCK_PARAM
    {
        //stored in element
        public byte ucBypassPin;                 //not used yet
        public byte ucBatchCapture;              //not used yet
        public byte ucUseTermAIPFlg;                //flag of ucUseTermAIP, if this value is set to 0x01, the value of the following ucTermAIP will be used, or the internal default value will be used
        public byte[] aucTermAIP;              //the high byte of aucTermAIP corresponds to byte 1 of TAG-9F5A defined in EMV. while the low byte of aucTermAIP corresponds to the low 2 Bytes of TAG-9F53
        public byte ucBypassAllFlg;                 //0 -- check the device if PIN pad disable flag, and set disable flag accordingly.
        //1 -- none ByPass PIN ops, set flag to PIN enable. 
        //2 -- ByPass PIN ops once, force set flag to PIN disable. 
        //3 -- ByPass PIN ops once, force set flag to PIN enable.
        public EMV_MCK_PARAM()
        {
            aucTermAIP = new byte[2];
        }

        public byte[] serialToBuffer()
        {
            byte[] b = new byte[1 + 1 + 1 + 2 + 1];
            b[0] = ucBypassPin;
            b[1] = ucBatchCapture;
            b[2] = ucUseTermAIPFlg;
            Array.Copy(aucTermAIP, 0, b, 3, 2);
            b[5] = ucBypassAllFlg;

            return b;
        }

        public void serialFromBuffer(byte[] bb)
        {
            ucBypassPin = bb[0];
            ucBatchCapture = bb[1];
            ucUseTermAIPFlg = bb[2];
            Array.Copy(bb, 3, aucTermAIP, 0, 2);
            ucBypassAllFlg = bb[5];
        }
    }
}
