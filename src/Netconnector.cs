/*
 * Wraps one TCP client connection for sending and receiving raw bytes through INetconnector.
 * NetConnect builds a fresh TcpClient and keeps its NetworkStream, which the send, read and
 * buffer-clearing methods then use, so NetConnect has to succeed before those calls or they fail
 * and return their failure values. Failures in those methods are caught and reported as false, 0
 * or -1 rather than thrown, while the buffer and timeout properties call the TcpClient directly
 * and throw if no connection was ever made.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace ConnectorTool
{
    public class Netconnector:INetconnector
    {
        /// <summary>
        /// 鼠標游標
        /// </summary>
        protected Cursor m_Cursor = Cursors.Default;

        private TcpClient m_Net;
        private NetworkStream myNetworkStream;
        public bool NetConnect(IPAddress m_IP, int m_port)
        {
            try
            {
                // The previous client and stream are closed first, so a failed reconnect leaves no
                // earlier connection open.
                if (m_Net != null)
                {
                    m_Net.Close();
                    if (myNetworkStream != null) myNetworkStream.Close();
                }
                // A new TcpClient is created on every call because a closed one cannot be
                // connected again; any failure returns false.
                m_Net = new TcpClient();
                m_Net.Connect(m_IP, m_port);
                myNetworkStream = m_Net.GetStream();
                // With no incoming data a read ends after 500 ms, and ReadData then returns 0
                // instead of blocking.
                myNetworkStream.ReadTimeout = 500;
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Same sequence as the address-and-port overload, with the destination given as one
        /// endpoint.
        /// </summary>
        public bool NetConnect(IPEndPoint m_IPEndPoint)
        {
            try
            {
                if (m_Net != null)
                {
                    m_Net.Close();
                    if (myNetworkStream != null) myNetworkStream.Close();
                }
                m_Net = new TcpClient();
                m_Net.Connect(m_IPEndPoint);
                myNetworkStream = m_Net.GetStream();
                myNetworkStream.ReadTimeout = 500;
                return true;
            }
            catch { return false; }
        }
        public void NetClose()
        {
            if (myNetworkStream != null) myNetworkStream.Close();
            if (m_Net != null) m_Net.Close();
        }
        public int DataAvailable()
        {
            // Bytes waiting to be read, or 0 when no client has been created yet.
            return (m_Net != null) ? m_Net.Available : 0;
        }
        
        public bool SendData(byte[] cmd, int offset, int Length)
        {
            try
            {
                myNetworkStream.Write(cmd, offset, Length);
                return true;
            }
            catch
            {
                return false;
            } 
        }

        public int ReadData(byte[] recieve, int offset, int Length)
        {
            try
            {
                // The target range is zeroed first, so bytes past the returned count read back as
                // 0; a return of 0 means a failure, a timeout or the remote side closing the
                // stream.
                System.Array.Clear(recieve, offset, Length);
                return myNetworkStream.Read(recieve, offset, Length);
            }
            catch
            {
                //失敗不執行 return 0；
                return 0;
            }
        }
        public int ReadData_NC(byte[] recieve, int offset, int Length)
        {
            try
            {
                // Unlike ReadData, the buffer is not cleared first.
                return myNetworkStream.Read(recieve, offset, Length);
            }
            catch
            {
                //失敗不執行 return 0；
                return 0;
            }
        }
        public int ClearReadBuffer()
        {
            int result = 0;
            try
            {
                // Available is sampled once and that many bytes are read one at a time; the loop
                // stops early if the stream ends, but the sampled count is still returned, e.g. 5
                // waiting bytes gives five ReadByte calls and a result of 5. -1 means the call
                // threw, including before any connection.
                result = m_Net.Available;
                for (int i = 0; i < result; i++)
                {
                    if (myNetworkStream.ReadByte() == -1)
                        break;
                }
                return result;
            }
            catch
            {
                return -1;
            }
        }
        public bool IsConnected()
        {
            return (m_Net != null) && (m_Net.Connected);
        }
        public int RecieveBufferSize
        {
            get
            {
                return m_Net.ReceiveBufferSize;
            }
            set
            {
                m_Net.ReceiveBufferSize=value;
            }
        }

        /// <summary>
        /// This writes the socket receive timeout, the same setting NetConnect sets to 500 ms
        /// through the stream, so whichever is set last applies.
        /// </summary>
        public int ReadTimeout
        {
            get
            {
                return m_Net.ReceiveTimeout;
            }
            set
            {
                m_Net.ReceiveTimeout = value;
            }
        }

        public int SendBufferSize
        {
            get
            {
                return m_Net.SendBufferSize;
            }
            set
            {
                m_Net.SendBufferSize = value;
            }
        }

        public int SendTimeout
        {
            get
            {
                return m_Net.SendTimeout;
            }
            set
            {
                m_Net.SendTimeout = value;
            }
        }


    }

    /// <summary>
    /// Buffer and timeout members map to the TcpClient, data members to its stream.
    /// </summary>
    public interface INetconnector
    {
        int RecieveBufferSize { get; set; }
        int ReadTimeout { get; set; }
        int SendBufferSize { get; set; }
        int SendTimeout { get; set; }

        bool NetConnect(System.Net.IPAddress m_IP, int m_port);
        bool NetConnect(System.Net.IPEndPoint m_IPEndPoint);
        bool SendData(byte[] cmd, int offset,int  Length);
        int ReadData(byte[] recieve,int offset,int Length);
        int ReadData_NC(byte[] recieve, int offset, int Length);
        int ClearReadBuffer();
        bool IsConnected();
        int DataAvailable();
        void NetClose();
    }
}
