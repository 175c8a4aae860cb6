using System;
using System.Text;
using com.jalrera.mposapi.comm;

namespace com.jalrera.mposapi
{
	/// <summary>
	/// Magcard Process Class.
	/// Through open the magcard reader, the PC and the device can establish effective connection.
	/// In this way, the MPOS SDK could get information and data of magcard which is swiped on the device through foreground app,
	/// then handle them in background app. After that, background app will transfer handling results to the front foreground.
	/// </summary>

	public class MagManager
	{
		private Proto proto;

		/// <summary>
		/// Create MagManager object
		/// </summary>
		public MagManager()
		{
			proto = Proto.getInstance();
		}

		/// <summary>
		/// Reset Magcard Reader Module
		/// </summary>
		public void magReset()
		{
			RespCode respCode = new RespCode();
			try
			{
				proto.sendRecv(Cmd.CmdType.MSR_RESET, new byte[0], respCode, new byte[0]);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code != RespCode.OK)
				throw new MagException(respCode.code);
		}

		/// <summary>
		/// Open Magcard Reader.
		/// The usb port will enter hotplug mode, and will exit this mode after the close of magcard.
		/// </summary>
		public void magOpen()
		{
			RespCode respCode = new RespCode();
			try
			{
				proto.sendRecv(Cmd.CmdType.MSR_OPEN, new byte[0], respCode, new byte[0]);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code != RespCode.OK)
				throw new MagException(respCode.code);
		}

		/// <summary>
		/// Close Magcard Reader.
		/// The usb port will exit USB Hotplug mode after the function is called.
		/// </summary>
		public void magClose()
		{
			RespCode respCode = new RespCode();
			try
			{
				proto.sendRecv(Cmd.CmdType.MSR_CLOSE, new byte[0], respCode, new byte[0]);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code != RespCode.OK)
				throw new MagException(respCode.code);
		}

		/// <summary>
		/// Magcard Swiping Detecting.
		/// Detect whether a magcard is swiping by calling this function.
		/// </summary>
		public Boolean magSwiped()
		{
			RespCode respCode = new RespCode();
			byte[] outbuf = new byte[1];
			try
			{
				// A returned byte of 0 means a card was swiped; any other value means none.
				proto.sendRecv(Cmd.CmdType.MSR_IS_SWIPED, new byte[0], respCode, outbuf);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code == RespCode.OK)
			{
				if (outbuf[0] == 0)
					return true;
				else
					return false;
			}
			throw new MagException(respCode.code);
		}

		/// <summary>
		/// 读磁条卡
		/// </summary>
		public string[] magRead()
		{
			string[] result = new string[3];
			RespCode respCode = new RespCode();
			// Holds three tracks, each as a 1-byte length followed by its ASCII data, packed back
			// to back.
			byte[] outbuf = new byte[229];
			try
			{
				proto.sendRecv(Cmd.CmdType.MSR_READ, new byte[0], respCode, outbuf);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code == RespCode.OK)
			{
				var trk1_len = (int)outbuf[0];
				// Each track's length byte sits just after the previous track's data, so the
				// offsets add up in this order.
				var trk2_len = (int)outbuf[1 + trk1_len];
				var trk3_len = (int)outbuf[1 + trk1_len + 1 + trk2_len];
				result[0] = Encoding.ASCII.GetString(outbuf, 1, trk1_len);
				result[1] = Encoding.ASCII.GetString(outbuf, 1 + trk1_len + 1, trk2_len);
				result[2] = Encoding.ASCII.GetString(outbuf, 1 + trk1_len + 1 + trk2_len + 1, trk3_len);
				return result;
			}
			throw new MagException(respCode.code);
		}
	}
}
