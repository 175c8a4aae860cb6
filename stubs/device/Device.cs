// Stand-in for the mPOS terminal, which this machine does not have: it speaks Proto's framing on
// a loopback TCP port and answers each command from a replies file. Only the PIN pad's key store
// is done for real. Usage: mono device.exe <port> [replies file]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using com.jalrera.mposapi.comm;

/// <summary>
/// Main loads the replies file into two tables, then listens on loopback and serves one client at a
/// time until that client closes the link. For each command frame, any callbacks listed for that
/// command are sent first as passive frames, and the host's answer to each is logged. The reply
/// then comes from the file, taking the listed replies in order and repeating the last. A command
/// with no listed reply gets code 0 and an empty payload. The exceptions are key writes, which are
/// kept in memory by destination type and index, erase, which clears them, and check values, which
/// are the first 4 bytes of a zero block encrypted with the stored key under 3DES ECB, or code 1
/// when no key is stored.
/// </summary>
class Device
{
    const byte STX = 2, ACK = 6, NAK = 21, CMD = 0x90, CMD_PASSIVE = 0xB0;

    class Reply { public int code; public byte[] payload; }

    // Replies of one command are used in file order; the last one repeats.
    static Dictionary<string, List<Reply>> replies = new Dictionary<string, List<Reply>>();
    static Dictionary<string, List<KeyValuePair<string, byte[]>>> callbacks = new Dictionary<string, List<KeyValuePair<string, byte[]>>>();
    static Dictionary<string, int> used = new Dictionary<string, int>();
    static Dictionary<int, byte[]> keys = new Dictionary<int, byte[]>();

