using System;
using System.Text;
using com.jalrera.mposapi.comm;

namespace com.jalrera.mposapi
{
	/// <summary>
	/// Base System functionalities of device
	/// </summary>
	public class BaseSystemManager
	{
		/// <summary>
		/// Payloads larger than this are split into blocks for exchangeData.
		/// </summary>
		private const int DATA_BLOCK_SEND_MAX = 1024;
		private const int DATA_BLOCK_RECV_MAX = 4096;

		private Proto proto;

		/// <summary>
		/// Create BaseSystemManager object
		/// </summary>
		public BaseSystemManager()
		{
			this.proto = Proto.getInstance();
		}

		/// <summary>
		/// ping
		/// </summary>
		/// <returns>ping result:
		/// true: if device's responding
		/// false: no response
		/// </returns>
		public Boolean ping()
		{

			RespCode respCode = new RespCode();

			try
			{
				proto.sendRecv(Cmd.CmdType.BASE_PING, new byte[0], respCode, new byte[0]);
			}
			catch (Exception)
			{
				// Any failure to communicate counts as no response; the device's response code is
				// not checked.
				return false;
			}
			return true;
		}

		/// <summary>
		/// device beeping
		/// </summary>
		public void beep()
		{
			RespCode respCode = new RespCode();

			try
			{
				proto.sendRecv(Cmd.CmdType.BASE_BEEP, new byte[0], respCode, new byte[0]);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code != RespCode.OK)
				throw new BaseSystemException(respCode.code);
		}

		/// <summary>
		/// Packs two hex digits into each byte, for example "2015" becomes 0x20 0x15; an odd-length
		/// string reads past its end and throws.
		/// </summary>
		private byte[] str2bcd(String str)
		{
			int len = str.Length;
			len = (len + 1) / 2;
			byte[] bcd = new byte[len];
			int c;
			for (int i = 0; i < len; i++)
			{
				c = str[2 * i];
				if (c >= '0' && c <= '9')
					c -= '0';
				else if (c >= 'a' && c <= 'f')
					c = c + 10 - 'a';
				else if (c >= 'A' && c <= 'F')
					c = c + 10 - 'A';
				bcd[i] = (byte)(c * 16);
				c = str[2 * i + 1];
				if (c >= '0' && c <= '9')
					c -= '0';
				else if (c >= 'a' && c <= 'f')
					c = c + 10 - 'a';
				else if (c >= 'A' && c <= 'F')
					c = c + 10 - 'A';
				bcd[i] += (byte)c;
			}
			return bcd;
		}

		/// <summary>
		/// Each byte becomes two uppercase hex digits, so 7 bytes give the 14-character
		/// yyyyMMddHHmmss string.
		/// </summary>
		private String bcd2str(byte[] bcd, int offset, int length)
		{
			int i, c;
			byte[] ascii = new byte[2 * length];

			for (i = 0; i < length; i++)
			{
				c = bcd[offset + i] >> 4;
				if (c > 9)
					c = c - 10 + 'A';
				else
					c += '0';
				ascii[2 * i] = (byte)c;
				c = bcd[offset + i] & 0x0f;
				if (c > 9)
					c = c - 10 + 'A';
				else
					c += '0';
				ascii[2 * i + 1] = (byte)c;
			}
			return System.Text.Encoding.ASCII.GetString(ascii);
		}

		/// <summary>
		/// Set terminal time
		/// </summary>
		/// <param name="time">
		/// time to set
		/// yyyyMMddHHmmss
		/// </param>
		public void setTime(String time)
		{
			// A 14-digit time string packs into 7 BCD bytes.
			byte[] bb = str2bcd(time);
			RespCode respCode = new RespCode();

			try
			{
				proto.sendRecv(Cmd.CmdType.BASE_SET_DATETIME, bb, respCode, new byte[0]);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code != RespCode.OK)
				throw new BaseSystemException(respCode.code);
		}

		/// <summary>
		/// Get terminal time
		/// </summary>
		/// <returns>
		/// terminal time in the pattern as follow:
		/// yyyyMMddHHmmss
		/// </returns>
		public String getTime()
		{
			byte[] outbuf = new byte[7];
			RespCode respCode = new RespCode();

			try
			{
				proto.sendRecv(Cmd.CmdType.BASE_GET_DATETIME, new byte[0], respCode, outbuf);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code == RespCode.OK)
			{
				return bcd2str(outbuf, 0, 7);
			}
			throw new BaseSystemException(respCode.code);
		}

