/*
 * Checks the settings object against the files beside the program: first start creates both
 * setting files, the log folder setter rejects missing folders and is saved on Dispose, and a
 * missing lobby action file makes the constructor throw.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace PSO2LogToHTML
{
    [Collection("AppFolder")]
    public class SettingsTests
    {
        [Fact]
        public void FirstStartWritesSettingFiles()
        {
            // File.Delete does not throw for a missing file, so this works whether or not an
            // earlier run created them.
            File.Delete(Util.AppSettingPath());
            File.Delete(Util.UserNameSettingPath());
            new PSO2LogConfig().Dispose();

            XmlDocument xml = new XmlDocument();
            xml.Load(Util.AppSettingPath());
            Assert.NotNull(xml.SelectSingleNode("PSO2Log2HTML/PSO2LogPath/@path"));
            xml.Load(Util.UserNameSettingPath());
            Assert.Equal("UserData", xml.DocumentElement.Name);
            Assert.False(xml.DocumentElement.HasChildNodes);
        }

        [Fact]
        public void LogFolderIsCheckedAndSavedOnDispose()
        {
            string folder = Path.GetTempPath();
            using (PSO2LogConfig config = new PSO2LogConfig())
            {
                config.PSO2LogDirectory = folder;
                Exception ex = Assert.Throws<Exception>(() => config.PSO2LogDirectory = Path.Combine(folder, Path.GetRandomFileName()));
                Assert.Equal("存在しないフォルダがログフォルダに設定されました", ex.Message);
                Assert.Equal(folder, config.PSO2LogDirectory);
            }
            // A new instance reads the folder back, showing the first one saved it when disposed.
            using (PSO2LogConfig config = new PSO2LogConfig())
            {
                Assert.Equal(folder, config.PSO2LogDirectory);
            }
        }

        [Fact]
        public void MissingLobbyActionFileStopsStart()
        {
            string moved = Util.LobbyActionDataPath() + ".moved";
            File.Move(Util.LobbyActionDataPath(), moved);
            try
            {
                Exception ex = Assert.Throws<Exception>(() => new PSO2LogConfig());
                Assert.Equal("ロビーアクション定義ファイルがありません。再インストールしてください。", ex.Message);
            }
            finally
            {
                // Restored in finally so later tests in the collection still find the file.
                File.Move(moved, Util.LobbyActionDataPath());
            }
        }
    }
}
