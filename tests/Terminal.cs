using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using com.jalrera.mposapi;
using com.jalrera.mposapi.comm;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the terminal stand-in with the given replies and points ConfigManager at it over "ip".
/// </summary>
class Terminal : IDisposable
{
    readonly Process process;
    readonly List<string> lines = new List<string>();
    readonly string replies = Path.GetTempFileName();

    public Terminal(params string[] replyLines)
    {
        File.WriteAllLines(replies, replyLines);
        process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device.exe") + "\" 0 \"" + replies + "\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        });
        process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        process.BeginOutputReadLine();
        PointAt(int.Parse(WaitForLine(l => l.StartsWith("listening on "), 0).Substring("listening on ".Length)));
    }

    /// <summary>
    /// Drops the link and points ConfigManager at a loopback port over "ip".
    /// </summary>
    public static void PointAt(int port)
    {
        Comm.getInstance().close();
        ConfigManager cfg = ConfigManager.getInstance();
        cfg.commType = "ip";
        cfg.serverAddr = "127.0.0.1";
        cfg.serverPort = port;
        cfg.receiveTimeout = Comm.READ_TIMEOUT_DEFAULT;
    }

    /// <summary>
    /// Waits for the n-th line that matches and returns it.
    /// </summary>
    string WaitForLine(Func<string, bool> match, int n)
    {
        for (int i = 0; i < 100; i++)
        {
            lock (lines)
            {
                List<string> found = lines.Where(match).ToList();
                if (found.Count > n)
                    return found[n];
            }
            Thread.Sleep(50);
        }
        lock (lines)
            throw new Exception("the stand-in printed no such line:\n" + string.Join("\n", lines));
    }

    /// <summary>
    /// The n-th exchange of cmd, split at spaces: name, request, "->", result code, reply.
    /// </summary>
    public string[] Exchange(string cmd, int n = 0)
    {
        return WaitForLine(l => l.StartsWith(cmd + " ") && l.Contains(" -> "), n).Split(' ');
    }

    /// <summary>
    /// The request payload, in hex, of the n-th exchange of cmd.
    /// </summary>
    public string Request(string cmd, int n = 0)
    {
        return Exchange(cmd, n)[1];
    }

    /// <summary>
    /// The host's answer, in hex, to the n-th callback cb sent before cmd's reply.
    /// </summary>
    public string Answer(string cmd, string cb, int n = 0)
    {
        return WaitForLine(l => l.StartsWith(cmd + " > " + cb + " "), n).Split(' ')[5];
    }

    /// <summary>
    /// All that the stand-in printed so far.
    /// </summary>
    public string Output()
    {
        lock (lines)
            return string.Join("\n", lines);
    }

    public void Dispose()
    {
        Comm.getInstance().close();
        process.Kill();
        process.WaitForExit();
        File.Delete(replies);
    }

    public static string Hex(byte[] data)
    {
        return BitConverter.ToString(data).Replace("-", "");
    }
}