    static void Main(string[] args)
    {
        if (args.Length > 1)
        {
            foreach (string line in File.ReadAllLines(args[1]))
            {
                string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length < 2 || w[0].StartsWith("#"))
                    continue;
                if (w[1] == ">")
                {
                    if (!callbacks.ContainsKey(w[0]))
                        callbacks[w[0]] = new List<KeyValuePair<string, byte[]>>();
                    callbacks[w[0]].Add(new KeyValuePair<string, byte[]>(w[2], Hex(w.Length > 3 ? w[3] : "")));
                }
                else
                {
                    if (!replies.ContainsKey(w[0]))
                        replies[w[0]] = new List<Reply>();
                    replies[w[0]].Add(new Reply { code = int.Parse(w[1]), payload = Hex(w.Length > 2 ? w[2] : "") });
                }
            }
        }
        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("listening on " + ((IPEndPoint)listener.LocalEndpoint).Port);
        while (true)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                try
                {
                    Serve(client.GetStream());
                }
                catch (Exception e)
                {
                    Console.WriteLine("link closed: " + e.Message);
                }
            }
        }
    }

    static void Serve(NetworkStream s)
    {
        while (true)
        {
            byte[] frame = ReadFrame(s);
            if (frame == null)
                return;
            string name = Name(frame[1]);
            byte[] req = frame.Skip(4).ToArray();
            if (callbacks.ContainsKey(name))
            {
                foreach (KeyValuePair<string, byte[]> cb in callbacks[name])
                {
                    byte code = (byte)Enum.Parse(typeof(Cmd.CmdType), cb.Key);
                    SendFrame(s, CMD_PASSIVE, code, cb.Value);
                    byte[] answer = ReadFrame(s);
                    if (answer == null)
                        return;
                    Console.WriteLine(name + " > " + cb.Key + " " + Hex(cb.Value) + " : " + Hex(answer.Skip(4).ToArray()));
                }
            }
            Reply reply = Answer(name, req);
            byte[] data = new byte[4 + reply.payload.Length];
            data[0] = (byte)(reply.code >> 24);
            data[1] = (byte)(reply.code >> 16);
            data[2] = (byte)(reply.code >> 8);
            data[3] = (byte)reply.code;
            Array.Copy(reply.payload, 0, data, 4, reply.payload.Length);
            SendFrame(s, CMD, frame[1], data);
            Console.WriteLine(name + " " + Hex(req) + " -> " + reply.code + " " + Hex(reply.payload));
        }
    }

    static Reply Answer(string name, byte[] req)
    {
        if (replies.ContainsKey(name))
        {
            int n = used.ContainsKey(name) ? used[name] : 0;
            used[name] = n + 1;
            return replies[name][Math.Min(n, replies[name].Count - 1)];
        }
        Reply reply = new Reply { payload = new byte[0] };
        if (name == "PED_WRITE_KEY")
        {
            // ST_KEY_INFO opens the request: destination type and index, then the key's length.
            keys[req[2] * 256 + req[3]] = req.Skip(5).Take(req[4]).ToArray();
        }
        else if (name == "PED_ERASE")
        {
            keys.Clear();
        }
        else if (name == "PED_GET_KCV")
        {
            byte[] key;
            if (!keys.TryGetValue(req[0] * 256 + req[1], out key))
            {
                reply.code = 1;
                return reply;
            }
            TripleDES des = TripleDES.Create();
            des.Mode = CipherMode.ECB;
            des.Padding = PaddingMode.None;
            byte[] block = des.CreateEncryptor(key, new byte[8]).TransformFinalBlock(new byte[8], 0, 8);
            reply.payload = block.Take(4).ToArray();
        }
        return reply;
    }

    /// <summary>
    /// Reads one frame after skipping anything before STX, and answers ACK, or NAK for a bad LRC.
    /// Returns type, code, length and data; null when the host closes the link.
    /// </summary>
    static byte[] ReadFrame(NetworkStream s)
    {
        int skipped = 0;
        while (true)
        {
            int b;
            do
            {
                b = s.ReadByte();
                if (b < 0)
                    return null;
                // The USB link writes 5A 5A 7B 7C on open and drops what comes back; under Mono,
                // SerialPort.ReadExisting waits for at least one byte, so they are answered.
                skipped = (skipped << 8) | b;
                if (skipped == 0x5A5A7B7C)
                    s.Write(new byte[] { 0x5A, 0x5A, 0x7B, 0x7C }, 0, 4);
            } while (b != STX);
            byte[] head = Read(s, 4);
            if (head == null)
                return null;
            byte[] rest = Read(s, head[2] * 256 + head[3] + 1);
            if (rest == null)
                return null;
            byte[] frame = head.Concat(rest.Take(rest.Length - 1)).ToArray();
            if (frame.Aggregate((byte)0, (x, y) => (byte)(x ^ y)) == rest[rest.Length - 1])
            {
                s.WriteByte(ACK);
                return frame;
            }
            s.WriteByte(NAK);
        }
    }

    static byte[] Read(NetworkStream s, int len)
    {
        byte[] buf = new byte[len];
        for (int got = 0, n; got < len; got += n)
        {
            n = s.Read(buf, got, len - got);
            if (n == 0)
                return null;
        }
        return buf;
    }

    /// <summary>
    /// Sends a frame and waits for the host's ACK, sending again on NAK, 3 tries in all.
    /// </summary>
    static void SendFrame(NetworkStream s, byte type, byte code, byte[] data)
    {
        byte[] frame = new byte[6 + data.Length];
        frame[0] = STX;
        frame[1] = type;
        frame[2] = code;
        frame[3] = (byte)(data.Length / 256);
        frame[4] = (byte)(data.Length % 256);
        Array.Copy(data, 0, frame, 5, data.Length);
        frame[5 + data.Length] = frame.Skip(1).Take(4 + data.Length).Aggregate((byte)0, (x, y) => (byte)(x ^ y));
        for (int tries = 0; tries < 3; tries++)
        {
            s.Write(frame, 0, frame.Length);
            if (s.ReadByte() != NAK)
                return;
        }
    }

    static string Name(byte code)
    {
        try
        {
            return Cmd.getCmdType(code).ToString();
        }
        catch (Exception)
        {
            return "0x" + code.ToString("X2");
        }
    }

    static string Hex(byte[] data)
    {
        return BitConverter.ToString(data).Replace("-", "");
    }

    static byte[] Hex(string hex)
    {
        byte[] data = new byte[hex.Length / 2];
        for (int i = 0; i < data.Length; i++)
            data[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
        return data;
    }
}
