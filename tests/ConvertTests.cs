/*
 * Runs one full conversion of a tab-separated UTF-16 log, written to a fresh temporary folder,
 * after replacing the user name settings beside the program. The log mixes channels, a lobby
 * action, a color tag, characters needing escapes, a quoted multi-line message, blank lines and a
 * line ending in LF only. The assertions check what each becomes in the UTF-8 HTML and which
 * channels are left out.
 */
using System.IO;
using System.Text;
using Xunit;

namespace PSO2LogToHTML
{
    // プログラムのフォルダの設定ファイルを書き換えるテストは同じコレクションで順に実行する
    [Collection("AppFolder")]
    public class ConvertTests
    {
        [Fact]
        public void ConvertsSelectedChannelsIntoHtml()
        {
            // Gives player 10000001 the color #123456, so that sender is drawn in it while
            // unlisted senders such as 10000002 get #000000.
            File.WriteAllText(Util.UserNameSettingPath(),
                "<UserData><Setting PlayerID=\"10000001\" CharName=\"\" ColorValue=\"#123456\" isPlayerName=\"yes\" /></UserData>");
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string log = Path.Combine(dir, "ChatLog.txt");
            string html = Path.Combine(dir, "out.html");
            // Fields are time, sequence number, channel, player id, name and message; the REPLY
            // message is quoted, spans a CRLF and doubles its inner quotes.
            File.WriteAllText(log,
                "2026-12-01T20:00:00\t1\tPUBLIC\t10000001\tアリス\t/la wave こんにちは {red}赤{def}\r\n" +
                "2026-12-01T20:00:05\t2\tPARTY\t10000002\tボブ\t/ci2 3 NW s5 a < b & c\r\n" +
                "2026-12-01T20:00:09\t3\tGUILD\t10000003\tキャロル\tチーム発言\r\n" +
                "2026-12-01T20:00:12\t4\tREPLY\t10000004\tデイブ\t\"一行目\r\n二行目 \"\"引用\"\"\"\r\n" +
                "2026-12-01T20:00:15\t5\tREPLY\t10000005\tエレン\t/toge\r\n" +
                "2026-12-01T20:00:18\t6\tGROUP\t10000006\tフランク\tグループ発言\r\n" +
                "\r\n" +
                "\n" +
                "2026-12-01T20:00:21\t7\tPUBLIC\t10000007\tジョージ\tLFだけの行\n",
                Encoding.Unicode);

            // OutputTeamChat is left at its default, and the GUILD line is expected to be missing.
            ConvertMain conv = new ConvertMain();
            conv.OutputPublicChat = true;
            conv.OutputPartyChat = true;
            conv.OutputWhisperChat = true;
            conv.IgnoreBlankLog = true;
            conv.Convert(log, html, "OutputTemplate");
            string result = File.ReadAllText(html, Encoding.UTF8);
            // Deleted before the assertions so the temporary folder goes away even if one of them
            // fails.
            Directory.Delete(dir, true);

            Assert.Contains("<title>ChatLog.txt</title>", result);
            Assert.Contains("手を振る", result);
            Assert.Contains("こんにちは <span style=\"color: #ff0000\">赤</span>", result);
            Assert.Contains("<b style=\"color: #123456\">アリス</b>", result);
            Assert.Contains("<b style=\"color: #000000\">ボブ</b>", result);
            Assert.Contains("<span style=\"color: #333333\">[全体]</span>", result);
            Assert.Contains("<span style=\"color: #e4007f\">[ウィスパー]</span>", result);
            Assert.Contains("（ウィンドウなし）笑顔", result);
            Assert.Contains("\na &lt; b &amp; c</p>", result);
            // The embedded line break stays as CR followed by <br />, and the doubled quotes
            // collapse to one.
            Assert.Contains("一行目\r<br />二行目 \"引用\"</p>", result);
            Assert.Contains("\nLFだけの行</p>", result);
            Assert.DoesNotContain("チーム発言", result);
            Assert.DoesNotContain("エレン", result);
            Assert.DoesNotContain("グループ発言", result);
        }
    }
}
