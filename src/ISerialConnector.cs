using System.IO.Ports;

namespace ConnectorTool
{
    /// <summary>
    /// 將Interface 屬性設定為 public
    /// </summary>
    /// <remarks>References: 
    ///         http://msdn.microsoft.com/zh-tw/library/system.runtime.interopservices.cominteropattributeexception.aspx</remarks> 
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface ISerialConnector
    {
        /// <summary>
        /// 設置程序所需要控制的串口控件
        /// </summary>
        /// <param name="m_port">串口控件</param>
        void SetSerialItem(SerialPort m_port);
        /// <summary>
        /// 清除串口對象
        /// </summary>
        void ClearSerialItem();


        #region 串口操作管理
        /// <summary>
        /// 開啟串口
        /// </summary>
        /// <returns>開啟成功回true.</returns>
        bool OpenPort();
        /// <summary>
        /// 開啟串口
        /// </summary>
        /// <param name="buadrate">波特率</param>
        bool OpenPort(int buadrate);
        /// <summary>
        /// Opens the named port at the given baud rate; in SerialConnector any open port is closed
        /// first and failure gives false rather than an exception.
        /// </summary>
        bool OpenPort(string Portname, int buadrate);
        /// <summary>
        /// 開啟串口
        /// </summary>
        /// <param name="Portname">串口名</param>
        /// <param name="buadrate">波特率</param>
        /// <param name="timeout">讀寫計時</param>
        bool OpenPort(string Portname, int buadrate, int timeout);
        /// <summary>
        /// 關閉串口
        /// </summary>
        /// <returns>成功 =True</returns>
        bool ClosePort();
        /// <summary>
        /// COM是否已開
        /// </summary>
        bool IsOpen();
        #endregion
        #region 串口操作
        /// <summary>
        /// 送數據
        /// </summary>
        /// <param name="cmd">Tx數據</param>
        /// <param name="offset">data位移</param>
        /// <param name="Length">送的長度.</param>
        bool SendData(byte[] cmd, int offset, int Length);

        /// <summary>
        /// 收數據.
        /// </summary>
        /// <param name="buf">存放收到的數據的buf</param>
        /// <param name="offset">存buf的位移</param>
        /// <param name="Len">收到得資料長度</param>
        int ReadData(byte[] buf, int offset, int Len);
        /// <summary>
        /// 收數據.NC
        /// </summary>
        /// <param name="buf">存放收到的數據的buf</param>
        /// <param name="offset">存buf的位移</param>
        /// <param name="Len">收到得資料長度</param>
        int ReadData_NC(byte[] buf, int offset, int Len);
        /// <summary>
        /// 清空緩衝區
        /// </summary>
        void ClearReadBuf();
        /// <summary>
        /// Drops bytes not yet sent, the transmit counterpart of ClearReadBuf.
        /// </summary>
        void ClearWriteBuf();
        #endregion
        #region 串口訊號

        /// <summary>
        /// 波特率.
        /// </summary>
        int Buadrate
        {
            // Baud rate of the port; the OpenPort overloads that take a rate also set it.
            get;
            set;
        }
        /// <summary>
        /// Break, Rts and Dtr drive the line signals; in SerialConnector they map to BreakState,
        /// RtsEnable and DtrEnable.
        /// </summary>
        bool Break { get; set; }
        bool Rts { get; set; }
        bool Dtr { get; set; }
        /// <summary>
        /// 串口名.
        /// </summary>
        string PortName { get; set; }
        /// <summary>
        /// 讀取超时時間
        /// </summary>
        int ReadTimeout { get; set; }
        /// <summary>
        /// 寫超時時間
        /// </summary>
        int WriteTimeout { get; set; }
        /// <summary>
        /// 緩衝區內資料數量_Rx
        /// </summary>
        int GetReadBufferNum { get; }
        /// <summary>
        /// 緩衝區內資料數量_Tx
        /// </summary>
        int GetWriteBufferNum { get; }


        #endregion

    }
}
