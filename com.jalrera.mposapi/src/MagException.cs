/*
 * Turns a numeric status into an exception. Unless the code equals E_UNSUPPORTED, it is subtracted
 * from MAG_ERR_START to form both exceptionCode and the message.
 */
using System;

namespace com.jalrera.mposapi{
    
	public class MagException : Exception
	{

		public const int MAG_ERR_START = -131072;
		public int exceptionCode;

		public MagException(int code) : base(searchMessage(code))
		{
		    if (code == BaseSystemException.E_UNSUPPORTED)
            {
                exceptionCode = BaseSystemException.E_UNSUPPORTED;
                return;
            }
		    // For code 1 the result is -131073, and the message is just "(-131073, -0x20001)",
		    // because only E_UNSUPPORTED has text.
		    exceptionCode = MAG_ERR_START - code;
		}

		private static string searchMessage(int messageId)
		{
		    string str = "";
		    if (messageId != BaseSystemException.E_UNSUPPORTED)
		    {
		        messageId = MAG_ERR_START - messageId;
		    }
		    switch (messageId)
		    {
		        case BaseSystemException.E_UNSUPPORTED:
		            str = "Unsupported function";
                    break;
		    }
		    str += $"({messageId:d}, -0x{-messageId:x})";
            return str;
		}
	}
}
