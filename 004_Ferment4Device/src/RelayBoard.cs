/*
 * Switches numbered outputs on a Modbus RTU relay board at station 1, using the port that
 * SerialDevice opens. Each command locks the instance, builds an RTU master on Port and writes one
 * holding register: register (num - 1) for a single output, register 52 for all of them. After a
 * successful write it updates mNumStatus, a local record of which numbers are believed on.
 * GetNumStatus reads only that record, while QueryNum asks the board and leaves the record alone.
 * Every command sets IsFault and counts failures in TimeoutError; in debug mode it also reports
 * through Log. With no open port and ImitateMode set, commands succeed and change only the record.
 */
using Modbus.Device;
using Modbus.Utility;
using System;
using System.Collections.Concurrent;

namespace Ferment4Device
{
    /// <summary>
    /// 设备通讯
    /// </summary>
    public class RelayBoard : SerialDevice
    {
        /// <summary>
        /// Applied in BeforeConnect, replacing the base default of 9600 before the port opens.
        /// </summary>
        public const int DEFAULT_BAUD = 38400;

        // 通讯超时时间
        public const int TIMEOUT = 1000;

        // 固定的站
        public const int ADDR = 0x01;

        // 固定的号值
        public const int NUM = 11 + 37;

        // 记录各个每个通讯号是否打开
        private ConcurrentDictionary<int, bool> mNumStatus = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Calls base first so parity is set, then overrides the baud rate the base just assigned.
        /// </summary>
        protected override void BeforeConnect()
        {
            base.BeforeConnect();
            Port.BaudRate = DEFAULT_BAUD;
        }

        /// <summary>
        /// 调试时通过日志报告发送的命令及结果
        /// </summary>
        private void debugLog(string command, bool isSuccess)
        {
            // Messages are only emitted in debug mode; each one pairs the command text with a
            // success or failure word.
            if (IsDebug)
            {
                SendLog(string.Format("{0}：{1}", command, isSuccess ? "成功" : "失败"));
            }
        }

        /// <summary>
        /// Answers from the local record without touching the port. Numbers never opened, or
        /// removed by CloseAllNum, count as closed.
        /// </summary>
        public bool GetNumStatus (int num)
        {
            return mNumStatus.TryGetValue(num, out var isOpen) && isOpen;
        }

        /// <summary>
        /// 打开该号
        /// </summary>
        /// <param name="num">设备号</param>
        public bool OpenNum(int num)
        {
            // All board commands share this lock, so a request and its reply are never mixed with
            // another command's traffic.
            lock (this)
            {
                bool isSuccess = false;
                if (IsConnect)
                {
                    try
                    {
                        ModbusSerialMaster mm = ModbusSerialMaster.CreateRtu(Port);
                        mm.Transport.ReadTimeout = TIMEOUT;
                        // Register addresses are zero-based: number 1 writes register 0, and
                        // number 48 writes register 47. A value of 1 switches the output on.
                        mm.WriteSingleRegister(ADDR, (ushort)(num - 1), 1);
                        // Updated only after the write returns without an exception, so a failed
                        // write leaves the previous recorded state.
                        mNumStatus[num] = true;

                        isSuccess = true;
                    }
                    catch (Exception)
                    {
                        // Any exception is counted here, not only timeouts, and isSuccess stays
                        // false.
                        TimeoutError++;
                    }
                }
                else
                {
                    if (ImitateMode)
                    {
                        mNumStatus[num] = true;

                        isSuccess = true;
                    }
                }
                // Reflects only the latest command, so a later success clears an earlier fault.
                IsFault = !isSuccess;
                debugLog("打开" + num, isSuccess);
                return isSuccess;
            }
        }

