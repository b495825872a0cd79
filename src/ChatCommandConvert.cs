/*
 * Turns the body of one chat log entry into display HTML and pulls out the in-game commands
 * written at its start. The constructor loads lobby-action and box-image lookup tables, the HTML
 * color palette and per-user name colors from three XML files. ConvertChatLog consumes the leading
 * slash commands of the first line and reports lobby action, box image, box type and cut-in names
 * through out parameters. It then rebuilds the remaining words, joins later lines with <br /> and
 * rewrites inline {xxx} color markers into span tags through ConvertColorEnt, which reads the
 * palette. GetUserNameColor and GetColorPalette are also called on their own to color names and
 * chat types.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;

namespace PSO2LogToHTML
{
    internal class ChatCommandConvert
    {
        /// <summary>
        /// Maps a command word to a lobby action name, filled from LobbyAction/la entries.
        /// ConvertChatLog searches it in file order when /la or /cla is followed by a word.
        /// </summary>
        private List<DataPair> LobbyActions = new List<DataPair>();
        /// <summary>
        /// Maps a command word to a box image name, filled from DialogImage/dImg entries. A whole
        /// word of the message is compared against each ConvFrom.
        /// </summary>
        private List<DataPair> BoxImages = new List<DataPair>();
        /// <summary>
        /// Maps a palette name to a color value, filled from Palettes/Palette. Keys such as
        /// inline_red and g_color_Public are read through GetColorPalette.
        /// </summary>
        private Dictionary<string, string> HTMLPalettes = new Dictionary<string, string>();
        /// <summary>
        /// Name color rules kept in file order; GetUserNameColor takes the first one that matches.
        /// </summary>
        private List<UserNamePair> UserNameData = new List<UserNamePair>();

        /// <summary>
        /// Lookup entry: ConvFrom is the trimmed Command attribute, and ConvTo is the Name
        /// attribute exactly as written.
        /// </summary>
        struct DataPair
        {
            internal string ConvFrom;
            internal string ConvTo;
        }

        /// <summary>
        /// One name color rule; an empty PlayerID or CharName matches any value.
        /// </summary>
        struct UserNamePair
        {
            internal string PlayerID;
            internal string CharName;
            internal string TextColor;
            internal bool isPlayerName;
        }

        /// <summary>
        /// Loads all lookup data once. All three files must parse as XML or the constructor throws.
        /// A Palette Name repeated in the palette file also makes Dictionary.Add throw. Missing
        /// attributes come back from GetAttribute as empty strings.
        /// </summary>
        internal ChatCommandConvert()
        {
            //ロビーアクション読み込み
            XmlDocument xml = new XmlDocument();
            // One XmlDocument is reused here. Each Load replaces the previous document, so every
            // SelectNodes for a file must run before the next Load.
            xml.Load(Util.LobbyActionDataPath());

            //ボックスイメージデータ
            DataPair pair;
            foreach (XmlElement elem in xml.SelectNodes("PSO2SysData/DialogImage/dImg"))
            {
                pair = new DataPair();
                pair.ConvFrom = elem.GetAttribute("Command").Trim();
                pair.ConvTo = elem.GetAttribute("Name");
                this.BoxImages.Add(pair);
            }

            //ロビーアクションデータ
            foreach (XmlElement elem in xml.SelectNodes("PSO2SysData/LobbyAction/la"))
            {
                pair = new DataPair();
                pair.ConvFrom = elem.GetAttribute("Command").Trim();
                pair.ConvTo = elem.GetAttribute("Name");
                this.LobbyActions.Add(pair);
            }

            //色設定データ
            xml.Load(Util.ColorPaletteDefPath());
            foreach (XmlElement elem in xml.SelectNodes("Palettes/Palette"))
            {
                this.HTMLPalettes.Add(elem.GetAttribute("Name").Trim(), elem.GetAttribute("Value").Trim());
            }

            //ユーザー名設定データ
            xml.Load(Util.UserNameSettingPath());
            UserNamePair up;
            foreach (XmlElement elem in xml.SelectNodes("UserData/Setting"))
            {
                up = new UserNamePair();
                up.CharName = elem.GetAttribute("CharName");
                up.PlayerID = elem.GetAttribute("PlayerID");
                up.TextColor = elem.GetAttribute("ColorValue");
                // Only the text yes, in any letter case, sets the flag; anything else, including a
                // missing attribute, leaves it false.
                up.isPlayerName = (elem.GetAttribute("isPlayerName").ToLower()=="yes");

                this.UserNameData.Add(up);
            }

        }

        /// <summary>
        /// Returns the color of the first rule whose non-empty PlayerID and CharName both equal the
        /// given ones, or #000000 when none matches. A rule with both fields empty matches every
        /// speaker, so no rule after it is ever reached. Example: rules ("", "A", "#f00") then ("",
        /// "", "#00f") give #f00 for character A and #00f for everyone else.
        /// </summary>
        internal string GetUserNameColor(string PlayerID, string CharName, string LogType)
        {
            //システムメッセージなら、黒決め打ちを返却
            string retStr = "#000000";

            bool isFullMatch = true;
            foreach (UserNamePair p in UserNameData)
            {
                // Reset for each rule so one rule's mismatch does not carry into the next.
                isFullMatch = true;

                //プレイヤーIDが指定されていたら処理
                if (p.PlayerID != string.Empty && p.PlayerID != PlayerID)
                {
                    isFullMatch = false;
                }

                //キャラクター名が指定されていたら処理
                if (p.CharName != string.Empty && p.CharName != CharName)
                {
                    isFullMatch = false;
                }

                if (isFullMatch)
                {
                    retStr =  p.TextColor;
                    // Breaking here keeps the earliest matching rule.
                    break;
                }
            }
            return retStr;  //デフォルト

        }



        /// <summary>
        /// Splits the message into lines and scans only the first line's space-separated words for
        /// leading slash commands. It fills the out values from them and returns in convStr the
        /// remaining words, with later lines joined by &lt;br /&gt; and color markers turned into
        /// spans. The scan stops at the first non-empty word that is neither a command nor already
        /// consumed, so commands after ordinary text stay in the body. Example, with neither table
        /// listing these words: "/ci3 2 t1 hello /toge" gives cutInName 怒り, consumes 2 and t1,
        /// stops at hello, and returns "hello /toge" with boxType still empty.
        /// </summary>
        internal void ConvertChatLog(string source, out string laName, out string boxImage, out string boxType, out string cutInName, out string convStr)
        {

            // Out parameters must be set before the method returns; any that no command fills stay
            // empty.
            laName = string.Empty;
            boxImage = string.Empty;
            boxType = string.Empty;
            cutInName = string.Empty;
            convStr = source;

            //改行を<br />に置換
            string[] lines = source.Split("\n".ToCharArray());

            //空白区切りで単語分割
            string[] words = lines[0].Split(" ".ToCharArray());

            //特殊コマンド位置フラグ(変換データ表示から除外する)
            bool[] isCommandFlag = new bool[words.Length];
            // A word flagged true is a command or a command argument. The scan skips it, and the
            // rebuild at the end leaves it out.
            for (int i = 0; i < isCommandFlag.Length; i++)
            {
                isCommandFlag[i] = false;
            }

            // One flag per command kind, so each kind is taken only from its first occurrence. A
            // later word of the same kind starts with / but gets no flag, so the scan goes on and
            // that word stays in the body.
            bool isCmdLA, isCmdBD, isCmdCI, isCmdBI, isCmdP1, isCmdP2, isCmdmyCostume, isCmdmyCamouflage, isCmdCS, isCmdCMF;
            isCmdBD = false;
            isCmdLA = false;
            isCmdCI = false;
            isCmdBI = false;
            isCmdP1 = false;
            isCmdP2 = false;
            isCmdmyCostume = false;
            isCmdmyCamouflage = false;
            isCmdCS = false;
            isCmdCMF = false;
            for (int i = 0; i < words.Length; i++)
            {
                // Empty words come from consecutive spaces. They are skipped without ending the
                // scan, but they are still rejoined later, so runs of spaces between kept words
                // survive.
                if (words[i].Length > 0 && isCommandFlag[i] == false)
                {
                    //このチェックでコマンドが出てこなかったら終わり
                    if (words[i].StartsWith("/") == false)
                    {
                        // Any word not starting with / ends the scan, and that word and everything
                        // after it are kept as body text.
                        break;
                    }

                    //アクション位置チェック
                    if (isCmdP1 == false && (words[i] == "/a" || words[i] == "/p" || words[i] == "/t"))
                    {
                        isCmdP1 = true;
                        isCommandFlag[i]=true;
                    }

                    //音声指定チェック
                    if (isCmdP2 == false && (words[i] == "/vo1" || words[i] == "/vo2" || words[i] == "/vo3" || words[i] == "/vo4" || words[i] == "/vo5" || words[i] == "/vo6"
                                || words[i] == "/vo7" || words[i] == "/vo8" || words[i] == "/vo9" || words[i] == "/vo10" || words[i] == "/vo11" || words[i] == "/vo12"
                                || words[i] == "/vo13" || words[i] == "/vo14" || words[i] == "/vo15" || words[i] == "/vo16" || words[i] == "/vo17" || words[i] == "/vo18"
                                || words[i] == "/vo19" || words[i] == "/vo20" || words[i] == "/vo21" || words[i] == "/vo22"
                                ))
                    {
                        isCmdP2 = true;
                        isCommandFlag[i] = true;
                    }

                    //マイパレットチェック
                    if (isCmdmyCostume == false && (words[i] == "/mainpalette1" || words[i] == "/mainpalette2" || words[i] == "/mainpalette3" || words[i] == "/mainpalette4" || words[i] == "/mainpalette5" || words[i] == "/mainpalette6"
                                || words[i] == "/mpal1" || words[i] == "/mpal2" || words[i] == "/mpal3" || words[i] == "/mpal4" || words[i] == "/mpal5" || words[i] == "/mpal6"
                                ))
                    {
                        isCmdmyCostume = true;
                        isCommandFlag[i] = true;
                    }

                    //サブパレットチェック
                    if (isCmdmyCamouflage == false && (words[i] == "/subpalette1" || words[i] == "/subpalette2" || words[i] == "/subpalette3" || words[i] == "/subpalette4" || words[i] == "/subpalette5" || words[i] == "/subpalette6"
                                || words[i] == "/subpalette7" || words[i] == "/subpalette8" || words[i] == "/subpalette9" || words[i] == "/subpalette10" || words[i] == "/subpalette11" || words[i] == "/subpalette12"
                                || words[i] == "/subpalette13" || words[i] == "/subpalette14" || words[i] == "/subpalette15" || words[i] == "/subpalette16" || words[i] == "/subpalette17" || words[i] == "/subpalette18"

                                || words[i] == "/spal1" || words[i] == "/spal2" || words[i] == "/spal3" || words[i] == "/spal4" || words[i] == "/spal5" || words[i] == "/spal6"
                                || words[i] == "/spal7" || words[i] == "/spal8" || words[i] == "/spal9" || words[i] == "/spal10" || words[i] == "/spal11" || words[i] == "/spal12"
                                || words[i] == "/spal13" || words[i] == "/spal14" || words[i] == "/spal15" || words[i] == "/spal16" || words[i] == "/spal17" || words[i] == "/spal18"
                                ))
                    {
                        isCmdmyCamouflage = true;
                        isCommandFlag[i] = true;
                    }

                    // /cs and /cmf need a following word, and the length check keeps i + 1 in
                    // range. The argument word is flagged, so the scan skips it and it does not
                    // appear in convStr.
                    if (isCmdCS == false && (words[i] == "/cs" || words[i] == "/costume") && (i + 1) != words.Length)
                    {
                        isCommandFlag[i] = true;
                        words[i + 1] = "（コスチューム変更：" + words[i + 1] + "）";
                        isCommandFlag[i + 1] = true;
                        isCmdCS = true;
                    }

                    if (isCmdCMF == false && (words[i] == "/cmf" || words[i] == "/camouflage") && (i + 1) != words.Length)
                    {
                        isCommandFlag[i] = true;
                        words[i + 1] = "（武器迷彩変更：" + words[i + 1] + "）";
                        isCommandFlag[i + 1] = true;
                        isCmdCMF = true;
                    }

                    //ボックス装飾指定
                    if (isCmdBD == false)
                    {
                        // /toge and /moya share one flag, so only the first of them sets boxType.
                        if (words[i] == "/toge")
                        {
                            boxType = "強調(toge)";
                            isCommandFlag[i] = true;
                            isCmdBD = true;
                        }
                        if (words[i] == "/moya")
                        {
                            boxType = "もやもや(moya)";
                            isCommandFlag[i] = true;
                            isCmdBD = true;
                        }
                    }


                    //ロビーアクション名置換
                    if (isCmdLA == false && (words[i] == "/la" || words[i] == "/cla") && (i + 1) != words.Length)
                    {
                        // The next word must equal a table Command exactly; when several entries
                        // match, the last one sets laName. With no match neither word is flagged,
                        // so the argument then ends the scan unless it starts with /.
                        foreach (DataPair pair in this.LobbyActions)
                        {
                            if (words[i + 1] == pair.ConvFrom)
                            {
                                laName = pair.ConvTo;
                                isCmdLA = true;
                                isCommandFlag[i] = true;
                                isCommandFlag[i + 1] = true;
                            }
                        }
                    }

                    //ボックスイメージ置換
                    if (isCmdBI == false)
                    {
                        // Compares the command word itself, not an argument, against the box image
                        // table. The result goes to boxImage, which the caller stores as
                        // BoxDecoration.
                        foreach (DataPair pair in this.BoxImages)
                        {
                            if (words[i] == pair.ConvFrom)
                            {
                                boxImage = pair.ConvTo;
                                isCmdBI = true;
                                isCommandFlag[i] = true;
                            }
                        }
                    }

                    //カットイン指定チェック
                    if (isCmdCI == false)
                    {
                        bool isCutInCommand;

                        // The loop body runs once. When a cut-in matched, the break below leaves
                        // it; otherwise isCutInCommand is false and the condition ends it.
                        do
                        {
                            isCutInCommand = false;
                            // Each of /ci1 to /ci9 sets a fixed Japanese expression label; any
                            // other word leaves cutInName unchanged.
                            if (words[i] == "/ci1") { cutInName = "通常"; isCutInCommand = true; }
                            if (words[i] == "/ci2") { cutInName = "笑顔"; isCutInCommand = true; }
                            if (words[i] == "/ci3") { cutInName = "怒り"; isCutInCommand = true; }
                            if (words[i] == "/ci4") { cutInName = "悲しみ"; isCutInCommand = true; }
                            if (words[i] == "/ci5") { cutInName = "不信感"; isCutInCommand = true; }
                            if (words[i] == "/ci6") { cutInName = "目閉じ"; isCutInCommand = true; }
                            if (words[i] == "/ci7") { cutInName = "普通（口パクなし）"; isCutInCommand = true; }
                            if (words[i] == "/ci8") { cutInName = "笑顔２"; isCutInCommand = true; }
                            if (words[i] == "/ci9") { cutInName = "ウィンク"; isCutInCommand = true; }

                            if (isCutInCommand)
                            {
                                isCommandFlag[i] = true;

                                //左右位置指定(入れ替わりチェック不要のため、判定済み)
                                bool IsCmdNo, IsCmdNoToge, IsCmdNoCS, IsCmdNW;
                                IsCmdNo = false;
                                IsCmdNoToge = false;
                                IsCmdNoCS = false;
                                IsCmdNW = false;

                                // Options after the cut-in word are read in any order, each kind
                                // once: position 1–5, emphasis t1–t5, NW and sprite s0–s30. The
                                // first word that adds no new option ends the run, and a repeated
                                // kind counts as no new option. The options must be flagged
                                // because bare words such as 2 would otherwise end the main scan.
                                for (int j = i + 1; j < words.Length; j++)
                                {
                                    bool isModifierFound = false;
                                    if (IsCmdNo == false && (words[j] == "1" || words[j] == "2" || words[j] == "3" || words[j] == "4" || words[j] == "5"))
                                    {
                                        IsCmdNo = true;
                                        isCommandFlag[j] = true;
                                        isModifierFound = true;
                                    }

                                    //強調位置指定
                                    if (IsCmdNoToge == false && (words[j] == "t1" || words[j] == "t2" || words[j] == "t3" || words[j] == "t4" || words[j] == "t5"))
                                    {
                                        IsCmdNoToge = true;
                                        isCommandFlag[j] = true;
                                        isModifierFound = true;
                                    }

                                    //ウィンドウなし指定
                                    if (IsCmdNW == false && (words[j] == "NW"))
                                    {
                                        IsCmdNW = true;
                                        isCommandFlag[j] = true;
                                        // NW is matched case-sensitively and only prefixes the
                                        // label; for example, /ci2 NW gives （ウィンドウなし）笑顔.
                                        cutInName = "（ウィンドウなし）" + cutInName;
                                        isModifierFound = true;
                                    }

                                    //カットインスプライト
                                    if (IsCmdNoCS == false && (words[j] == "s0" || words[j] == "s1" || words[j] == "s2" || words[j] == "s3" || words[j] == "s4"
                                        || words[j] == "s5" || words[j] == "s6" || words[j] == "s7" || words[j] == "s8" || words[j] == "s9"
                                        || words[j] == "s10" || words[j] == "s11" || words[j] == "s12" || words[j] == "s13" || words[j] == "s14"
                                        || words[j] == "s15" || words[j] == "s16" || words[j] == "s17" || words[j] == "s18" || words[j] == "s19"
                                        || words[j] == "s20" || words[j] == "s21" || words[j] == "s22" || words[j] == "s23" || words[j] == "s24"
                                        || words[j] == "s25" || words[j] == "s26" || words[j] == "s27" || words[j] == "s28" || words[j] == "s29"
                                        || words[j] == "s30"
                                        ))
                                    {
                                        IsCmdNoCS = true;
                                        isCommandFlag[j] = true;
                                        isModifierFound = true;
                                    }


                                    if (isModifierFound == false)
                                    {
                                        break;
                                    }
                                }
                                break;

                            }
                        } while (isCutInCommand);
                    }
                }
            }

            // Rebuilds the body from the unflagged words, separated by single spaces. A first line
            // made only of commands gives an empty string, which the caller can drop as a blank
            // log. An empty source also ends here as an empty string.
            convStr = string.Empty;
            for (int i = 0; i < words.Length; i++)
            {
                if (isCommandFlag[i] == false)
                {
                    convStr = convStr + (((convStr.Equals(string.Empty)) ? string.Empty : " ") + words[i]);
                }
            }

            // Only the first line held commands; later lines are appended unchanged after <br />.
            for (int i = 1; i < lines.Length; i++)
            {
                    convStr = convStr + "<br />" + lines[i];
            }

            // Color markers are converted last, over the whole joined text, so they work on any
            // line and after command removal.
            convStr = ConvertColorEnt(convStr);

        }

        /// <summary>
        /// Reports whether command occurs in src and returns the remaining text in retsrc. When the
        /// trimmed command equals the whole trimmed src, the result is an empty string. When a
        /// match sits at position 0, retsrc is the text after it; otherwise retsrc is built from
        /// the text before and after the first match found. With no match, retsrc is src unchanged.
        /// </summary>
        private bool findAndReplace_Common(string command, string src, out string retsrc)
        {
            bool isFind = false;
            retsrc = src;

            //文章更全体が該当する場合
            if (command.Trim() == src.Trim())
            {
                retsrc = string.Empty;
                return true;
            }

            for (int i = 0; i < (src.Length - command.Length); i++)
            {
                if (src.Substring(i, command.Length) == command)
                {
                    isFind = true;
                    //位置が先頭
                    if (i == 0)
                    {
                        retsrc = src.Substring(command.Length);
                        break;
                    }
                    else
                    {
                        retsrc = (src.Substring(0, i - 1) + src.Substring(i + command.Length));
                        break;
                    }
                }
            }

            return isFind;
        }

        /// <summary>
        /// Works on a message that starts with a five-character cut-in command such as "/ci1 ". A
        /// source of exactly 4 or 5 characters holds only the command, so the result is empty.
        /// After dropping the first five characters, it looks at the first non-space character for
        /// a position digit 1–5, then for t with a digit 1–5, then for a leading nw. It returns
        /// empty when the text ends right after the digit, the t-digit pair or nw.
        /// </summary>
        private string removeCutIn(string source)
        {
            if (source.Length == 4 || source.Length == 5)
            {
                return string.Empty;
            }

            string workStr = source;

            workStr = workStr.Substring(5);

            for (int i = 0; i < workStr.Length; i++)
            {
                if (workStr.Substring(i, 1) != " ")
                {
                    if (workStr.Substring(i, 1) == "1" || workStr.Substring(i, 1) == "2" || workStr.Substring(i, 1) == "3" || workStr.Substring(i, 1) == "4" || workStr.Substring(i, 1) == "5")
                    {
                        if(i+1 == workStr.Length){return string.Empty;}
                        if (workStr.Substring(i + 1, 1) == " ")
                        {
                            workStr = workStr.Substring(2);
                        }
                    }
                    break;
                }
            }

            for (int i = 0; i < workStr.Length; i++)
            {
                if (workStr.Substring(i, 1) != " ")
                {
                    if (workStr.Substring(i, 1) == "t")
                    {
                        if (i + 1 == workStr.Length) { return workStr; }

                        if (workStr.Substring(i + 1, 1) == "1" || workStr.Substring(i + 1, 1) == "2" || workStr.Substring(i + 1, 1) == "3" || workStr.Substring(i + 1, 1) == "4" || workStr.Substring(i + 1, 1) == "5")
                        {
                            if (i + 2 == workStr.Length) { return string.Empty; }

                            if (workStr.Substring(i + 2) == " ")
                            {
                                workStr = workStr.Substring(3);
                            }
                        }
                    }
                    break;
                }
            }

            if (workStr.TrimStart().StartsWith("nw"))
            {
                if (workStr.Trim().Length == 2)
                {
                    return string.Empty; 
                }
                workStr = workStr.TrimStart().Substring(2);

                if(workStr.Trim() == string.Empty)
                {
                    return string.Empty;
                }
            }

            return workStr;
        }


        /// <summary>
        /// Splits source at its first character that is not a space, slash, ASCII letter or digit.
        /// actionString gets everything before that character and nonActionString the rest. If
        /// every character is in the set, actionString is the whole source and nonActionString is
        /// empty. Example: "/la dance1 やあ" gives "/la dance1 " and "やあ".
        /// </summary>
        private void cutActionString(string source, out string actionString, out string nonActionString)
        {

            Regex reg1 = new Regex("[ \\/0-9A-Za-z]");

            actionString = source;
            nonActionString = string.Empty;
            for (int i = 0; i < source.Length; i++)
            {

                if (reg1.IsMatch(source.Substring(i, 1)) == false)
                {
                    if (i == 0)
                    {
                        actionString = string.Empty;
                    }
                    else
                    {
                        actionString = source.Substring(0, i);
                    }

                    nonActionString = source.Substring(i);
                    break;
                }
            }
        }


        //色エンティティを変換する命令
        private string ConvertColorEnt(string source)
        {
            // Starts scanning at index 0 with no span open.
            return ConvertColorEnt(source, 0, false);
        }

        //色エンティティを変換する本体
        private string ConvertColorEnt(string source, int start, bool colorFixed)
        {
            // Recursion advances start by one character, or past an inserted tag, until fewer than
            // five characters remain. colorFixed tells whether a span opened by an earlier marker
            // is still open. Example: "{red}hi" at 0 becomes the span tag followed by hi, with
            // start moved past the tag; only 2 characters remain from there, so </span> is
            // appended.
            string ret = source;
            bool colorFixableFlag = colorFixed;
            string colorEnd = string.Empty;

            // True when start is greater than Length - 5, that is, when fewer than five characters
            // remain, so no marker can begin here.
            if ((ret.Length - 5) < start)
            {
                //エラー防止のため、色がついたまま終わる場合は終了処理用のタグを追加する
                if (colorFixed)
                {
                    ret = ret + "</span>";
                }
                return ret;
            }



            // Every marker is exactly five characters, so one Substring(start, 5) comparison per
            // color is enough; an unknown {xyz} is left as plain text.
            if (ret.Substring(start, 5) == "{red}")
            {
                colorEnd = createSpanTag("inline_red", colorFixableFlag );
                // Once set, a later color marker closes this span before opening its own, so spans
                // never nest.
                colorFixableFlag = true;
            }
            if (ret.Substring(start, 5) == "{blk}")
            {
                colorEnd = createSpanTag("inline_blk", colorFixableFlag );
                colorFixableFlag = true;
            }
            if (ret.Substring(start, 5) == "{pur}")
            {
                colorEnd = createSpanTag("inline_pur", colorFixableFlag );
                colorFixableFlag = true;
            }
            if (ret.Substring(start, 5) == "{bei}")
            {
                colorEnd = createSpanTag("inline_bei", colorFixableFlag );
                colorFixableFlag = true;
            }
            if (ret.Substring(start, 5) == "{ora}")
            {
                colorEnd = createSpanTag("inline_ora", colorFixableFlag );
                colorFixableFlag = true;
            }
            if (ret.Substring(start, 5) == "{gra}")
            {
                colorEnd = createSpanTag("inline_gra", colorFixableFlag );
                colorFixableFlag = true;
            }
            if (ret.Substring(start, 5) == "{gre}")
            {
                colorEnd = createSpanTag("inline_gre", colorFixableFlag );
                colorFixableFlag = true;
            }
            if (ret.Substring(start, 5) == "{yel}")
            {
                colorEnd = createSpanTag("inline_yel", colorFixableFlag );
                colorFixableFlag = true;
            }
            if (ret.Substring(start, 5) == "{whi}")
            {
                colorEnd = createSpanTag("inline_whi", colorFixableFlag );
                colorFixableFlag = true;
            }
            if (ret.Substring(start, 5) == "{vio}")
            {
                colorEnd = createSpanTag("inline_vio", colorFixableFlag );
                colorFixableFlag = true;
            }
            if (ret.Substring(start, 5) == "{blu}")
            {
                colorEnd = createSpanTag("inline_blu", colorFixableFlag );
                colorFixableFlag = true;
            }
            if (ret.Substring(start, 5) == "{def}")
            {
                // {def} closes the open color and goes back to the default text color.
                colorEnd = "</span>";
                colorFixableFlag = false;
            }

            // With no marker, the scan moves one character on. With a marker, the tag replaces the
            // five marker characters and the scan resumes right after the tag, so the inserted
            // HTML is never rescanned.
            if (colorEnd.Equals(string.Empty))
            {
                return ConvertColorEnt(ret, start + 1, colorFixableFlag);
            }
            else
            {
                return ConvertColorEnt(ret.Substring(0, start) + colorEnd + ret.Substring(start + 5), start + colorEnd.Length, colorFixableFlag);
            }

        }

        //スパンタグの生成
        private string createSpanTag(string paletteXmlKey, bool useClose)
        {
            string color = GetColorPalette(paletteXmlKey);
            // useClose prefixes </span> so the previous color ends before the new one starts.
            if (useClose)
            {
                return "</span><span style=\"color: " + color + "\">";
            }
            else
            {
                return "<span style=\"color: " + color + "\">";
            }
        }

        //カラーパレットの回収(存在しない場合は黒を返す。)
        internal string GetColorPalette(string paletteXmlKey)
        {
            string retStr = string.Empty;

            // TryGetValue avoids a KeyNotFoundException for keys missing from the palette file.
            if (this.HTMLPalettes.TryGetValue(paletteXmlKey, out retStr))
            {
                return retStr;
            }
            else
            {
                //ひとまず黒で返却
                return "#000000";
            }

        }
    }
}
