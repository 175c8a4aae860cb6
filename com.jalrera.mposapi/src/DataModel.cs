namespace com.jalrera.mposapi
{
    /// <summary>
    /// Holds the encryption mode enum and the wrapper that pairs returned data with its mode.
    /// </summary>
    public class DataModel
    {
        public DataModel()
        {
        }

        /**
         *   encryption mode
         */
        public enum EncryptionMode
        {
            /**
            *   plain data
            */
            CLEAR = 0,
            /**
            *   ksn has been encrypted in card data. e.g. credit card track2
            */
            SENSITIVE_CIPHER_DUKPTDES = 1
        }

        /**
         *   Sensitive Cipher error code return from DUKPT algorithm
         */
        public const int MPOS_RET_SENSITIVE_CIPHER_DUKPTDES = -1114112;

        /**
         *   data with the encryption mode
         */
        public class DataWithEncryptionMode
        {
            /// <summary>
            /// Tells the caller whether data is plain or DUKPT-encrypted, so it knows whether to
            /// decrypt before use.
            /// </summary>
            public EncryptionMode encMode;
            public byte[] data;
            public DataWithEncryptionMode(EncryptionMode encMode, byte[] data)
            {
                this.encMode = encMode;
                this.data = data;
            }
        }
    }
}
