/*
 * Wraps a device UI status code in an exception whose code and message both come from mapping the
 * raw code to UI_ERR_START minus that code, with E_UNSUPPORTED kept unchanged.
 */
namespace com.jalrera.mposapi
{
	public class UIException : System.Exception
	{
		public const int UI_ERR_START = -393216;
		public const int UI_ERR_PARAM = -393217;
		public int exceptionCode;
		public UIException (int code) : base ( UIException.searchMessage(code))
		{
			if (code == BaseSystemException.E_UNSUPPORTED) {
				this.exceptionCode = BaseSystemException.E_UNSUPPORTED;
			} else {
				this.exceptionCode = UI_ERR_START - code;
			}
		}
		private static string searchMessage (int messageId)
		{
			string msg = "";
			if (messageId != BaseSystemException.E_UNSUPPORTED) {
				messageId = UI_ERR_START - messageId;
			}
			// For example, raw code 1 maps to UI_ERR_PARAM and gives "param error(-393217,
			// -0x60001)"; codes with no match get only the bracketed numbers.
			if (messageId == UI_ERR_PARAM) {
				msg = "param error";
			} else if (messageId == BaseSystemException.E_UNSUPPORTED) {
				msg = "Unsupported function";
			}
			msg += string.Format ("({0:d}, -0x{1:x})", messageId, -messageId);
			return msg;
		}
	}
}
