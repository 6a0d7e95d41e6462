/*
 * Checks the deploy path on temporary folders: a zip of year folders is built, extracted, and each
 * year folder from 2013 to 2039 that exists and holds at least five entries is copied into an
 * Addins folder. The assertions confirm that a qualifying folder replaces an existing add-in file
 * and brings its nested files along, while a smaller folder is never copied. Each test instance
 * works under its own root, which Dispose removes.
 */
using System;
using System.IO;
using System.IO.Compression;
using ValroVo.Tools;
using Xunit;

namespace ValroVo.Tests
{
    /// <summary>
    /// 部署：网络、预览版和本地安装包最终都走 InstallPack 的解压、计数和复制
    /// </summary>
    public class DeployTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps test runs from sharing or deleting each other's files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "ValroVo.Tests", Guid.NewGuid().ToString());

        #region 解压并复制各版本文件夹
        [Fact]
        public void InstallPackCopiesOnlyYearFoldersWithFiveEntries()
        {
            // The 2022 folder gets the add-in file, the agent folder with Agent.dll and a nested
            // Start folder with Start.exe; 2023 lacks the Start folder, so it stays below the
            // threshold.
            string packDir = Path.Combine(root, "pack");
            string runDir = Path.Combine(packDir, "2022", "MiraLiaDataAgent");
            Directory.CreateDirectory(Path.Combine(runDir, "Start"));
            File.WriteAllText(Path.Combine(packDir, "2022", "!!!!!!MiraLiaDataAgent.addin"), "new");
            File.WriteAllText(Path.Combine(runDir, "Agent.dll"), "dll");
            File.WriteAllText(Path.Combine(runDir, "Start", "Start.exe"), "exe");
            Directory.CreateDirectory(Path.Combine(packDir, "2023", "MiraLiaDataAgent"));
            File.WriteAllText(Path.Combine(packDir, "2023", "!!!!!!MiraLiaDataAgent.addin"), "new");
            File.WriteAllText(Path.Combine(packDir, "2023", "MiraLiaDataAgent", "Agent.dll"), "dll");
            string zipPath = Path.Combine(root, "pack.zip");
            ZipFile.CreateFromDirectory(packDir, zipPath);

            string addinsDir = Path.Combine(root, "Addins");
            Directory.CreateDirectory(Path.Combine(addinsDir, "2022"));
            // An older add-in file already sits in the target so the test can see it replaced by
            // the pack's version.
            File.WriteAllText(Path.Combine(addinsDir, "2022", "!!!!!!MiraLiaDataAgent.addin"), "old");

            // 与 InstallPack 相同的调用顺序
            string extractDir = Path.Combine(root, "extract");
            Directory.CreateDirectory(extractDir);
            ZipFile.ExtractToDirectory(zipPath, extractDir);
            for (int year = 2013; year < 2040; year++)
            {
                string sourceDir = Path.Combine(extractDir, year.ToString());
                // 2022 counts 5 and 2023 counts 3, which matches counting subfolders as well as
                // files, so only 2022 passes and 2023 is skipped.
                if (Directory.Exists(sourceDir) && IOHelper.GetPathAllFiles(sourceDir).Count >= 5)
                {
                    IOHelper.CopyDirectory(sourceDir, Path.Combine(addinsDir, year.ToString()), true);
                }
            }

            Assert.Equal(5, IOHelper.GetPathAllFiles(Path.Combine(extractDir, "2022")).Count);
            Assert.Equal(3, IOHelper.GetPathAllFiles(Path.Combine(extractDir, "2023")).Count);
            Assert.Equal("new", File.ReadAllText(Path.Combine(addinsDir, "2022", "!!!!!!MiraLiaDataAgent.addin")));
            Assert.Equal("exe", File.ReadAllText(Path.Combine(addinsDir, "2022", "MiraLiaDataAgent", "Start", "Start.exe")));
            Assert.False(Directory.Exists(Path.Combine(addinsDir, "2023")));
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
