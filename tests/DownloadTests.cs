/*
 * Tests downloading a pack over HTTP from a local listener. SetFilePath is first shown to create
 * the missing parent folder and to delete a file left at the target path. A listener on a free
 * loopback port then serves 200000 seeded random bytes, and the test polls the downloader until it
 * is complete and has reported 100, then compares the saved file byte for byte.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ValroVo.Tools;
using Xunit;

namespace ValroVo.Tests
{
    /// <summary>
    /// 从网络部署时的下载
    /// </summary>
    public class DownloadTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "ValroVo.Tests", Guid.NewGuid().ToString());

        #region 下载安装包
        [Fact]
        public async Task StartDownloadTaskAsyncFetchesTheFileAndReportsProgress()
        {
            string savePath = Path.Combine(root, "download", "aidataagent.zip");
            IOHelper.SetFilePath(savePath, true);
            Assert.True(Directory.Exists(Path.GetDirectoryName(savePath)));
            File.WriteAllText(savePath, "earlier download");
            IOHelper.SetFilePath(savePath, true);
            Assert.False(File.Exists(savePath));

            byte[] body = new byte[200000];
            new Random(7).NextBytes(body);
            // Binding a TcpListener to port 0 lets the system pick a free port; it is stopped at
            // once so HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // 回调在开始下载之后才保存，所以服务端等 StartDownloadTaskAsync 返回后再应答
            ManualResetEventSlim started = new ManualResetEventSlim();
            Task server = Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                started.Wait(10000);
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            try
            {
                ConcurrentQueue<double> reports = new ConcurrentQueue<double>();
                DownloaderHelper downloader = new DownloaderHelper();
                // The call is not awaited, and progress values go into a concurrent queue so they
                // can be added while the test thread reads them.
                downloader.StartDownloadTaskAsync(new Uri("http://127.0.0.1:" + port + "/aidataagent.zip"), savePath, reports.Enqueue);
                started.Set();

                // Waits up to 30 seconds for both completion and a report of exactly 100, so a
                // stalled download fails the assertion instead of hanging.
                Assert.True(SpinWait.SpinUntil(() => downloader.IsCompleted && reports.Contains(100), 30000));
                await server;
                Assert.Equal(body, File.ReadAllBytes(savePath));
            }
            finally
            {
                // Closing in finally frees the port even when an assertion fails.
                listener.Close();
            }
        }
        #endregion

        public void Dispose()
        {
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
        }
    }
}
