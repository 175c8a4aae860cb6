/*
 * Sends LCD commands to the device through the shared Proto instance and turns a nonzero reply
 * code into a UIException. Each method packs its arguments into a request byte array, calls
 * sendRecv with a new RespCode and a reply buffer, then checks rc.code. Exceptions from sendRecv
 * are rethrown unchanged. Strings cross the link as one length byte followed by bytes in the
 * encoding field's character set.
 */
using com.jalrera.mposapi.comm;
using System;
namespace com.jalrera.mposapi
{
	public class UIManager
	{
		public const byte UI_IMAGE_TYPE_BMP = 0;
		public const byte UI_IMAGE_TYPE_JPG = 1;
		public const byte UI_IMAGE_TYPE_PNG = 2;
		public const byte UI_PROCESS_IMAGE_CMD_LOAD = 0;
		public const byte UI_PROCESS_IMAGE_CMD_DISPLAY = 1;
		public const byte UI_PROCESS_IMAGE_CMD_CLEAN = 3;
		public const byte UI_LANG_ZH = 0;
		public const byte UI_LANG_EN = 1;
		public const int UI_KEY_F1 = 1;
		public const int UI_KEY_F2 = 2;
		public const int UI_KEY_CLEAR = 8;
		public const int UI_KEY0 = 48;
		public const int UI_KEY1 = 49;
		public const int UI_KEY2 = 50;
		public const int UI_KEY3 = 51;
		public const int UI_KEY4 = 52;
		public const int UI_KEY5 = 53;
		public const int UI_KEY6 = 54;
		public const int UI_KEY7 = 55;
		public const int UI_KEY8 = 56;
		public const int UI_KEY9 = 57;
		public const int UI_KEY_CANCEL = 27;
		public const int UI_KEY_ENTER = 13;
		private Proto proto;
		/// <summary>
		/// Encoding used for every string sent or read back; changing it affects all later calls on
		/// this instance.
		/// </summary>
		public string encoding = "gb2312";
		public UIManager ()
		{
			this.proto = Proto.getInstance ();
		}
		public void scrCls ()
		{
			RespCode rc = new RespCode ();
			try {
				this.proto.sendRecv (Cmd.CmdType.LCD_CLS, new byte[0], rc, new byte[0]);
			} catch {
				throw;
			}
			if (rc.code != 0) {
				throw new UIException (rc.code);
			}
		}
		public void scrShowText (string txt)
		{
			RespCode rc = new RespCode ();
			byte[] temp = System.Text.Encoding.GetEncoding (this.encoding).GetBytes (txt);
			byte[] s = new byte[1 + temp.Length];
			// The request is one length byte followed by the encoded text; the cast keeps only the
			// low byte of the length, so the text must stay under 256 bytes.
			s [0] = (byte)temp.Length;
			Array.Copy (temp, 0, s, 1, temp.Length);
			try {
				this.proto.sendRecv (Cmd.CmdType.LCD_SHOW_TEXT, s, rc, new byte[0]);
			} catch {
				throw;
			}
			if (rc.code != 0) {
				throw new UIException (rc.code);
			}
		}
		public string scrGetTxtById (byte id, byte lang)
		{
			RespCode rc = new RespCode ();
			byte[] sBuf = new byte[2];
			sBuf [0] = id;
			sBuf [1] = lang;
			byte[] rBuf = new byte[1024];
			try {
				this.proto.sendRecv (Cmd.CmdType.LCD_GET_TEXT_BY_ID, sBuf, rc, rBuf);
			} catch {
				throw;
			}
			if (rc.code == 0) {
				// The reply holds the text length at byte 0 and the text from byte 1, decoded with
				// the current encoding.
				return System.Text.Encoding.GetEncoding (this.encoding).GetString (rBuf, 1, rBuf [0]);
			}
			throw new UIException (rc.code);
		}
		public void scrSetTxtById (byte id, byte lang, string txt)
		{
			RespCode rc = new RespCode ();
			byte[] temp = System.Text.Encoding.GetEncoding (this.encoding).GetBytes (txt);
			// Layout: id, lang, text length, then the text bytes.
			byte[] sBuf = new byte[3 + temp.Length];
			sBuf [0] = id;
			sBuf [1] = lang;
			sBuf [2] = (byte)temp.Length;
			Array.Copy (temp, 0, sBuf, 3, temp.Length);
			try {
				this.proto.sendRecv (Cmd.CmdType.LCD_SET_TEXT_BY_ID, sBuf, rc, new byte[0]);
			} catch {
				throw;
			}
			if (rc.code != 0) {
				throw new UIException (rc.code);
			}
		}
		public void scrShowTxtById (byte id, byte lang)
		{
			RespCode rc = new RespCode ();
			byte[] sBuf = new byte[2];
			sBuf [0] = id;
			sBuf [1] = lang;
			try {
				this.proto.sendRecv (Cmd.CmdType.LCD_SHOW_TEXT_BY_ID, sBuf, rc, new byte[0]);
			} catch {
				throw;
			}
			if (rc.code != 0) {
				throw new UIException (rc.code);
			}
		}
		public void scrProcessImage (string name, byte type, byte cmd, int x, int y)
		{
			RespCode rc = new RespCode ();
			byte[] temp = System.Text.Encoding.GetEncoding (this.encoding).GetBytes (name);
			// Layout: type, cmd, x (2 bytes), y (2 bytes), name length, then the name bytes.
			byte[] sBuf = new byte[7 + temp.Length];
			sBuf [0] = type;
			sBuf [1] = cmd;
			// Each coordinate is sent as a high byte then a low byte; x = 300 becomes 1 and 44.
			sBuf [2] = (byte)(x / 256);
			sBuf [3] = (byte)(x % 256);
			sBuf [4] = (byte)(y / 256);
			sBuf [5] = (byte)(y % 256);
			sBuf [6] = (byte)temp.Length;
			Array.Copy (temp, 0, sBuf, 7, temp.Length);
			try {
				this.proto.sendRecv (Cmd.CmdType.LCD_PROCESS_IMAGE, sBuf, rc, new byte[0]);
			} catch {
				throw;
			}
			if (rc.code != 0) {
				throw new UIException (rc.code);
			}
		}
		public void scrBacklight (int mode)
		{
			RespCode rc = new RespCode ();
			byte[] sBuf = new byte[1];
			// Only the low byte of mode is sent.
			sBuf [0] = (byte)mode;
			try {
				this.proto.sendRecv (Cmd.CmdType.LCD_BACKLIGHT, sBuf, rc, new byte[0]);
			} catch {
				throw;
			}
			if (rc.code != 0) {
				throw new UIException (rc.code);
			}
		}
	}
}
