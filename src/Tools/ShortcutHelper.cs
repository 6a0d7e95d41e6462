/*
 * Creates and removes a desktop shortcut named after the display name plus .lnk, which targets
 * Start.exe in the start folder it looks up. Creation late-binds to the WScript.Shell COM object,
 * while removal is a plain file delete. Both methods swallow every exception, so callers learn
 * nothing of failure.
 */
using System;
using System.IO;
using System.Windows.Interop;
using ValroVo.StaticData;

namespace ValroVo.Tools
{
    class ShortcutHelper
    {
        public static void CreateShortcut()
        {
            try
            {
                string exeName = "Start.exe";
                string startFolder = PV.Init().LocalStartFolder();

                string targetPath = Path.Combine(startFolder, exeName);
                // No shortcut is made when Start.exe is missing, so the desktop never links to an
                // absent target.
                if (!File.Exists(targetPath))
                {
                    return;
                }

                string desktopPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                    StaticData.StaticConfig.ProgramName + ".lnk"
                );

                // COM 创建快捷方式
                var shellType = Type.GetTypeFromProgID("WScript.Shell");
                // If the ProgID is not registered, shellType is null and this call throws, which
                // lands in the catch.
                dynamic shell = Activator.CreateInstance(shellType);

                dynamic shortcut = shell.CreateShortcut(desktopPath);
                shortcut.WorkingDirectory = startFolder;
                shortcut.TargetPath = targetPath;
                shortcut.Save();
            }
            catch
            {
                // 快捷方式不是核心功能，失败不影响主流程
            }
        }





        /// <summary>
        /// 删除桌面快捷方式
        /// </summary>
        public static void DeleteShortcut()
        {
            try
            {
                // This must build the same path as CreateShortcut, or the shortcut would be left
                // behind.
                string desktopPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                    StaticData.StaticConfig.ProgramName + ".lnk"
                );

                if (File.Exists(desktopPath))
                {
                    File.Delete(desktopPath);
                }
            }
            catch
            {
                // 已经不存在就算了
            }
        }
    }
}
