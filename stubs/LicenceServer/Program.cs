/*
 * Stand-in for the registration (licence) server that NetManager asks. It is a small HTTP server
 * on this machine that refuses every request with 403 and no key, so a panel pointed at it stays
 * unregistered while NetManager.Accessible shows that the server answered.
 * Run: dotnet run --project stubs/LicenceServer [http://127.0.0.1:8750/]
 */
using System;
using System.Net;
using System.Text;

namespace LicenceServer
{
    public static class Program
    {
        public const string DEFAULT_PREFIX = "http://127.0.0.1:8750/";

        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : DEFAULT_PREFIX;
            Start(prefix);
            Console.WriteLine("注册服务器替身：" + prefix + "，拒绝所有请求。按回车退出。");
            Console.ReadLine();
        }

        /* 在prefix上监听，拒绝每个请求 */
        public static HttpListener Start(string prefix)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            listener.BeginGetContext(refuse, listener);
            return listener;
        }

        private static void refuse(IAsyncResult result)
        {
            var listener = (HttpListener)result.AsyncState;
            try
            {
                var context = listener.EndGetContext(result);
                listener.BeginGetContext(refuse, listener);
                var body = Encoding.UTF8.GetBytes("未注册");
                context.Response.StatusCode = 403;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // 停止监听
            }
        }
    }
}
