using System.Windows;

namespace ValroVo
{
    /// <summary>
    /// 应用程序
    /// </summary>
    public partial class App : Application
    {
    }
}
