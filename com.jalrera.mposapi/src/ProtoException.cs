/*
 * Reports protocol-level failures with a negative numeric code. The message is built from a table
 * of four known codes, followed by a suffix that shows the code in decimal and in hex.
 */
using System;

namespace com.jalrera.mposapi
{
    public class ProtoException : Exception
    {
        public const int PROTO_ERR_NAKED = -2;

        public const int PROTO_ERR_NO_ENOUGH_DATA = -3;

        public const int PROTO_ERR_DATA_FORMAT = -4;

        public const int PROTO_ERR_CHKSUM = -5;

        /// <summary>
        /// The code passed to the constructor, kept so callers can branch on it instead of parsing
        /// the message.
        /// </summary>
        public int exceptionCode;

        public ProtoException(int code)
            : base(searchMessage(code))
        {
            this.exceptionCode = code;
        }

        /// <summary>
        /// Static because it runs inside the base(...) call, before the instance exists.
        /// </summary>
        private static string searchMessage(int messageId)
        {
            string message = "";
            switch (messageId)
            {
                case PROTO_ERR_NAKED:
                    message = "naked by peer";
                    break;

                case PROTO_ERR_NO_ENOUGH_DATA:
                    message = "no enough data";
                    break;

                case PROTO_ERR_DATA_FORMAT:
                    message = "data format error";
                    break;

                case PROTO_ERR_CHKSUM:
                    message = "checksum error";
                    break;

            }
            // Codes outside the table still get a message, consisting only of this suffix, for
            // example -4 gives "data format error(-4, -0x4)".
            message += String.Format("({0:d}, -0x{1:x})", messageId, -messageId);
            return message;
        }
    }
}
