using System;

namespace com.jalrera.mposapi
{
	/// <summary>
	/// Wraps a keypad error code, mapped by subtracting it from KBD_ERR_START. -65535 is passed
	/// through unchanged.
	/// </summary>
	public class KeyboardException : Exception
	{
		public const int KBD_ERR_START = -0x70000;
		/// <summary>
		/// Code -1, thrown by kbGetString when the input ends with an unknown status.
		/// </summary>
		public const int KBD_ERR_INPUT = KBD_ERR_START + 1;
		public int exceptionCode;

		public KeyboardException(int code) : base(searchMessage(code))
		{
			if (code == BaseSystemException.E_UNSUPPORTED)
			{
				exceptionCode = BaseSystemException.E_UNSUPPORTED;
				return;
			}
			exceptionCode = KBD_ERR_START - code;
		}

		private static string searchMessage(int messageId)
		{
			string str = "";
			if (messageId != BaseSystemException.E_UNSUPPORTED)
			{
				messageId = KBD_ERR_START - messageId;
			}
			switch (messageId)
			{
				case KBD_ERR_INPUT:
					str = "input error";
					break;
				case BaseSystemException.E_UNSUPPORTED:
					str = "Unsupported function";
					break;
			}
			str += string.Format("({0:d}, -0x{1:x})", messageId, -messageId);
			return str;
		}
	}
}
