/*
 * Keeps one serial device object per configured port id, plus a background thread. On each pass
 * the thread connects every device and polls the PH addresses of the collectors, then pauses 500
 * ms. UpdateCom rebuilds the device set from ComData: ports that are gone or that changed kind are
 * dropped, new ports get a RelayBoard, ScaleReader or Collector by kind, and every kept device
 * gets its current port name. UpdateCollector maps each collector id to the distinct PH addresses
 * used by the tanks. Callers reach devices through GetCom and the typed getters, which give null
 * when the id is unknown or the device is of another type.
 */
using Ferment4Data;
using Ferment4Data.Models;
using Ferment4Device;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ferment4Core
{
    /// <summary>
    /// 设备管理：每个通讯口一个设备，后台保持连接并读取PH
    /// </summary>
    public static class DeviceManager
    {
        // 后台循环间隔
        private const int SLEEP_TIME = 500;

        /// <summary>
        /// Guards mDevices and mComs. The loop holds it only to copy the list and around Connect,
        /// so calls such as GetPH run without it.
        /// </summary>
        private static readonly object mLock = new object();

        // 通讯口Id对应的设备与配置
        private static Dictionary<int, SerialDevice> mDevices = new Dictionary<int, SerialDevice>();
        private static Dictionary<int, ComModel> mComs = new Dictionary<int, ComModel>();

        // 采集器Id对应的PH地址
        private static Dictionary<int, List<int>> mPhAddrs = new Dictionary<int, List<int>>();

        private static Thread mThread;
        private static bool mIsRun;

        /* 启动 */
        public static void Start()
        {
            UpdateCom();
            UpdateCollector();
            mIsRun = true;
            mThread = new Thread(task) { IsBackground = true };
            mThread.Start();
        }

        /* 停止后台循环并释放设备 */
        public static void Stop()
        {
            mIsRun = false;
            lock (mLock)
            {
                // The keys are copied with ToList because drop removes entries from the dictionary
                // being walked.
                foreach (var id in mDevices.Keys.ToList())
                {
                    drop(id);
                }
            }
        }

        public static bool IsRun()
        {
            return mThread != null && mThread.IsAlive;
        }

        public static SerialDevice GetCom(int id)
        {
            lock (mLock)
            {
                return mDevices.TryGetValue(id, out var device) ? device : null;
            }
        }

        /* 控制器 */
        public static RelayBoard GetZs(int id)
        {
            return GetCom(id) as RelayBoard;
        }

        /* 称重 */
        public static WeighScale GetWw(int id)
        {
            return GetCom(id) as WeighScale;
        }

        /* 采集器 */
        public static Collector GetCollector(int id)
        {
            return GetCom(id) as Collector;
        }

        /* 重新读取通讯口配置 */
        public static void UpdateCom()
        {
            var list = ComData.GetList();
            lock (mLock)
            {
                foreach (var id in mDevices.Keys.ToList())
                {
                    // A device is dropped when its id is gone or its kind changed. A changed kind
                    // then gets a new object in the loop below, because the id is no longer in
                    // mDevices.
                    if (!list.Any(c => c.Id == id && c.Kind == mComs[id].Kind))
                    {
                        drop(id);
                    }
                }
                foreach (var com in list)
                {
                    if (!mDevices.ContainsKey(com.Id))
                    {
                        SerialDevice device = com.Kind switch
                        {
                            ComData.KIND_CTRL => new RelayBoard(),
                            ComData.KIND_SCALE => new ScaleReader(),
                            ComData.KIND_COLLECTOR => new Collector(),
                            _ => null
                        };
                        if (device == null)
                        {
                            // An unknown kind gets no device and no mComs entry, so GetCom returns
                            // null for that id.
                            continue;
                        }
                        mDevices[com.Id] = device;
                    }
                    // 名称改变时由Connect重新连接
                    mDevices[com.Id].SetPortName(com.Com);
                    // Kept so the next UpdateCom can tell whether the kind of this id changed.
                    mComs[com.Id] = com;
                }
            }
        }

        /* 重新读取各采集器的PH地址 */
        public static void UpdateCollector()
        {
            // Example: tanks with (collector 3, PH 5), (3, 5), (3, 7) and (0, 2) give {3: [5, 7]};
            // ids or addresses of 0 or less are left out. The dictionary is replaced whole, so the
            // loop picks it up on its next lookup.
            mPhAddrs = FermentData.GetList()
                .Where(t => t.CollectorId > 0 && t.PhAddr > 0)
                .GroupBy(t => t.CollectorId)
                .ToDictionary(g => g.Key, g => g.Select(t => t.PhAddr).Distinct().ToList());
        }

        private static void drop(int id)
        {
            // The caller must hold mLock, and the id must exist, or the indexer throws
            // KeyNotFoundException.
            var device = mDevices[id];
            mDevices.Remove(id);
            mComs.Remove(id);
            if (device is WeighScale scale)
            {
                // A PlatformNotSupportedException from Abort is ignored, so DisConnect still runs
                // afterwards.
                try
                {
                    scale.Abort();
                }
                catch (PlatformNotSupportedException)
                {
                    // 停止标志已设置，线程自行结束
                }
            }
            device.DisConnect();
        }

        private static void task()
        {
            while (mIsRun)
            {
                List<KeyValuePair<int, SerialDevice>> devices;
                lock (mLock)
                {
                    // Copying under the lock lets the pass do slow port I/O without holding mLock,
                    // and UpdateCom can change mDevices meanwhile.
                    devices = mDevices.ToList();
                }
                foreach (var one in devices)
                {
                    if (!mIsRun)
                    {
                        break;
                    }
                    try
                    {
                        // The containment check and Connect share one lock, so a concurrent drop
                        // cannot come between them.
                        lock (mLock)
                        {
                            // 已移除的设备不再打开端口
                            if (mDevices.ContainsValue(one.Value))
                            {
                                one.Value.Connect();
                            }
                        }
                        // Addresses come from UpdateCollector. FermentTask.autoHot reads this
                        // collector's Fault and Value entries for a tank's PhAddr.
                        if (one.Value is Collector collector && mPhAddrs.TryGetValue(one.Key, out var addrs))
                        {
                            foreach (var addr in addrs)
                            {
                                collector.GetPH(addr);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                Thread.Sleep(SLEEP_TIME);
            }
        }
    }
}
