/*
 * Holds three card tracks, a contactless status, a nested transaction log and a PIN block, and
 * converts them to and from one flat byte buffer. The order is track 1 (80 bytes), track 2 (44),
 * track 3 (108), then the status as 4 big-endian bytes at offset 232. The log's serialized bytes
 * follow from offset 236, then the 8-byte PIN block. The log's length is taken from its own
 * serialToBuffer each time; if it is 236 bytes, the PIN block starts at 472 and the buffer is 480
 * bytes.
 */
using System;

namespace com.jalrera.mposapi.model
{
    public class SYS_PROC_INFO
    {
        public byte[] szTrack1;               //[80]
        public byte[] szTrack2;               //[44]
        public byte[] szTrack3;               //[108]
        public int iClssStatus;               //0x009F26
        public TRAN_LOG stTranLog;            //[236]
        public byte[] sPinBlock;              //[8]
        public SYS_PROC_INFO()
        {
            this.szTrack1 = new byte[80];
            this.szTrack2 = new byte[44];
            this.szTrack3 = new byte[108];
            this.stTranLog = new TRAN_LOG();
            this.sPinBlock = new byte[8];
        }

        public byte[] serialToBuffer()
        {
            byte[] b1 = this.stTranLog.serialToBuffer();
            byte[] b = new byte[80 + 44 + 108 + 4 + b1.Length + 8];
            Array.Copy(this.szTrack1, 0, b, 0, 80);                    //[80]
            Array.Copy(this.szTrack2, 0, b, 80, 44);                   //[44]
            Array.Copy(this.szTrack3, 0, b, 80 + 44, 108);            //[108]
            b[80 + 44 + 108 + 0] = (byte)(this.iClssStatus >> 24);    //iClssStatus
            b[80 + 44 + 108 + 1] = (byte)(this.iClssStatus >> 16);    //iClssStatus
            b[80 + 44 + 108 + 2] = (byte)(this.iClssStatus >> 8);     //iClssStatus
            b[80 + 44 + 108 + 3] = (byte)(this.iClssStatus & 0xFF);   //iClssStatus
            Array.Copy(b1, 0, b, 80 + 44 + 108 + 4, b1.Length);            //[236]
            Array.Copy(this.sPinBlock, 0, b, 80 + 44 + 108 + 4 + b1.Length, 8);              //[8]

            return b;
        }
        public void serialFromBuffer(byte[] bb)
        {
            Array.Copy(bb, 0, this.szTrack1, 0, 80);                    //[80]
            Array.Copy(bb, 80, this.szTrack2, 0, 44);                   //[44]
            Array.Copy(bb, 80 + 44, this.szTrack3, 0, 108);            //[108]
            // Reassembles the big-endian status; a leading byte of 0x80 or more gives a negative
            // int.
            this.iClssStatus = (bb[80 + 44 + 108 + 0] << 24)
                                + (bb[80 + 44 + 108 + 1] << 16)
                                + (bb[80 + 44 + 108 + 2] << 8)
                                + bb[80 + 44 + 108 + 3];                //iClssStatus
            // The current log is serialized only to get a buffer of the right length; its bytes
            // are overwritten from bb before the log is rebuilt from it.
            byte[] b1 = this.stTranLog.serialToBuffer();
            Array.Copy(bb, 80 + 44 + 108 + 4, b1, 0, b1.Length);            //[236]
            this.stTranLog.serialFromBuffer(b1);
            Array.Copy(bb, 80 + 44 + 108 + 4 + b1.Length, this.sPinBlock, 0, 8);              //[8]
        }
    }
}
