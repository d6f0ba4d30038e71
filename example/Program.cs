/*
 * Command-line example that picks TCP or serial from the first argument, connects, and then, for
 * every remaining text argument, sends its UTF-8 bytes and prints one reply. Main only validates
 * the arguments and dispatches. RunTcp and RunSerial each own the connect, the send loop and the
 * close, and both pass their connector's ReadData to PrintAnswer as a delegate.
 */
using System;
using System.IO.Ports;
using System.Net;
using System.Text;

namespace ConnectorTool.Example
{
    /// <summary>
    /// 範例: 經 TCP 或串口送出每段文字, 收回應並印出
    /// </summary>
    public class Program
    {
        private const string Usage = "usage: ConnectorTool.Example.exe tcp HOST PORT TEXT... | serial PORTNAME BAUD TEXT...";

        public static int Main(string[] args)
        {
            int number;
            IPAddress ip;
            // HOST must be an IP literal, since IPAddress.TryParse does no name lookup. Both
            // branches need at least one TEXT, so four arguments in all; anything else gets the
            // usage message and exit code 2.
            if (args.Length >= 4 && args[0] == "tcp" && IPAddress.TryParse(args[1], out ip) && int.TryParse(args[2], out number))
                return RunTcp(ip, number, args);
            if (args.Length >= 4 && args[0] == "serial" && int.TryParse(args[2], out number))
                return RunSerial(args[1], number, args);
            Console.Error.WriteLine(Usage);
            return 2;
        }

        private static int RunTcp(IPAddress ip, int port, string[] args)
        {
            INetconnector net = new Netconnector();
            if (!net.NetConnect(ip, port))
            {
                Console.Error.WriteLine("cannot connect to " + ip + ":" + port);
                return 1;
            }
            for (int i = 3; i < args.Length; i++)
            {
                byte[] cmd = Encoding.UTF8.GetBytes(args[i]);
                net.SendData(cmd, 0, cmd.Length);
                PrintAnswer(net.ReadData);
            }
            net.NetClose();
            return 0;
        }

        private static int RunSerial(string portName, int buadrate, string[] args)
        {
            ISerialConnector serial = new SerialConnector();
            // SetSerialItem must come before OpenPort, and ClearSerialItem releases that port on
            // both exit paths.
            serial.SetSerialItem(new SerialPort());
            if (!serial.OpenPort(portName, buadrate, 1000))
            {
                Console.Error.WriteLine("cannot open serial port " + portName);
                serial.ClearSerialItem();
                return 1;
            }
            for (int i = 3; i < args.Length; i++)
            {
                byte[] cmd = Encoding.UTF8.GetBytes(args[i]);
                serial.SendData(cmd, 0, cmd.Length);
                PrintAnswer(serial.ReadData);
            }
            serial.ClosePort();
            serial.ClearSerialItem();
            return 0;
        }

        /// <summary>
        /// 收一次數據並印出
        /// </summary>
        private static void PrintAnswer(Func<byte[], int, int, int> read)
        {
            byte[] buf = new byte[1024];
            int len = read(buf, 0, buf.Length);
            // Math.Max stops a negative count from reaching GetString, which would throw on it.
            Console.WriteLine(Encoding.UTF8.GetString(buf, 0, Math.Max(len, 0)));
        }
    }
}
