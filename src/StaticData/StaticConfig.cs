/*
 * Fixed settings: the display name, which also names the desktop shortcut file, plus production
 * and test download addresses.
 */
namespace ValroVo.StaticData
{
    class StaticConfig
    {
        public StaticConfig() { }

        internal static string ProgramName = "为数BIM数据";

        internal static string UserUrl = "https://downloads.example/download/main/aidataagentls.zip";// 正式环境
        internal static string UserUrlTest = "https://downloads.example/download/main/aidataagentlstest.zip"; //测试环境




    }
}
