using System;

namespace com.jalrera.mposapi.model
{
    /// <summary>
    /// Serialized as 13 big-endian bytes: max length(4) | tag(2) | attribute(2) | two templates(2
    /// each) | source(1).
    /// </summary>
    public class EMV_ELEMENT_ATTR
    {
        public int MaxLen;        //the max length of an element
        public short Tag;          //short element tag value
        public short Attr;         //0x0001-EMV_TLV_ATTR_VAR           variable length element       
        //0x0002-EMV_TLV_ATTR_FIXED          fixed length element      
        //0x0004-EMV_TLV_ATTR_CVT_NUM_1      TAG-100%9F02 Amount
        //0x0008-EMV_TLV_ATTR_CVT_NUM_2      TAG-100%9F03 AnotherAmount
        //0x0010-EMV_TLV_ATTR_ALLOC          the memory is allocated by the call
        public short[] usTemplate;      //allocated in which template. high Byte parent template, low Byte child template
        public byte ucSource;       //the default data source. 0x00-the value may come from both the card data or the terminal transaction data, we need check the card data then terminal setting.
        //0x01-the value may come from card file and the DOL, we need check the DOL and then card file
        //0x02-the value may come from the terminal only
        //0x03-the value is combined by the internal data. not from the outer data.
        //0x04-the value must from the internal and nver change until reset.
        public EMV_ELEMENT_ATTR()
        {
            usTemplate = new short[2];
        }

        public byte[] serialToBuffer()
        {
            byte[] b = new byte[13];
            b[0] = (byte)(MaxLen >> 24);
            b[1] = (byte)(MaxLen >> 16);
            b[2] = (byte)(MaxLen >> 8);
            b[3] = (byte)(MaxLen & 0xFF);
            b[4] = (byte)(Tag >> 8);
            b[5] = (byte)(Tag & 0xFF);
            b[6] = (byte)(Attr >> 8);
            b[7] = (byte)(Attr & 0xFF);
            b[8] = (byte)(usTemplate[0] >> 8);
            b[9] = (byte)(usTemplate[0] & 0xFF);
            b[10] = (byte)(usTemplate[1] >> 8);
            b[11] = (byte)(usTemplate[1] & 0xFF);
            b[12] = ucSource;

            return b;
        }

        public void serialFromBuffer(byte[] bb)
        {
            MaxLen = (bb[0] << 24) + (bb[1] << 16) + (bb[2] << 8) + bb[3];
            // The result is cast to short, so tags at 0x8000 or above come back negative while
            // keeping the same bits.
            Tag = (short)((bb[4] << 8) + bb[5]);
            Attr = (short)((bb[6] << 8) + bb[7]);
            usTemplate[0] = (short)((bb[8] << 8) + bb[9]);
            usTemplate[1] = (short)((bb[10] << 8) + bb[11]);
            ucSource = bb[12];
        }
    }
}