		/// <summary>
		/// Get terminal SN
		/// </summary>
		/// <returns>Terminal SN, no more than 32 characters</returns>
		public String readSN()
		{
			byte[] outbuf = new byte[33];
			String str = "";
			RespCode respCode = new RespCode();

			try
			{
				proto.sendRecv(Cmd.CmdType.BASE_READ_SN, new byte[0], respCode, outbuf);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code == RespCode.OK)
			{
				// The first byte gives the serial number length and the ASCII text follows it.
				str = System.Text.Encoding.ASCII.GetString(outbuf, 1, outbuf[0]);
				return str;
			}
			throw new BaseSystemException(respCode.code);
		}

		/// <summary>
		/// Get terminal extend SN.
		/// Return null on some device which does not support read SP Mid.
		/// </summary>
		/// <returns>extend SN</returns>
		public String exReadSN()
		{
			byte[] outbuf = new byte[33];
			String str = "";
			RespCode respCode = new RespCode();

			try
			{
				proto.sendRecv(Cmd.CmdType.BASE_READ_EXSN, new byte[0], respCode, outbuf);
				if (respCode.code == RespCode.OK)
				{
					str = System.Text.Encoding.ASCII.GetString(outbuf, 1, outbuf[0]);
				}
				else
				{
					throw new BaseSystemException(respCode.code);
				}
			}
			catch (Exception)
			{
				throw;
			}
			return str;
		}

		/// <summary>
		/// Reboot terminal
		/// </summary>
		/// <exception cref="BaseSystemException"/>
		public void reboot()
		{
			RespCode respCode = new RespCode();

			try
			{
				proto.sendRecv(Cmd.CmdType.BASE_REBOOT, new byte[0], respCode, new byte[0]);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code == RespCode.OK)
				return;
			throw new BaseSystemException(respCode.code);
		}

