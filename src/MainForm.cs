/*
 * Builds a fixed-size window that collects a log folder, a log file, an output HTML path and
 * channel choices, then hands them to a ConvertMain instance. The settings object and the
 * converter are created in the Load handler rather than the constructor, so both are null until
 * the form is first shown; if loading throws, an error box appears and the form closes. The typed
 * log folder is pushed into the settings in three places: when the box loses focus, after a folder
 * is picked, and once more on close. Each of these goes through SetLogDirectory, which writes back
 * whatever value the settings kept. Closing disposes the settings object, which the settings tests
 * show is when it is saved.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PSO2LogToHTML
{
    /// <summary>
    /// メイン画面。設定(PSO2LogConfig)と変換処理(ConvertMain)をつなぐ。
    /// </summary>
    internal class MainForm : Form
    {
        /// <summary>
        /// Null until MainForm_Load creates it; MainForm_FormClosed checks for that before saving.
        /// </summary>
        private PSO2LogConfig config;
        /// <summary>
        /// btnConvert_Click copies the checkbox states into this before every conversion.
        /// </summary>
        private ConvertMain convert;

        /// <summary>
        /// Internal rather than private so the tests can fill the boxes and press the convert
        /// button directly.
        /// </summary>
        internal TextBox txtLogDir = new TextBox();
        internal TextBox txtLogFile = new TextBox();
        internal TextBox txtHtmlFile = new TextBox();
        internal TextBox txtUserSetting = new TextBox();
        internal CheckBox chkPublic = new CheckBox();
        internal CheckBox chkParty = new CheckBox();
        internal CheckBox chkTeam = new CheckBox();
        internal CheckBox chkWhisper = new CheckBox();
        internal CheckBox chkIgnoreBlank = new CheckBox();
        internal Button btnConvert = new Button();
        internal Label lblStatus = new Label();

        internal MainForm()
        {
            this.Text = "チャットログHTML変換";
            this.ClientSize = new Size(600, 200);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;

            // Rows are 30 pixels apart, so row 2 puts its label at y 75 and its box at y 72; the
            // user-setting row passes no handler and gets no browse button.
            this.AddRow(0, "ログフォルダ", this.txtLogDir, this.btnLogDir_Click);
            this.AddRow(1, "ログファイル", this.txtLogFile, this.btnLogFile_Click);
            this.AddRow(2, "出力HTMLファイル", this.txtHtmlFile, this.btnHtmlFile_Click);
            this.AddRow(3, "ユーザー名設定", this.txtUserSetting, null);
            this.txtUserSetting.ReadOnly = true;
            this.txtLogDir.Leave += this.txtLogDir_Leave;

            // All five checkboxes share y 130 and step 100 pixels right per column, so column 4
            // starts at x 412.
            this.AddCheck(0, "全体", this.chkPublic, true);
            this.AddCheck(1, "パーティー", this.chkParty, true);
            this.AddCheck(2, "チーム", this.chkTeam, true);
            this.AddCheck(3, "ウィスパー", this.chkWhisper, true);
            this.AddCheck(4, "空のメッセージを除く", this.chkIgnoreBlank, false);
            // From x 412 a width of 160 ends at 572, inside the 600-pixel client area.
            this.chkIgnoreBlank.Width = 160;

            this.btnConvert.Text = "変換";
            this.btnConvert.SetBounds(12, 160, 100, 28);
            this.btnConvert.Click += this.btnConvert_Click;
            this.Controls.Add(this.btnConvert);
            this.lblStatus.SetBounds(125, 166, 460, 20);
            this.Controls.Add(this.lblStatus);

            this.Load += this.MainForm_Load;
            this.FormClosed += this.MainForm_FormClosed;
        }

        //見出し・テキストボックス・参照ボタンを1行分配置する
        private void AddRow(int row, string caption, TextBox box, EventHandler browse)
        {
            Label label = new Label();
            label.Text = caption;
            // The label sits 3 pixels lower and the button 2 pixels higher than the box, lining
            // them up inside each 30-pixel row.
            label.SetBounds(12, 15 + row * 30, 110, 20);
            this.Controls.Add(label);
            box.SetBounds(125, 12 + row * 30, 380, 20);
            this.Controls.Add(box);
            if (browse != null)
            {
                Button button = new Button();
                button.Text = "参照...";
                button.SetBounds(510, 10 + row * 30, 75, 24);
                button.Click += browse;
                this.Controls.Add(button);
            }
        }

        //出力するチャットの種類のチェックボックスを配置する
        private void AddCheck(int col, string caption, CheckBox check, bool isChecked)
        {
            check.Text = caption;
            check.Checked = isChecked;
            check.SetBounds(12 + col * 100, 130, 95, 20);
            this.Controls.Add(check);
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            try
            {
                //設定ファイルを作成・確認してから、それを読み込む変換処理を作る
                this.config = new PSO2LogConfig();
                this.txtLogDir.Text = this.config.PSO2LogDirectory;
                this.txtUserSetting.Text = this.config.UserSettingData;
                this.convert = new ConvertMain();
            }
            catch (Exception ex)
            {
                // If the settings constructor threw, config stays null and the close handler skips
                // it; if only ConvertMain threw, config is set and is still saved and disposed on
                // close.
                MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
            }
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            //入力中のログフォルダも設定してから、設定ファイルに保存する
            if (this.config != null)
            {
                // Covers a folder typed but never committed because the box did not lose focus; a
                // rejected folder can still raise its warning box while closing.
                this.SetLogDirectory(this.txtLogDir.Text);
                this.config.Dispose();
            }
        }

        //入力されたログフォルダを設定する(存在しないフォルダは元に戻す)
        private void SetLogDirectory(string path)
        {
            // Returning early on unchanged text keeps repeated Leave events and the close handler
            // from re-running the setter's check or showing a warning.
            if (path == this.config.PSO2LogDirectory)
            {
                return;
            }
            try
            {
                // The setter throws for a folder that does not exist and keeps its previous value,
                // as SettingsTests checks.
                this.config.PSO2LogDirectory = path;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // Runs after both outcomes: on success it shows the accepted path, and on failure it
            // puts the previous folder back into the box.
            this.txtLogDir.Text = this.config.PSO2LogDirectory;
        }

        /// <summary>
        /// The text is read now and passed as the argument, while SetLogDirectory itself runs later
        /// from the message queue.
        /// </summary>
        private void txtLogDir_Leave(object sender, EventArgs e)
        {
            //Tabキーの処理中にメッセージを出すとMonoでは落ちるため、キー処理の後で設定する
            this.BeginInvoke(new Action<string>(this.SetLogDirectory), this.txtLogDir.Text);
        }

        private void btnLogDir_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                // The dialog opens on the configured folder; the chosen path still goes through
                // SetLogDirectory for the same check and text-box update.
                dlg.SelectedPath = this.config.PSO2LogDirectory;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    this.SetLogDirectory(dlg.SelectedPath);
                }
            }
        }

        private void btnLogFile_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                // Browsing starts in the configured log folder, and the first filter entry, .txt
                // files, is the one shown initially.
                dlg.InitialDirectory = this.config.PSO2LogDirectory;
                dlg.Filter = "ログファイル (*.txt)|*.txt|すべてのファイル (*.*)|*.*";
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    this.txtLogFile.Text = dlg.FileName;
                }
            }
        }

        private void btnHtmlFile_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = "HTMLファイル (*.html)|*.html|すべてのファイル (*.*)|*.*";
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    // Only the path is recorded; nothing is written until conversion.
                    this.txtHtmlFile.Text = dlg.FileName;
                }
            }
        }

        private void btnConvert_Click(object sender, EventArgs e)
        {
            // Cleared first so a rejected or failed attempt does not leave an earlier success
            // message showing.
            this.lblStatus.Text = string.Empty;
            // Only empty text is rejected; other bad paths reach Convert and surface through its
            // exception message.
            if (this.txtLogFile.Text == string.Empty || this.txtHtmlFile.Text == string.Empty)
            {
                MessageBox.Show(this, "ログファイルと出力HTMLファイルを指定してください。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The states are copied on every click, so checkbox changes between conversions take
            // effect with no other wiring.
            this.convert.OutputPublicChat = this.chkPublic.Checked;
            this.convert.OutputPartyChat = this.chkParty.Checked;
            this.convert.OutputTeamChat = this.chkTeam.Checked;
            this.convert.OutputWhisperChat = this.chkWhisper.Checked;
            this.convert.IgnoreBlankLog = this.chkIgnoreBlank.Checked;
            try
            {
                // Both tests call Convert with this same template name.
                this.convert.Convert(this.txtLogFile.Text, this.txtHtmlFile.Text, "OutputTemplate");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Reached only when Convert returned normally; MainFormTests compares against this
            // exact text.
            this.lblStatus.Text = "変換が完了しました：" + this.txtHtmlFile.Text;
        }
    }
}
