/*
 * Turns a numeric status returned by the card reader into an exception that carries a translated
 * error code and a readable message. The constructor and searchMessage apply the same translation.
 * Any code other than BaseSystemException.E_UNSUPPORTED is subtracted from ICC_ERR_START, and the
 * result picks a message from a fixed table. IccManager throws it whenever a card command reports
 * a status other than SDK_OK.
 */
using System;

namespace com.jalrera.mposapi
{
    public class IccException : Exception
    {
        /// <summary>
        /// Holds the translated code, not the raw device status. A raw 3 is stored as ICC_ERR_START
        /// - 3, which is ICC_ERR_PARITY. Only E_UNSUPPORTED is kept as given.
        /// </summary>
        public int exceptionCode;

        // Status Code ¶¨Òå 
        public const int ICC_ERR_START = -0x30000;
        /// <summary>
        /// Each ICC_ERR_* value is ICC_ERR_START minus a small offset, so TIMEOUT is -0x30001 and
        /// NOT_CALL, with offset 0xFF, is -0x300FF.
        /// </summary>
        public const int ICC_ERR_TIMEOUT = ICC_ERR_START - 0x01;	// ´ÓICCÉÏ¶ÁÈ¡ÃüÁî³¬Ê±(²»°üÀ¨×ßµÄÊ±ºò²»¶¯¿¨µÄ³¬ÊÍ) 
        public const int ICC_ERR_PULLOUT_CARD = ICC_ERR_START - 0x02;	// ×ßµÄÊ±ºò¶¯¿¨ 
        public const int ICC_ERR_PARITY = ICC_ERR_START - 0x03;	// ´ÓICC¶ÁÈ¡Êý¾ÝÐ£Ñé´íÎó 
        public const int ICC_ERR_CHANNEL = ICC_ERR_START - 0x04;	// Ñ¡ÔñICCÍ¨µÀ´íÎó 
        public const int ICC_ERR_DATA_LEN_OUT = ICC_ERR_START - 0x05;	// ICC·¢Ë͵İüÌ«Ð¡·¢Ë͸ø°Î¿¨Æ÷µÄÊý¾Ý°üÓÐÎÊÌâ 
        public const int ICC_ERR_PROTOCOL = ICC_ERR_START - 0x06;	// ICC²»ÄÜÖ§³ÖÎÒÃÇÊ¹ÓÃ(Ä¿Ç°Ö»ÄÜÖ§³Ö9600bpsÏÂT=0,T=1Ð­Òé) 
        public const int ICC_ERR_NO_RESET_CARD = ICC_ERR_START - 0x07;	// Ã»ÓÐ¸´Î»×î´ÌÒ»ÕÅ±»Ñ¡ÔñµÄ¿¨ 
        public const int ICC_ERR_NOT_CALL = ICC_ERR_START - 0xFF;	// ²»ÄÜ¸´Î»ÓÃ¼à¸ÐÆ÷(Èç¹ûÊÇÅÉÉ¨½×¶ÎµÄ»°ÓÐ¿¨Ò²ÊÇ²»±È½Ï¸ÐÓ¦µÄ)

        /**
         * ¹¹Ôìº¯Êý
         * @param code 600002 ICC_ERR_START²»Ö§³ÖµÄ¹¦ÄÜ
         */
        public IccException(int code) : base(searchMessage(code))
        {
            if (code == BaseSystemException.E_UNSUPPORTED)
                this.exceptionCode = BaseSystemException.E_UNSUPPORTED;
            else
                this.exceptionCode = ICC_ERR_START - code;
        }

        /**
         * ²éÕÒ´íÎóÐÅÏ¢
         * @param code
         * @return
         */
        private static String searchMessage(int code)
        {
            String message = "";
            // Repeats the constructor's translation because base(...) runs before the constructor
            // body, so the message cannot be built from exceptionCode. For example, raw 1 becomes
            // -0x30001 and matches ICC_ERR_TIMEOUT.
            if (code != BaseSystemException.E_UNSUPPORTED)
                code = ICC_ERR_START - code;
            switch (code)
            {
                case ICC_ERR_TIMEOUT: /* - 1*/
                    message = "timeout";
                    break;
                case ICC_ERR_PULLOUT_CARD: /* - 2 */
                    message = "card pull out";
                    break;
                case ICC_ERR_PARITY: /* - 3 */
                    message = "parity error";
                    break;
                case ICC_ERR_CHANNEL: /* - 4 */
                    message = "choose channel error";
                    break;
                case ICC_ERR_DATA_LEN_OUT: /* - 5 */
                    message = "data len out";
                    break;
                case ICC_ERR_PROTOCOL: /* - 6 */
                    message = "card protocol err";
                    break;
                case ICC_ERR_NO_RESET_CARD: /* - 7 */
                    message = "no reset card";
                    break;
                case ICC_ERR_NOT_CALL: /* - 255 */
                    message = "NOT call/NO battery/NO card plug in";
                    break;
                case BaseSystemException.E_UNSUPPORTED:
                    message = "Unsupported function";
                    break;
                // A raw code with no case here leaves the text empty, so the message is only the
                // bracketed numbers; raw 9 gives "(-196617, -0x30009)".
                default:
                    break;
            }
            // The second value is the code's magnitude, shown in hex after "-0x".
            message += string.Format("({0:d}, -0x{1:x})", code, -code);
            return message;
        }
    }
}
