using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

/// <summary>
/// TMKGenerator started the way its start script does, driven with xdotool under the X display
/// the tests run in. It runs in a process group of its own, which Dispose ends by its id.
/// </summary>
class Gui : IDisposable
{
    public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
    public readonly string log = Path.GetTempFileName();
    readonly Process script;

    public Gui(string command = null)
    {
        script = Process.Start(new ProcessStartInfo("setsid", "bash -c \"exec " + (command ?? "stubs/usbserial/start-tmkgenerator.sh") + " >/dev/null 2>&1\"")
        {
            UseShellExecute = false,
            WorkingDirectory = Root,
            EnvironmentVariables = { { "DEVICE_LOG", log } }
        });
    }

    static string Run(string file, string args)
    {
        Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output;
    }

    /// <summary>
    /// The id of the visible window of that name, waiting up to the given seconds; null if none.
    /// </summary>
    public string Find(string name, int seconds = 20)
    {
        for (int i = 0; i < seconds * 5; i++)
        {
            string id = Run("xdotool", "search --onlyvisible --name \"^" + name + "$\"").Split('\n').FirstOrDefault(l => l != "");
            if (id != null)
                return id;
            Thread.Sleep(200);
        }
        return null;
    }

    /// <summary>
    /// The id of the visible window of that name; throws, naming the windows there are, if none
    /// shows within 20 seconds.
    /// </summary>
    public string Window(string name)
    {
        string id = Find(name);
        if (id == null)
            throw new Exception("no window " + name + " among: " + string.Join(", ",
                Run("xdotool", "search --onlyvisible --name .").Split('\n').Where(l => l != "").Select(w => Run("xdotool", "getwindowname " + w).Trim())));
        return id;
    }

    public void Click(string name)
    {
        Run("xdotool", "mousemove --window " + Window(name) + " 10 10 click 1");
    }

    /// <summary>
    /// Types into InputDialog's text box.
    /// </summary>
    public void Type(string text)
    {
        Run("xdotool", "mousemove --window " + Window("InputDialog") + " 60 60 click 1");
        Run("xdotool", "key End type --delay 20 " + text);
    }

    /// <summary>
    /// Types a value into InputDialog and presses its OK.
    /// </summary>
    public void Enter(string value)
    {
        Type(value);
        Window("32");
        Click("OK");
    }

    /// <summary>
    /// The stand-in's exchanges of cmd, in order, waiting until there are at least n.
    /// </summary>
    public string[] Exchanges(string cmd, int n = 1)
    {
        for (int i = 0; i < 100; i++)
        {
            string[] found = File.ReadAllLines(log).Where(l => l.StartsWith(cmd + " ") && l.Contains(" -> ")).ToArray();
            if (found.Length >= n)
                return found;
            Thread.Sleep(100);
        }
        throw new Exception("no " + cmd + " in:\n" + File.ReadAllText(log));
    }

    public void Dispose()
    {
        Run("kill", "-TERM -- -" + script.Id);
        script.WaitForExit(10000);
        File.Delete(log);
    }
}
