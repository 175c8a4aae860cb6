/*
 * Plays the terminal side of the link byte by byte over a loopback TCP socket, to check framing,
 * ACK/NAK retries, timeouts, saved settings and block transfers. Frames start with 0x02 and 0x90,
 * followed by the command code, a two-byte length and the data, and end with an XOR checksum of
 * every byte after 0x02. Each received frame is answered with ACK (6) or NAK (21). Tests that
 * change receiveTimeout put it back, because ConfigManager is one shared instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using com.jalrera.mposapi;
using com.jalrera.mposapi.comm;
using Xunit;

public class LinkTests
{
    const byte ACK = 6, NAK = 21;

    /// <summary>
    /// A terminal played byte by byte by the test, for the framing rules.
    /// </summary>
    class Peer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which is handed to Terminal.PointAt so the
        /// library's calls arrive here.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        TcpClient client;
        NetworkStream stream;

        public Peer()
        {
            listener.Start();
            Terminal.PointAt(((IPEndPoint)listener.LocalEndpoint).Port);
        }

        public byte[] ReadFrame()
        {
            // The library connects only when it sends its first request, so the accept happens on
            // the first frame read.
            if (client == null)
            {
                client = listener.AcceptTcpClient();
                stream = client.GetStream();
            }
            byte[] head = Read(5);
            // head[3] and head[4] are the big-endian data length, and one more byte is the
            // checksum; a frame with 4 data bytes reads 5 + 4 + 1 = 10 bytes.
            return head.Concat(Read(head[3] * 256 + head[4] + 1)).ToArray();
        }

        byte[] Read(int n)
        {
            byte[] b = new byte[n];
            // A read may return fewer bytes than asked for, so it loops until n bytes are in.
            for (int got = 0; got < n; got += stream.Read(b, got, n - got)) { }
            return b;
        }

        public int ReadByte() { return stream.ReadByte(); }

        public void Write(params byte[] b) { stream.Write(b, 0, b.Length); }

        public void Dispose()
        {
            // The library's link is closed before the test's socket and listener.
            Comm.getInstance().close();
            if (client != null)
                client.Close();
            listener.Stop();
        }
    }

    /// <summary>
    /// A reply frame; data starts with the 4-byte result code.
    /// </summary>
    static byte[] Reply(Cmd.CmdType cmd, params byte[] data)
    {
        // Besides the data, a frame has six bytes: start, 0x90, code, two length bytes and
        // checksum. f[3] stays 0, so the data is limited to 255 bytes.
        byte[] f = new byte[6 + data.Length];
        f[0] = 2;
        f[1] = 0x90;
        f[2] = Cmd.getCmdCode(cmd);
        f[4] = (byte)data.Length;
        data.CopyTo(f, 5);
        // XOR over bytes 1 to length-2 leaves out 0x02 and the checksum itself; for BASE_BEEP with
        // four zero bytes it is 0x90 ^ code ^ 0x04.
        f[f.Length - 1] = f.Skip(1).Take(f.Length - 2).Aggregate((byte)0, (x, y) => (byte)(x ^ y));
        return f;
    }

    static byte[] Corrupt(byte[] frame)
    {
        byte[] bad = (byte[])frame.Clone();
        // Inverting the checksum makes the frame fail its check while the length stays valid.
        bad[bad.Length - 1] ^= 0xFF;
        return bad;
    }

    [Fact]
    public async Task BadReplyIsNakedAndTheNextGoodCopyAccepted()
    {
        using (Peer peer = new Peer())
        {
            Task<string> call = Task.Run(() => new BaseSystemManager().getTime());
            byte[] request = peer.ReadFrame();
            // getTime sends no data, so the length is 0 and the checksum is 0x90 ^ code.
            Assert.Equal(new byte[] { 2, 0x90, Cmd.getCmdCode(Cmd.CmdType.BASE_GET_DATETIME), 0, 0 }, request.Take(5));
            Assert.Equal(request.Skip(1).Take(4).Aggregate((byte)0, (x, y) => (byte)(x ^ y)), request[5]);
            peer.Write(ACK);
            byte[] reply = Reply(Cmd.CmdType.BASE_GET_DATETIME, 0, 0, 0, 0, 0x20, 0x26, 0x12, 0x14, 0x09, 0x30, 0x00);
            // The corrupt reply is NAKed, and the good copy sent after it is ACKed and used.
            peer.Write(Corrupt(reply));
            Assert.Equal(NAK, peer.ReadByte());
            peer.Write(reply);
            Assert.Equal(ACK, peer.ReadByte());
            // The seven data bytes after the four-byte result come back as their 14 hex digits.
            Assert.Equal("20261214093000", await call);
        }
    }

    [Fact]
    public async Task NakedRequestIsSentAgainUntilTheTriesRunOut()
    {
        using (Peer peer = new Peer())
        {
            Task call = Task.Run(() => new BaseSystemManager().beep());
            byte[] first = peer.ReadFrame();
            peer.Write(NAK);
            // After a NAK the same frame comes again, byte for byte.
            Assert.Equal(first, peer.ReadFrame());
            peer.Write(ACK);
            peer.Write(Reply(Cmd.CmdType.BASE_BEEP, 0, 0, 0, 0));
            Assert.Equal(ACK, peer.ReadByte());
            await call;

            call = Task.Run(() => new BaseSystemManager().beep());
            for (int i = 0; i < 3; i++)
            {
                // The second beep's frames equal the first's, so nothing in a frame counts calls.
                Assert.Equal(first, peer.ReadFrame());
                peer.Write(NAK);
            }
            // Three NAKs in a row end the call with PROTO_ERR_NAKED. ReadByte returning -1 shows
            // that the library closed the connection.
            ProtoException e = await Assert.ThrowsAsync<ProtoException>(() => call);
            Assert.Equal(ProtoException.PROTO_ERR_NAKED, e.exceptionCode);
            Assert.Equal(-1, peer.ReadByte());
        }
    }

    [Fact]
    public async Task ThreeBadRepliesEndInProtoExceptionWithTheLinkClosed()
    {
        using (Peer peer = new Peer())
        {
            Task call = Task.Run(() => new BaseSystemManager().beep());
            peer.ReadFrame();
            peer.Write(ACK);
            byte[] bad = Corrupt(Reply(Cmd.CmdType.BASE_BEEP, 0, 0, 0, 0));
            peer.Write(bad);
            Assert.Equal(NAK, peer.ReadByte());
            peer.Write(bad);
            Assert.Equal(NAK, peer.ReadByte());
            peer.Write(bad);
            // The third corrupt reply ends the call with PROTO_ERR_CHKSUM instead of another NAK,
            // and the connection is closed.
            ProtoException e = await Assert.ThrowsAsync<ProtoException>(() => call);
            Assert.Equal(ProtoException.PROTO_ERR_CHKSUM, e.exceptionCode);
            Assert.Equal(-1, peer.ReadByte());
        }
    }

    [Fact]
    public async Task KbGetkeyWaitsItsSecondsBeyondTheLinkTimeoutAndRestoresIt()
    {
        using (Peer peer = new Peer())
        {
            // With a 500 ms link timeout, the reply sent after 1000 ms is still taken, because
            // kbGetkey(2) waits its 2 seconds; receiveTimeout reads 500 again afterwards.
            ConfigManager.getInstance().receiveTimeout = 500;
            Task<int> call = Task.Run(() => new KeyboardManager().kbGetkey(2));
            peer.ReadFrame();
            peer.Write(ACK);
            await Task.Delay(1000);
            peer.Write(Reply(Cmd.CmdType.KBD_GET_KEY, 0, 0, 0, 0, 0x31));
            Assert.Equal(ACK, peer.ReadByte());
            Assert.Equal(KeyboardManager.KEY1, await call);
            Assert.Equal(500, ConfigManager.getInstance().receiveTimeout);
            ConfigManager.getInstance().receiveTimeout = Comm.READ_TIMEOUT_DEFAULT;
        }
    }

    [Fact]
    public async Task PinEntryWithTimeoutMinusOneWaitsUntilTheTerminalAnswers()
    {
        using (Peer peer = new Peer())
        {
            ConfigManager.getInstance().receiveTimeout = 500;
            // Both PIN calls pass timeout -1. Each reply comes 1000 ms later, past the 500 ms link
            // timeout, and is still accepted.
            Task<byte[]> pinBlock = Task.Run(() => new PedManager().pedGetPinBlock(1, "4", new byte[0], 0, -1));
            // ContinueWith starts plain-PIN verification only after the PIN block call returns, so
            // the loop serves the two commands in turn.
            Task<byte[]> plainPin = pinBlock.ContinueWith(t => new PedManager().pedVerifyPlainPin(1, "4", 0, -1));
            foreach (Cmd.CmdType cmd in new[] { Cmd.CmdType.PED_MS_GET_PIN, Cmd.CmdType.PED_ICC_VERIFY_PLAIN_PIN })
            {
                peer.ReadFrame();
                peer.Write(ACK);
                await Task.Delay(1000);
                peer.Write(Reply(cmd, 0, 0, 0, 0, 0x90, 0));
                Assert.Equal(ACK, peer.ReadByte());
            }
            Assert.Equal(new byte[] { 0x90, 0 }, await plainPin);
            Assert.Equal(500, ConfigManager.getInstance().receiveTimeout);
            ConfigManager.getInstance().receiveTimeout = Comm.READ_TIMEOUT_DEFAULT;
        }
    }

    [Fact]
    public void SavedSettingsAreReadBackByANewInstance()
    {
        ConfigManager cfg = ConfigManager.getInstance();
        // The private static field instance holds the single ConfigManager. Setting it to null
        // makes getInstance build a new one, which reads back the saved mposapi.cfg.
        FieldInfo instance = typeof(ConfigManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
        string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mposapi.cfg");
        try
        {
            cfg.commType = "usb";
            cfg.serverAddr = "127.0.0.2";
            cfg.serverPort = 4321;
            cfg.bluetoothMac = "001122334455";
            cfg.usbPort = "/dev/ttyUSB3";
            cfg.receiveTimeout = 1234;
            cfg.save();
            Assert.Contains("usbPort=/dev/ttyUSB3", File.ReadAllLines(file));
            instance.SetValue(null, null);
            ConfigManager read = ConfigManager.getInstance();
            Assert.NotSame(cfg, read);
            Assert.Equal(new object[] { "usb", "127.0.0.2", 4321, "001122334455", "/dev/ttyUSB3", 1234 },
                new object[] { read.commType, read.serverAddr, read.serverPort, read.bluetoothMac, read.usbPort, read.receiveTimeout });
        }
        finally
        {
            // The original instance and the default settings are restored, so later tests see the
            // same configuration.
            instance.SetValue(null, cfg);
            File.Delete(file);
            cfg.commType = "ip";
            cfg.receiveTimeout = Comm.READ_TIMEOUT_DEFAULT;
        }
    }

    [Fact]
    public void ExchangeDataSendsLargeDataInBlocks()
    {
        using (Terminal t = new Terminal("CMD_EXCHANGE_DATA 0 AA", "CMD_EXCHANGE_DATA 0 BBCC", "CMD_EXCHANGE_DATA 0"))
        {
            byte[] data = Enumerable.Range(0, 2500).Select(i => (byte)i).ToArray();
            // The replies are AA, BBCC and empty, and the call returns BBCC alone.
            Assert.Equal("BBCC", Terminal.Hex(new BaseSystemManager().exchangeData(0x20, data)));
            // 2500 bytes are split into 1024-byte blocks: 1024, 1024 and 452.
            int[][] blocks = { new[] { 0, 1024 }, new[] { 1024, 1024 }, new[] { 2048, 452 } };
            for (int i = 0; i < 3; i++)
            {
                string request = t.Request("CMD_EXCHANGE_DATA", i);
                // Each request is code 0x20, the total 2500 as 000009C4, the block's offset and
                // length as four bytes each, and then the block itself.
                Assert.Equal("20" + "000009C4" + blocks[i][0].ToString("X8") + blocks[i][1].ToString("X8"), request.Substring(0, 26));
                Assert.Equal(Terminal.Hex(data.Skip(blocks[i][0]).Take(blocks[i][1]).ToArray()), request.Substring(26));
            }
        }
    }
}
