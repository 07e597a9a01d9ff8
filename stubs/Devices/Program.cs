/*
 * Stand-in for the station's serial devices: the relay board, the weighing scales and the
 * PH/temperature collector. A console program that answers Modbus RTU (functions 03 and 06) on the
 * serial ports named on its command line, as RelayBoard, ScaleReader and Collector expect them:
 *   relay board: address RelayBoard.ADDR, RelayBoard.DEFAULT_BAUD; register n-1 holds channel n
 *                (1 open, 0 closed); writing register 52 sets all RelayBoard.NUM channels;
 *   scale:       address 1 at 9600 baud, as ScaleReader uses; registers 2 and 3 hold the weight
 *                as one 32-bit count, high word first, register 7 its decimal places;
 *   collector:   Collector.DEFAULT_BAUD, one Modbus address a tank; register 2 holds PH x100,
 *                register 4 the temperature x10.
 * Usage:    dotnet run --project stubs/Devices -- relay=PORT scale=PORT [scale=PORT] collector=PORT
 * Commands: weight KG [N]      the weight of the N-th scale on the command line (1 if left out)
 *           ph ADDR PH TEMP    the PH and temperature at a collector address
 * Each write it receives is printed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Threading;
using Ferment4Device;
using Modbus.Utility;

namespace Devices
{
    /// <summary>
    /// 一个串口上的模拟设备
    /// </summary>
    public abstract class SimDevice
    {
        protected abstract int Baud { get; }

        protected abstract bool Serves(byte addr);

        protected abstract ushort Read(byte addr, int register);

        protected abstract void Write(byte addr, int register, ushort value);

        /* 打开串口并在后台应答 */
        public void Serve(string portName)
        {
            var port = new SerialPort(portName, Baud);
            port.Open();
            new Thread(() => loop(port)) { IsBackground = true }.Start();
        }

        private void loop(SerialPort port)
        {
            var frame = new List<byte>();
            try
            {
                while (true)
                {
                    frame.Add((byte)port.ReadByte());
                    if (frame.Count < 8)
                    {
                        continue;
                    }
                    var request = frame.ToArray();
                    if (!Serves(request[0]) || !ModbusUtility.CheckCrc(request, 8))
                    {
                        // 不是给本设备的完整请求，丢掉一个字节重新同步
                        frame.RemoveAt(0);
                        continue;
                    }
                    frame.Clear();
                    var reply = answer(request);
                    port.Write(reply, 0, reply.Length);
                }
            }
            catch (Exception err)
            {
                Console.WriteLine(port.PortName + " closed: " + err.Message);
            }
        }

        private byte[] answer(byte[] request)
        {
            byte addr = request[0];
            byte function = request[1];
            int register = request[2] << 8 | request[3];
            int value = request[4] << 8 | request[5];
            byte[] reply;
            lock (this)
            {
                if (function == 3)
                {
                    reply = new byte[5 + value * 2];
                    reply[2] = (byte)(value * 2);
                    for (int i = 0; i < value; i++)
                    {
                        var word = Read(addr, register + i);
                        reply[3 + i * 2] = (byte)(word >> 8);
                        reply[4 + i * 2] = (byte)word;
                    }
                }
                else if (function == 6)
                {
                    Write(addr, register, (ushort)value);
                    Console.WriteLine("{0} {1}: register {2} = {3}", GetType().Name, addr, register, value);
                    return request;
                }
                else
                {
                    // 不支持的功能码：异常应答
                    reply = new byte[5];
                    reply[2] = 1;
                    function |= 0x80;
                }
            }
            reply[0] = addr;
            reply[1] = function;
            ModbusUtility.AddCrc(reply);
            return reply;
        }
    }

    public class Relay : SimDevice
    {
        private readonly ushort[] mChannels = new ushort[RelayBoard.NUM];

        protected override int Baud => RelayBoard.DEFAULT_BAUD;

        protected override bool Serves(byte addr) => addr == RelayBoard.ADDR;

        protected override ushort Read(byte addr, int register)
        {
            return register < RelayBoard.NUM ? mChannels[register] : (ushort)0;
        }

        protected override void Write(byte addr, int register, ushort value)
        {
            if (register == 52)
            {
                Array.Fill(mChannels, value);
            }
            else if (register < RelayBoard.NUM)
            {
                mChannels[register] = value;
            }
        }
    }

    public class Scale : SimDevice
    {
        // 小数位数
        private const int DECIMALS = 1;

        private double mWeight;

        protected override int Baud => 9600;

        protected override bool Serves(byte addr) => addr == 1;

        public void SetWeight(double weight)
        {
            lock (this)
            {
                mWeight = weight;
            }
        }

        protected override ushort Read(byte addr, int register)
        {
            var count = (uint)(int)Math.Round(mWeight * Math.Pow(10, DECIMALS));
            switch (register)
            {
                case 2:
                    return (ushort)(count >> 16);
                case 3:
                    return (ushort)count;
                case 7:
                    return DECIMALS;
                default:
                    return 0;
            }
        }

        protected override void Write(byte addr, int register, ushort value)
        {
        }
    }

    public class PhCollector : SimDevice
    {
        // 地址对应PH与温度
        private readonly Dictionary<int, double[]> mValues = new Dictionary<int, double[]>();

        protected override int Baud => Collector.DEFAULT_BAUD;

        /// <summary>
        /// Every address is answered here, broadcast address 0 included, whereas a Modbus RTU slave
        /// sends no reply to a broadcast.
        /// </summary>
        protected override bool Serves(byte addr) => true;

        public void SetValue(int addr, double ph, double temp)
        {
            lock (this)
            {
                mValues[addr] = new[] { ph, temp };
            }
        }

        protected override ushort Read(byte addr, int register)
        {
            var value = mValues.TryGetValue(addr, out var v) ? v : new[] { 7.0, 25.0 };
            switch (register)
            {
                case 2:
                    return (ushort)Math.Round(value[0] * 100);
                case 4:
                    return (ushort)Math.Round(value[1] * 10);
                default:
                    return 0;
            }
        }

        protected override void Write(byte addr, int register, ushort value)
        {
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var scales = new List<Scale>();
            var collector = new PhCollector();
            foreach (var arg in args)
            {
                var pair = arg.Split('=', 2);
                switch (pair[0])
                {
                    case "relay":
                        new Relay().Serve(pair[1]);
                        break;
                    case "scale":
                        var scale = new Scale();
                        scale.Serve(pair[1]);
                        scales.Add(scale);
                        break;
                    case "collector":
                        collector.Serve(pair[1]);
                        break;
                    default:
                        Console.WriteLine("unknown argument: " + arg);
                        return;
                }
                Console.WriteLine(pair[0] + " on " + pair[1]);
            }

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (words.Length >= 2 && words[0] == "weight")
                    {
                        var n = words.Length > 2 ? int.Parse(words[2]) : 1;
                        scales[n - 1].SetWeight(double.Parse(words[1], CultureInfo.InvariantCulture));
                    }
                    else if (words.Length == 4 && words[0] == "ph")
                    {
                        collector.SetValue(int.Parse(words[1]), double.Parse(words[2], CultureInfo.InvariantCulture),
                            double.Parse(words[3], CultureInfo.InvariantCulture));
                    }
                    else if (words.Length > 0)
                    {
                        Console.WriteLine("commands: weight KG [N] | ph ADDR PH TEMP");
                    }
                }
                catch (Exception err)
                {
                    Console.WriteLine(err.Message);
                }
            }
            // 标准输入结束后继续应答
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
