/*
 * Implements ISerialConnector as a thin layer over one SerialPort that the caller supplies through
 * SetSerialItem. Every other member reads or changes Myport, so SetSerialItem must come first. The
 * open, close, send and read methods catch exceptions and report false, 0 or -1, while IsOpen, the
 * buffer-clearing methods and the properties let exceptions pass to the caller. The OpenPort
 * overloads differ only in which settings they apply before the port is opened again, and
 * ClearSerialItem closes, disposes and forgets the port so a different one can be set.
 */
using System;
using System.IO.Ports;

namespace ConnectorTool
{
    public class SerialConnector : ISerialConnector
    {
        /// <summary>
        /// Holds the value most recently written through Break, Rts or Dtr before it is passed to
        /// the port.
        /// </summary>
        private bool _Status;
#region 串口對象
        /// <summary>
        /// 串口對象
        /// </summary>
        public SerialPort Myport;
#endregion
#region 串口對象管理
        /// <summary>
        /// 設置程序所需要控制的串口控件
        /// </summary>
        /// <param name="m_port">串口控件</param>
        public void SetSerialItem(SerialPort m_port)
        {
            // A port is only taken when none is held; a second call is ignored until
            // ClearSerialItem has reset Myport to null.
            if (Myport == null)
            {
                Myport = m_port;
            }
        }
        /// <summary>
        /// 清除串口對象
        /// </summary>
        public void ClearSerialItem()
        {
            if (Myport != null)
            {
                // Close and Dispose errors are swallowed, and the finally block clears the field
                // even then, so SetSerialItem will accept a new port afterwards.
                try
                {
                    if (Myport.IsOpen) Myport.Close();
                    Myport.Dispose();
                }
                catch
                {
                }
                finally
                {
                    Myport = null;
                }
            }
        }
        #endregion
#region 串口管理
        /// <summary>
        /// 斷開連接
        /// </summary>
        public bool ClosePort()
        {
            try
            {
                // A port that is not open is left alone and still counts as success; false only
                // comes from an exception, such as Myport being null.
                if (Myport.IsOpen)
                    Myport.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }
        public bool IsOpen()
        {
            return Myport.IsOpen;
        }
        public bool OpenPort()
        {
            try
            {
                // An open port is closed and reopened, so the connection restarts with its current
                // settings.
                if (Myport.IsOpen) Myport.Close();
                Myport.Open();
                return true;
            }
            catch
            {
                return false;
            }
        }
        public bool OpenPort(int buadrate)
        {
            try
            {
                // The baud rate is set while the port may still be open, which SerialPort allows,
                // and the port is then reopened.
                Myport.BaudRate = buadrate;
                if (Myport.IsOpen) Myport.Close();
                Myport.Open();
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 設置串口及重新開啟串口
        /// </summary>
        /// <param name="Portname">串口名</param>
        /// <param name="buadrate">波特率</param>
        public bool OpenPort(string Portname, int buadrate)
        {
            try
            {
                // The port is closed before PortName changes because SerialPort refuses a new name
                // while open; if Open then fails, for example on a name that does not exist, false
                // is returned and the port stays closed.
                if (Myport.IsOpen) Myport.Close();
                Myport.BaudRate = buadrate;
                Myport.PortName = Portname;
                Myport.Open();
                return true;
            }
            catch
            {
                return false;
            }
        }
        public bool OpenPort(string Portname, int buadrate, int timeout)
        {
            try
            {
                if (Myport.IsOpen) Myport.Close();
                Myport.BaudRate = buadrate;
                Myport.PortName = Portname;
                // The one timeout value, in milliseconds, applies to both reads and writes.
                Myport.ReadTimeout = timeout;
                Myport.WriteTimeout = timeout;
                Myport.Open();
                return true;
            }
            catch
            {
                return false;
            }
        }
#endregion

#region 串口操作
        /// <summary>
        /// 送數據
        /// </summary>
        /// <param name="cmd">Tx數據</param>
        /// <param name="offset">data位移</param>
        /// <param name="Length">送的長度.</param>
        public bool SendData(byte[] cmd, int offset, int Length)
        {
            try
            {
                // Unread input is dropped before writing, so a reply read afterwards holds only
                // bytes that arrived after this command.
                Myport.DiscardInBuffer();
                Myport.Write(cmd, offset, Length);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 收數據.
        /// </summary>
        /// <param name="buf">存放收到的數據的buf</param>
        /// <param name="offset">存buf的位移</param>
        /// <param name="Len">收到得資料長度</param>
        public int ReadData(byte[] buf, int offset, int Len)
        {
            try
            {
                // The target range is zeroed first, so unused bytes are 0; Read waits up to
                // ReadTimeout for at least one byte, and a timeout or any other error returns 0.
                System.Array.Clear(buf, offset, Len);
                return Myport.Read(buf, offset, Len);
            }
            catch
            {
                return 0;
            }

        }

        public int ReadData_NC(byte[] buf, int offset, int Len)
        {
            try
            {
                // No clearing is done here, and failures return -1 rather than the 0 used by
                // ReadData.
                return Myport.Read(buf, offset, Len);
            }
            catch
            {
                return -1;
            }
        }
        public void ClearReadBuf()
        {
            // Drops bytes received but not yet read; with no port set this throws instead of
            // returning a status.
            Myport.DiscardInBuffer();
        }
        public void ClearWriteBuf()
        {
            // Drops bytes queued for sending that have not gone out yet.
            Myport.DiscardOutBuffer();
        }
#endregion
#region 串口訊號
        /// <summary>
        /// 波特率
        /// </summary>
        public int Buadrate
        {
            get
            {
                return Myport.BaudRate;
            }
            set
            {
                Myport.BaudRate = value;
            }
        }
        /// <summary>
        /// Setting true holds the line in the break state until it is set back to false.
        /// </summary>
        public bool Break
        {
            get
            {
                return Myport.BreakState;
            }
            set
            {
                _Status = value;
                Myport.BreakState = _Status;
            }
        }
        public bool Rts
        {
            get
            {
                return Myport.RtsEnable;
            }
            set
            {
                _Status = value;
                Myport.RtsEnable = _Status;
            }
        }
        public bool Dtr
        {
            get
            {
                return Myport.DtrEnable;
            }
            set
            {
                _Status = value;
                Myport.DtrEnable = _Status;
            }
        }

        /// <summary>
        /// 串口名
        /// </summary>
        public string PortName
        {
            get
            {
                return Myport.PortName;
            }
            set
            {
                Myport.PortName = value;
            }
        }


        /// <summary>
        /// 讀超時時間
        /// </summary>
        public int ReadTimeout
        {
            get
            {
                return Myport.ReadTimeout;
            }
            set
            {
                Myport.ReadTimeout = value;
            }
        }
        /// <summary>
        /// 寫超時時間
        /// </summary>
        public int WriteTimeout
        {
            get
            {
                return Myport.WriteTimeout;
            }
            set
            {
                Myport.WriteTimeout = value;
            }
        }
        /// <summary>
        /// Received bytes waiting to be read.
        /// </summary>
        public int GetReadBufferNum
        {
            get
            {
                return Myport.BytesToRead;
            }
        }
        /// <summary>
        /// Bytes still queued for sending.
        /// </summary>
        public int GetWriteBufferNum
        {
            get
            {
                return Myport.BytesToWrite;
            }
        }
        #endregion
    }
}
