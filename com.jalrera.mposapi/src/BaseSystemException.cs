using System;

namespace com.jalrera.mposapi
{
	/// <summary>
	/// Wraps a base system error code, mapped by subtracting it from BASE_ERR_START. -65535 is
	/// passed through unchanged.
	/// </summary>
	public class BaseSystemException : Exception
	{
		public const int SDK_OK = 0;
		public const int E_UNSUPPORTED = -65535;

		public const int BASE_ERR_START = -0x10000;
		public int exceptionCode;

		public BaseSystemException(int code) : base(searchMessage(code))
		{
			if (code == E_UNSUPPORTED)
			{
				exceptionCode = E_UNSUPPORTED;
				return;
			}
			exceptionCode = BASE_ERR_START - code;
		}

		private static string searchMessage(int messageId)
		{
			string str = "";
			if (messageId != E_UNSUPPORTED)
			{
				messageId = BASE_ERR_START - messageId;
			}
			switch (messageId)
			{
				case E_UNSUPPORTED:
					str = "Unsupported function";
					break;
			}
			str += string.Format("({0:d}, -0x{1:x})", messageId, -messageId);
			return str;
		}
	}
}
