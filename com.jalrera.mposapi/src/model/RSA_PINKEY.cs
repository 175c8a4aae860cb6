/*
 * Serializes the card's PIN encipherment key and ICC random number to the 277-byte record and
 * back. Each length field sits beside a fixed-size array, and the arrays are always copied whole
 * regardless of the lengths.
 */
using System;

namespace com.jalrera.mposapi.model
{
    /// <summary>
    /// The card's PIN encipherment public key and its random number, as a fixed 277-byte record:
    /// modulus length (4, big-endian), modulus (256), exponent length (4, big-endian), exponent
    /// (4), random length (1), random (8).
    /// </summary>
    public class RSA_PINKEY
    {
        public int iModulusLen;
        public byte[] aucModulus;
        public int iExponentLen;
        public byte[] aucExponent;
        public byte ucIccRandomLen;
        public byte[] aucIccRandom;

        public RSA_PINKEY()
        {
            this.aucModulus = new byte[256];
            this.aucExponent = new byte[4];
            this.aucIccRandom = new byte[8];
        }

        public byte[] serialToBuffer()
        {
            byte[] bb = new byte[277];
            // Big-endian: a modulus length of 128 (0x80) gives 00 00 00 80 at offsets 0 to 3.
            bb[0] = (byte)(this.iModulusLen >> 24);
            bb[1] = (byte)(this.iModulusLen >> 16);
            bb[2] = (byte)(this.iModulusLen >> 8);
            bb[3] = (byte)(this.iModulusLen & 0xFF);
            Array.Copy(this.aucModulus, 0, bb, 4, 256);
            bb[260] = (byte)(this.iExponentLen >> 24);
            bb[261] = (byte)(this.iExponentLen >> 16);
            bb[262] = (byte)(this.iExponentLen >> 8);
            bb[263] = (byte)(this.iExponentLen & 0xFF);
            Array.Copy(this.aucExponent, 0, bb, 264, 4);
            // The random length is a single byte, unlike the two four-byte lengths before it.
            bb[268] = this.ucIccRandomLen;
            Array.Copy(this.aucIccRandom, 0, bb, 269, 8);
            return bb;
        }

        public void serialFromBuffer(byte[] bb)
        {
            // Mirrors the write above; bb needs at least 277 bytes or the copies throw.
            this.iModulusLen = (bb[0] << 24) + (bb[1] << 16) + (bb[2] << 8) + bb[3];
            Array.Copy(bb, 4, this.aucModulus, 0, 256);
            this.iExponentLen = (bb[260] << 24) + (bb[261] << 16) + (bb[262] << 8) + bb[263];
            Array.Copy(bb, 264, this.aucExponent, 0, 4);
            this.ucIccRandomLen = bb[268];
            Array.Copy(bb, 269, this.aucIccRandom, 0, 8);
        }
    }
}
