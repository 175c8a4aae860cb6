/*
 * Builds printer exceptions from a numeric status. The constructor and searchMessage each subtract
 * a code other than E_UNSUPPORTED from PRN_ERR_START, which gives exceptionCode and a message
 * pairing a short description with the value in decimal and hex. A value with no matching case
 * gets only the numeric part.
 */
using System;

namespace com.jalrera.mposapi{
    
	public  class PrinterException : Exception
	{

		public const int PRN_ERR_START = -589824;

		public const int PRN_ERR_BUSY = -589825;

		public const int PRN_ERR_NO_PAPER = -589826;

		public const int PRN_ERR_DATA_FORMAT = -589827;

		public const int PRN_ERR_FAULT = -589828;

		public const int PRN_ERR_OVERHEATED = -589832;

		public const int PRN_ERR_UNFINISHED = -590064;

		public const int PRN_ERR_NO_SUCH_FONT = -590076;

		public const int PRN_ERR_DATA_TOO_LONG = -590078;

		public int exceptionCode;

		public PrinterException(int code) : base(searchMessage(code))
		{
		    if (code == BaseSystemException.E_UNSUPPORTED)
            {
                exceptionCode = BaseSystemException.E_UNSUPPORTED;
			    return;
		    }

		    // Only small positive offsets land on the named constants: code 2 gives -589826, which
		    // is PRN_ERR_NO_PAPER.
		    exceptionCode = PRN_ERR_START - code;
		}

		private static string searchMessage(int messageId)
		{
			string message = "";
		    if (messageId != BaseSystemException.E_UNSUPPORTED)
            {
                messageId = PRN_ERR_START - messageId;
            }

		    switch (messageId)
		    {
		        case PRN_ERR_BUSY:
		            message = "busy";
		            break;
		        case PRN_ERR_NO_PAPER:
		            message = "out of paper";
		            break;
		        case PRN_ERR_DATA_FORMAT:
		            message = "data format error";
		            break;
		        case PRN_ERR_FAULT:
		            message = "printer fault";
		            break;
		        case PRN_ERR_OVERHEATED:
		            message = "overheated";
		            break;
		        case PRN_ERR_UNFINISHED:
		            message = "print unfinished";
		            break;
		        case PRN_ERR_NO_SUCH_FONT:
		            message = "no such font";
		            break;
		        case PRN_ERR_DATA_TOO_LONG:
		            message = "data package too long";
		            break;
		        case BaseSystemException.E_UNSUPPORTED:
		            message = "Unsupported function";
                    break;
		    }

		    // For -589826 this appends "(-589826, -0x90002)" to "out of paper". Formatting
		    // -messageId makes the hex a positive magnitude after the literal minus.
		    message = message + string.Format("({0:d}, -0x{1:x})", messageId, -messageId);
		    return message;
		}
	}
}
