/*
 * Reads keys and text from the device keypad and switches keypad features such as backlight, lock
 * and sound, each through one request/reply exchange on the protocol object. The methods that wait
 * for user input first lengthen receiveTimeout on the ConfigManager instance. A finally block then
 * restores the old value whether the call succeeds or throws. Text sent and received is converted
 * with the encoding named in the encoding field. A non-SDK_OK status becomes a KeyboardException,
 * except in kbmute, which throws BaseSystemException.
 */
using System;
using System.Text;
using com.jalrera.mposapi.comm;

namespace com.jalrera.mposapi
{
    public class KeyboardManager
    {
        ///**
// * °´¼üÖµ
// */
    public const int KEY_F1 = 0x01;
    public const int KEY_F2 = 0x02;
    public const int KEY_CLEAR = 0x08;
    /// <summary>
    /// KEY0 to KEY9 are the ASCII codes of the characters '0' to '9'.
    /// </summary>
    public const int KEY0 = 0x30;
    public const int KEY1 = 0x31;
    public const int KEY2 = 0x32;
    public const int KEY3 = 0x33;
    public const int KEY4 = 0x34;
    public const int KEY5 = 0x35;
    public const int KEY6 = 0x36;
    public const int KEY7 = 0x37;
    public const int KEY8 = 0x38;
    public const int KEY9 = 0x39;
    /// <summary>
    /// CANCEL and ENTER equal ASCII ESC and carriage return; kbGetString also compares its status
    /// byte with KEY_ENTER.
    /// </summary>
    public const int KEY_CANCEL = 0x1b;
    public const int KEY_ENTER = 0x0d;
    public const int KEY_ALPHA = 0x07;
    public const int KEY_NUM = 0x23;

    Proto proto;
    /// <summary>
    /// Every string conversion in this class uses this name, both when encoding the initial text
    /// and when decoding the reply, so changing it affects all text methods.
    /// </summary>
    public string encoding = "gb2312";

    public KeyboardManager()
    {
		proto = Proto.getInstance();
    }

    /**
     * »ñÈ¡ÓÃ»§°´¼üÐÅÏ¢
     * @param timeOut ³¬Ê±Ê±¼ä£¨s£©£¬È¡Öµ·¶Î§£º0~255
	 * @return ¼üÖµ
     */
	public int kbGetkey(int timeout) 
	{
		RespCode code = new RespCode();
		byte[] sd = new byte[4];
		byte[] key = new byte[1];

		// The timeout goes out as a 4-byte big-endian integer, so 300 becomes 00 00 01 2C.
		sd[0] = (byte) ((timeout >> 24) & 0xFF);
		sd[1] = (byte) ((timeout >> 16) & 0xFF);
		sd[2] = (byte) ((timeout >> 8) & 0xFF);
		sd[3] = (byte) ((timeout >> 0) & 0xFF);

		ConfigManager config = ConfigManager.getInstance();
		int oldtimeout = config.receiveTimeout;
		// The host-side wait grows by timeout × 1000 on top of the configured value; a configured
		// 5000 with a timeout of 30 gives 35000 during this call.
		config.receiveTimeout += (timeout * 1000); // ¶¯Ì¬ÐÞ¸ÄÊôÐÔ£¬²»ÔÚÅäÖÃÎÄ¼þÊµÊ±ÉúÐ§

		try 
		{
		    proto.sendRecv(Cmd.CmdType.KBD_GET_KEY, sd, code, key);
		} 
		catch 
		{
			throw;
		}
		finally 
		{
			// Restores the configured value even when sendRecv throws, so the longer wait applies
			// only to this exchange.
			config.receiveTimeout = oldtimeout;
		}
		if (code.code == BaseSystemException.SDK_OK) 
		{
		    // A reply of 0xFF is returned as -1, and any other byte is returned as its 0–255 key
		    // code.
		    if ((key[0] & 0xFF) == 0xFF) 
			{
		        return -1;
		    } 
			else 
			{
		        return (key[0] & 0xFF);
		    }
		} 
		else 
		{
			throw new KeyboardException(code.code);
		}
    }

