using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using com.jalrera.mposapi.comm;

namespace com.jalrera.mposapi
{
	/// <summary>
	/// 打印处理类
	/// </summary>
	public class PrinterManager
	{

		public const byte PRN_STATUS_OK = 0x00;
		public const byte PRN_STATUS_BUSY = 0x01;
		public const byte PRN_STATUS_NO_PAPER = 0x02;
		public const byte PRN_STATUS_DATA_FORMAT_ERR = 0x03;
		public const byte PRN_STATUS_FAULT = 0x04;
		public const byte PRN_STATUS_OVERHEATED = 0x08;
		public const byte PRN_STATUS_UNFINISHED = 0xF0;
		public const byte PRN_STATUS_NO_SUCH_FONT = 0xFC;
		public const byte PRN_STATUS_DATA_TOO_LONG = 0xFE;
		public const byte PRN_IMAGE_TYPE_MONO_BMP = 0x00;
		public const byte PRN_IMAGE_TYPE_24BIT_BMP = 0x01;
		public const byte PRN_IMAGE_TYPE_PNG = 0x02;
		public const byte PRN_IMAGE_TYPE_JPG = 0x03;
		/// <summary>
		/// Printer head width in dots; images wider than this are cut to it, which makes 48 bytes
		/// per row.
		/// </summary>
		public const int PRN_DOTS_PER_LINE = 384;

		private Proto proto;

		/// <summary>
		/// Character set for prnStr; it changes how many bytes a string takes and so the length
		/// prefix sent.
		/// </summary>
		public string encoding = "gb2312"; /* encoding used for prnString */
				
		public PrinterManager()
		{
			this.proto = Proto.getInstance();
		}

		/// <summary>
		/// Set verticle and horizontal space between chars. 
		/// In this function, the value of x space parameter ranges from 0 to 255, 
		/// the value of y space parameter ranges from 0 to 255. 
		/// The space between chars also varies between different font sizes.
		/// Limited by terminal instrutions, there are three font sizes, 8,12,24, which takes up 8x16,12x24 and 24x24 respectively.
		/// Example: when xSpace=2,ySpace=2, then space between chars is 10x18, 14x26 or 26*26 respectively.
		/// </summary>
		/// <param name="xSpace">x space</param>
		/// <param name="ySpace">y space</param>
		public void prnSetSpaces(byte xSpace, byte ySpace)
		{
			RespCode respCode = new RespCode();
			byte[] outbuf = new byte[2];
			outbuf[0] = xSpace;
			outbuf[1] = ySpace;

			try
			{
				proto.sendRecv(Cmd.CmdType.PRN_SET_SPACES, outbuf, respCode, new byte[0]);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code != RespCode.OK)
				throw new PrinterException(respCode.code);
		}

		/// <summary>
		/// Set start position of printed lines
		/// </summary>
		/// <param name="indent">start position from left to right, value of x coordinate</param>
		public void prnSetIndent(int indent)
		{
			RespCode respCode = new RespCode();
			byte[] outbuf = new byte[2];
			// Two-byte big-endian value; indents of 65536 or more wrap, for example 300 goes out
			// as 0x01 0x2C.
			outbuf[0] = (byte)(indent / 256);
			outbuf[1] = (byte)(indent % 256);

			try
			{
				proto.sendRecv(Cmd.CmdType.PRN_SET_INDENT, outbuf, respCode, new byte[0]);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code != RespCode.OK)
				throw new PrinterException(respCode.code);
		}

		/// <summary>
		/// Set printing grey degree
		/// </summary>
		/// <param name="grayLevel">grey degree, range 0-1000.</param>
		public void prnSetGray(int grayLevel)
		{
			RespCode respCode = new RespCode();
			byte[] outbuf = new byte[2];
			outbuf[0] = (byte)(grayLevel / 256);
			outbuf[1] = (byte)(grayLevel % 256);

			try
			{
				proto.sendRecv(Cmd.CmdType.PRN_SET_GRAY, outbuf, respCode, new byte[0]);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code != RespCode.OK)
				throw new PrinterException(respCode.code);
		}

		/// <summary>
		/// Get current printer status
		/// </summary>
		/// <returns>
		/// real time printer status, the value is PrinterManager's constant values:
		/// PRN_STATUS_OK - Printer Status OK.
		/// PRN_STATUS_BUSY - Printer is busy, Waiting.
		/// PRN_STATUS_NO_PAPER - Printer is out of paper.
		/// PRN_STATUS_DATA_FORMAT_ERR - the data to be printed has wrong format.
		/// PRN_STATUS_FAULT - Hardware Fault, such as print heater over voltage.etc.
		/// PRN_STATUS_UNFINISHED - started a print process, neither finished nor aborted yet.
		/// PRN_STATUS_NO_SUCH_FONT - The selected font doesn't inside the current printer.
		/// PRN_STATUS_DATA_TOO_LONG - The data sent to prn_str is too longer than printer can accept.
		/// </returns>
		public byte prnStatus()
		{
			RespCode respCode = new RespCode();
			byte[] inbuf = new byte[1];

			try
			{
				proto.sendRecv(Cmd.CmdType.PRN_GET_STATUS, new byte[0], respCode, inbuf);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code == RespCode.OK)
			{
				return inbuf[0];
			}
			else
			{
				throw new PrinterException(respCode.code);
			}
		}

