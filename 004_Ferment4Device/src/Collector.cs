/*
 * Reads pH and temperature from Modbus RTU slave stations on one serial port, keeping the latest
 * result and a fault flag for each station address. Each GetPH call reads six holding registers,
 * scales two of them and stores the pair in Value; the outcome goes into Fault under the same
 * address. With the port closed and ImitateMode on, the fixed values 6.8 and 23.6 are stored
 * instead.
 */
using Modbus.Device;
using Modbus.Utility;
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Ferment4Device
{
    public class Collector:SerialDevice
    {
        public const int DEFAULT_BAUD = 9600;
        public const int TIMEOUT = 1000;
        public Collector()
        {
            Fault = new Dictionary<int, bool>();
            Value = new Dictionary<int, double[]>();
        }
        /// <summary>
        /// Runs inside SerialDevice.Connect after the base defaults are set and before the port
        /// opens, so this rate is the one used.
        /// </summary>
        protected override void BeforeConnect()
        {
            base.BeforeConnect();
            Port.BaudRate = DEFAULT_BAUD;
        }

        /// <summary>
        /// 各设备的状态
        /// </summary>
        public Dictionary<int, bool> Fault { get; private set; }

        /// <summary>
        /// 各设备的值0=PH,1=温度
        /// </summary>
        public Dictionary<int, double[]> Value { get; private set; }

        /// <summary>
        /// Locks the instance so concurrent calls cannot interleave frames on the port. Registers 0
        /// to 5 are read; index 2 is divided by 100 and index 4 by 10, so raw 680 and 236 give 6.8
        /// and 23.6. Any exception counts as a TimeoutError, and Value keeps its previous entry,
        /// while Fault[addr] is always rewritten.
        /// </summary>
        public bool GetPH(int addr)
        {
            lock (this)
            {
                bool isSuccess = false;
                if (IsConnect)
                {
                    try
                    {
                        ModbusSerialMaster mm = ModbusSerialMaster.CreateRtu(Port);
                        mm.Transport.ReadTimeout = 500;
                        ushort[] ushorts = mm.ReadHoldingRegisters((byte)addr, 0, 6);
                        Value[addr] = new double[2] { ushorts[2] / 100.0, ushorts[4] / 10.0 };
                        isSuccess = true;
                    }
                    catch (Exception)
                    {
                        this.TimeoutError++;
                    }
                }
                else
                {
                    if (ImitateMode)
                    {
                        Value[addr] = new double[2] { 6.8, 23.6 };
                        isSuccess = true;
                    }
                }
                Fault[addr] = !isSuccess;
                return isSuccess;
            }
        }
    }
}
