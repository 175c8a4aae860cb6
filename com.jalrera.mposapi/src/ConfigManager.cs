using System;
using System.IO;
using com.jalrera.mposapi.comm;

namespace com.jalrera.mposapi
{
    /// <summary>
    /// Link settings shared by Comm, Proto and the managers. They live in mposapi.cfg, one
    /// name=value line each, in the application's base folder.
    /// </summary>
    public class ConfigManager
    {
        private const string FILE_NAME = "mposapi.cfg";

        private static ConfigManager instance;

        /// <summary>
        /// "ip", "bluetooth" or "usb".
        /// </summary>
        public string commType = "ip";
        public string serverAddr = "127.0.0.1";
        public int serverPort;
        public string bluetoothMac = "";
        public string usbPort = "";
        /// <summary>
        /// Milliseconds.
        /// </summary>
        public int receiveTimeout = Comm.READ_TIMEOUT_DEFAULT;

        private ConfigManager()
        {
        }

        /// <summary>
        /// The one shared instance, read from mposapi.cfg on first use when the file is there.
        /// </summary>
        public static ConfigManager getInstance()
        {
            if (instance == null)
            {
                instance = new ConfigManager();
                if (File.Exists(filePath()))
                {
                    instance.load();
                }
            }
            return instance;
        }

        private static string filePath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FILE_NAME);
        }

        private void load()
        {
            foreach (string line in File.ReadAllLines(filePath()))
            {
                int eq = line.IndexOf('=');
                if (eq < 0)
                {
                    continue;
                }
                string value = line.Substring(eq + 1).Trim();
                switch (line.Substring(0, eq).Trim())
                {
                    case "commType": commType = value; break;
                    case "serverAddr": serverAddr = value; break;
                    case "serverPort": serverPort = int.Parse(value); break;
                    case "bluetoothMac": bluetoothMac = value; break;
                    case "usbPort": usbPort = value; break;
                    case "receiveTimeout": receiveTimeout = int.Parse(value); break;
                }
            }
        }

        public void save()
        {
            File.WriteAllLines(filePath(), new string[] {
                "commType=" + commType,
                "serverAddr=" + serverAddr,
                "serverPort=" + serverPort,
                "bluetoothMac=" + bluetoothMac,
                "usbPort=" + usbPort,
                "receiveTimeout=" + receiveTimeout
            });
        }
    }
}
