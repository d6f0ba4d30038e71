/*
 * xUnit tests for SerialConnector, most of them against a socat pseudo-terminal pair: the
 * connector opens PtyPair.Port while the test writes and reads through PtyPair.Device. Each test
 * builds its own pair inside using, so the pseudo-terminals and the socat process are gone when it
 * ends. Incoming bytes are awaited with PtyPair.Wait on GetReadBufferNum before reading, so each
 * read sees a known count.
 */
using System.IO.Ports;
using System.Text;
using Xunit;

namespace ConnectorTool.Tests
{
    public class SerialConnectorTests
    {
        /// <summary>
        /// Returns a connector holding an unopened SerialPort for the pair's port; each test opens
        /// it itself.
        /// </summary>
        private static ISerialConnector Attach(PtyPair pair)
        {
            ISerialConnector connector = new SerialConnector();
            connector.SetSerialItem(new SerialPort(pair.Port));
            return connector;
        }

        [Fact]
        public void SetSerialItem_KeepsFirstPort_UntilClearSerialItem()
        {
            using (PtyPair pair = new PtyPair())
            {
                SerialPort first = new SerialPort(pair.Port);
                ISerialConnector connector = new SerialConnector();
                connector.SetSerialItem(first);
                // A second SetSerialItem is expected to be ignored while a port is held, so
                // PortName stays that of the first port.
                connector.SetSerialItem(new SerialPort("/dev/null"));
                Assert.Equal(pair.Port, connector.PortName);
                Assert.True(connector.OpenPort());

                // ClearSerialItem closes the held port and frees the slot, and after that a new
                // SetSerialItem takes effect.
                connector.ClearSerialItem();
                Assert.False(first.IsOpen);
                connector.SetSerialItem(new SerialPort("/dev/null"));
                Assert.Equal("/dev/null", connector.PortName);
            }
        }

        [Fact]
        public void OpenPort_EachForm_OpensAndClosePortCloses()
        {
            using (PtyPair pair = new PtyPair())
            {
                ISerialConnector connector = Attach(pair);
                Assert.True(connector.OpenPort());
                Assert.True(connector.IsOpen());
                Assert.True(connector.ClosePort());
                Assert.False(connector.IsOpen());

                // OpenPort(baud) reopens with a new rate. The next two forms run while the port is
                // already open and must still succeed and apply their settings.
                Assert.True(connector.OpenPort(19200));
                Assert.Equal(19200, connector.Buadrate);
                Assert.True(connector.OpenPort(pair.Port, 38400));
                Assert.Equal(38400, connector.Buadrate);
                // The third argument sets both the read and the write timeout.
                Assert.True(connector.OpenPort(pair.Port, 57600, 300));
                Assert.Equal(300, connector.ReadTimeout);
                Assert.Equal(300, connector.WriteTimeout);
                Assert.True(connector.IsOpen());
                Assert.True(connector.ClosePort());
                Assert.False(connector.IsOpen());
            }
        }

        [Fact]
        public void OpenPort_NoDevice_ReturnsFalse()
        {
            ISerialConnector connector = new SerialConnector();
            connector.SetSerialItem(new SerialPort());
            // A missing device gives false instead of an exception and leaves the port closed.
            Assert.False(connector.OpenPort("/dev/ttyNoSuchDevice", 9600, 300));
            Assert.False(connector.IsOpen());
        }

        [Fact]
        public void SendData_DiscardsWaitingInput_AndPutsBytesOnLine()
        {
            using (PtyPair pair = new PtyPair())
            {
                ISerialConnector connector = Attach(pair);
                Assert.True(connector.OpenPort(pair.Port, 9600, 2000));
                pair.Device.Write("old");
                // Three stale bytes must be waiting before SendData is called, so the empty buffer
                // afterwards shows that SendData discarded them.
                PtyPair.Wait(() => connector.GetReadBufferNum == 3);

                // Offset 2 and count 4 put only PING on the line.
                Assert.True(connector.SendData(Encoding.ASCII.GetBytes("xxPING"), 2, 4));
                Assert.Equal("PING", Encoding.ASCII.GetString(pair.DeviceRead(4)));
                Assert.Equal(0, connector.GetReadBufferNum);
            }
        }

        [Fact]
        public void ReadData_ClearsBuffer_ReadData_NC_KeepsIt_AndTimeouts()
        {
            using (PtyPair pair = new PtyPair())
            {
                ISerialConnector connector = Attach(pair);
                // The 200 ms read timeout keeps the empty reads at the end short.
                Assert.True(connector.OpenPort(pair.Port, 9600, 200));
                byte[] buf = Encoding.ASCII.GetBytes("zzzzz");

                pair.Device.Write("ab");
                PtyPair.Wait(() => connector.GetReadBufferNum == 2);
                Assert.Equal(2, connector.ReadData(buf, 0, 4));
                // Same window rule as the TCP tests: ReadData zeros indices 0..3 before writing
                // ab, and index 4 keeps z.
                Assert.Equal(new byte[] { (byte)'a', (byte)'b', 0, 0, (byte)'z' }, buf);

                pair.Device.Write("c");
                PtyPair.Wait(() => connector.GetReadBufferNum == 1);
                // ReadData_NC leaves its window uncleared, so only index 3 changes.
                Assert.Equal(1, connector.ReadData_NC(buf, 3, 2));
                Assert.Equal("ab\0cz", Encoding.ASCII.GetString(buf));

                pair.Device.Write("d");
                PtyPair.Wait(() => connector.GetReadBufferNum == 1);
                Assert.Equal(1, connector.ReadData(buf, 1, 3));
                Assert.Equal("ad\0\0z", Encoding.ASCII.GetString(buf));

                Assert.Equal(0, connector.ReadData(buf, 0, 4));
                // On timeout the two reads differ: ReadData returns 0 and ReadData_NC returns -1.
                Assert.Equal(-1, connector.ReadData_NC(buf, 0, 4));
            }
        }

        [Fact]
        public void GetReadBufferNum_CountsWaitingBytes_ClearBufsEmptyThem()
        {
            using (PtyPair pair = new PtyPair())
            {
                ISerialConnector connector = Attach(pair);
                Assert.True(connector.OpenPort());
                pair.Device.Write("12345");
                PtyPair.Wait(() => connector.GetReadBufferNum == 5);
                Assert.Equal(5, connector.GetReadBufferNum);

                connector.ClearReadBuf();
                Assert.Equal(0, connector.GetReadBufferNum);
                // Nothing was written, so the write buffer is expected to be empty after
                // ClearWriteBuf.
                connector.ClearWriteBuf();
                Assert.Equal(0, connector.GetWriteBufferNum);
            }
        }

        [Fact]
        public void LineSignals_SetOnOpenPort_ReadBack()
        {
            using (PtyPair pair = new PtyPair())
            {
                ISerialConnector connector = Attach(pair);
                Assert.True(connector.OpenPort());
                // Each signal is set to one state and then to its opposite, so a getter that
                // ignores the setter fails.
                connector.Break = true;
                connector.Rts = false;
                connector.Dtr = true;
                Assert.True(connector.Break);
                Assert.False(connector.Rts);
                Assert.True(connector.Dtr);

                connector.Break = false;
                connector.Rts = true;
                connector.Dtr = false;
                Assert.False(connector.Break);
                Assert.True(connector.Rts);
                Assert.False(connector.Dtr);
            }
        }
    }
}
