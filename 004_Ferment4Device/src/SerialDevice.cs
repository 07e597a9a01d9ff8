/*
 * Base for the serial Modbus devices. It owns a SerialPort opened under a previously stored name
 * and exposes the counters, flags and log event that subclasses update. Connect rebuilds the port
 * only when there is none, the name changed, or it is closed. It calls the overridable
 * BeforeConnect between creating and opening the port so subclasses can set their own baud rate.
 */
using Modbus.Device;
using System;
using System.IO.Ports;

namespace Ferment4Device
{
    /// <summary>
    /// 设备通讯
    /// </summary>
    public class SerialDevice
    {
        private SerialPort mPort;
        private string mPortName;
        // 通讯超时时间
        private const int PORT_TIMEOUT = 1000;

        // 默认的通讯波特率
        private const int BAUD_RATE = 9600;

        #region 配合modbus的操作
        /// <summary>
        /// Null until the first Connect, which is why subclasses check IsConnect before using it.
        /// </summary>
        protected SerialPort Port
        {
            get { return mPort; }
        }

        /// <summary>
        /// 设备通讯的端口，如果有修改且只打开过则重新连接
        /// </summary>
        /// <param name="portName"></param>
        public void SetPortName(string portName)
        {
            // Only stores the name; the next Connect notices the mismatch with the open port and
            // reopens under the new name.
            mPortName = portName;
        }

        /// <summary>
        /// 默认的端口参数设置，子类可以重写它以改变端口参数
        /// </summary>
        virtual protected void BeforeConnect()
        {
            // Called on the new port before PortName is assigned and before Open. Overrides call
            // base first, because the base resets the baud rate to 9600.
            mPort.Parity = Parity.None;
            mPort.BaudRate = BAUD_RATE;
        }

        /// <summary>
        /// 允许日志
        /// </summary>
        public event Action<string> Log;

        protected void SendLog(string log)
        {
            if (Log != null)
                Log(log);
        }

        /// <summary>
        /// 上一次异常
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// 连接错误
        /// </summary>
        public int ConnectError { get; set; }

        /// <summary>
        /// 读取超时错误
        /// </summary>
        public int TimeoutError { get; set; }

        /// <summary>
        /// 是否模拟设备
        /// </summary>
        public bool ImitateMode { get; set; }

        /// <summary>
        /// 是否故障中
        /// </summary>
        public bool IsFault { get; set; }

        /// <summary>
        /// 打开通讯
        /// </summary>
        public void Connect()
        {
            try
            {
                // An open port with an unchanged name is left as it is, so calling Connect
                // repeatedly does not reopen it.
                if (mPort == null || mPort.PortName != mPortName || !mPort.IsOpen)
                {
                    DisConnect();
                    mPort = new SerialPort();

                    BeforeConnect();

                    mPort.PortName = mPortName;
                    mPort.ReadTimeout = PORT_TIMEOUT;
                    mPort.WriteTimeout = PORT_TIMEOUT;
                    mPort.Open();
                    Error = null;
                }
            }
            catch (Exception)
            {
                // A failure in configuring or opening is counted and recorded in Error. mPort may
                // still hold the unopened port, so IsConnect stays false.
                ConnectError++;
                Error = "无法连接";
            }
        }

        /// <summary>
        /// 关闭通讯
        /// </summary>
        public void DisConnect()
        {
            // Keeps the SerialPort object, so IsConnect turns false and the next Connect builds a
            // fresh port.
            if (mPort != null && mPort.IsOpen)
            {
                mPort.Close();
            }
        }

        /// <summary>
        /// 是否已连接
        /// </summary>
        public bool IsConnect
        {
            get
            {
                return mPort != null && mPort.IsOpen;
            }
        }
        #endregion

        /// <summary>
        /// 调试与正式的区别，为true代表调试
        /// </summary>
        public bool IsDebug { get; set; }
    }
}
