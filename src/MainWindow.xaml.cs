/*
 * Installs and removes the add-in package for each version folder from 2013 to 2039 under the
 * current user's add-ins directory. Every install button follows the same order: check that no
 * installed file is locked, ask for confirmation, then install from either the package URL set in
 * Window_Loaded or a local zip the user picks. Both install paths first run AllUninstall, then
 * InstallPack extracts the zip and copies each qualifying year folder. The web path is
 * asynchronous: the download progress callback moves the bar and runs InstallPack once the file
 * reaches 100 percent. Uninstall runs AllUninstall directly after the same lock check.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using ValroVo.StaticData;
using ValroVo.Tools;

namespace ValroVo
{
    /// <summary>
    /// 部署主窗口
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set after the first web install from this window; later clicks then show one extra
        /// message box before starting. isWebTest does the same for the preview button.
        /// </summary>
        private bool isWeb;
        /// <summary>
        /// Guards the progress callback so InstallPack runs only once per download, even if 100
        /// percent is reported more than once. It is reset before each download starts.
        /// </summary>
        private bool IsDownload;
        private bool isWebTest;
        /// <summary>
        /// Shared prefix for lock messages; each caller appends its own ending, such as "所以不能部署" or
        /// "所以不能卸载".
        /// </summary>
        private string tipStr = "工具包程序正被某个进程占用，可能由于Revit没有关闭或完全退出,";
        /// <summary>
        /// Name of the package folder inside each year folder. Uninstall deletes it, InstallPack
        /// requires it after copying, and InstallFileIsInUse probes it for locks.
        /// </summary>
        private string RunDir = "MiraLiaDataAgent";

        public MainWindow()
        {
            InitializeComponent();
            SetTip("请点击“从网络部署”软件");
            // The local-install button starts hidden, so only the web buttons can be used when the
            // window opens.
            button_installByLocal.Visibility = Visibility.Hidden;
        }

        #region 按钮事件
        private void Button_Install_Click(object sender, RoutedEventArgs e)
        {
            // The lock check comes before confirmation, so a locked install stops the action
            // without prompting.
            if (InstallFileIsInUse())
            {
                ReTs.Ts(tipStr + "所以不能部署", this);
                return;
            }
            if (!ReTs.TsQuestion("是否确认部署？", this))
            {
                return;
            }
            if (isWeb)
            {
                ReTs.Ts("", this);
            }
            button_install.IsEnabled = false;
            // AllInstallByWeb returns as soon as the download starts and extraction happens later
            // in its callback, so the button is enabled again while the download may still be
            // running.
            AllInstallByWeb(StaticConfig.UserUrl);
            button_install.IsEnabled = true;
            isWeb = true;
        }

        private void Button_InstallByLocal_Click(object sender, RoutedEventArgs e)
        {
            if (InstallFileIsInUse())
            {
                ReTs.Ts(tipStr + "所以不能部署", this);
                return;
            }
            if (!ReTs.TsQuestion("是否确认部署？", this))
            {
                return;
            }
            string zipPath = IOHelper.OpenFileDialog(Directory.GetCurrentDirectory());
            // Stops quietly unless the dialog produced a path to an existing file.
            if (zipPath == null || !File.Exists(zipPath))
            {
                return;
            }
            AllInstallByLocal(zipPath);
        }

        private void Button_Uninstall_Click(object sender, RoutedEventArgs e)
        {
            SetTip("准备卸载");
            if (!ReTs.TsQuestion("是否确认卸载？", this))
            {
                return;
            }
            SetTip("判断已安装文件是否被占用");
            // This runs on the UI thread, so the window does not respond for this half second.
            Thread.Sleep(500);
            if (InstallFileIsInUse())
            {
                ReTs.Ts(tipStr + "所以不能卸载", this);
                return;
            }
            SetTip("开始卸载...");
            // AllUninstall reports locked items and failures through its own message boxes.
            AllUninstall();
            ReTs.Ts("", this);
        }

        private void button_install_Test_Click(object sender, RoutedEventArgs e)
        {
            if (InstallFileIsInUse())
            {
                ReTs.Ts(tipStr + "所以不能部署", this);
                return;
            }
            if (!ReTs.TsQuestion("是否确认部署尝鲜（预览版）？", this))
            {
                return;
            }
            if (isWebTest)
            {
                ReTs.Ts("", this);
            }
            button_install_Test.IsEnabled = false;
            // Same flow as the main install button, but it uses the preview package URL.
            AllInstallByWeb(StaticConfig.UserUrlTest);
            button_install_Test.IsEnabled = true;
            isWebTest = true;
        }

        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Launches the hyperlink's absolute URI as a new process.
            Process.Start(new ProcessStartInfo((sender as Hyperlink).NavigateUri.AbsoluteUri));
        }
        #endregion

        #region 窗口事件
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Tool_Title.Text = "星衡·AiBIM数智体 部署";
                Title = "星衡·AiBIM数智体";
                // The install handlers read these URLs from StaticConfig, so they depend on this
                // handler having run when the window loaded.
                StaticConfig.UserUrl = "https://downloads.deploy.example/download/main/aidataagentls.zip";
                StaticConfig.UserUrlTest = "https://downloads.deploy.example/download/main/aidataagentlstest.zip";
            }
            catch (Exception ex)
            {
                ReTs.TsException(ex);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }

        private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down; handling the preview event lets the user
            // drag the window by pressing anywhere in it.
            DragMove();
        }
        #endregion

        #region 部署
        /// <summary>
        /// 从网络下载并部署
        /// </summary>
        /// <param name="zipFileUrl">安装包下载地址</param>
        internal void AllInstallByWeb(string zipFileUrl)
        {
            try
            {
                // Any existing install is removed first. AllUninstall returns nothing and only
                // shows messages when it meets a locked item, so execution continues here either
                // way.
                AllUninstall();
                Thread.Sleep(1000);
                SetTip("开始下载和部署");
                // Fixed download target under the temp folder. The two-argument SetFilePath call
                // deletes a zip left by an earlier run, or creates the folder if there is none.
                string savePath = Path.Combine(Path.GetTempPath(), "aidataagent", "download", "aidataagent.zip");
                IOHelper.SetFilePath(savePath, true);
                IsDownload = false;
                DownloaderHelper downloader = new DownloaderHelper();
                // The returned task is not awaited. Download errors reach the helper's completed
                // handler instead of this catch, and this method returns before the file arrives.
                downloader.StartDownloadTaskAsync(new Uri(zipFileUrl), savePath, progress =>
                {
                    progressbar.Value = progress;
                    // Both conditions must hold: the reported progress has reached 100 and the zip
                    // exists on disk.
                    if (progress >= 100 && File.Exists(savePath))
                    {
                        if (IsDownload)
                        {
                            return;
                        }
                        IsDownload = true;
                        if (InstallPack(savePath))
                        {
                            SetTip("已完成部署，可关闭安装窗口");
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                ReTs.TsException(ex);
            }
        }

        /// <summary>
        /// 从本地安装包部署
        /// </summary>
        /// <param name="zipFilePath">安装包路径</param>
        internal void AllInstallByLocal(string zipFilePath)
        {
            try
            {
                AllUninstall();
                Thread.Sleep(1000);
                if (InstallPack(zipFilePath))
                {
                    SetTip("已完成部署，可关闭安装窗口");
                }
            }
            catch (Exception ex)
            {
                ReTs.TsException(ex);
            }
        }

        /// <summary>
        /// 解压安装包并复制到各版本外接程序目录
        /// </summary>
        /// <param name="zipPath">安装包路径</param>
        /// <returns></returns>
        private bool InstallPack(string zipPath)
        {
            try
            {
                string tempDir = Path.GetTempPath();
                // A new GUID folder means extraction never meets files from an earlier run;
                // ZipFile.ExtractToDirectory throws if a target file already exists.
                string extractDir = Path.Combine(tempDir, Guid.NewGuid().ToString());
                Directory.CreateDirectory(extractDir);
                ZipFile.ExtractToDirectory(zipPath, extractDir);
                if (!Directory.Exists(extractDir))
                {
                    return false;
                }
                string addinsDir = GetThisUserAddinsDir();
                // Covers the year folders 2013 through 2039, which is 27 candidates.
                for (int year = 2013; year < 2040; year++)
                {
                    string sourceDir = Path.Combine(extractDir, year.ToString());
                    // A year folder is copied only if its recursive listing of subfolders and
                    // non-.lab files has at least 5 entries. For example, a 2022 folder with 3
                    // entries is skipped without any message.
                    if (Directory.Exists(sourceDir) && IOHelper.GetPathAllFiles(sourceDir).Count >= 5)
                    {
                        string targetDir = Path.Combine(addinsDir, year.ToString());
                        IOHelper.CopyDirectory(sourceDir, targetDir, true);
                        // Each copied year must contain RunDir. If it does not, the method stops
                        // and returns false, and the years already copied stay in place.
                        if (!Directory.Exists(Path.Combine(targetDir, RunDir)))
                        {
                            ReTs.Ts("出现安装包文件没有部署成功\r\n" + sourceDir + "\r\n部署结束", this);
                            return false;
                        }
                    }
                }
                // The shortcut is created only after every qualifying year folder has passed the
                // check, including when the zip held no year folders at all.
                ShortcutHelper.CreateShortcut();
                return true;
            }
            catch (Exception ex)
            {
                ReTs.TsException(ex);
                return false;
            }
        }
        #endregion

        #region 卸载
        /// <summary>
        /// 卸载所有版本
        /// </summary>
        private void AllUninstall()
        {
            SetTip("开始卸载");
            string failed = string.Empty;
            string addinsDir = GetThisUserAddinsDir();
            for (int year = 2013; year < 2040; year++)
            {
                // For each year this removes two .addin files and the RunDir folder, for example
                // Addins\2022\!!!!!!AiDataAgent.addin.
                string addinPath = Path.Combine(addinsDir, year.ToString(), "!!!!!!AiDataAgent.addin");
                bool isUse;
                // Ordinary failures accumulate into a list such as " 2022_addin 2023_pack". A
                // locked item instead ends the whole uninstall at once, which skips the later
                // years, the summary and the shortcut removal.
                if (!DeleteFile(addinPath, out isUse))
                {
                    failed += string.Format(" {0}_addin", year);
                }
                if (isUse)
                {
                    ReTs.Ts(addinPath + "文件被占用，卸载失败并结束卸载工作", this);
                    return;
                }
                addinPath = Path.Combine(addinsDir, year.ToString(), "!!!!!!MiraLiaDataAgent.addin");
                if (!DeleteFile(addinPath, out isUse))
                {
                    failed += string.Format(" {0}_addin", year);
                }
                if (isUse)
                {
                    ReTs.Ts(addinPath + "文件被占用，卸载失败并结束卸载工作", this);
                    return;
                }
                string packDir = Path.Combine(addinsDir, year.ToString(), RunDir);
                if (!DeleteDir(packDir, out isUse))
                {
                    failed += string.Format(" {0}_pack", year);
                }
                if (isUse)
                {
                    ReTs.Ts(packDir + "文件夹被占用，卸载失败并结束卸载工作", this);
                    return;
                }
            }
            if (!string.IsNullOrEmpty(failed))
            {
                ReTs.Ts("出现失败：\r\n" + failed, this);
            }
            // The shortcut is deleted only when the loop finishes without meeting a lock.
            ShortcutHelper.DeleteShortcut();
            SetTip("完成卸载");
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="isUse">是否被占用</param>
        /// <returns></returns>
        private bool DeleteFile(string filePath, out bool isUse)
        {
            // Returns (true, false) when the file is missing or was deleted, (false, true) when it
            // is locked, and (false, false) when the file still exists after deleting or an
            // exception was shown.
            try
            {
                if (!File.Exists(filePath))
                {
                    isUse = false;
                    return true;
                }
                if (IOHelper.IsFileInUse(filePath))
                {
                    isUse = true;
                    return false;
                }
                File.Delete(filePath);
                if (File.Exists(filePath))
                {
                    isUse = false;
                    return false;
                }
                isUse = false;
                return true;
            }
            catch (Exception ex)
            {
                ReTs.TsException(ex);
                isUse = false;
                return false;
            }
        }

        /// <summary>
        /// 删除文件夹
        /// </summary>
        /// <param name="destinationDir">文件夹路径</param>
        /// <param name="isUse">是否被占用</param>
        /// <returns></returns>
        private bool DeleteDir(string destinationDir, out bool isUse)
        {
            try
            {
                if (!Directory.Exists(destinationDir))
                {
                    isUse = false;
                    return true;
                }
                // One locked file anywhere in the tree marks the folder as in use, and nothing is
                // deleted.
                if (IOHelper.GetPathAllFiles(destinationDir).FirstOrDefault(file => IOHelper.IsFileInUse(file)) != null)
                {
                    isUse = true;
                    return false;
                }
                Directory.Delete(destinationDir, true);
                // The folder is checked again after the recursive delete, and a folder that still
                // remains counts as a failure.
                if (Directory.Exists(destinationDir))
                {
                    isUse = false;
                    return false;
                }
                isUse = false;
                return true;
            }
            catch (Exception ex)
            {
                ReTs.TsException(ex);
                isUse = false;
                return false;
            }
        }
        #endregion

        #region 公共方法
        private void SetTip(string tip)
        {
            TextBlock_Tip.Text = tip;
        }

        /// <summary>
        /// 当前用户Revit外接程序文件夹路径
        /// </summary>
        /// <returns></returns>
        private string GetThisUserAddinsDir()
        {
            // Used only when looking up the per-user application data folder throws.
            string programDataDir = "C:\\ProgramData\\Autodesk\\Revit\\Addins\\";
            try
            {
                // Per-user add-ins folder under the roaming application data directory, ending in
                // a backslash.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk\\Revit\\Addins\\");
            }
            catch
            {
                return programDataDir;
            }
        }

        /// <summary>
        /// 已安装文件是否被占用
        /// </summary>
        /// <returns></returns>
        private bool InstallFileIsInUse()
        {
            // Per year it checks only the MiraLiaDataAgent .addin file and the RunDir folder, and
            // the first locked one found returns true.
            string addinsDir = GetThisUserAddinsDir();
            for (int year = 2013; year < 2040; year++)
            {
                if (IOHelper.IsFileInUse(Path.Combine(addinsDir, year.ToString(), "!!!!!!MiraLiaDataAgent.addin")))
                {
                    return true;
                }
                if (IOHelper.IsDirInUse(Path.Combine(addinsDir, year.ToString(), RunDir)))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
