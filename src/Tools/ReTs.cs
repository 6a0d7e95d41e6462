/*
 * Message helpers for the installer. Modal boxes report information, exceptions and yes/no
 * questions, and an auto-closing box uses the user32 MessageBoxTimeout export. The timeout
 * overloads all lead to one worker that sizes the display time from the message length.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace ValroVo.Tools
{
    internal class ReTs
    {
        #region MessageBox
        /// <summary>
        /// 打开一个窗口
        /// </summary>
        /// <param name="hWnd">主窗口句柄,不是应用程序的句柄</param>
        /// <param name="msg">窗口显示的消息</param>
        /// <param name="Caps">窗口标题</param>
        /// <param name="type">窗口样式</param>
        /// <param name="Id">语言类型</param>
        /// <param name="time">消失时间</param>
        /// <returns>消息返回值</returns>
        [DllImport("user32.dll", EntryPoint = "MessageBoxTimeout")]
        private static extern int MessageBoxTimeout(
            IntPtr hWnd,
            string msg,
            string Caps,
            int type,
            int Id,
            int time);

        private static void TsTimeout(object message, int minTime, int maxTime, Window window)
        {
            if (window != null)
            {
                // A window becomes its native handle through WindowsHelper; with no window,
                // IntPtr.Zero shows the box without an owner.
                TsTimeout(message, minTime, maxTime, WindowsHelper.GetIntPtr(window));
            }
            else
            {
                TsTimeout(message, minTime, maxTime, IntPtr.Zero);
            }
        }
        private static void TsTimeout(object message, int minTime, int maxTime, IntPtr intPtr)
        {
            string tipStr = message.ToString();
            int time = minTime;
            //根据字符长度加1秒
            if (tipStr.Length > 10)
            {
                // Messages longer than 10 characters add 200 ms per character. For example, 30
                // characters with a minimum of 1500 give 7500 ms; the total is capped at 120000
                // and then at maxTime.
                time += tipStr.Length * 200;
                if (time > 120000) { time = 120000; }//2分钟后消失
            }
            if (time > maxTime)
            {
                time = maxTime;
            }
            // The title shows the duration in seconds, for example 7500 ms becomes "7.5".
            string s = Math.Round((double)time / 1000, 2).ToString();
            // Type 0 and language id 0 are passed, and the return value is discarded.
            _ = MessageBoxTimeout(intPtr, tipStr, "提示" + s + "s关闭", 0, 0, time);
        }
        /// <summary>
        /// 弹出而且消失
        /// </summary>
        /// <param name="message"></param>
        /// <param name="window"></param>
        /// <param name="maxTime">最大存在时间</param>
        /// <param name="minTime">最小存在时间</param>
        internal static void TsTimeout(object message, Window window, int maxTime, int minTime = 1500)
        {
            TsTimeout(message, minTime, maxTime, window);
        }
        internal static void TsTimeout(object message, Window window, int minTime = 1500)
        {
            // This overload caps the display time at 9999 ms.
            TsTimeout(message, minTime, 9999, window);
        }
        internal static void TsTimeout(object message, int minTime = 1500, int maxTime = 99999999)
        {
            TsTimeout(message, minTime, maxTime, IntPtr.Zero);
        }

        #region 当前
        /// <summary>
        /// 当前
        /// </summary>
        /// <param name="message"></param>
        /// <param name="owner"></param>
        internal static void Ts(object message, Window owner)
        {
            MessageBox.Show(owner, message.ToString(), "提示");
        }
        /// <summary>
        /// 当前
        /// </summary>
        /// <param name="ex"></param>
        internal static void TsException(Exception ex)
        {
            // Shows the full exception text, including the stack trace, with no owner window.
            MessageBox.Show( ex.ToString(), "报错");
        }
        /// <summary>
        /// 当前
        /// </summary>
        /// <param name="question"></param>
        /// <param name="owner"></param>
        internal static bool TsQuestion(string question, Window owner)
        {
            // Only Yes returns true; No or closing the box returns false.
            if (MessageBox.Show(owner, question, "问题", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                return true;
            }
            return false;
        }
        #endregion
        #endregion
    }
}
