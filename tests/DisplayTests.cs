/*
 * Drives PrinterManager, UIManager and KeyboardManager against a scripted Terminal and checks the
 * hex payload each call sends. Each Terminal string reads as command name, result code and reply
 * data in hex. Request returns the hex data that the named command went out with.
 */
using System.Drawing;
using System.Linq;
using com.jalrera.mposapi;
using Xunit;

public class DisplayTests
{
    [Fact]
    public void PrinterSendsSettingsTextAndStatus()
    {
        using (Terminal t = new Terminal("PRN_GET_STATUS 0 02"))
        {
            PrinterManager prn = new PrinterManager();
            prn.prnReset();
            // Small settings take one byte per value, so 2 and 3 go out as 0203.
            prn.prnSetSpaces(2, 3);
            Assert.Equal("0203", t.Request("PRN_SET_SPACES"));
            // Larger values take two big-endian bytes: 300 is 0x012C, and gray 500 below is
            // 0x01F4.
            prn.prnSetIndent(300);
            Assert.Equal("012C", t.Request("PRN_SET_INDENT"));
            prn.prnSetGray(500);
            Assert.Equal("01F4", t.Request("PRN_SET_GRAY"));
            // Text goes as a two-byte length, 0x0005 for "Hello", then its ASCII bytes.
            prn.prnStr("Hello");
            Assert.Equal("000548656C6C6F", t.Request("PRN_STR"));
            prn.prnFeed(24);
            Assert.Equal("0018", t.Request("PRN_FEED"));
            // The scripted status reply 02 comes back as PRN_STATUS_NO_PAPER.
            Assert.Equal(PrinterManager.PRN_STATUS_NO_PAPER, prn.prnStatus());
            prn.prnStart();
            t.Exchange("PRN_RESET");
            t.Exchange("PRN_START");
        }
    }

    [Fact]
    public void PrinterSendsAnImageFortyRowsAPacket()
    {
        using (Terminal t = new Terminal())
        {
            // A 50x100 image goes out in three packets of 40, 40 and 20 rows, with 0x28, 0x28 and
            // 0x14 in the first byte.
            new PrinterManager().prnImage(new Bitmap(50, 100));
            string[] rows = { "28", "28", "14" };
            for (int i = 0; i < 3; i++)
            {
                string packet = t.Request("PRN_IMAGE", i);
                // Every packet, including the 20-row last one, is one row-count byte plus room for
                // 40 rows of 50 bytes: 2001 bytes, or 4002 hex digits.
                Assert.Equal(2 * (40 * 50 + 1), packet.Length);
                Assert.Equal(rows[i], packet.Substring(0, 2));
                // Byte 1 and byte 10, both inside the first row, read 0007 in every packet.
                Assert.Equal("0007", packet.Substring(2, 4));
                Assert.Equal("0007", packet.Substring(2 * 10, 4));
            }
            Assert.Equal(3, t.Output().Split('\n').Count(l => l.StartsWith("PRN_IMAGE")));
        }
    }

    [Fact]
    public void ScreenShowsAndKeepsTextsAndImages()
    {
        using (Terminal t = new Terminal("LCD_GET_TEXT_BY_ID 0 03506179"))
        {
            UIManager ui = new UIManager();
            ui.scrCls();
            t.Exchange("LCD_CLS");
            ui.scrShowText("Hi");
            // Screen text takes a one-byte length, so "Hi" is 02 4869.
            Assert.Equal("024869", t.Request("LCD_SHOW_TEXT"));
            ui.scrSetTxtById(3, UIManager.UI_LANG_EN, "Pay");
            // The request is id 3, language byte 01 for UI_LANG_EN, then length 03 and "Pay" in
            // ASCII; the reply to the later get is the same length-prefixed text.
            Assert.Equal("030103506179", t.Request("LCD_SET_TEXT_BY_ID"));
            Assert.Equal("Pay", ui.scrGetTxtById(3, UIManager.UI_LANG_EN));
            Assert.Equal("0301", t.Request("LCD_GET_TEXT_BY_ID"));
            ui.scrShowTxtById(3, UIManager.UI_LANG_EN);
            Assert.Equal("0301", t.Request("LCD_SHOW_TEXT_BY_ID"));
            ui.scrProcessImage("logo", UIManager.UI_IMAGE_TYPE_BMP, UIManager.UI_PROCESS_IMAGE_CMD_DISPLAY, 300, 10);
            // Image type and command take one byte each, x 300 and y 10 take two bytes each, and
            // the name "logo" comes last behind its length 04.
            Assert.Equal("0001012C000A04" + "6C6F676F", t.Request("LCD_PROCESS_IMAGE"));
            ui.scrBacklight(1);
            Assert.Equal("01", t.Request("LCD_BACKLIGHT"));
        }
    }

    [Fact]
    public void KeypadReadsKeysAndStringsAndSetsItsModes()
    {
        using (Terminal t = new Terminal(
            "KBD_GET_KEY 0 31",
            "KBD_GET_STRING 0 000431323334",
            "KBD_GET_HZ_STRING 0 00024142",
            "KBD_CHECK 0 01"))
        {
            KeyboardManager kb = new KeyboardManager();
            // The timeout 5 goes out as four bytes, and the reply byte 0x31 maps to KEY1.
            Assert.Equal(KeyboardManager.KEY1, kb.kbGetkey(5));
            Assert.Equal("00000005", t.Request("KBD_GET_KEY"));
            byte[] status = new byte[1];
            // The reply 0004 31323334 is a two-byte length and the string. The default "12" ends
            // the request as length 02 and its ASCII.
            Assert.Equal("1234", kb.kbGetString(1, 4, 6, 0, 2, "12", status));
            Assert.Equal("01040600000002023132", t.Request("KBD_GET_STRING"));
            Assert.Equal("AB", kb.kbGetHzString(10, 0, null, status));
            Assert.Equal("0AFFFF00", t.Request("KBD_GET_HZ_STRING"));
            kb.kblight(1);
            Assert.Equal("01", t.Request("KBD_BACKLIGHT"));
            kb.kbLock(2);
            Assert.Equal("02", t.Request("KBD_LOCK"));
            // kbCheck returns the reply byte 01 as 1.
            Assert.Equal(1, kb.kbCheck(0));
            Assert.Equal("00", t.Request("KBD_CHECK"));
            kb.kbmute(1);
            Assert.Equal("01", t.Request("KBD_MUTE"));
        }
    }
}