		/// <summary>
		/// Get 8 bytes.
		/// </summary>
		/// <returns>Random number created by hardware</returns>
		public byte[] pciGetRandom()
		{
			byte[] outbuf = new byte[8];
			RespCode respCode = new RespCode();

			try
			{
				// Succeeds only when exactly 8 bytes come back; a shorter reply throws even if the
				// code is OK.
				int len = proto.sendRecv(Cmd.CmdType.BASE_GET_RANDOM, new byte[0], respCode, outbuf);
				if (len == 8 && respCode.code == RespCode.OK)
				{
					return outbuf;
				}
				throw new BaseSystemException(respCode.code);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// get version info
		/// </summary>
		/// <returns>Version info
		/// version info, length=8 bytes,
		/// byte 0: integer part of the firmware version,
		/// byte 1: fractional part of the firmware version,
		/// byte 2: integer part of factory's boot loader version,
		/// byte 3: fractional part of factory's boot loader version,
		/// byte 4: integer part of CTLS unit's version,
		/// byte 5: fractional part of CTLS unit's version,
		/// byte 6-7: CTLS unit's hardware version.
		/// </returns>
		public byte[] readVerInfo()
		{
			byte[] outbuf = new byte[8];
			RespCode respCode = new RespCode();

			try
			{
				proto.sendRecv(Cmd.CmdType.BASE_READ_VER_INFO, new byte[0], respCode, outbuf);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code == RespCode.OK)
			{
				return outbuf;
			}
			throw new BaseSystemException(respCode.code);
		}

		/// <summary>
		/// get terminal information
		/// </summary>
		/// <returns>Terminal Info
		/// length=30 bytes
		/// </returns>
		public byte[] getTermInfo()
		{
			byte[] outbuf = new byte[30];
			RespCode respCode = new RespCode();

			try
			{
				proto.sendRecv(Cmd.CmdType.BASE_READ_TERM_INFO, new byte[0], respCode, outbuf);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code == RespCode.OK)
			{
				return outbuf;
			}
			throw new BaseSystemException(respCode.code);
		}

		/// <summary>
		/// Beep for SDK
		/// </summary>
		/// <param name="mode">
		/// specify the way of beeping,
		/// 0:the start of beeping
		/// 1:the end of beeping
		/// </param>
		/// <param name="DlyTime">
		/// 0~65535(unit 1ms), default: 50(50ms).
		/// For Example: 
		/// 1)beepF(0x00,0xC8), 200ms after beep(0X01,0XFF), then beep will be over after 255ms.
		/// 2)The long beeping(>=5s) of last time can be stopped by beepF(0x01,0x00), only Half Duplex mode is available.
		/// </param>
		public void beepF(byte mode, int DlyTime)
		{
			byte[] send_package = new byte[3];
			send_package[0] = mode;
			send_package[1] = (byte)(DlyTime / 256);
			send_package[2] = (byte)(DlyTime % 256);
			RespCode respCode = new RespCode();

			try
			{
				proto.sendRecv(Cmd.CmdType.BASE_BEEF, send_package, respCode, new byte[0]);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code == RespCode.OK)
			{
				return;
			}
			throw new BaseSystemException(respCode.code);
		}

		/// <summary>
		/// Detect whether there is key-pressing or not.
		/// Check if the keyboard has any input.
		/// </summary>
		public Boolean kbhit()
		{
			RespCode respCode = new RespCode();
			byte[] outbuf = new byte[1];
			try
			{
				proto.sendRecv(Cmd.CmdType.KBD_HIT, new byte[0], respCode, outbuf);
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
			throw new KeyboardException(respCode.code);
		}

		/// <summary>
		/// Drop the key value in keyboard buffer
		/// </summary>
		public void kbflush()
		{
			RespCode respCode = new RespCode();

			try
			{
				proto.sendRecv(Cmd.CmdType.KBD_FLUSH, new byte[0], respCode, new byte[0]);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code != RespCode.OK)
				throw new KeyboardException(respCode.code);
		}

		/// <summary>
		/// Check Battery of terminal
		/// </summary>
		/// <returns>battery percentage
		/// range from 0 to 100
		/// </returns>
		public int batteryCheck()
		{
			RespCode respCode = new RespCode();
			byte[] outbuf = new byte[1];
			try
			{
				proto.sendRecv(Cmd.CmdType.BASE_BATTERY_CHECK, new byte[0], respCode, outbuf);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code == RespCode.OK)
			{
				return outbuf[0];
			}
			throw new BaseSystemException(respCode.code);
		}

		/// <summary>
		/// Exchange data with base-system
		/// </summary>
		/// <param name="type">
		/// data send type:
		/// type=0x00: block data
		/// type=0x10: last data
		/// type=0x20: single data
		/// </param>
		/// <param name="data">data to be sent</param>
		/// <returns>base-sytem's response</returns>
		public byte[] exchangeData(byte type, byte[] data)
		{

			int dataLen = data.Length;
			int offset = 0;
			byte[] response = null;

			while (dataLen > 0)
			{
				// Each block carries the total length, its offset and its own length as big-endian
				// 32-bit values in a 13-byte header.
				int blockLen = dataLen > DATA_BLOCK_SEND_MAX ? DATA_BLOCK_SEND_MAX : dataLen;
				byte[] inbuf = new byte[13 + blockLen];
				inbuf[0] = type;
				inbuf[1] = (byte)(data.Length >> 24);
				inbuf[2] = (byte)(data.Length >> 16);
				inbuf[3] = (byte)(data.Length >> 8);
				inbuf[4] = (byte)(data.Length & 0xff);
				inbuf[5] = (byte)(offset >> 24);
				inbuf[6] = (byte)(offset >> 16);
				inbuf[7] = (byte)(offset >> 8);
				inbuf[8] = (byte)(offset & 0xff);
				inbuf[9] = (byte)(blockLen >> 24);
				inbuf[10] = (byte)(blockLen >> 16);
				inbuf[11] = (byte)(blockLen >> 8);
				inbuf[12] = (byte)(blockLen & 0xff);
				Array.Copy(data, offset, inbuf, 13, blockLen);
				RespCode respCode = new RespCode();
				byte[] outbuf = new byte[DATA_BLOCK_RECV_MAX];
				int len = proto.sendRecv(Cmd.CmdType.CMD_EXCHANGE_DATA, inbuf, respCode, outbuf);
				if (respCode.code == RespCode.OK)
				{
					// Only the reply to the last block with data is kept; replies to earlier
					// blocks are overwritten, and an empty data array returns null.
					if (len > 0)
					{
						response = new byte[len];
						Array.Copy(outbuf, 0, response, 0, len);
					}
				}
				else
				{
					throw new BaseSystemException(respCode.code);
				}
				offset += blockLen;
				dataLen -= blockLen;
			}

			return response;
		}


		/// <summary>
		/// calc CMAC
		/// </summary>
		/// <param name="data">Data for Cmac calculation </param>
		/// <returns> 8 bytes CMAC value</returns>
		public byte[] calcCMAC(byte[] data)
		{
			// The length prefix is two bytes, so data of 65536 bytes or more wraps.
			byte[] inbuf = new byte[2 + data.Length];
			inbuf[0] = (byte)(data.Length / 256);
			inbuf[1] = (byte)(data.Length % 256);
			Array.Copy(data, 0, inbuf, 2, data.Length);
			RespCode respCode = new RespCode();
			byte[] outbuf = new byte[8];

			try
			{
				proto.sendRecv(Cmd.CmdType.CMD_CALC_CMAC, inbuf, respCode, outbuf);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code != RespCode.OK)
				throw new BaseSystemException(respCode.code);
			return outbuf;
		}

	}
}
