/*
 * Gives a WPF window's native handle and tells whether a named process is running, or how many
 * copies are. The process checks scan every process and lower-case both names before comparing, so
 * revit, Revit and REVIT all match.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Diagnostics;

namespace ValroVo.Tools
{
    internal class WindowsHelper
    {
        /// <summary>
        /// 由窗体获取句柄，用于作为新窗口的非模式窗口
        /// </summary>
        internal static IntPtr GetIntPtr(Window window)
        {
            // Handle is zero until the window's native window has been created, for example before
            // Show.
            WindowInteropHelper helper = new WindowInteropHelper(window);

            return helper.Handle;
        }

        internal static bool IsRevitProcessExist()
        {
            return IsProcessExist("revit");
        }

        internal static bool IsProcessExist(string processName)
        {

            // ProcessName carries no .exe extension, so pass the bare name.
            var processCount = (from p in Process.GetProcesses()
                                where p.ProcessName.ToLower() == processName.ToLower()   // 根据进程名过滤
                                select p).Count();

            return processCount > 0;
        }

        /// <summary>
        /// Returns 0 when none match.
        /// </summary>
        internal static int GetProcessCount(string processName)
        {

            var processCount = (from p in Process.GetProcesses()
                                where p.ProcessName.ToLower() == processName.ToLower()   // 根据进程名过滤
                                select p).Count();

            return processCount;
        }
    }
}
