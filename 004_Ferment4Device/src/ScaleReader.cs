/*
 * Polls a Modbus RTU weighing indicator on a background thread that the constructor starts,
 * updating Weight about every 50 ms plus read time. Each pass reads six holding registers from
 * address 2 of station 1. It joins the first two into a 32-bit count, scales the count by a power
 * of ten taken from the sixth, and reports any change larger than 50 kg between readings through
 * ErrorLog. Until Connect opens the port the loop just sleeps; Abort ends it.
 */
using Modbus.Device;
using Modbus.Utility;
using System;
using System.Threading;

namespace Ferment4Device
{
    public class ScaleReader : WeighScale
    {
        private const byte ADDR = 0x01;
        private const ushort RATE_START = 0x0002;
        private const int TIME_OUT = 500;
        private const ushort RATE_LEN = 0x06;
        private const int DEFAULT_BAUD = 9600;

        /// <summary>
        /// 当出现大于50KG怀疑为异常
        /// </summary>
        private const double ERROR_WEIGHT = 50;

        private Thread mThread;
        private const int SLEEP_TIME = 50;

        public ScaleReader()
        {
            // The thread starts before any port name is set. The loop copes with this because it
            // checks IsConnect on every pass.
            mThread = new Thread(task);
            mThread.Start();
        }

        protected override void BeforeConnect()
        {
            base.BeforeConnect();
            Port.BaudRate = DEFAULT_BAUD;
        }


        /// <summary>
        /// 是否中止
        /// </summary>
        private bool isAbort;

        /// <summary>
        /// Stays false until the first successful read, so the first value is never compared
        /// against the initial zero weight.
        /// </summary>
        private bool mIsInit;

        /// <summary>
        /// The flag makes the loop stop at its next check; aborting the thread also breaks out of a
        /// read or sleep already in progress.
        /// </summary>
        public override void Abort()
        {
            if (mThread != null)
            {
                isAbort = true;
                mThread.Abort();
            }
        }

        /// <summary>
        /// 处理数据
        /// </summary>
        private void task()
        {
            while (!isAbort)
            {
                try
                {
                    if (IsConnect)
                    {
                        ModbusSerialMaster mm = ModbusSerialMaster.CreateRtu(Port);
                        mm.Transport.ReadTimeout = TIME_OUT;

                        var word = mm.ReadHoldingRegisters(ADDR, RATE_START, RATE_LEN);
                        var old = this.Weight;

                        // word[0] is the high half and word[1] the low half. Casting to int reads
                        // the count as signed. word[5] acts as the decimal count: raw 12345 with
                        // word[5] = 2 gives 123.45.
                        this.Weight = (int)ModbusUtility.GetUInt32(word[0], word[1]) * Math.Pow(10, -word[5]);

                        if (mIsInit)
                        {
                            // Compares in both directions, so 10 kg to 70 kg and 70 kg to 10 kg
                            // are both logged. The new weight is still kept.
                            if ((old - this.Weight > ERROR_WEIGHT) || (this.Weight - old > ERROR_WEIGHT))
                            {
                                SendErrorLog(string.Format("跳称：{0:f2}KG到{1:f2}KG", old, this.Weight));
                            }
                        }
                        mIsInit = true;

                        IsFault = false;
                    }
                    else
                    {
                        if (ImitateMode)
                        {
                            IsFault = false;
                        }
                    }
                }
                catch (Exception err)
                {
                    // A failed read marks a fault, counts it and forwards the message to Log; the
                    // loop then carries on with the next pass.
                    IsFault = true;
                    TimeoutError++;
                    SendLog(err.Message);
                }
                // Wrapped so that an exception thrown from the sleep cannot end the polling loop.
                try
                {
                    Thread.Sleep(SLEEP_TIME);
                }
                catch (Exception)
                {

                }
            }
        }
    }
}
