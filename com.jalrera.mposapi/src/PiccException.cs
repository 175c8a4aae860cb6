using System;

namespace com.jalrera.mposapi
{
	/// <summary>
	/// Wraps a contactless reader error code, mapped by subtracting it from PICC_ERR_START.
	/// -65535 is passed through unchanged.
	/// </summary>
	public class PiccException : Exception
	{
		public const int PICC_ERR_START = -0x50000;
		/// <summary>
		/// Device code 3, which piccDetect reports as no card.
		/// </summary>
		public const int PICC_ERR_NO_CARD = PICC_ERR_START - 3;
		/// <summary>
		/// Device code 6, which piccRemove reports as a card still in the field.
		/// </summary>
		public const int PICC_ERR_NOT_REMOVED = PICC_ERR_START - 6;
		public int exceptionCode;

		public PiccException(int code) : base(searchMessage(code))
		{
			if (code == BaseSystemException.E_UNSUPPORTED)
			{
				exceptionCode = BaseSystemException.E_UNSUPPORTED;
				return;
			}
			exceptionCode = PICC_ERR_START - code;
		}

		private static string searchMessage(int messageId)
		{
			string str = "";
			if (messageId != BaseSystemException.E_UNSUPPORTED)
			{
				messageId = PICC_ERR_START - messageId;
			}
			switch (messageId)
			{
				case PICC_ERR_NO_CARD:
					str = "no card";
					break;
				case PICC_ERR_NOT_REMOVED:
					str = "card not removed";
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
