/*
 * Drives the real form: showing it runs Load, which builds the settings and converter. The test
 * then fills the two path boxes, clicks Convert, and checks the status text and the HTML it wrote.
 */
using System.IO;
using System.Text;
using Xunit;

namespace PSO2LogToHTML
{
    [Collection("AppFolder")]
    public class MainFormTests
    {
        [Fact]
        public void ConvertButtonWritesHtml()
        {
            string log = Path.GetTempFileName();
            string html = log + ".html";
            File.WriteAllText(log, "2026-12-01T20:00:00\t1\tPARTY\t10000002\tボブ\tよろしく\r\n", Encoding.Unicode);

            using (MainForm form = new MainForm())
            {
                // Show is needed because Load only fires when the form is first shown.
                form.Show();
                form.txtLogFile.Text = log;
                form.txtHtmlFile.Text = html;
                form.btnConvert.PerformClick();
                Assert.Equal("変換が完了しました：" + html, form.lblStatus.Text);
                form.Close();
            }
            string result = File.ReadAllText(html, Encoding.UTF8);
            File.Delete(log);
            File.Delete(html);
            Assert.Contains("[パーティー]</span> <b style=\"color: #000000\">ボブ</b>", result);
            Assert.Contains("よろしく", result);
        }
    }
}