		/// <summary>
		/// print string
		/// </summary>
		/// <param name="str">string to be printed</param>
		public void prnStr(string str)
		{
			RespCode respCode = new RespCode();
			// The length prefix counts encoded bytes, not characters, so a wide character in
			// gb2312 counts as two.
			byte[] strbytes = Encoding.GetEncoding(this.encoding).GetBytes(str);
			byte[] outbuf = new byte[2 + strbytes.Length];
			outbuf[0] = (byte)(strbytes.Length / 256);
			outbuf[1] = (byte)(strbytes.Length % 256);
			Array.Copy(strbytes, 0, outbuf, 2, strbytes.Length);

			try
			{
				proto.sendRecv(Cmd.CmdType.PRN_STR, outbuf, respCode, new byte[0]);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code != RespCode.OK)
				throw new PrinterException(respCode.code);
		}

		/// <summary>
		/// Terminal feeds ahead of printing out the required space.
		/// </summary>
		/// <param name="dots">the number of dots which depends on terminal printer</param>
		public void prnFeed(int dots)
		{
			RespCode respCode = new RespCode();
			byte[] outbuf = new byte[2];
			outbuf[0] = (byte)(dots / 256);
			outbuf[1] = (byte)(dots % 256);

			try
			{
				proto.sendRecv(Cmd.CmdType.PRN_FEED, outbuf, respCode, new byte[0]);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code != RespCode.OK)
				throw new PrinterException(respCode.code);
		}

		/// <summary>
		/// Reset all printing settings into their default values.
		/// </summary>
		public void prnReset()
		{
			RespCode respCode = new RespCode();

			try
			{
				proto.sendRecv(Cmd.CmdType.PRN_RESET, new byte[0], respCode, new byte[0]);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code != RespCode.OK)
				throw new PrinterException(respCode.code);
		}

		/// <summary>
		/// print image
		/// </summary>
		/// <param name="image">image to be printed</param>
		public void prnImage(Image image)
		{
			int imageWidth, imageHeight, rowSize;
			// Bounds the size of each packet: 40 rows of 48 data bytes plus 2 length bytes each,
			// plus the row count byte.
			int step = 40; /* 40 rows one time */
			Bitmap bm = new Bitmap(image);	//new a new bitmap from source one avoiding destroying the original graph

			/* check the width */
			imageWidth = bm.Width;
			if (imageWidth > PRN_DOTS_PER_LINE)
			{
				imageWidth = PRN_DOTS_PER_LINE;
			}
			imageHeight = bm.Height;
			Rectangle rect = new Rectangle(0, 0, imageWidth, imageHeight); //rect to save new part of pic
			// Converting to 1 bit per pixel gives the packed row layout read from the BMP data
			// below.
			Bitmap b = bm.Clone(rect, PixelFormat.Format1bppIndexed); //just get part of the picture...

			MemoryStream ms = new MemoryStream();
			b.Save(ms, ImageFormat.Bmp);
			byte[] img_data = ms.ToArray();
			ms.Dispose();
			b.Dispose();
			bm.Dispose();

			/* send image to printer */
			/* [rows:1byte][len:2bytes][data:len] */
			byte[] imgBuf = new byte[step * (PRN_DOTS_PER_LINE / 8 + 2) + 1];
			// Rounds up, so a 100-row image needs 3 sends of 40, 40 and 20 rows.
			int times = (imageHeight + step - 1) / step;
			int rows;
			rowSize = (imageWidth + 7) / 8;
			// BMP rows are padded to a multiple of 4 bytes, so a 50-dot row of 7 bytes is stored
			// as 8.
			int paddedRowSize = (rowSize + 3) / 4 * 4;

			for (int i = 0; i < times; i++)
			{
				if (i + 1 < times)
				{
					rows = step;
				}
				else
				{
					rows = imageHeight - i * step;
				}
				imgBuf[0] = (byte)rows;
				for (int j = 0; j < rows; j++)
				{
					imgBuf[(rowSize + 2) * j + 1] = (byte)(rowSize / 256);
					imgBuf[(rowSize + 2) * j + 2] = (byte)(rowSize % 256);
					for (int jj = 0; jj < rowSize; jj++)
					{
						// 62 skips the BMP file header, info header and 2-entry palette; BMP
						// stores rows bottom-up, so the row index counts back from the last row.
						imgBuf[(rowSize + 2) * j + 3 + jj] = (byte)(img_data[62 + (imageHeight - i * step - j - 1) * paddedRowSize + jj] ^ 0xFF);
						/* NOTICE: picture must be reversed, for the printer default black pot is 1! */
					}
				}
				RespCode respCode = new RespCode();
				try
				{
					proto.sendRecv(Cmd.CmdType.PRN_IMAGE, imgBuf, respCode, new byte[0]);
				}
				catch (Exception)
				{
					throw;
				}
				if (respCode.code != RespCode.OK)
					throw new PrinterException(respCode.code);
			}
		}

		/// <summary>
		/// 启动打印
		/// </summary>
		public void prnStart()
		{
			RespCode respCode = new RespCode();

			try
			{
				proto.sendRecv(Cmd.CmdType.PRN_START, new byte[0], respCode, new byte[0]);
			}
			catch (Exception)
			{
				throw;
			}
			if (respCode.code != RespCode.OK)
				throw new PrinterException(respCode.code);
		}

	}
}
