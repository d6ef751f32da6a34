/*
 * Keeps, per mail account profile, the mail entries that failed to be received or parsed, in a
 * Shift-JIS text file. WriteExcludes writes a header, then one block per profile with entries:
 * Protocol, Server and User lines, then one line per entry, with blank lines between blocks.
 * ReadExcludes splits the file on blank lines, rebuilds an ExcludeList from each block and
 * attaches it to the matching profile in the given list. ExcludeClass turns one entry into its
 * line form and back.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Utilities.Mail {
  public class ExcludeList : ArrayList {
    #region プロパティ

    public string Server = string.Empty;
    public string User = string.Empty;

    #endregion

    public ExcludeList() {
    }

    public ExcludeList(string text) {
      string[] strs = text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
      Server = GetText(strs[1]);
      User = GetText(strs[2]);
      for (int i = 3; i < strs.Length; i++) {
        var ex = new ExcludeClass(strs[i]);
        Add(ex);
      }
    }

    public string GetText(string text) {
      // Keeps the text after the first colon, so "Server: host" gives "host". With no colon,
      // IndexOf returns -1, the index becomes 0, and the whole line is returned trimmed.
      int index = (text.IndexOf(':') + 1);
      return text.Substring(index).Trim();
    }

    public string GetText(ProfileClass prof) {
      string text = "Protocol: " + prof.Protocol + Environment.NewLine;
      text += "Server: " + prof.Server + Environment.NewLine;
      text += "User: " + prof.User + Environment.NewLine;
      foreach (ExcludeClass ex in this) {
        text += ex.ToString() + Environment.NewLine;
      }
      // The extra newline, plus the one WriteExcludes adds, leaves a blank line that ReadExcludes
      // splits blocks on.
      return text + Environment.NewLine;
    }

    #region オーバーライド

    public override string ToString() {
      return string.Format("{0} ({1})", this.User, this.Server);
    }

    public override bool Equals(object obj) {
      return base.Equals(obj);
    }

    public override int GetHashCode() {
      return base.GetHashCode();
    }

    #endregion

  }

  public class ExcludeClass {
    #region プロパティ

    public string UID = string.Empty;
    public string Subject = string.Empty;
    public DateTime Date = DateTime.MinValue;

    #endregion

    public ExcludeClass(string text) {
      // The subject and date group is optional. A bare line like "abc" gives UID "abc" and an
      // empty subject and date.
      Match mt = Regex.Match(text, @"^(?<uid>.*?)(（""(?<subject>.*)"",\s*(?<date>.*)）)?$");
      this.UID = mt.Groups["uid"].Value;
      this.Subject = mt.Groups["subject"].Value;
      // When parsing fails, Date stays MinValue, and ToString then writes only the UID.
      DateTime.TryParse(mt.Groups["date"].Value, out this.Date);
    }

    public ExcludeClass(MailClass mail) {
      this.UID = mail.UID;
      this.Subject = mail.Subject;
      this.Date = mail.Date;
    }

    #region オーバーライド

    public override bool Equals(object obj) {
      // Equality is against the UID value itself, so a list of entries can be searched by a UID
      // string.
      return object.Equals(UID, obj);
    }

    public override int GetHashCode() {
      return base.GetHashCode();
    }

    public override string ToString() {
      string text = UID;
      if (!DateTime.Equals(Date, DateTime.MinValue)) { text += string.Format("（\"{0}\", {1:g}）", Subject, Date); }
      return text;
    }

    #endregion

    #region 静的メソッド

    public static ArrayList ReadExcludes(string file, ArrayList list) {
      if (!File.Exists(file)) { return list; }
      try {
        var cp = Encoding.GetEncoding("Shift-JIS");
        string text = ExFile.ReadAllText(file, cp);
        // Block 0 is the header written by WriteExcludes, so the loop starts at 1.
        string[] blocks = text.Split(new[] { Environment.NewLine + Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 1; i < blocks.Length; i++) {
          try {
            ExcludeList exList = new ExcludeList(blocks[i]);
            int n = list.IndexOf(exList);
            if (n != -1) {
              (list[n] as ProfileClass).Excludes = exList;
            }
          } catch {
          }
        }
      } catch (Exception ex) {
        // On a read failure the error is stored, and the list is returned with whatever blocks
        // were attached before it.
        Vectorダウンロード数グラフ化アプリ.Program.Error = ex;
      }
      return list;
    }

    public static int WriteExcludes(string file, ArrayList list) {
      try {
        string text = "# このファイルは「Vectorダウンロード数グラフ化アプリ」によって作成されました。受信・解析に失敗したメール情報が記載されています。編集・削除しないでください。" + Environment.NewLine;
        text += "#"  + Environment.NewLine;
        text += Environment.NewLine;
        int count = 0;
        foreach (ProfileClass prof in list) {
          if (prof.Excludes.Count != 0) {
            text += prof.Excludes.GetText(prof) + Environment.NewLine;
            count++;
          }
        }
        // When no account has entries, a file is only written over an existing one, so entries
        // cleared since are not read back.
        if (count != 0 || File.Exists(file)) {
          var cp = Encoding.GetEncoding("Shift-JIS");
          ExFile.WriteAllText(file, text, cp);
        }
        // Returns the number of profiles written, or -1 on error.
        return count;
      } catch (Exception ex) {
        Vectorダウンロード数グラフ化アプリ.Program.Error = ex;
        return -1;
      }
    }

    #endregion

  }
}
