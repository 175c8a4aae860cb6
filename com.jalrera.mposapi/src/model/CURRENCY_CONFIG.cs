/*
 * Holds a currency record as fixed-size byte fields and converts it to and from a 10-byte buffer.
 * The name is at offsets 0–3, the currency code at 4–5 and the country code at 6–7. The decimal
 * byte is at 8 and the ignore-digit byte at 9. Both methods rely on the arrays the constructor
 * allocates.
 */
using System;

namespace com.jalrera.mposapi.model
{
    public class CURRENCY_CONFIG
    {
        public byte[] szName;                                      //[4]
        public byte[] sCurrencyCode;                               //[2]
        public byte[] sCountryCode;                                //[2]
        public byte ucDecimal;
        public byte ucIgnoreDigit;
        public CURRENCY_CONFIG()
        {
            this.szName = new byte[4];
            this.sCurrencyCode = new byte[2];
            this.sCountryCode = new byte[2];
        }

        public byte[] serialToBuffer()
        {
            byte[] b = new byte[10];
            Array.Copy(this.szName, 0, b, 0, 4);                    //[4]
            Array.Copy(this.sCurrencyCode, 0, b, 4, 2);             //[2]
            Array.Copy(this.sCountryCode, 0, b, 6, 2);              //[2]
            b[8] = this.ucDecimal;
            b[9] = this.ucIgnoreDigit;
            return b;
        }

        /// <summary>
        /// Copies into the existing arrays rather than replacing them, so earlier references see
        /// the new values; a buffer shorter than 10 bytes throws.
        /// </summary>
        public void serialFromBuffer(byte[] bb)
        {
            Array.Copy(bb, 0, this.szName, 0, 4);                    //[4]
            Array.Copy(bb, 4, this.sCurrencyCode, 0, 2);             //[2]
            Array.Copy(bb, 6, this.sCountryCode, 0, 2);              //[2]
            this.ucDecimal = bb[8];
            this.ucIgnoreDigit = bb[9];
        }
    }
}
