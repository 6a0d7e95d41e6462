/*
 * Tests the in-use checks run before uninstalling or deploying, by holding files open with
 * FileShare.None and asking IOHelper whether they are busy. The assertions expect a held file to
 * count as in use only while the handle lives, .md and .lab files and missing paths never to
 * count, and a held file several folders down to mark the whole folder as in use.
 */
using System;
using System.IO;
using ValroVo.Tools;
using Xunit;

namespace ValroVo.Tests
{
    /// <summary>
    /// 卸载和部署前的占用判断
    /// </summary>
    public class UninstallTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "ValroVo.Tests", Guid.NewGuid().ToString());

        public UninstallTests()
        {
            // Created here because Dispose deletes root without checking that it exists.
            Directory.CreateDirectory(root);
        }

        #region 文件占用
        [Fact]
        public void IsFileInUseOnlyWhileAnotherHandleHoldsTheFile()
        {
            string dll = Path.Combine(root, "Agent.dll");
            File.WriteAllText(dll, "dll");
            using (new FileStream(dll, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                Assert.True(IOHelper.IsFileInUse(dll));
            }
            Assert.False(IOHelper.IsFileInUse(dll));

            string md = Path.Combine(root, "readme.md");
            string lab = Path.Combine(root, "x.lab");
            File.WriteAllText(md, "md");
            File.WriteAllText(lab, "lab");
            using (new FileStream(md, FileMode.Open, FileAccess.Read, FileShare.None))
            using (new FileStream(lab, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                // Both files are locked just like the dll, so false here means these extensions
                // are left out of the check.
                Assert.False(IOHelper.IsFileInUse(md));
                Assert.False(IOHelper.IsFileInUse(lab));
            }
            Assert.False(IOHelper.IsFileInUse(Path.Combine(root, "missing.dll")));
        }
        #endregion

        #region 文件夹占用
        [Fact]
        public void IsDirInUseFindsAHeldFileDeepInTheFolder()
        {
            string runDir = Path.Combine(root, "MiraLiaDataAgent");
            string deep = Path.Combine(runDir, "Start", "bin");
            Directory.CreateDirectory(deep);
            string dll = Path.Combine(deep, "Agent.dll");
            File.WriteAllText(dll, "dll");
            using (new FileStream(dll, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                Assert.True(IOHelper.IsDirInUse(runDir));
            }
            Assert.False(IOHelper.IsDirInUse(runDir));
            // A folder that does not exist reports false rather than throwing.
            Assert.False(IOHelper.IsDirInUse(Path.Combine(root, "missing")));
        }
        #endregion

        public void Dispose()
        {
            Directory.Delete(root, true);
        }
    }
}
