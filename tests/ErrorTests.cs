/*
 * Checks that each manager turns a terminal result code into its own exception type, with a code
 * and a message built from that code. It also checks that EMV return codes have their own texts.
 */
using System;
using com.jalrera.mposapi;
using Xunit;

public class ErrorTests
{
    /// <summary>
    /// Each call runs twice. The first scripted code is mapped, for example ICC 2 to
    /// ICC_ERR_PULLOUT_CARD. The second, -65535, passes through unchanged as "Unsupported
    /// function".
    /// </summary>
    static void Check<T>(Action call, Func<T, int> code, int mapped, string message) where T : Exception
    {
        T e = Assert.Throws<T>(() => call());
        Assert.Equal(mapped, code(e));
        // The message is the description followed by the code in decimal and as negated hex, so
        // -100 would end in "(-100, -0x64)".
        Assert.Equal(message + string.Format("({0:d}, -0x{1:x})", mapped, -mapped), e.Message);
        e = Assert.Throws<T>(() => call());
        Assert.Equal(-65535, code(e));
        Assert.StartsWith("Unsupported function(-65535,", e.Message);
    }

    [Fact]
    public void TerminalCodesBecomeTypedExceptions()
    {
        using (new Terminal(
            "BASE_BEEP 7", "BASE_BEEP -65535",
            "PED_ERASE 5", "PED_ERASE -65535",
            "ICC_CLOSE 2", "ICC_CLOSE -65535",
            "PICC_OPEN 3", "PICC_OPEN -65535",
            "MSR_OPEN 3", "MSR_OPEN -65535",
            "PRN_START 2", "PRN_START -65535",
            "LCD_CLS 1", "LCD_CLS -65535",
            "KBD_GET_STRING 0 0700", "KBD_GET_STRING -65535",
            "EMV_SET_CONFIG_FLAG -30"))
        {
            // Codes with no named constant are offset from the type's base: 7 becomes
            // BASE_ERR_START - 7 with an empty description.
            Check<BaseSystemException>(() => new BaseSystemManager().beep(), e => e.exceptionCode, BaseSystemException.BASE_ERR_START - 7, "");
            Check<PedException>(() => new PedManager().pedErase(), e => e.exceptionCode, PedException.PED_ERR_START - 5, "");
            Check<IccException>(() => new IccManager().iccClose(0), e => e.exceptionCode, IccException.ICC_ERR_PULLOUT_CARD, "card pull out");
            Check<PiccException>(() => new PiccManager().piccOpen(), e => e.exceptionCode, PiccException.PICC_ERR_NO_CARD, "no card");
            Check<MagException>(() => new MagManager().magOpen(), e => e.exceptionCode, MagException.MAG_ERR_START - 3, "");
            Check<PrinterException>(() => new PrinterManager().prnStart(), e => e.exceptionCode, PrinterException.PRN_ERR_NO_PAPER, "out of paper");
            Check<UIException>(() => new UIManager().scrCls(), e => e.exceptionCode, UIException.UI_ERR_PARAM, "param error");
            // Here the result is 0, but the reply data 0700 still raises KBD_ERR_INPUT.
            Check<KeyboardException>(() => new KeyboardManager().kbGetString(1, 1, 4, 0, 0, null, new byte[1]), e => e.exceptionCode, KeyboardException.KBD_ERR_INPUT, "input error");

            // EMV's -30 is kept as EMV_PARAM_ERR and is not offset.
            EmvException emv = Assert.Throws<EmvException>(() => new EmvManager().setConfigFlag(1));
            Assert.Equal(EmvManager.EMV_PARAM_ERR, emv.exceptionCode);
            Assert.StartsWith("param error(-30,", emv.Message);
        }
    }

    [Fact]
    public void EmvCodesHaveTheirOwnDescriptions()
    {
        Assert.Equal("ok", EmvManager.retCode2String(EmvManager.EMV_OK));
        Assert.Equal("use VSDC", EmvManager.retCode2String(EmvManager.CLSS_USE_VSDC));
        Assert.Equal("user cancel", EmvManager.retCode2String(EmvManager.EMV_USER_CANCEL));
        Assert.Equal("", EmvManager.retCode2String(-99));
    }
}
