/*
 * Holds the one persisted setting, the game's log folder, and checks at startup that the data and
 * template files the converter needs are present. The constructor creates the settings XML with a
 * default folder when it is missing, reads it, and creates an empty user-name file if needed. It
 * throws when the lobby-action file, the OutputTemplate folder or either of its two template files
 * is absent. Dispose writes the current folder back, so a change made through PSO2LogDirectory is
 * saved only on disposal.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;

namespace PSO2LogToHTML
{
    class PSO2LogConfig : IDisposable
    {
        private string pso2LogDir = string.Empty;

        internal string PSO2LogDirectory
        {
            set 
            {
                // Setting a folder that does not exist throws and leaves the stored path
                // unchanged; the getter can still return empty when no default folder was found.
                if (Directory.Exists(value))
                {
                    this.pso2LogDir = value;
                }
                else
                {
                    throw new Exception("存在しないフォルダがログフォルダに設定されました");
                }
            }
            get { return this.pso2LogDir; }
        }

        internal string UserSettingData
        {
            get { return Util.UserNameSettingPath(); }
        }

        internal PSO2LogConfig()
        {

            String directoryName = Util.AppPath();

            //ファイル存在チェック(メイン設定ファイル)
            if (!File.Exists(Util.AppSettingPath()))
            {
                CreateSettingData();
                WriteMainSettingFile();
            }

            //設定データ読み込み:メイン設定ファイル
            ReadMainSettingFile();

            //ファイル存在チェック(ユーザー名設定ファイル)
            if (!File.Exists(Util.UserNameSettingPath()))
            {
                CreateUserDataFile();
            }


            //ファイル存在チェック(ロビーアクション定義ファイル)
            if (!File.Exists(Util.LobbyActionDataPath()))
            {
                throw new Exception("ロビーアクション定義ファイルがありません。再インストールしてください。");
            }

            //ファイル存在チェック(出力テンプレートディレクトリ)
            if (!Directory.Exists(Path.Combine (directoryName, "OutputTemplate")))
            {
                throw new Exception("テンプレートファイルがありません。再インストールしてください。");
            }
            // Checks the fixed OutputTemplate folder only; a different template name passed to
            // ConvertMain.Convert is not checked here.
            if (!File.Exists(Path.Combine(directoryName, "OutputTemplate\\Template_Body.txt")) || !File.Exists(Path.Combine(directoryName, "OutputTemplate\\Template_Line.txt")))
            {
                throw new Exception("テンプレートファイルがありません。再インストールしてください。");
            }

        }
        public void Dispose()
        {
            WriteMainSettingFile();
        }

        //メイン設定情報を新規作成する
        private void CreateSettingData()
        {
            // The default is SEGA\PHANTASYSTARONLINE2\log under the user's documents folder. It is
            // kept only if that folder exists; otherwise the stored path is empty.
            this.pso2LogDir = Path.Combine (Environment.GetFolderPath(Environment.SpecialFolder.Personal),"SEGA\\PHANTASYSTARONLINE2\\log");

            if (!Directory.Exists(this.pso2LogDir))
            {
                this.pso2LogDir= string.Empty;
            }
        }

        //設定ファイルからメイン設定情報を読み込む
        private void ReadMainSettingFile()
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(Util.AppSettingPath());
            // SelectSingleNode returns null when the attribute is absent, so a settings file
            // without PSO2LogPath/@path makes .Value throw.
            this.pso2LogDir = xml.SelectSingleNode("PSO2Log2HTML/PSO2LogPath/@path").Value;

        }

        //メイン設定情報を設定ファイルに保存する
        private void WriteMainSettingFile()
        {
            XmlDocument xml = new XmlDocument();
            XmlDeclaration xmlDec = xml.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            xml.AppendChild(xmlDec);
            XmlElement root = xml.CreateElement("PSO2Log2HTML");
            xml.AppendChild(root);
            XmlElement logpath = xml.CreateElement("PSO2LogPath");
            logpath.SetAttribute("path", this.pso2LogDir);
            root.AppendChild(logpath);
            // Save rewrites the whole file with just the log path.
            xml.Save(Util.AppSettingPath());
        }

        //ユーザー情報ファイルを新規作成する
        private void CreateUserDataFile()
        {
            XmlDocument xml = new XmlDocument();
            XmlDeclaration xmlDec = xml.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            xml.AppendChild(xmlDec);
            XmlElement root = xml.CreateElement("UserData");
            xml.AppendChild(root);
            // An empty UserData root gives GetUserNameColor no rules, so every name falls back to
            // #000000.
            xml.Save(Util.UserNameSettingPath());
        }


    }
}
