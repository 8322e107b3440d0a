/*
 * Wraps a serial port for sending, one-off reads and a background monitor. Without the monitor,
 * Send and Read open the port, do their work and close it again. With it, the monitor thread keeps
 * the port open and polls it every 500 ms, appending incoming bytes to a buffer. It raises Monitor
 * once the buffer starts with byte 0x7B and ends with 0x7D, then empties the buffer. Errors in the
 * monitor loop stop the monitor. TransformToBytes and the static lists stand apart from the port.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace RangeProtocol
{
    /// <summary>
    /// 协议数据传送代理方法
    /// </summary>
    /// <param name="sender">调用对象</param>
    /// <param name="e">代理参数</param>
    public delegate void SerialMonitorDelegate(object sender, byte[] e);

    /// <summary>
    /// 串口通讯工具
    /// </summary>
    public class SerialProtocol
    {
        #region Virable

        /// <summary>
        /// 串口名称
        /// </summary>
        private string _comPort;

        private int _baudRate;
        private Parity _parity;
        private StopBits _stopBits;
        private int _dataBits;

        private SerialPort _serial;

        private Thread _monitorThread;

        private const int ProtocolLen = 3; //协议长度数量

        /// <summary>
        /// Bytes received since the last raised frame. StartMonitor and each raised frame reset it
        /// to empty, and StopMonitor sets it to null.
        /// </summary>
        private byte[] _reciveData;

        #endregion

        #region Property

        /// <summary>
        /// 线程是否运行中
        /// </summary>
        public bool IsMonitorRunning { get; private set; }

        /// <summary>
        /// 串口打开状态
        /// </summary>
        public bool IsOpened
        {
            get { return _serial.IsOpen; }
        }

        /// <summary>
        /// 串口
        /// </summary>
        public string ComPort
        {
            get { return _comPort; }
        }

        #endregion

        #region Event

        /// <summary>
        /// 监测到串口数据时触发的事件
        /// </summary>
        public event SerialMonitorDelegate Monitor;

        #endregion

        /// <summary>
        /// 构造SerialProtocol类的新实例
        /// </summary>
        /// <param name="port">用电脑上的通讯端口</param>
        public SerialProtocol(String port)
        {
            // Defaults to 9600 baud, no parity, 8 data bits and one stop bit.
            Init(port, 9600, Parity.None, 8, StopBits.One);
        }

        /// <summary>
        /// 构造SerialProtocol类的新实例
        /// </summary>
        /// <param name="port">通讯端口</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="parity">校验位</param>
        /// <param name="dataBits">数据位</param>
        /// <param name="stopBits">停止位</param>
        public SerialProtocol(String port, Int32 baudRate, Parity parity, Int32 dataBits, StopBits stopBits)
        {
            Init(port, baudRate, parity, dataBits, stopBits);
        }

        private void Init(string port, Int32 baudRate, Parity parity, Int32 dataBits, StopBits stopBits)
        {
            _comPort = port;
            _baudRate = baudRate;
            _parity = parity;
            _dataBits = dataBits;
            _stopBits = stopBits;

            _serial = new SerialPort(_comPort, _baudRate, _parity, _dataBits, _stopBits);
            IsMonitorRunning = false;
        }

        #region 触发事件

        protected virtual void OnMonitor(byte[] arguments)
        {
            // Runs on the monitor thread. Any exception here, including one from a handler,
            // reaches the loop's catch and stops the monitor.
            Monitor.Invoke(this, arguments);
        }

        #endregion

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="dataString">要发送的字符串</param>
        public void Send(String dataString)
        {
            // Encoding.Default uses the machine's current code page, so the bytes for non-ASCII
            // text depend on the system.
            var data = Encoding.Default.GetBytes(dataString);
            Send(data);
        }

        public void Send(byte[] data)
        {
            try
            {
                // While monitoring, the port is already held open by the monitor thread. Otherwise
                // it is opened just for this write, and errors such as a busy port are ignored.
                if (IsMonitorRunning)
                {
                    _serial.Write(data, 0, data.Length);
                }
                else
                {
                    _serial.Open();
                    _serial.Write(data, 0, data.Length);
                    _serial.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// 读取
        /// </summary>
        public string Read()
        {
            return Read(1000);
        }

        /// <summary>
        /// 读取
        /// </summary>
        public string Read(int timeOut)
        {
            // While the monitor runs, this returns the text "Running" instead of touching the
            // port.
            if (IsMonitorRunning)
                return "Running";

            byte[] data;

            _serial.ReadTimeout = timeOut;

            try
            {
                //访问串口
                _serial.Open();
                // BytesToRead is taken right after Open, so only bytes already waiting are
                // requested, and the method does not wait for more.
                data = new byte[_serial.BytesToRead];
                _serial.Read(data, 0, data.Length);
                _serial.Close();
            }
            catch
            {
                _serial.Close();
                // Every failure, including the port not opening, yields "TimeOut", not only a read
                // timeout.
                return "TimeOut";
            }

            return Encoding.Default.GetString(data);
        }

        /// <summary>
        /// 启动线程
        /// </summary>
        public void StartMonitor()
        {
            // The buffer and flag are set before the thread starts, so the loop sees
            // IsMonitorRunning true and a non-null buffer.
            _reciveData = new byte[0];
            IsMonitorRunning = true;
            _monitorThread = new Thread(OnReceived) { Name = "SerialPortReceived" };
            _monitorThread.Start();
        }

        /// <summary>
        /// 停止线程
        /// </summary>
        public void StopMonitor()
        {
            if (!IsMonitorRunning)
                return;

            // StopMonitor is also called from the monitor thread on errors. That thread is not
            // aborted then, as the abort would end this call too; it leaves its loop on the flag.
            // Any other caller aborts it, which skips the Close at the end of OnReceived, so the
            // port is closed here.
            if (Thread.CurrentThread != _monitorThread)
            {
                _monitorThread.Abort();
                _monitorThread.Join();
            }
            _serial.Close();
            IsMonitorRunning = false;
            // After this, _reciveData stays null until the next StartMonitor.
            _reciveData = null;
        }

        /// <summary>
        /// 获取串口列表
        /// </summary>
        public static string[] SerialPortList
        {
            get { return SerialPort.GetPortNames(); }
        }

        public static int[] BaudRateCollection
        {
            get { return new[] {4800, 9600, 14400, 19200, 38400, 115200}; }
        }

        /// <summary>
        /// 监控方法
        /// </summary>
        private void OnReceived()
        {
            // If Open fails, StopMonitor runs on this thread and clears IsMonitorRunning, so the
            // loop below is skipped.
            if (!IsOpened)
            {
                try
                {
                    _serial.ReadTimeout = 1000;
                    _serial.Open();
                }
                catch
                {
                    StopMonitor();
                }
            }

            if (_serial != null)
            {
                while (IsMonitorRunning)
                {
                    try
                    {
                        // Because polling runs every 500 ms, a frame can arrive across several
                        // polls; bytes keep accumulating until the end check passes.
                        Thread.Sleep(500);
                        int rcLen = _serial.BytesToRead;

                        //没有数据就跳过
                        if (rcLen <= 0) continue;
                        var buffers = new byte[rcLen];
                        _serial.Read(buffers, 0, rcLen);

                        if (buffers.Length == 0) continue;

                        _reciveData = _reciveData.Concat(buffers).ToArray();
                        // Each byte becomes two hex characters, so the checks below test exactly
                        // the first and last byte. Example: 7B 01 7D gives "7B017D" and is raised
                        // as one frame, while 7B 01 alone waits for more.
                        var stringBuffer = BitConverter.ToString(_reciveData, 0).Replace("-", string.Empty).ToUpper().Trim();

                        //如果没有头部和尾部标示跳过
                        if (!stringBuffer.StartsWith("7B") || !stringBuffer.EndsWith("7D")) continue;

                        {
                            OnMonitor(_reciveData);
                            _reciveData = new byte[0];
                        }
                    }
                    catch
                    {
                        // Called from this thread, StopMonitor only clears the flag, and the while
                        // condition then ends the loop.
                        StopMonitor();
                    }
                }

                _serial.Close();
            }
        }

        /// <summary>
        /// 字符转字节流
        /// </summary>
        public static byte[] TransformToBytes(string hexStr)
        {
            // Example: "7B 01 7D" becomes "7B017D" and then bytes 0x7B, 0x01, 0x7D. An odd
            // trailing character is ignored, and any non-hex pair makes the result null.
            var item = hexStr.Replace(" ", string.Empty);

            try
            {
                var result = new byte[item.Length / 2];
                for (var i = 0; i < item.Length / 2; i++)
                    result[i] = Convert.ToByte(item.Substring(i * 2, 2), 16);
                return result;
            }
            catch
            {
                return null;
            }
        }
    }
}
