using System;

namespace com.jalrera.mposapi.model
{
    /// <summary>
    /// Contactless reader settings that piccSetup reads ('R') and writes ('W'), a fixed 29-byte
    /// record. The driver version and date are read only; each setting has a write flag before its
    /// value, and a write changes only the settings whose flag is 1.
    /// </summary>
    public class PICC_PARA
    {
        //0-4
        public byte[] aucDrvVer;
        //5-16
        public byte[] aucDrvDate;
        //17-18
        public byte ucAConductW;
        public byte ucAConductVal;
        //19-20
        public byte ucBModulateW;
        public byte ucBModulateVal;
        //21-23, big-endian
        public byte ucCardBufferW;
        public short usCardBufferVal;
        //24-26, big-endian
        public byte ucWaitRetryLimitW;
        public short usWaitRetryLimitVal;
        //27-28
        public byte ucCardTypeCheckW;
        public byte ucCardTypeCheckVal;

        public PICC_PARA()
        {
            aucDrvVer = new byte[5];
            aucDrvDate = new byte[12];
        }

        public byte[] serialToBuffer()
        {
            byte[] bb = new byte[29];
            Array.Copy(aucDrvVer, 0, bb, 0, 5);
            Array.Copy(aucDrvDate, 0, bb, 5, 12);
            bb[17] = ucAConductW;
            bb[18] = ucAConductVal;
            bb[19] = ucBModulateW;
            bb[20] = ucBModulateVal;
            bb[21] = ucCardBufferW;
            bb[22] = (byte)(usCardBufferVal / 256);
            bb[23] = (byte)(usCardBufferVal % 256);
            bb[24] = ucWaitRetryLimitW;
            bb[25] = (byte)(usWaitRetryLimitVal / 256);
            bb[26] = (byte)(usWaitRetryLimitVal % 256);
            bb[27] = ucCardTypeCheckW;
            bb[28] = ucCardTypeCheckVal;
            return bb;
        }

        public void serialFromBuffer(byte[] bb)
        {
            Array.Copy(bb, 0, aucDrvVer, 0, 5);
            Array.Copy(bb, 5, aucDrvDate, 0, 12);
            ucAConductW = bb[17];
            ucAConductVal = bb[18];
            ucBModulateW = bb[19];
            ucBModulateVal = bb[20];
            ucCardBufferW = bb[21];
            usCardBufferVal = (short)((bb[22] << 8) + bb[23]);
            ucWaitRetryLimitW = bb[24];
            usWaitRetryLimitVal = (short)((bb[25] << 8) + bb[26]);
            ucCardTypeCheckW = bb[27];
            ucCardTypeCheckVal = bb[28];
        }
    }
}
