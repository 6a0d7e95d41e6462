/*
 * Downloads a file with WebClient and reports progress as a percentage to a caller-supplied
 * callback. StartDownloadTaskAsync starts the asynchronous download and stores the callback, which
 * the progress handler invokes on each update. The completed handler shows any error and otherwise
 * sets IsCompleted. StartDownload performs a blocking download through the same handlers and sets
 * no callback.
 */
using System;
using System.ComponentModel;
using System.Net;

namespace ValroVo.Tools
{
    /// <summary>
    /// 文件异步下载
    /// </summary>
    internal class DownloaderHelper
    {
        /// <summary>
        /// 默认构造函数
        /// </summary>
        internal DownloaderHelper()
        {
        }

        /// <summary>
        /// 下载显示操作
        /// </summary>
        internal Action<double> ProgressAction { get; set; }

        /// <summary>
        /// 是否开始
        /// </summary>
        internal bool IsStarted { get; private set; }

        /// <summary>
        /// 是否完成
        /// </summary>
        internal bool IsCompleted { get; private set; }

        /// <summary>
        /// 获取进度百分比
        /// </summary>
        internal double ProgressPercentage { get; private set; }

        /// <summary>
        /// 开始异步下载
        /// </summary>
        /// <param name="downloadUri">下载资源URI地址</param>
        /// <param name="downloadPath">本地存储路径</param>
        /// <param name="progressAction">下载进度回调方法</param>
        internal void StartDownloadTaskAsync(Uri downloadUri, string downloadPath, Action<double> progressAction)
        {
            //实例化核心类WebClient
            WebClient client = new WebClient();
            //绑定下载进度更新事件
            client.DownloadProgressChanged += Client_DownloadProgressChanged;
            //绑定下载完成事件
            client.DownloadFileCompleted += Client_DownloadFileCompleted;
            //指定文件URI和本地路径，开始异步下载文件
            client.DownloadFileTaskAsync(downloadUri, downloadPath);
            //指示已开始
            IsStarted = true;

            //保存回调方法
            ProgressAction = progressAction;
        }

        /// <summary>
        /// 开始下载
        /// </summary>
        /// <param name="downloadUri">下载资源URI地址</param>
        /// <param name="downloadPath">本地存储路径</param>
        internal void StartDownload(Uri downloadUri, string downloadPath)
        {
            //实例化核心类WebClient
            WebClient client = new WebClient();
            //绑定下载进度更新事件
            client.DownloadProgressChanged += Client_DownloadProgressChanged;
            //绑定下载完成事件
            client.DownloadFileCompleted += Client_DownloadFileCompleted;
            //指定文件URI和本地路径，开始下载文件
            client.DownloadFile(downloadUri, downloadPath);
            //指示已开始
            IsStarted = true;
        }

        /// <summary>
        /// 下载动态更新事件
        /// </summary>
        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            //已完成的大小
            double received = e.BytesReceived;
            //文件的总大小
            double total = e.TotalBytesToReceive;
            //计算进度百分比
            ProgressPercentage = received / total * 100;
            // Percent is received over total times 100; for example, 512 of 2048 bytes gives 25.
            // MainWindow's callback treats any value of 100 or more as "download finished".
            ProgressAction.Invoke(ProgressPercentage);
        }

        /// <summary>
        /// 下载完成时触发的事件
        /// </summary>
        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            //下载出错时提示错误，不算完成
            if (e.Error != null)
            {
                // On failure the error is shown in a message box and IsCompleted stays false.
                ReTs.TsException(e.Error);
                return;
            }
            //指示已完成
            IsCompleted = true;
        }
    }
}
