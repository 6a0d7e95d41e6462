/*
 * Static file-system helpers used by the installer. They prepare download paths, copy directory
 * trees, list everything under a folder recursively, and probe whether files or folders are locked
 * by another process. IsDirInUse and the callers in MainWindow combine GetPathAllFiles with
 * IsFileInUse, so the listing rules (.lab files left out, folders included, null on error) decide
 * what gets probed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ValroVo.Tools
{
    internal class IOHelper
    {
        #region 判断所以文件是否存在
        /// <summary>
        /// 判断所设置路径文件是否存在，不存在则重新创建
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        internal static bool SetFilePath(string path)
        {
            // 文件保存目录路径
            if (File.Exists(path))
            {
                // Returns false when the file already exists and leaves it untouched. True means
                // the path is free and its parent folder now exists.
                return false;
            }
            else
            {
                if (!Directory.Exists(Path.GetDirectoryName(path)))
                {
                    // CreateDirectory also creates any missing intermediate folders.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                }
                return true;
            }
        }
        /// <summary>
        /// 判断所设置路径文件是否存在，True删除，False不处理
        /// </summary>
        /// <param name="path"></param>
        /// <param name="trueToDelete"></param>
        internal static void SetFilePath(string path, bool trueToDelete)
        {
            // When true, an existing file is deleted so a new download can be written. The folder
            // is created only in the other branch, because an existing file implies its folder
            // exists.
            if (trueToDelete)
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                else
                {
                    if (!Directory.Exists(Path.GetDirectoryName(path)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                    }
                }
            }
            else
            {
                // When false, it delegates to the one-argument overload and discards that
                // overload's result.
                SetFilePath(path);
            }
        }
        #endregion
        #region 当前程序运行的根目录
        /// <summary>
        /// 获取当前程序运行的根目录
        /// </summary>
        /// <returns></returns>
        internal static string CurrentDirectory()
        {
            Process proc = Process.GetCurrentProcess();
            // The folder of the running executable, taken from its main module's file path.
            return Path.GetDirectoryName(proc.MainModule.FileName);
        }
        #endregion
        #region DLL是否被占用
        /// <summary>
        /// DLL是否被占用
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        internal static bool IsFileInUse(string fileName)
        {
            if (File.Exists(fileName))
            {
                // .lab and .md files are always reported as not in use without being opened, so
                // they never block an install or uninstall.
                if (Path.GetExtension(fileName).ToLower() == ".lab") { return false; }
                if (Path.GetExtension(fileName).ToLower() == ".md") { return false; }
                bool inUse = true;
                FileStream fs = null;
                try
                {
                    // Opening with FileShare.None fails if any other handle is open on the file.
                    // Any exception, including access denied, leaves inUse true.
                    fs = new FileStream(fileName, FileMode.Open, System.IO.FileAccess.Read,
                    FileShare.None);
                    inUse = false;
                }
                catch
                {
                }
                finally
                {
                    if (fs != null)
                    {
                        // Closes the probe handle so the check itself does not leave the file
                        // locked.
                        fs.Close();
                    }
                }
                return inUse;
            }
            // A path that is not an existing file reports false, so folder entries from
            // GetPathAllFiles never count as in use.
            return false;
        }
        #endregion
        #region DIR是否被占用
        /// <summary>
        /// 目录中是否有文件被占用
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        internal static bool IsDirInUse(string dir)
        {
            try
            {
                if (!Directory.Exists(dir))
                {
                    return false;
                }
                else
                {
                    // Probes every entry rather than stopping at the first locked file.
                    int inUseCount = GetPathAllFiles(dir).Where(file => IsFileInUse(file)).Count();
                    if (inUseCount > 0)
                    {
                        return true;
                    }
                    return false;
                }
            }
            catch
            {
                // Any error counts as in use. This includes a null listing from GetPathAllFiles,
                // which makes Where throw.
                return true;
            }
        }
        #endregion
        #region 复制目录及子目录及其中的文件
        /// <summary>
        /// Copies the specified source directory to a  destination directory.
        /// </summary>
        /// <param name="sourceDir">The source directory.</param>
        /// <param name="destinationDir">The destination directory.</param>
        /// <param name="recursive">if set to <c>true</c> [recursive].</param>
        /// <exception cref="System.IO.DirectoryNotFoundException"></exception>
        internal static void CopyDirectory(string sourceDir, string destinationDir, bool recursive = true)
        {
            // Check if the source directory exists
            var dir = new DirectoryInfo(sourceDir);
            if (!dir.Exists)
            {
                // A missing source throws; InstallPack checks that the year folder exists before
                // calling.
                throw new DirectoryNotFoundException($"Source directory not found: {dir.FullName}");
            }

            // Cache directories before we start copying
            DirectoryInfo[] dirs = dir.GetDirectories();

            // Create the destination directory
            Directory.CreateDirectory(destinationDir);

            // Get the files in the source directory and copy to the destination directory
            foreach (FileInfo file in dir.GetFiles())
            {
                string targetFilePath = Path.Combine(destinationDir, file.Name);
                // Existing files are overwritten, and destination files that are not in the source
                // stay in place.
                file.CopyTo(targetFilePath, true);
            }

            // If recursive and copying subdirectories, recursively call this method
            if (recursive)
            {
                foreach (DirectoryInfo subDir in dirs)
                {
                    string newDestinationDir = Path.Combine(destinationDir, subDir.Name);
                    // Mirrors the tree level by level; for example, src\2022\RunDir\Start becomes
                    // dst\2022\RunDir\Start.
                    CopyDirectory(subDir.FullName, newDestinationDir, true);
                }
            }
        }
        #endregion
        #region 获取指定目录及子目录下所有的文件、文件夹
        /// <summary>
        /// 获取指定目录及子目录下所有的文件（不含.lab文件）、文件夹
        /// </summary>
        /// <param name="directoryPath">指定目录的路径</param>
        internal static List<string> GetPathAllFiles(string directoryPath)
        {
            List<string> lstDirsAndFiles = new List<string>();
            if (!Directory.Exists(directoryPath))
            {
                // A missing folder yields an empty list, not null.
                return lstDirsAndFiles;
            }

            try
            {
                string[] dirs = Directory.GetDirectories(directoryPath);
                string[] files = Directory.GetFiles(directoryPath);

                if (files.Length != 0)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        // .lab files are left out but every folder is listed. For example, a.dll,
                        // b.lab and sub\c.txt give [dir\a.dll, dir\sub, dir\sub\c.txt], a count of
                        // 3.
                        if (Path.GetExtension(files[i]).ToLower() != ".lab")
                        {
                            lstDirsAndFiles.Add(directoryPath + "\\" + Path.GetFileName(files[i]));
                        }
                    }
                }
                if (dirs.Length != 0)
                {
                    for (int i = 0; i < dirs.Length; i++)
                    {
                        Directory.GetDirectories(directoryPath + "\\" + Path.GetFileName(dirs[i]));
                        lstDirsAndFiles.Add(directoryPath + "\\" + Path.GetFileName(dirs[i]));
                        // Depth-first: each subfolder's entries follow that subfolder's own entry.
                        lstDirsAndFiles.AddRange(GetPathAllFiles(directoryPath + "\\" + Path.GetFileName(dirs[i])));
                    }
                }
            }
            catch
            {
                // Any exception returns null. A null from a nested call makes AddRange throw in
                // the parent, so the null propagates up to the first caller.
                return null;
            }
            return lstDirsAndFiles;
        }
        #endregion
        #region 打开文件对话框
        /// <summary>
        /// 打开文件对话框 
        /// </summary>
        /// <param name="initialDirectory"></param>
        /// <returns></returns>
        internal static string OpenFileDialog(string initialDirectory)
        {
            // If the start folder is missing or null, the dialog opens in the user's Documents
            // folder.
            if (initialDirectory == null || !Directory.Exists(initialDirectory)) { initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal); }
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = initialDirectory
            };
            dialog.ShowDialog();
            // The dialog result is ignored and FileName is returned as is, so the caller must
            // check that the file exists.
            return dialog.FileName;
        }
        #endregion
    }
}
