using System;

namespace com.jalrera.mposapi
{
	/// <summary>
	/// Wraps a PIN pad error code, mapped by subtracting it from PED_ERR_START. -65535 is passed
	/// through unchanged.
	/// </summary>
	public class PedException : Exception
	{
		public const int PED_ERR_START = -0x40000;
		public int exceptionCode;

		public PedException(int code) : base(searchMessage(code))
		{
			if (code == BaseSystemException.E_UNSUPPORTED)
			{
				exceptionCode = BaseSystemException.E_UNSUPPORTED;
				return;
			}
			exceptionCode = PED_ERR_START - code;
		}

		private static string searchMessage(int messageId)
		{
			string str = "";
			if (messageId != BaseSystemException.E_UNSUPPORTED)
			{
				messageId = PED_ERR_START - messageId;
			}
			switch (messageId)
			{
				case BaseSystemException.E_UNSUPPORTED:
					str = "Unsupported function";
					break;
			}
			str += string.Format("({0:d}, -0x{1:x})", messageId, -messageId);
			return str;
		}
	}
}
