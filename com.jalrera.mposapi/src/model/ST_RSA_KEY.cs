/*
 * Holds an RSA key and converts it to and from a fixed 1160-byte layout. The layout is a 4-byte
 * big-endian modulus length in bits at offset 0, the modulus right-aligned to end at offset 516, a
 * 4-byte exponent bit length at 516, the exponent right-aligned to end at 1032, and 128 bytes of
 * key info. For a 2048-bit modulus, 256 bytes land at bb[260..515].
 */
using System;

namespace com.jalrera.mposapi.model
{
    public class ST_RSA_KEY
    {
        public int iModulusLen;
        public byte[] aucModulus;
        public int iExponentLen;
        public byte[] aucExponent;
        public byte[] aucKeyInfo;

        /// <summary>
        /// The 512-byte arrays match the largest slot in the layout, 4096 bits.
        /// </summary>
        public ST_RSA_KEY()
        {
            this.aucModulus = new byte[512];
            this.aucExponent = new byte[512];
            this.aucKeyInfo = new byte[128];
        }

        public byte[] serialToBuffer()
        {
            byte[] bb = new byte[1160];
            bb[0] = (byte)(this.iModulusLen >> 24);
            bb[1] = (byte)(this.iModulusLen >> 16);
            bb[2] = (byte)(this.iModulusLen >> 8);
            bb[3] = (byte)(this.iModulusLen % 256);
            // Bit lengths are turned into bytes by dividing by 8, which rounds down, so a length
            // that is not a multiple of 8 drops its last partial byte.
            Array.Copy(this.aucModulus, 0, bb, 516 - this.iModulusLen / 8, this.iModulusLen / 8);
            bb[516] = (byte)(this.iExponentLen >> 24);
            bb[517] = (byte)(this.iExponentLen >> 16);
            bb[518] = (byte)(this.iExponentLen >> 8);
            bb[519] = (byte)(this.iExponentLen % 256);
            Array.Copy(this.aucExponent, 0, bb, 1032 - this.iExponentLen / 8, this.iExponentLen / 8);
            Array.Copy(this.aucKeyInfo, 0, bb, 1032, 128);
            return bb;

        }

        /// <summary>
        /// bb must hold at least 1160 bytes, because the key info is read from bb[1032..1159].
        /// </summary>
        public void serialFromBuffer(byte[] bb)
        {
            this.iModulusLen = (bb[0] << 24) + (bb[1] << 16) + (bb[2] << 8) + bb[3];
            // The length is checked before copying so that a value from the buffer cannot overrun
            // the 512-byte array or give a negative copy length.
            if (this.iModulusLen < 0 || this.iModulusLen / 8 > 512)
            {
                throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
            }
            Array.Copy(bb, 516 - this.iModulusLen / 8, this.aucModulus, 0, this.iModulusLen / 8);
            this.iExponentLen = (bb[516] << 24) + (bb[517] << 16) + (bb[518] << 8) + bb[519];
            if (this.iExponentLen < 0 || this.iExponentLen / 8 > 512)
            {
                throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
            }
            Array.Copy(bb, 1032 - this.iExponentLen / 8, this.aucExponent, 0, this.iExponentLen / 8);
            Array.Copy(bb, 1032, this.aucKeyInfo, 0, 128);
        }
    }
}
