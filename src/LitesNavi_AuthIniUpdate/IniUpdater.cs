/*
 * Applies a fixed list of INI key settings to two files under an install folder, writing to a log
 * and tallying results in an IniUpdateResult. Run walks the target files in order, counts any file
 * that does not exist as errors, and hands each present file's items to UpdateFile. UpdateFile
 * reads the current values first, backs up the file only if something must change, then writes
 * each pending item and reads it back to confirm. Each target file adds one message to the result,
 * chosen from its updated, unchanged or failed text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LitesNavi_AuthIniUpdate
{
    public class IniUpdateItem
    {
        public string FileName;
        public string Section;
        public string Key;
        public string Value;

        public IniUpdateItem(string fileName, string section, string key, string value)
        {
            FileName = fileName;
            Section = section;
            Key = key;
            Value = value;
        }
    }

    public class IniTargetFile
    {
        public string FileName;
        public string BackupPrefix;
        public string UpdatedMsg;
        public string UnchangedMsg;
        public string FailedMsg;

        public IniTargetFile(
            string fileName,
            string backupPrefix,
            string updatedMsg,
            string unchangedMsg,
            string failedMsg)
        {
            FileName = fileName;
            BackupPrefix = backupPrefix;
            UpdatedMsg = updatedMsg;
            UnchangedMsg = unchangedMsg;
            FailedMsg = failedMsg;
        }
    }

    /// <summary>
    /// Counters are per item, not per file, and Success needs only zero errors, so a run where
    /// every item was already set also succeeds.
    /// </summary>
    public class IniUpdateResult
    {
        public int Updated;
        public int Unchanged;
        public int Errors;
        public List<string> Messages = new List<string>();
        public bool Success { get { return Errors == 0; } }
    }

    public static class IniUpdater
    {
        /// <summary>
        /// Each target's FileName must match the FileName of its entries in Items,
        /// case-insensitively, or those entries are never applied.
        /// </summary>
        private static readonly IniTargetFile[] Files = new IniTargetFile[]
        {
            new IniTargetFile(
                "RSMail.ini",
                "rsmail",
                "RSMail.iniを更新しました。",
                "RSMail.iniは更新済みです。",
                "rsmail.ini更新に失敗しました。"),
            new IniTargetFile(
                "MailCheck.ini",
                "MailCheck",
                "MailCheck.iniを更新しました。",
                "MailCheck.iniは更新済みです。",
                "mailcheck.ini更新に失敗しました。")
        };

        private static readonly IniUpdateItem[] Items = new IniUpdateItem[]
        {
            new IniUpdateItem("RSMail.ini", "network", "UseAPOP", "0"),
            new IniUpdateItem("RSMail.ini", "network", "VerifyAlgorithm", "PLAIN"),
            new IniUpdateItem("MailCheck.ini", "Auth", "APOP", "0"),
            new IniUpdateItem("MailCheck.ini", "Auth", "VerifyAlgorithm", "PLAIN")
        };

        public static IniUpdateResult Run(
            string installPath,
            string stamp,
            UpdateLog log)
        {
            IniUpdateResult result = new IniUpdateResult();

            log.Write("■ 更新定義");
            foreach (IniUpdateItem item in Items)
            {
                log.Write("  {0} [{1}] {2}={3}",
                    item.FileName, item.Section, item.Key, item.Value);
            }
            log.WriteBlank();
            log.Write("■ フォルダ: {0}", installPath);

            foreach (IniTargetFile target in Files)
            {
                string path = Path.Combine(installPath, target.FileName);
                log.Write("  ● ファイル: {0}", path);

                // The case-insensitive match picks the entries for this file; with the tables
                // above each file gets two.
                List<IniUpdateItem> targetItems = Items
                    .Where(item => String.Equals(
                        item.FileName,
                        target.FileName,
                        StringComparison.OrdinalIgnoreCase))
                    .ToList();

                if (!File.Exists(path))
                {
                    log.Write("    [エラー] ファイルが存在しません");
                    // A missing file counts every one of its items as an error, so Success is
                    // false, and no backup is made.
                    result.Errors += targetItems.Count;
                    result.Messages.Add(target.FailedMsg);
                    continue;
                }

                string fileMsg = UpdateFile(path, target, targetItems, stamp, log, result);
                result.Messages.Add(fileMsg);
            }

            log.WriteBlank();
            log.Write("■ 集計");
            log.Write("  更新           : {0} 件", result.Updated);
            log.Write("  変更なし       : {0} 件", result.Unchanged);
            log.Write("  エラー         : {0} 件", result.Errors);
            log.Write("  結果           : {0}", result.Success ? "成功" : "失敗");
            log.WriteBlank();

            return result;
        }

        /// <summary>
        /// 1対象 ini について、値の確認 → 必要な書込のみバックアップして反映を行う。
        /// </summary>
        private static string UpdateFile(
            string path,
            IniTargetFile target,
            List<IniUpdateItem> items,
            string stamp,
            UpdateLog log,
            IniUpdateResult result)
        {
            IniFile ini = new IniFile(path);
            List<IniUpdateItem> workItems = new List<IniUpdateItem>();

            // This first pass only reads. An item is pending when its key is absent or its value
            // differs by exact, case-sensitive comparison, so "plain" would be rewritten as
            // "PLAIN".
            foreach (IniUpdateItem item in items)
            {
                bool exists = ini.KeyExists(item.Section, item.Key);
                string current = exists ? ini.GetValue(item.Section, item.Key, "") : null;

                if (exists && current == item.Value)
                {
                    log.Write("    [変更なし] [{0}] {1}={2} (既に設定済み)",
                        item.Section, item.Key, item.Value);
                    result.Unchanged++;
                }
                else
                {
                    workItems.Add(item);
                }
            }

            // Nothing is copied or written when every item already matches.
            if (workItems.Count == 0)
            {
                return target.UnchangedMsg;
            }

            // The backup sits beside the file, named prefix + stamp + ".ini.old": prefix "rsmail"
            // with stamp "X" gives rsmailX.ini.old, and an existing backup of that name is
            // overwritten.
            string backup = Path.Combine(
                Path.GetDirectoryName(path),
                target.BackupPrefix + stamp + ".ini.old");
            try
            {
                File.Copy(path, backup, true);
                log.Write("    [バックアップ] {0}", backup);
            }
            catch (Exception ex)
            {
                log.Write("    [エラー] バックアップ作成に失敗したため、このファイルの更新を中止します: {0}", ex.Message);
                // When the backup fails, every pending item counts as an error and the file is
                // left unwritten.
                result.Errors += workItems.Count;
                return target.FailedMsg;
            }

            int failed = 0;

            foreach (IniUpdateItem item in workItems)
            {
                // Existence is checked again for each item because an earlier write in this loop
                // may have created the section; the second "network" item then finds the section
                // present and skips the padding step.
                bool sectionExists = ini.SectionExists(item.Section);
                bool exists = ini.KeyExists(item.Section, item.Key);
                string before = exists ? ini.GetValue(item.Section, item.Key, "") : "(なし)";

                try
                {
                    if (!sectionExists)
                    {
                        ini.EnsureTrailingBlankLine();
                    }

                    ini.WriteValue(item.Section, item.Key, item.Value);

                    // Reading back with a distinct default confirms the write landed; a mismatch
                    // counts as an error without raising an exception.
                    string after = ini.GetValue(item.Section, item.Key, "(読取不可)");
                    if (after == item.Value)
                    {
                        string memo = !sectionExists ? " ※セクション [" + item.Section + "] を新規追加"
                            : (!exists ? " ※キーを追記" : "");
                        log.Write("    [更新] [{0}] {1} : {2} → {3}{4}",
                            item.Section, item.Key, before, after, memo);
                        result.Updated++;
                    }
                    else
                    {
                        log.Write("    [エラー] [{0}] {1} : 書込後の読み戻し値が一致しません (期待={2}, 実際={3})",
                            item.Section, item.Key, item.Value, after);
                        result.Errors++;
                        failed++;
                    }
                }
                catch (Exception ex)
                {
                    log.Write("    [エラー] [{0}] {1} : 書込失敗 {2}",
                        item.Section, item.Key, ex.Message);
                    result.Errors++;
                    failed++;
                }
            }

            // One failed item makes the whole file report its failed message, even when other
            // items were updated.
            return failed == 0 ? target.UpdatedMsg : target.FailedMsg;
        }
    }
}
