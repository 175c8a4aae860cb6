/*
 * Drives the contact, contactless and magnetic stripe managers against a scripted Terminal and
 * checks both directions: the hex each call sends, read back with Request, and how each scripted
 * reply is decoded. The last contactless test shows status 3 on detect and status 6 on remove
 * coming back as ordinary results, while status 2 raises PiccException with the mapped code.
 */
using com.jalrera.mposapi;
using com.jalrera.mposapi.model;
using Xunit;

public class CardTests
{
    const string APDU_RESP = "0002" + "6F10" + "9000";

    static APDU_SEND Select()
    {
        // Header 00 A4 04 00, five data bytes, Lc 5 and Le 256, which the request encodes as 0005,
        // the data, then 0100.
        return new APDU_SEND(new byte[] { 0x00, 0xA4, 0x04, 0x00 }, new byte[] { 0xA0, 0x00, 0x00, 0x00, 0x03 }, 5, 256);
    }

    /// <summary>
    /// A full 516-byte APDU_RESP record: LenOut 2, data 6F 10, SW 90 00.
    /// </summary>
    static string Resp()
    {
        // The 510 zero bytes pad the data to 512 so the reply fills the full 516-byte APDU_RESP
        // record.
        return "0002" + "6F10" + new string('0', 2 * 510) + "9000";
    }

    [Fact]
    public void ContactCardPowersUpExchangesApdusAndCloses()
    {
        using (Terminal t = new Terminal("ICC_INIT 0 043B021400", "ICC_DETECT 0 00", "ICC_ISOCOMMAND 0 " + Resp()))
        {
            IccManager icc = new IccManager();
            // The reply's first byte 04 is the ATR length, so only 3B021400 is returned.
            Assert.Equal("3B021400", Terminal.Hex(icc.iccInit(0x31)));
            Assert.Equal("31", t.Request("ICC_INIT"));
            Assert.True(icc.iccDetect(0));
            icc.iccAutoResp(0, 1);
            Assert.Equal("0001", t.Request("ICC_AUTO_RESP"));
            APDU_RESP resp = icc.iccIsoCommand(0, Select());
            // The leading 00 is the slot passed to iccIsoCommand.
            Assert.Equal("00" + "00A40400" + "0005" + "A000000003" + "0100", t.Request("ICC_ISOCOMMAND"));
            Assert.Equal(2, resp.LenOut);
            Assert.Equal(0x6F, resp.DataOut[0]);
            Assert.Equal(0x90, resp.SWA);
            Assert.Equal(0x00, resp.SWB);
            icc.iccClose(0);
            Assert.Equal("00", t.Request("ICC_CLOSE"));
        }
    }

    [Fact]
    public void ContactlessCardIsSetUpDetectedAndRemoved()
    {
        PICC_PARA written = new PICC_PARA();
        written.ucCardBufferW = 1;
        written.usCardBufferVal = 256;
        using (Terminal t = new Terminal(
            "PICC_SETUP 0",
            "PICC_SETUP 0 001D" + Terminal.Hex(written.serialToBuffer()),
            "PICC_DETECT 0 41041122334400AABB",
            "PICC_ISOCOMMAND 0 " + Resp()))
        {
            PiccManager picc = new PiccManager();
            picc.piccOpen();
            picc.piccSetup((byte)'W', written);
            // 'W' is sent as 0x57, then the same length prefix and record.
            Assert.Equal("57001D" + Terminal.Hex(written.serialToBuffer()), t.Request("PICC_SETUP"));
            PICC_PARA read = picc.piccSetup((byte)'R', null);
            // Index 1 picks the second PICC_SETUP request, the read, whose only byte is 'R'
            // (0x52).
            Assert.Equal("52", t.Request("PICC_SETUP", 1));
            Assert.Equal(256, read.usCardBufferVal);

            byte[] type = new byte[1], serial = new byte[11], cid = new byte[1], other = new byte[4];
            picc.piccDetect(PiccManager.PICC_DETECT_MODE_EMV, type, serial, cid, other);
            // PICC_DETECT_MODE_EMV goes out as the single byte 01.
            Assert.Equal("01", t.Request("PICC_DETECT"));
            Assert.Equal(PiccManager.PICC_CARD_TYPE_A, type[0]);
            // The serial array keeps the length byte 04 ahead of the four serial bytes, as the
            // reply sends them; the CID byte 00 comes next, then AABB.
            Assert.Equal("0411223344", Terminal.Hex(serial).Substring(0, 10));
            Assert.Equal("AABB", Terminal.Hex(other).Substring(0, 4));

            APDU_RESP resp = picc.piccIsoCommand(cid[0], Select());
            Assert.Equal("00" + "00A40400" + "0005" + "A000000003" + "0100", t.Request("PICC_ISOCOMMAND"));
            Assert.Equal(0x90, resp.SWA);
            Assert.True(picc.piccRemove(PiccManager.PICC_REMOVE_MODE_REMOVE, 0));
            // PICC_REMOVE_MODE_REMOVE is sent as 52, followed by the 0 argument.
            Assert.Equal("5200", t.Request("PICC_REMOVE"));
            picc.piccLight(PiccManager.PICC_LIGHT_GREEN, 1);
            Assert.Equal("0201", t.Request("PICC_LIGHT"));
            picc.piccClose();
            t.Exchange("PICC_CLOSE");
        }
    }

    [Fact]
    public void ContactlessDetectAndRemoveTreatNoCardAndNotRemovedAsOutcomes()
    {
        using (new Terminal("PICC_DETECT 3", "PICC_DETECT 2", "PICC_REMOVE 6", "PICC_REMOVE 2"))
        {
            PiccManager picc = new PiccManager();
            byte[] type = new byte[1];
            // Status 3 means no card: detect returns without throwing, accepts the null arrays and
            // leaves type[0] at 0.
            picc.piccDetect(0, type, null, null, null);
            Assert.Equal(0, type[0]);
            // Status 2 is not treated as an outcome and is thrown with code PICC_ERR_START - 2.
            Assert.Equal(PiccException.PICC_ERR_START - 2, Assert.Throws<PiccException>(() => picc.piccDetect(0, type, null, null, null)).exceptionCode);
            // Status 6, a card still in the field, makes piccRemove return false instead of
            // throwing.
            Assert.False(picc.piccRemove(PiccManager.PICC_REMOVE_MODE_HALT, 0));
            Assert.Equal(PiccException.PICC_ERR_START - 2, Assert.Throws<PiccException>(() => picc.piccRemove(PiccManager.PICC_REMOVE_MODE_HALT, 0)).exceptionCode);
        }
    }

    [Fact]
    public void MagneticStripeIsSwipedAndItsThreeTracksRead()
    {
        // The MSR_READ reply is three length-prefixed tracks: 03 then ABC, 02 then 12, 01 then 9.
        using (Terminal t = new Terminal("MSR_IS_SWIPED 0 00", "MSR_READ 0 03414243023132" + "0139"))
        {
            MagManager mag = new MagManager();
            mag.magOpen();
            mag.magReset();
            Assert.True(mag.magSwiped());
            Assert.Equal(new[] { "ABC", "12", "9" }, mag.magRead());
            mag.magClose();
            t.Exchange("MSR_OPEN");
            t.Exchange("MSR_RESET");
            t.Exchange("MSR_CLOSE");
        }
    }
}
