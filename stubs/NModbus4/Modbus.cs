/*
 * Stand-in for the NModbus4 library, which the NuGet registry reachable here does not serve. It
 * holds only the members that Ferment4Device calls and speaks real Modbus RTU on the given serial
 * port: request frames with a CRC-16, functions 03 (read holding registers) and 06 (write single
 * register). The reply is read within Transport.ReadTimeout and checked for its address,
 * function, length and CRC; a timeout, a bad reply or an exception reply throws.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using Modbus.Utility;

namespace Modbus.Device
{
    /// <summary>
    /// 通讯参数
    /// </summary>
    public class ModbusTransport
    {
        /// <summary>
        /// 等待应答的毫秒数
        /// </summary>
        public int ReadTimeout { get; set; } = 1000;
    }

    /// <summary>
    /// 串口RTU主站
    /// </summary>
    public class ModbusSerialMaster
    {
        private readonly SerialPort mPort;

        private ModbusSerialMaster(SerialPort port)
        {
            mPort = port;
        }

        /// <summary>
        /// NModbus4's Transport.ReadTimeout passes through to the serial port's own timeout. Here
        /// it is a separate value, 1000 ms by default, used as one deadline for the whole reply.
        /// There is also no Retries, so each request is sent once.
        /// </summary>
        public ModbusTransport Transport { get; } = new ModbusTransport();

        public static ModbusSerialMaster CreateRtu(SerialPort port)
        {
            return new ModbusSerialMaster(port);
        }

        /* 功能码03：读保持寄存器 */
        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            // NModbus4 checks before sending that numberOfPoints lies within 1 to 125. This stub
            // makes no such check.
            var reply = request(slaveAddress, 3, startAddress, numberOfPoints, 3 + numberOfPoints * 2 + 2);
            if (reply[2] != numberOfPoints * 2)
            {
                throw new IOException("Modbus应答长度错误");
            }
            var data = new ushort[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
            {
                data[i] = (ushort)(reply[3 + i * 2] << 8 | reply[4 + i * 2]);
            }
            return data;
        }

        /* 功能码06：写单个寄存器，应答为请求的回显 */
        public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
        {
            var reply = request(slaveAddress, 6, registerAddress, value, 8);
            if ((reply[2] << 8 | reply[3]) != registerAddress || (reply[4] << 8 | reply[5]) != value)
            {
                throw new IOException("Modbus应答内容错误");
            }
        }

        private byte[] request(byte slave, byte function, ushort address, ushort value, int replyLength)
        {
            var frame = new byte[] { slave, function, (byte)(address >> 8), (byte)address, (byte)(value >> 8), (byte)value, 0, 0 };
            ModbusUtility.AddCrc(frame);
            mPort.DiscardInBuffer();
            mPort.Write(frame, 0, frame.Length);

            var watch = Stopwatch.StartNew();
            var reply = new byte[replyLength];
            read(reply, 0, 2, watch);
            if (reply[0] != slave || (reply[1] & 0x7F) != function)
            {
                throw new IOException("Modbus应答地址或功能码错误");
            }
            // 异常应答：地址、功能码|0x80、异常码、CRC
            int length = (reply[1] & 0x80) != 0 ? 5 : replyLength;
            read(reply, 2, length - 2, watch);
            if (!ModbusUtility.CheckCrc(reply, length))
            {
                throw new IOException("Modbus应答校验错误");
            }
            if (length == 5)
            {
                // An exception reply throws IOException with the code in its message, where
                // NModbus4 throws SlaveException.
                throw new IOException("Modbus异常应答：" + reply[2]);
            }
            return reply;
        }

        private void read(byte[] buffer, int offset, int count, Stopwatch watch)
        {
            while (count > 0)
            {
                var left = Transport.ReadTimeout - (int)watch.ElapsedMilliseconds;
                if (left <= 0)
                {
                    throw new TimeoutException("Modbus应答超时");
                }
                mPort.ReadTimeout = left;
                int n = mPort.Read(buffer, offset, count);
                offset += n;
                count -= n;
            }
        }
    }
}

namespace Modbus.Utility
{
    public static class ModbusUtility
    {
        /* 高位字在前的两个寄存器合成32位值 */
        public static uint GetUInt32(ushort highOrderValue, ushort lowOrderValue)
        {
            return (uint)highOrderValue << 16 | lowOrderValue;
        }

        /* Modbus CRC-16（多项式0xA001，初值0xFFFF） */
        public static ushort Crc(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        /* 在帧末两字节写入CRC，低字节在前 */
        public static void AddCrc(byte[] frame)
        {
            var crc = Crc(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
        }

        /* 检查帧的前length字节的CRC */
        public static bool CheckCrc(byte[] frame, int length)
        {
            var crc = Crc(frame, length - 2);
            return frame[length - 2] == (byte)crc && frame[length - 1] == (byte)(crc >> 8);
        }
    }
}