    /**
     * ÔÚÖ¸¶¨Î»ÖÃÏÔÊ¾ÌáÊ¾ÐÅÏ¢£¬²¢»ñÈ¡ÓÃ»§ÊäÈë£¬¸ÃÓÃ»§ÊäÈëÈë±»¼ÓÃÜ¡£
     * @param mode ÊäÈëÄ£Ê½£º01-ÊäÈëÊý×Ö£»08-Êä³öÊý×Ö¼°´óÐ¡Ð´×ÖÄ¸£»è03-Êä³öÊý×Ö¼°´óÍ¬×ÖÄ¸µÄ×éºÏ£»07-ÊäÈëtapÖµ£»ÆäËûÎ´¶¨Òå
     * @param minLen ÄúÒªÇóÊäÈëµÄ×îÐ¡³¤¶È
     * @param maxLen ÄúÒªÇóÊäÈëµÄ×î´ó³¤¶È
     * @param x ¿ØÖÆ½«³öÏÖµÄÊä³öÐÐ
     * @param y ¿ØÖÆ½«³öÏÖµÄÊä³öÁÐ
     * @param initialString ÊäÈë³õÊ¼×Ö·û´®,È¡Öµ·¶Î§£ºµ±ÊäÈëÄ£Ê½Îª01Ê±£¬³õÊ¼×Ö·û´®¿É´Ó¼üÅÌÉÏ»ñÈ¡¡£ÆäËûÄ£Ê½Ê±£¬³õÊ¼×Ö·û´®ÎÞÐ§
     * @param status ·µ»Ø×´Ì¬4097´Î²Ù×÷³¬Ê±×ÔÈ¡Œ
     * @return 
     */
	public string kbGetString(int mode, int minLen, int maxLen, int x, int y, string initialString, byte[] status) 
	{
		RespCode code = new RespCode();
		byte[] useinitialString = null;
		int initialStringLen = 0;
		if (initialString != null) 
		{
			// The length sent is the byte count after encoding, which can differ from
			// initialString.Length when characters take more than one byte.
			useinitialString = System.Text.Encoding.GetEncoding(encoding).GetBytes(initialString);
			initialStringLen = useinitialString.Length;
		}
		// The request is mode, minLen, maxLen, then x and y as two big-endian bytes each, then the
		// encoded length and the initial text; x = 300 gives 0x01, 0x2C.
		byte[] sd = new byte[8 + initialStringLen];
		sd[0] = (byte) mode;
		sd[1] = (byte) minLen;
		sd[2] = (byte) maxLen;
		sd[3] = (byte) (x / 256);
		sd[4] = (byte) (x % 256);
		sd[5] = (byte) (y / 256);
		sd[6] = (byte) (y % 256);
		// Only the low 8 bits of the length are stored here, while all encoded bytes are copied
		// after it.
		sd[7] = (byte) initialStringLen;
		if (initialStringLen > 0) 
		{
			Array.Copy(useinitialString, 0, sd, 8, initialStringLen);
		}
		byte[] recv = new byte[1024];

		ConfigManager config = ConfigManager.getInstance();
		int oldtimeout = config.receiveTimeout;
		// A fixed 60000 is added, since this method takes no timeout argument.
		config.receiveTimeout += 60000;

		try 
		{
		    proto.sendRecv(Cmd.CmdType.KBD_GET_STRING, sd, code, recv);
		} 
		catch 
		{
		    throw;
		}
		finally 
		{
			config.receiveTimeout = oldtimeout;
		}

		if (code.code == BaseSystemException.SDK_OK) 
		{
		    // status must have at least one element; it receives the reply's status byte on every
		    // success path.
		    status[0] = recv[0];
		    if (recv[0] == 0) 
			{
				// The text is recv[1] bytes starting at offset 2, so at most 255 bytes, decoded
				// with the encoding field.
				return System.Text.Encoding.GetEncoding(encoding).GetString(recv,2,recv[1]);
		    } 
			else 
			{
		        // A status equal to KEY_ENTER or 0xFF returns null. Any other non-zero status
		        // raises KeyboardException(-1) rather than the device status.
		        if ((recv[0] & 0xFF) == KEY_ENTER || (recv[0] & 0xFF) == 0xFF) 
				{
		            return null;
		        } 
				else 
				{
		            throw new KeyboardException(-1);
		        }
		    }
		} 
		else 
		{
		    throw new KeyboardException(code.code);
		}
	}

