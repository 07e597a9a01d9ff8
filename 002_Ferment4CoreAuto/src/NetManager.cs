/*
 * Polls a registration server from a background thread, once right after Start and then every 3
 * seconds until Stop, sending this machine's id. It records whether the server answered and
 * whether it granted a key. A reply with a non-empty Key is stored in ConfigData together with the
 * account and sets IsKey. Any other outcome, such as no connection, an error status or unreadable
 * JSON, clears IsKey and Account in memory but leaves the stored values alone. Only ClearRegister
 * also wipes the stored values.
 */
using Ferment4Data;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Ferment4Core
{
    /// <summary>
    /// 注册与网络状态：定时向注册服务器查询本机是否已注册
    /// </summary>
    public static class NetManager
    {
        // 注册服务器地址，环境变量FERMENT4_REGISTER_URL可以改为其他地址
        public static string ServerUrl = Environment.GetEnvironmentVariable("FERMENT4_REGISTER_URL") ?? "https://vendor.example/ferment4/register";

        // 查询间隔毫秒数
        private const int CHECK_TIME = 3000;

        /// <summary>
        /// The 3-second timeout bounds each blocking check; a timeout ends as an exception and
        /// counts as no answer.
        /// </summary>
        private static readonly HttpClient mClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(3) };
        /// <summary>
        /// Set by Stop. The loop waits on it between checks, so Stop ends the wait at once instead
        /// of after up to 3 seconds.
        /// </summary>
        private static readonly ManualResetEvent mStop = new ManualResetEvent(false);
        private static Thread mThread;

        /// <summary>
        /// 本机标识
        /// </summary>
        public static string Uuid { get; } = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToString();

        /// <summary>
        /// 是否已注册，只由注册服务器的应答决定
        /// </summary>
        public static bool IsKey { get; private set; }

        /// <summary>
        /// 注册服务器是否应答
        /// </summary>
        public static bool Accessible { get; private set; }

        public static string Account { get; private set; } = string.Empty;

        public static void Start()
        {
            // Reset lets a Start after a Stop run the loop again.
            mStop.Reset();
            mThread = new Thread(task) { IsBackground = true };
            mThread.Start();
        }

        public static void Stop()
        {
            mStop.Set();
        }

        public static bool IsRun()
        {
            return mThread != null && mThread.IsAlive;
        }

        /* 清除注册 */
        public static void ClearRegister()
        {
            ConfigData.UpdateValue(ConfigData.REGISTER_KEY, "");
            ConfigData.UpdateValue(ConfigData.REGISTER_INFO, "");
            IsKey = false;
            Account = string.Empty;
        }

        private static void task()
        {
            // do-while makes the first check run before any wait.
            do
            {
                check();
            }
            while (!mStop.WaitOne(CHECK_TIME));
        }

        private static void check()
        {
            string body;
            try
            {
                var response = mClient.GetAsync(ServerUrl + "?uuid=" + Uri.EscapeDataString(Uuid)).Result;
                // Any HTTP response, even an error status, counts as an answer; only exceptions
                // such as a refused connection or a timeout clear Accessible.
                Accessible = true;
                // A non-success status gives no body, which ends in the else branch below.
                body = response.IsSuccessStatusCode ? response.Content.ReadAsStringAsync().Result : null;
            }
            catch (Exception)
            {
                Accessible = false;
                body = null;
            }
            Answer answer = null;
            try
            {
                // JSON that cannot be parsed leaves answer null, like no body.
                answer = body == null ? null : JsonConvert.DeserializeObject<Answer>(body);
            }
            catch (Exception)
            {
            }
            if (answer != null && !string.IsNullOrEmpty(answer.Key))
            {
                ConfigData.UpdateValue(ConfigData.REGISTER_KEY, answer.Key);
                // A missing account is stored and kept as an empty string.
                ConfigData.UpdateValue(ConfigData.REGISTER_INFO, answer.Account ?? "");
                Account = answer.Account ?? "";
                IsKey = true;
            }
            else
            {
                IsKey = false;
                Account = string.Empty;
            }
        }

        /// <summary>
        /// 注册服务器对本机的应答
        /// </summary>
        private class Answer
        {
            public string Key { get; set; }
            public string Account { get; set; }
        }
    }
}
