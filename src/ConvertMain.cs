/*
 * Converts one chat log file into a single HTML page. Convert reads the two files of the chosen
 * template folder, reads the whole log as UTF-16, HTML-escapes it, and cuts it into records at
 * newlines outside double quotes. ConvertLogData splits each record into tab-separated fields and
 * has the shared ChatCommandConvert strip commands and pick the name color. Records whose chat
 * type is switched on by the Output properties are kept, and each one fills a copy of the line
 * template. The joined lines replace the body placeholder of the page template, and the page is
 * saved as UTF-8.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace PSO2LogToHTML
{
    internal class ConvertMain
    {
        /// <summary>
        /// One parsed record; each string fills a %%%_..._%%% placeholder of the line template.
        /// </summary>
        public struct LogData
        {
            internal string CharName;
            internal string PlayerID;
            internal string ChatType;
            internal string DateTime;
            internal string LobbyAction;
            internal string CutIn;
            internal string BoxType;
            internal string BoxDecoration;
            internal string ChatBody;
            internal string UserNameColor;
        }


        /// <summary>
        /// Created together with ConvertMain, so its XML files are loaded when ConvertMain is
        /// constructed.
        /// </summary>
        private ChatCommandConvert conv = new ChatCommandConvert();

        /// <summary>
        /// Chat type filters, all false until set: a record is kept only when the flag for its type
        /// is true.
        /// </summary>
        private bool _outputPublicChat;
        private bool _outputPartyChat;
        private bool _outputTeamChat;
        private bool _outputWhisperChat;
        /// <summary>
        /// When true, records whose converted body is empty are left out of the page.
        /// </summary>
        private bool _ignoreBlankLog;

        internal bool OutputPublicChat
        {
            get{return _outputPublicChat;}
            set{_outputPublicChat = value;}
        }
        internal bool OutputPartyChat
        {
            get{return _outputPartyChat;}
            set { _outputPartyChat = value; }
        }
        internal bool OutputTeamChat
        {
            get { return _outputTeamChat; }
            set { _outputTeamChat = value; }
        }
        internal bool OutputWhisperChat
        {
            get { return _outputWhisperChat; }
            set { _outputWhisperChat = value; }
        }
        internal bool IgnoreBlankLog
        {
            get { return _ignoreBlankLog; }
            set { _ignoreBlankLog = value; }
        }


        public ConvertMain(){}

        /// <summary>
        /// Overwrites outputFile. A missing template file or input file makes a StreamReader throw
        /// before anything is written.
        /// </summary>
        public void Convert(string inputFile, string outputFile, string templateName)
        {
            List<LogData> logs = new List<LogData>();
            string wkLine = string.Empty;

            string strBody = string.Empty;
            string strLine = string.Empty;
            StringBuilder outsb = new StringBuilder();

            //テンプレート設定
            string templateBodyFile = System.IO.Path.Combine(System.IO.Path.Combine (Util.AppPath(),templateName) , "Template_Body.txt");
            string templateLineFile = System.IO.Path.Combine(System.IO.Path.Combine(Util.AppPath(), templateName), "Template_Line.txt");

            using (StreamReader bodySR = new StreamReader(templateBodyFile, Encoding.UTF8))
            {
                strBody = bodySR.ReadToEnd();
            }

            using (StreamReader lineSR = new StreamReader(templateLineFile, Encoding.UTF8))
            {
                strLine = lineSR.ReadToEnd();
            }


            //S-JISは行番号と日付以外はエンティティになるので、Unicodeで読み込んでエスケープ処理をする
            using (StreamReader sr = new StreamReader(inputFile, Encoding.Unicode))
            {
                wkLine = sr.ReadToEnd();
            }
            // Escaping runs on the raw text before any tag is added, so the span and <br /> tags
            // inserted later by the converter are not escaped.
            wkLine = Util.HTMLEscape(wkLine);
            // 最後の行に改行がなくても変換されるように改行を補う
            if (wkLine.Length > 0 && !wkLine.EndsWith("\n"))
            {
                wkLine += "\n";
            }


            // Each pass cuts one record off the front. Quote state is tracked so that a newline
            // inside a quoted body does not end a record, and a doubled quote toggles twice and
            // leaves the state unchanged. Example: a\t"x\ny"\n is one record, cut at the second
            // newline.
            while (wkLine.Length > 0)
            {
                bool isInString = false;
                bool isLineFound = false;
                for (int i = 0; i < wkLine.Length; i++)
                {
                    if (!isInString && wkLine.Substring(i, 1) == "\n")
                    {
                        // The \r of a CRLF line end is left on the record; ConvertLogData trims it
                        // off with the body.
                        LogData newdata = ConvertLogData(wkLine.Substring(0, i));

                        // A ChatType outside these four, or the null left by a short record,
                        // matches no flag and is dropped. GUILD is controlled by the team option
                        // and REPLY by the whisper option.
                        if (
                            (newdata.ChatType == "PUBLIC" && _outputPublicChat) ||
                            (newdata.ChatType == "PARTY" && _outputPartyChat) ||
                            (newdata.ChatType == "GUILD" && _outputTeamChat) ||
                            (newdata.ChatType == "REPLY" && _outputWhisperChat)
                        )
                        {
                            logs.Add(newdata);
                        }
                        // Keeps the remainder after the newline; the outer loop ends when nothing
                        // is left.
                        wkLine = wkLine.Substring(i + 1);
                        isLineFound = true;
                        break;
                    }

                    if (wkLine.Substring(i, 1) == "\"")
                    {
                        isInString = !isInString;
                    }

                }

                // Text left inside an unclosed quote is never converted, because no record is cut
                // from it.
                if (!isLineFound)
                {
                    break;
                }
            }

            foreach (LogData logdata in logs)
            {
                if (!this._ignoreBlankLog || logdata.ChatBody.Length > 0)
                {
                    string line = strLine;

                    line = line.Replace("%%%_CHARNAME_%%%", logdata.CharName);
                    line = line.Replace("%%%_TYPE_%%%", logdata.ChatType);
                    line = line.Replace("%%%_BOXTYPE_%%%", logdata.BoxType);
                    line = line.Replace("%%%_BOXDECO_%%%", logdata.BoxDecoration);
                    line = line.Replace("%%%_BODY_%%%", logdata.ChatBody);
                    line = line.Replace("%%%_PlayerID_%%%", logdata.PlayerID);
                    line = line.Replace("%%%_DATETIME_%%%", logdata.DateTime);
                    line = line.Replace("%%%_LA_%%%", logdata.LobbyAction);
                    line = line.Replace("%%%_CI_%%%", logdata.CutIn);
                    line = line.Replace("%%%_CHARCOLOR_%%%", logdata.UserNameColor);

                    // Only these four types fill the chat type color and Japanese label
                    // placeholders; the filter above lets no other type reach this point.
                    if (logdata.ChatType == "PUBLIC")
                    {
                        line = line.Replace("%%%_CHAT_TYPE_COLOR_%%%", this.conv.GetColorPalette("g_color_Public"));
                        line = line.Replace("%%%_TYPE_JP_%%%", "全体");
                    }
                    if (logdata.ChatType == "PARTY")
                    {
                        line = line.Replace("%%%_CHAT_TYPE_COLOR_%%%", this.conv.GetColorPalette("g_color_Party"));
                        line = line.Replace("%%%_TYPE_JP_%%%", "パーティー");
                    }
                    if (logdata.ChatType == "GUILD")
                    {
                        line = line.Replace("%%%_CHAT_TYPE_COLOR_%%%", this.conv.GetColorPalette("g_color_Team"));
                        line = line.Replace("%%%_TYPE_JP_%%%", "チーム");
                    }
                    if (logdata.ChatType == "REPLY")
                    {
                        line = line.Replace("%%%_CHAT_TYPE_COLOR_%%%", this.conv.GetColorPalette("g_color_Whisper"));
                        line = line.Replace("%%%_TYPE_JP_%%%", "ウィスパー");
                    }

                    outsb.Append(line);
                }
            }

            // Lines are inserted in the order of the log file.
            strBody = strBody.Replace("%%%_BODY_%%%", outsb.ToString());
            strBody = strBody.Replace("%%%_SOURCEFILENAME_%%%", Path.GetFileName(inputFile));

            //HTMLファイル出力
            using (StreamWriter sw = new StreamWriter(outputFile, false, Encoding.UTF8))
            {
                sw.WriteLine(strBody);
            }
        }




        /// <summary>
        /// Fields are date, time, chat type, player ID, character name and body; the time field is
        /// not used. A quoted multi-line body is recognised by a newline after its first character:
        /// its surrounding quotes are removed and doubled quotes become single. Example: "a""b\nc"
        /// becomes a"b\nc.
        /// </summary>
        private LogData ConvertLogData(string lineData)
        {
            LogData ret = new LogData();

            //日付 タイム チャットタイプ プレイヤーID キャラ名 本文
            string[] splitArray = lineData.Split("\t".ToCharArray());
            // 空行など6項目に満たない行はチャットタイプが空のまま返し、出力しない
            if (splitArray.Length < 6)
            {
                return ret;
            }

            ret.DateTime = splitArray[0].Trim();

            ret.ChatType = splitArray[2].Trim();
            ret.PlayerID = splitArray[3].Trim();
            ret.CharName = splitArray[4].Trim();

            string chatBody = splitArray[5].TrimEnd();
            if (chatBody.IndexOf("\n") > 0)
            {
                // Substring(1, Length - 2) removes exactly one leading and one trailing character,
                // the quotes.
                chatBody = chatBody.Substring(1, chatBody.Length - 2);
                chatBody = chatBody.Replace("\"\"", "\"");
            }
            // The order of the out arguments stores the converter's boxImage in BoxDecoration and
            // its boxType in BoxType.
            conv.ConvertChatLog(chatBody, 
                out ret.LobbyAction, out ret.BoxDecoration, out ret.BoxType, out ret.CutIn,
                out ret.ChatBody);

            ret.UserNameColor = conv.GetUserNameColor(ret.PlayerID, ret.CharName, ret.ChatType);

            return ret;
        }
    }
}
