using System;

namespace Ferment4Device
{
    /// <summary>
    /// 称重设备
    /// </summary>
    public class WeighScale : SerialDevice
    {
        /// <summary>
        /// 当前重量
        /// </summary>
        public double Weight { get; set; }

        /// <summary>
        /// 中止线程
        /// </summary>
        public virtual void Abort()
        { }

        /// <summary>
        /// 记录异常
        /// </summary>
        public event Action<string> ErrorLog;

        public void SendErrorLog(string txt)
        {
            if (ErrorLog != null)
                ErrorLog(txt);
        }
    }
}
