/*
 * Single lazily created instance that caches the user's application data folder and the add-ins
 * folder beneath it, and builds the install's Start folder path under the 2022 year folder. Each
 * property computes its value on first read and stores it in a backing field.
 */
using System;
using System.IO;

namespace ValroVo.Tools
{
    /// <summary>
    /// 公共变量
    /// </summary>
    internal class PV
    {
        private static PV m_pv;

        /// <summary>
        /// The first call creates the instance, and every later call returns that same object.
        /// </summary>
        internal static PV Init()
        {
            if (m_pv != null) return m_pv;
            m_pv = new PV();
            return m_pv;
        }

        #region 当前用户 Application Data 文件夹路径
        private string GetThisUserAppDataDir()
        {
            //用户 Application Data 文件夹路径
            string appDataPath =
              Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData);
            return appDataPath;
        }
        private string thisUserAppDataDir = string.Empty;
        /// <summary>
        /// 当前用户的 Application Data 文件夹路径 
        /// </summary>
        internal string ThisUserAppDataDir
        {
            get
            {
                try
                {
                    // An empty string means "not yet computed"; if the lookup itself returns
                    // empty, it is repeated on every read.
                    if (thisUserAppDataDir != string.Empty) return thisUserAppDataDir;
                    return thisUserAppDataDir = GetThisUserAppDataDir();
                }
                catch
                {
                    return thisUserAppDataDir;
                }
            }
        }
        #endregion
        #region 当前用户Revit外接程序文件夹路径
        private string GetThisUserAddinsDir()
        {
            try
            {
                // Keeps the trailing backslash, which LocalStartFolder relies on when it appends
                // by plain concatenation.
                return Path.Combine(ThisUserAppDataDir, @"Autodesk\Revit\Addins\");
            }
            catch
            {
                return string.Empty;
            }
        }
        private string thisUserAddinsDir = string.Empty;
        /// <summary>
        /// 当前用户Revit外接程序文件夹路径
        /// </summary>
        internal string ThisUserAddinsDir
        {
            get
            {
                try
                {
                    if (thisUserAddinsDir != string.Empty) return thisUserAddinsDir;
                    return thisUserAddinsDir = GetThisUserAddinsDir();
                }
                catch
                {
                    return thisUserAddinsDir;
                }
            }
        }
        #endregion

        /// <summary>
        /// 本机安装路径
        /// </summary>
        /// <returns></returns>
        internal string LocalStartFolder()
        {
            try
            {
                // For example, ...\Addins\ plus this literal gives
                // ...\Addins\2022\MiraLiaDataAgent\Start.
                return ThisUserAddinsDir + "2022\\MiraLiaDataAgent\\Start";
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