    /**
     * ÔÚÖ¸¶¨Î»ÖÃÏÔÊ¾ÌáÊ¾ÐÅÏ¢£¬²¢»ñÈ¡ÓÃ»§ÊäÈëÈë£¬¸ÃÓÃ»§ÊäÈëÈë±»¼ÓÃÜ¡£
     * @param max ÄúÒªÇóÎÕÈ¡µÄ×îÐ¡³¤¶È ¶ÔÇ©Àý£º
	 * @param wait ³¬Ê±Ê±¼ä£¨s£©£¬È¡Öµ·¶Î§£º0-65535,0Ê±³¬Ê±Ê±¼äÎª65535Ãë
     * @param initialString ÊäÈë³õÊ¼×Ö·û´®
     * @param status ·µ»Ø×´Ì¬4097´Î²Ù×÷³¬Ê±×ÔÈ¡Œ
     * @return 
     */
	public string kbGetHzString(int max, int timeout, string initialString, byte[] status) 
	{
		RespCode code = new RespCode();
		byte[] useinitialString = null;
		int initialStringLen = 0;
		if (initialString != null) 
		{
			useinitialString = System.Text.Encoding.GetEncoding(encoding).GetBytes(initialString);
			initialStringLen = useinitialString.Length;
		}
		byte[] sd = new byte[4 + initialStringLen];

		sd[0] = (byte) max;
		// A zero timeout is replaced by 0xFFFF before encoding, so the device receives 65535 and
		// the host wait grows by 65535 × 1000.
		if (timeout == 0) 
		{
			timeout = 0xFFFF;
		}
		// The timeout travels as two big-endian bytes; 120 gives 0x00, 0x78.
		sd[1] = (byte) (timeout / 256);
		sd[2] = (byte) (timeout % 256);
		sd[3] = (byte) initialStringLen;
		if (initialStringLen > 0) 
		{
			Array.Copy(useinitialString, 0, sd, 4, initialStringLen);
		}
		byte[] recv = new byte[1024];

		ConfigManager config = ConfigManager.getInstance();
		int oldtimeout = config.receiveTimeout;
		config.receiveTimeout += (timeout * 1000);

		try 
		{
		    proto.sendRecv(Cmd.CmdType.KBD_GET_HZ_STRING, sd, code, recv);
		} 
		catch 
		{
		    throw;
		}
		finally 
		{
			config.receiveTimeout = oldtimeout;
		}

		if (code.code == BaseSystemException.SDK_OK) 
		{
			status[0] = recv[0];
		    if (recv[0] == 0) 
			{
				return System.Text.Encoding.GetEncoding(encoding).GetString(recv, 2 , recv[1]);
		    }
			else 
			{
		        // Unlike kbGetString, every non-zero status returns null here; the status itself
		        // is still in status[0].
		        return null;
		    }
		} 
		else 
		{
		    throw new KeyboardException(code.code);
		}
	}

