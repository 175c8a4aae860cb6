/*
 * Checks BaseSystemManager against a scripted Terminal: each constructor string gives a command, a
 * status and a hex reply. The manager's calls run in turn, and Request returns the hex payload
 * sent for a command, which the test compares with the expected encoding.
 */
using com.jalrera.mposapi;
using Xunit;

public class BaseSystemTests
{
    [Fact]
    public void BaseSystemCallsSendTheirArgumentsAndDecodeTheReplies()
    {
        using (Terminal t = new Terminal(
            "BASE_GET_DATETIME 0 20261214093000",
            "BASE_READ_SN 0 0A4D504F53313233343536",
            "BASE_READ_EXSN 0 03455831",
            "BASE_READ_VER_INFO 0 0102030405060708",
            "BASE_READ_TERM_INFO 0 " + new string('A', 60),
            "BASE_GET_RANDOM 0 1122334455667788",
            "BASE_BATTERY_CHECK 0 55",
            "KBD_HIT 0 00",
            "CMD_CALC_CMAC 0 0102030405060708"))
        {
            BaseSystemManager sys = new BaseSystemManager();
            Assert.True(sys.ping());
            sys.beep();
            sys.beepF(1, 300);
            // beepF(1, 300) goes out as 01, then 300 big-endian as 01 2C.
            Assert.Equal("01012C", t.Request("BASE_BEEF"));
            sys.setTime("20261214093000");
            Assert.Equal("20261214093000", t.Request("BASE_SET_DATETIME"));
            Assert.Equal("20261214093000", sys.getTime());
            // The reply's first byte 0A is the length, so the ten bytes after it read back as the
            // serial.
            Assert.Equal("MPOS123456", sys.readSN());
            Assert.Equal("EX1", sys.exReadSN());
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, sys.readVerInfo());
            Assert.Equal(30, sys.getTermInfo().Length);
            Assert.Equal("1122334455667788", Terminal.Hex(sys.pciGetRandom()));
            Assert.Equal(85, sys.batteryCheck());
            Assert.True(sys.kbhit());
            sys.kbflush();
            Assert.Equal("0102030405060708", Terminal.Hex(sys.calcCMAC(new byte[] { 0xAA, 0xBB, 0xCC })));
            // The CMAC request puts the data length 0003 before the three data bytes.
            Assert.Equal("0003AABBCC", t.Request("CMD_CALC_CMAC"));
            sys.reboot();
            t.Exchange("BASE_REBOOT");
        }
    }

    [Fact]
    public void PingIsFalseWhenNothingAnswers()
    {
        using (new Terminal())
        {
            // Nothing answers on port 1, so ping returns false instead of throwing; the change
            // stays on the shared ConfigManager.
            ConfigManager.getInstance().serverPort = 1;
            Assert.False(new BaseSystemManager().ping());
        }
    }
}
