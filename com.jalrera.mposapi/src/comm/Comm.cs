/*
 * Manages one shared transport to the device: a TCP socket, a Bluetooth stream or a serial port.
 * cfg.commType chooses the transport, and every method re-reads it, so the type used at connect
 * must still be set when send, recv and close run. connect creates the client, blStream or sp
 * objects that send and recv use, so it must be called first. close releases only the current
 * type's resource and clears its connected flag so a later connect opens it again.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.IO.Ports;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;


namespace com.jalrera.mposapi.comm
{
    public class Comm
    {
        public const int CONN_TIMEOUT_DEFAULT = 10000;
        public const int READ_TIMEOUT_DEFAULT = 10000;

        /// <summary>
        /// Lazily created by getInstance and then returned to every caller.
        /// </summary>
        static Comm comm;
        ConfigManager cfg;
        /// <summary>
        /// Connected flags stop connect from reopening a live transport and stop close from closing
        /// one that was never opened.
        /// </summary>
        bool isIpConnected;
        bool isBTConnected;
        bool isUSBConnected;
        Socket client;
        BluetoothClient blClient;
        NetworkStream blStream;
        SerialPort sp;

        /// <summary>
        /// Service GUID passed to BluetoothClient.Connect together with the device address.
        /// </summary>
        Guid serviceId = new Guid("{00001101-0000-1000-8000-00805F9B34FB}");

        private Comm()
        {
            cfg = ConfigManager.getInstance();
        }

        /// <summary>
        /// Creates the instance on first use; the check-then-assign has no locking.
        /// </summary>
        public static Comm getInstance()
        {
            if (comm == null)
            {
                comm = new Comm();
            }
            return comm;
        }

        public void connect()
        {
            // commType is compared case-sensitively with "ip", "bluetooth" and "usb". Any other
            // value makes connect, send and close do nothing and makes recv return 0.
            string cpType = cfg.commType;
            if (!isIpConnected && cpType.Equals("ip"))
            {
                String serverAddr = cfg.serverAddr;
                int serverPort = cfg.serverPort;
                try
                {
                    client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // IPAddress.Parse accepts only a numeric address, so a host name in serverAddr
                    // throws FormatException.
                    client.Connect(new IPEndPoint(IPAddress.Parse(serverAddr), serverPort));
                    isIpConnected = true;
                }
                catch
                {
                    // On failure the socket is closed and the flag stays false, so the next
                    // connect tries again from scratch.
                    if (client != null)
                        client.Close();
                    throw;
                }
            }
            else if (!isBTConnected && cpType.Equals("bluetooth"))
            {
                try
                {
                    blClient = new BluetoothClient();
                    // The literal address is parsed first; TryParse on the configured MAC then
                    // writes its result into the same variable.
                    BluetoothAddress address = BluetoothAddress.Parse("002233445566");
                    BluetoothAddress.TryParse(cfg.bluetoothMac, out address);
                    blClient.Connect(address, serviceId);
                    blStream = blClient.GetStream();
                    isBTConnected = true;
                }
                catch
                {
                    if (blClient != null)
                        blClient.Close();
                    throw;
                }
            }
            else if (!isUSBConnected && cpType.Equals("usb"))
            {
                try
                {
                    // These bytes are written unchanged right after the port opens.
                    byte[] b = { 0x5a, 0x5a, 0x7b, 0x7c };
                    sp = new SerialPort(cfg.usbPort);
                    // Fixed line settings: 115200 baud, 8 data bits, no parity, 1 stop bit.
                    sp.BaudRate = 115200;
                    sp.DataBits = 8;
                    sp.Parity = Parity.None;
                    sp.StopBits = StopBits.One;
                    sp.ReadTimeout = cfg.receiveTimeout;
                    sp.Open();
                    sp.Write(b, 0, 4);
                    System.Threading.Thread.Sleep(200);
                    // After a 200 ms pause, whatever the device has sent is read and discarded, so
                    // it is not taken as part of the first response.
                    sp.ReadExisting();
                    isUSBConnected = true;
                }
                catch
                {
                    if (sp != null)
                        sp.Close();
                    throw;
                }
            }
        }

        public void send(byte[] buf)
        {

            
            string cpType = cfg.commType;
            
            // Logs every send's byte count to the console.
            Console.WriteLine("Send:" + buf.Length + " bytes");
            
            if (cpType.Equals("ip"))
            {
                try
                {
                    client.Send(buf, SocketFlags.None);
                }
                catch
                {
                    throw;
                }

            }
            else if (cpType.Equals("bluetooth"))
            {
                try
                {
                    blStream.Write(buf, 0, buf.Length);
                }
                catch
                {
                    throw;
                }
            }
            else if (cpType.Equals("usb"))
            {
                try
                {
                    sp.Write(buf, 0, buf.Length);
                }
                catch
                {
                    throw;
                }

            }
        }



        /// <summary>
        /// Blocks until exactly exp bytes are stored at buf[offset] onward and then returns exp; an
        /// exp of 0 or less returns 0 at once. For example, with exp = 10, reads of 4 and then 6
        /// bytes fill the request.
        /// </summary>
        public int recv(byte[] buf, int offset, int exp)
        {
            int recv = 0;
            int recvLen = 0;

            string cpType = cfg.commType;
            
            if (cpType.Equals("ip"))
            {
                // Timeout is reapplied on every call so a changed receiveTimeout takes effect
                // without reconnecting; -1 waits without limit.
                client.ReceiveTimeout = cfg.receiveTimeout;
                // Each read asks only for the bytes still missing, written after those already
                // received.
                while (recvLen < exp)
                {
                    try
                    {
                        recv = client.Receive(buf, offset + recvLen, exp - recvLen, SocketFlags.None);
                    }
                    catch
                    {
                        throw;
                    }
                                       
                    // A zero-byte read means the peer closed, reported as a connection reset
                    // instead of looping forever.
                    if (recv == 0)
                    {
                        throw new SocketException((int)SocketError.ConnectionReset);
                    }

                    recvLen += recv;
                }

            }
            else if (cpType.Equals("bluetooth"))
            {
                blStream.ReadTimeout = cfg.receiveTimeout;
                while (recvLen < exp)
                {
                    try
                    {
                        recv = blStream.Read(buf, offset + recvLen, exp - recvLen);
                    }
                    catch
                    {
                        throw;
                    }
                    
                    if (recv == 0)
                    {
                        throw new SocketException((int)SocketError.ConnectionReset);
                    }

                    recvLen += recv;
                }
            }
            else if (cpType.Equals("usb"))
            {
                // The serial branch has no zero-byte check, because SerialPort.Read waits for data
                // and throws TimeoutException once ReadTimeout elapses.
                sp.ReadTimeout = cfg.receiveTimeout;
                
                while (recvLen < exp)
                {
                    try
                    {
                            recv = sp.Read(buf, offset + recvLen, exp - recvLen);
                    }
                    catch
                    {
                        throw;
                    }
                    
                    recvLen += recv;
                }
            }

            
            Console.WriteLine("Recv:" + recvLen + " bytes");
            return recvLen;
        }

        /// <summary>
        /// Has no effect.
        /// </summary>
        public void reset()
        {
        }

        /// <summary>
        /// Errors while closing are swallowed, and the finally block clears the flag even when
        /// Close throws.
        /// </summary>
        public void close()
        {
            string cpType = cfg.commType;

            if (isIpConnected && cpType.Equals("ip"))
            {
                try
                {
                    client.Shutdown(SocketShutdown.Both);
                    client.Close();
                }
                catch
                {
                }
                finally
                {
                    isIpConnected = false;
                }

            }
            else if (isBTConnected && cpType.Equals("bluetooth"))
            {
                try
                {
                    blStream.Close();
                    blClient.Close();
                }
                catch
                {
                }
                finally
                {
                    isBTConnected = false;
                }

            }
            else if (isUSBConnected && cpType.Equals("usb"))
            {
                try
                {
                    sp.Close();
                }
                catch
                {
                }
                finally
                {
                    isUSBConnected = false;
                }
            }
            
        }

    }
}
