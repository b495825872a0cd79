/*
 * Resolves the settings and data file paths against the executing assembly's folder, not the
 * working directory, and escapes text for HTML. Because of that, tests writing through these paths
 * change the files beside the program itself.
 */
using System;
using System.IO;
using System.Reflection;

namespace PSO2LogToHTML
{
    /// <summary>
    /// 各クラスで共通に使うファイルパスとHTMLエスケープ
    /// </summary>
    internal static class Util
    {
        //プログラム本体のあるフォルダ
        internal static string AppPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        //メイン設定ファイル(初回起動時に作成)
        internal static string AppSettingPath()
        {
            return Path.Combine(AppPath(), "AppSetting.xml");
        }

        //ユーザー名設定ファイル(初回起動時に作成)
        internal static string UserNameSettingPath()
        {
            return Path.Combine(AppPath(), "UserNameSetting.xml");
        }

        //ロビーアクション定義ファイル(同梱)
        internal static string LobbyActionDataPath()
        {
            return Path.Combine(AppPath(), "LobbyActionData.xml");
        }

        //カラーパレット定義ファイル(同梱)
        internal static string ColorPaletteDefPath()
        {
            return Path.Combine(AppPath(), "ColorPaletteDef.xml");
        }

        //HTMLエスケープ(タブ、改行、ダブルクォートはログの分割に使うのでそのまま残す)
        internal static string HTMLEscape(string source)
        {
            // The ampersand must be replaced first; otherwise the & of each inserted &lt; or &gt;
            // would be escaped again. For example, a < b & c becomes a &lt; b &amp; c, as
            // ConvertTests expects.
            return source.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }
    }
}