    /**
     * ¿ØÖÆ±³¹â£¬Ö»ÓÐµ±ÏµÍ³´¦ÓÚ¿ÕÏÐ×´Ì¬²Å»ªÉèÖÃ±³¹â£¬Èôµ±Ç°ÕýÔÚ½øÐÐ½»Ò×²Ù×÷Ê±£¬Ôò²»ÄÜÉèÖÃ±³¹â
     * ÉèÖÃ±³¹âºó£¬¿ÕÏÐ³¬Ê±ºó²»¹Ø±Õ±³¹â£¬¾öSDK³õÊ¼»¯ºó£¬Ä¬ÈÏ¿ÕÏÐ³¬Ê±Ê±¼äÄÚ×Ô¶¯¹Ø±Õ
     * @param mode 
     */
    public void kblight(int mode) 
    {
        RespCode code = new RespCode();
        // mode is sent as a single byte, so only its low 8 bits reach the device.
        byte[] sd = new byte[1] { (byte) mode };

		try 
        {
			proto.sendRecv(Cmd.CmdType.KBD_BACKLIGHT, sd, code, new byte[0]);
        } 
        catch 
        {
            throw;
        }
        if (code.code == BaseSystemException.SDK_OK) 
        {
            return;
        } 
        else 
        {
            throw new KeyboardException(code.code);
        }
    }

    /**
     * ½âËø¼üÅÌ£¬Ö»ÓÐµ±ÏµÍ³´¦ÓÚ¿ÕÏÐ×´Ì¬²Å»ªÉèÖÃ¼üÅÌ½âËø£¬Èôµ±Ç°ÕýÔÚ½øÐÐ½»Ò×²Ù×÷Ê±£¬Ôò²»ÄÜÉèÖÃ½âËø¼üÅÌ£¨Î¬»¤°²È«£©
     * 
     * ÉèÖÃ½âËø¼üÅÌºó£¬¿ÕÏÐ³¬Ê±ºó²»¹Ø±Õ¼üÅÌ£¬Õý³£ÇéÐÎÏÂSDK³õÊ¼»¯ºó£¬Ä¬ÈÏ¿ÕÏÐ³¬Ê±Ê±¼äÄÚ×Ô¶¯¹Ø±Õ¼üÅÌ
     * @param mode 
     */
    public void kbLock(int mode) 
    {
        RespCode code = new RespCode();
        byte[] sd = new byte[1] {(byte)mode};

		try 
        {
			proto.sendRecv(Cmd.CmdType.KBD_LOCK, sd, code, new byte[0]);
        } 
        catch 
        {
            throw;
        }
        if (code.code == BaseSystemException.SDK_OK) 
        {
            return;
        } 
        else 
        {
            throw new KeyboardException(code.code);
        }
    }

    /**
     * ²éÑ¯¼üÅÌËø¶¨×´Ì¬
     * @param cmd 
     */
    public int kbCheck(int cmd) 
    {
        RespCode code = new RespCode();
        byte[] sd = new byte[1] { (byte)cmd };
        byte[] res = new byte[1];

		try 
        {
			proto.sendRecv(Cmd.CmdType.KBD_CHECK, sd, code, res);
        } 
        catch 
        {
            throw;
        }
        if (code.code == BaseSystemException.SDK_OK) 
        {
        	// The single reply byte is returned as a value from 0 to 255.
        	return res[0];
        } 
        else 
        {
            throw new KeyboardException(code.code);
        }
    }

    /**
     * ÉèÖÃ¼üÅÌÉùÒô
	 * @param flag ¶À×ÔÉèÖÃÊÇÒÔÉä£¬ÊÇSDK_Y£¬·ñÊÇSDK_N£¬ÕæÊÇºÃÒô£
     */
    public void kbmute(byte flag) 
    {
        RespCode code = new RespCode();
        byte[] sd = new byte[1] { flag };

		try 
        {
			proto.sendRecv(Cmd.CmdType.KBD_MUTE, sd, code, new byte[0]);
        } 
        catch 
        {
            throw;
        }

        if (code.code == BaseSystemException.SDK_OK) 
        {
            return;
        } 
        else 
        {
            // This method raises BaseSystemException rather than KeyboardException on failure.
            throw new BaseSystemException(code.code);
        }
    }
    }
}
