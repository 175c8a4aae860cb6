// Talks to a terminal over TCP. Usage: mono example.exe <host> <port>
using System;
using com.jalrera.mposapi;

class Example
{
    static void Main(string[] args)
    {
        // ConfigManager hands out one shared instance, so these settings reach the
        // BaseSystemManager created below without being passed to it.
        ConfigManager cfg = ConfigManager.getInstance();
        cfg.commType = "ip";
        cfg.serverAddr = args[0];
        // int.Parse throws on a non-numeric port, and a missing argument throws when args is
        // indexed.
        cfg.serverPort = int.Parse(args[1]);

        BaseSystemManager sys = new BaseSystemManager();
        Console.WriteLine("ping: " + sys.ping());
        Console.WriteLine("serial number: " + sys.readSN());
        Console.WriteLine("time: " + sys.getTime());
        sys.beep();
        Console.WriteLine("beep: done");
    }
}