        public bool CloseNum(int num)
        {
            lock (this)
            {
                bool isSuccess = false;
                if (IsConnect)
                {
                    try
                    {
                        ModbusSerialMaster mm = ModbusSerialMaster.CreateRtu(Port);
                        mm.Transport.ReadTimeout = TIMEOUT;
                        // Writing 0 to the same register switches the output off.
                        mm.WriteSingleRegister(ADDR, (ushort)(num - 1), 0);
                        mNumStatus[num] = false;

                        isSuccess = true;
                    }
                    catch (Exception)
                    {
                        TimeoutError++;
                    }
                }
                else
                {
                    if (ImitateMode)
                    {
                        mNumStatus[num] = false;

                        isSuccess = true;
                    }
                }
                IsFault = !isSuccess;
                debugLog("关闭" + num, isSuccess);
                return isSuccess;
            }
        }

        public bool CloseAllNum()
        {
            lock (this)
            {
                bool isSuccess = false;
                if (IsConnect)
                {
                    try
                    {
                        ModbusSerialMaster mm = ModbusSerialMaster.CreateRtu(Port);
                        mm.Transport.ReadTimeout = TIMEOUT;
                        // Register 52 controls the whole board, and 0 turns everything off. The
                        // record is cleared rather than filled with false; GetNumStatus treats
                        // both the same.
                        mm.WriteSingleRegister(ADDR, 52, 0);
                        this.mNumStatus.Clear();

                        isSuccess = true;
                    }
                    catch (Exception)
                    {
                        TimeoutError++;
                    }
                }
                else
                {
                    if (ImitateMode)
                    {
                        this.mNumStatus.Clear();
                        isSuccess = true;
                    }
                }
                IsFault = !isSuccess;
                debugLog("全部关闭", isSuccess);
                return isSuccess;
            }
        }
        /// <summary>
        /// 打开全部设备
        /// </summary>
        /// <returns></returns>
        public bool OpenAllNum()
        {
            lock (this)
            {
                bool isSuccess = false;
                if (IsConnect)
                {
                    try
                    {
                        ModbusSerialMaster mm = ModbusSerialMaster.CreateRtu(Port);
                        mm.Transport.ReadTimeout = TIMEOUT;
                        // Writing 1 to register 52 turns everything on. The loop then marks
                        // numbers 1 through NUM (48) as open, using the same one-based numbering
                        // as OpenNum.
                        mm.WriteSingleRegister(ADDR, 52, 1);
                        for (int i = 0; i < NUM; i++)
                        {
                            mNumStatus[i + 1] = true;
                        }
                        isSuccess = true;
                    }
                    catch (Exception)
                    {
                        TimeoutError++;
                    }
                }
                else
                {
                    if (ImitateMode)
                    {
                        for (int i = 0; i < NUM; i++)
                        {
                            mNumStatus[i + 1] = true;
                        }
                        isSuccess = true;
                    }
                }
                IsFault = !isSuccess;
                debugLog("全部打开", isSuccess);
                return isSuccess;
            }
        }

        /// <summary>
        /// 是否处于打开状态
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public bool QueryNum(int num)
        {
            // Reads the single register at num - 1, and only a value of exactly 1 counts as open.
            // A closed output, a failed read and a closed port all return false. No imitation
            // branch exists here, so imitation mode also returns false.
            lock (this)
            {
                bool isOpen = false;
                bool isSuccess = false;
                if (IsConnect)
                {
                    try
                    {
                        ModbusSerialMaster mm = ModbusSerialMaster.CreateRtu(Port);
                        mm.Transport.ReadTimeout = TIMEOUT;
                        var st = mm.ReadHoldingRegisters(ADDR, (ushort)(num - 1), 1);
                        if (st[0] == 1)
                        {
                            isOpen = true;
                        }
                        isSuccess = true;
                    }
                    catch (Exception)
                    {
                        TimeoutError++;
                    }
                    // Sits inside the connected branch, so a query made while disconnected leaves
                    // IsFault unchanged.
                    IsFault = !isSuccess;
                }
                debugLog("查询" + num, isSuccess);
                return isOpen;
            }
        }
    }
}
