/*
 * Test helper that runs socat to make two linked pseudo-terminals in a unique temp folder. One end
 * is for the connector under test, and the other is opened as a SerialPort that plays the device.
 * Dispose removes both. Wait is also reused by other tests as a short polling loop.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace ConnectorTool.Tests
{
    /// <summary>
    /// socat 建立的虛擬串口對: Port 給串口控件開啟, Device 扮演設備端
    /// </summary>
    public class PtyPair : IDisposable
    {
        private readonly string _Dir;
        private readonly Process _Socat;
        public string Port;
        public SerialPort Device;

        public PtyPair()
        {
            _Dir = Path.Combine(Path.GetTempPath(), "pty" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_Dir);
            Port = Path.Combine(_Dir, "port");
            string device = Path.Combine(_Dir, "device");
            // raw and echo=0 pass bytes through unchanged and never echo them back; socat must be
            // on the PATH.
            _Socat = Process.Start(new ProcessStartInfo("socat",
                "pty,raw,echo=0,link=" + Port + " pty,raw,echo=0,link=" + device) { UseShellExecute = false });
            // socat creates the links asynchronously, so both must exist before the device end is
            // opened.
            Wait(() => File.Exists(Port) && File.Exists(device));
            Device = new SerialPort(device) { ReadTimeout = 2000 };
            Device.Open();
        }

        /// <summary>
        /// 設備端讀 Len 個字節
        /// </summary>
        public byte[] DeviceRead(int Len)
        {
            byte[] buf = new byte[Len];
            int got = 0;
            while (got < Len)
                got += Device.Read(buf, got, Len - got);
            return buf;
        }

        /// <summary>
        /// 等到條件成立, 最多兩秒
        /// </summary>
        public static void Wait(Func<bool> condition)
        {
            // At most 200 polls of 10 ms each; returns silently when time runs out.
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(10);
        }

        public void Dispose()
        {
            // The device is closed before socat is killed, then the folder and its links are
            // deleted.
            Device.Close();
            _Socat.Kill();
            _Socat.WaitForExit();
            Directory.Delete(_Dir, true);
        }
    }
}
