/*
 * xUnit tests for Netconnector against a loopback TcpListener. Each test gets a fresh instance, so
 * the constructor starts a listener on a free port and Dispose closes the accepted server link and
 * stops the listener. Connect pairs the connector with the server-side stream. ServerSend pushes
 * bytes and then waits until the connector reports all of them waiting, so the reads that follow
 * do not race the network.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace ConnectorTool.Tests
{
    public class NetconnectorTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS choose a free port, and ListenPort reads back the port it chose.
        /// </summary>
        private readonly TcpListener _Listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly INetconnector _Connector = new Netconnector();
        private TcpClient _Server;

        public NetconnectorTests()
        {
            _Listener.Start();
        }

        private int ListenPort
        {
            get { return ((IPEndPoint)_Listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// 連上監聽端並取得伺服器端的連線
        /// </summary>
        private NetworkStream Connect()
        {
            Assert.True(_Connector.NetConnect(IPAddress.Loopback, ListenPort));
            _Server = _Listener.AcceptTcpClient();
            // The 500 ms timeout keeps server-side reads from hanging when the connector sends
            // nothing.
            _Server.ReceiveTimeout = 500;
            return _Server.GetStream();
        }

        private void ServerSend(string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            _Server.GetStream().Write(data, 0, data.Length);
            // Polls for up to about 2 s; if the count never matches, the asserts that follow fail
            // instead.
            PtyPair.Wait(() => _Connector.DataAvailable() == data.Length);
        }

        public void Dispose()
        {
            if (_Server != null) _Server.Close();
            _Listener.Stop();
        }

        [Fact]
        public void NetConnect_BothForms_ConnectAgainDropsEarlier_NetCloseCloses()
        {
            Assert.False(_Connector.IsConnected());
            NetworkStream first = Connect();
            Assert.True(_Connector.IsConnected());

            Assert.True(_Connector.NetConnect(new IPEndPoint(IPAddress.Loopback, ListenPort)));
            // Reading 0 bytes shows the server saw the first connection end, so connecting again
            // drops the earlier link.
            Assert.Equal(0, first.Read(new byte[1], 0, 1));
            // The second connection is still pending and must be accepted. The test expects
            // IsConnected to stay true even after that peer is closed.
            _Listener.AcceptTcpClient().Close();
            Assert.True(_Connector.IsConnected());

            _Connector.NetClose();
            Assert.False(_Connector.IsConnected());
        }

        [Fact]
        public void NetConnect_NothingListening_ReturnsFalse_NetCloseAndDataAvailableStillWork()
        {
            Assert.Equal(0, _Connector.DataAvailable());
            _Connector.NetClose();
            // With the listener stopped, connects are refused, and both overloads must return
            // false rather than throw.
            _Listener.Stop();
            Assert.False(_Connector.NetConnect(IPAddress.Loopback, ListenPort));
            _Connector.NetClose();
            Assert.False(_Connector.NetConnect(new IPEndPoint(IPAddress.Loopback, ListenPort)));
        }

        [Fact]
        public void SendData_ReachesServer()
        {
            NetworkStream server = Connect();
            Assert.True(_Connector.SendData(Encoding.ASCII.GetBytes("xxPING"), 2, 4));
            byte[] buf = new byte[4];
            int got = 0;
            // TCP may deliver fewer bytes per Read, so the loop runs until all 4 have arrived.
            while (got < 4)
                got += server.Read(buf, got, 4 - got);
            Assert.Equal("PING", Encoding.ASCII.GetString(buf));
        }

        [Fact]
        public void ReadData_ClearsBuffer_ReadData_NC_KeepsIt_AndTimeout()
        {
            Connect();
            byte[] buf = Encoding.ASCII.GetBytes("zzzzz");
            ServerSend("ab");
            // ReadData zeros its whole window before filling it: window 0..3 becomes a,b,0,0, and
            // index 4 keeps z.
            Assert.Equal(2, _Connector.ReadData(buf, 0, 4));
            Assert.Equal("ab\0\0z", Encoding.ASCII.GetString(buf));

            ServerSend("c");
            // ReadData_NC writes only what arrives, so c lands at index 3 and nothing else in the
            // window changes.
            Assert.Equal(1, _Connector.ReadData_NC(buf, 3, 2));
            Assert.Equal("ab\0cz", Encoding.ASCII.GetString(buf));

            ServerSend("d");
            Assert.Equal(1, _Connector.ReadData(buf, 1, 3));
            // Window 1..3 is cleared first, then d goes to index 1.
            Assert.Equal("ad\0\0z", Encoding.ASCII.GetString(buf));

            // With nothing pending, ReadData returns 0 once its wait ends.
            Assert.Equal(0, _Connector.ReadData(buf, 0, 4));
        }

        [Fact]
        public void DataAvailable_CountsWaiting_ClearReadBufferDrainsIt()
        {
            Connect();
            ServerSend("12345");
            Assert.Equal(5, _Connector.DataAvailable());
            // ClearReadBuffer returns how many bytes it discarded, here 5.
            Assert.Equal(5, _Connector.ClearReadBuffer());
            Assert.Equal(0, _Connector.DataAvailable());
        }
    }
}
