/*
 * Reads the program's settings from the appSettings section of the application configuration. Each
 * property names one key and falls back to a built-in default when that key is absent. String
 * values come back trimmed, and integers fall back to their default when the text does not parse.
 * MailSender takes its recipient, its timeout and its second sender account from here.
 */
using System;
using System.Configuration;
using System.Linq;

namespace LitesNavi_AuthIniUpdate
{
    public static class AppSettings
    {
        /// <summary>
        /// A missing key yields defaultValue untouched, while a present key is trimmed, so an entry
        /// of only spaces yields "" rather than the default.
        /// </summary>
        public static string Get(string key, string defaultValue)
        {
            string val = ConfigurationManager.AppSettings[key];
            return val == null ? defaultValue : val.Trim();
        }

        public static int GetInt(string key, int defaultValue)
        {
            int val;
            // Absent and non-numeric values behave alike: "abc" fails TryParse and the default is
            // returned.
            return int.TryParse(Get(key, ""), out val) ? val : defaultValue;
        }

        public static string[] TargetRecvServers
        {
            get
            {
                string raw = Get(
                    "TargetRecvServers",
                    "mail.vendor.example;mail.biglobe.ne.jp");
                // Entries are split on semicolons and blanks are dropped, so "a; ;b;" yields two
                // servers, "a" and "b".
                return raw.Split(
                    new[] { ';' },
                    StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Trim())
                    .Where(s => s.Length > 0)
                    .ToArray();
            }
        }

        public static string MailTo
        {
            get { return Get("MailTo", "support@maker.example"); }
        }

        public static string MailSubjectPrefix
        {
            get { return Get("MailSubjectPrefix", "【LitesNavi_Biglobe用iniファイル修正】"); }
        }

        public static int SmtpTimeoutSec
        {
            get { return GetInt("SmtpTimeoutSec", 30); }
        }

        public static string RalsarenSmtpHost
        {
            get { return Get("RalsarenSmtpHost", "mail.biglobe.ne.jp"); }
        }

        /// <summary>
        /// Used as given. Which port goes with which mode depends on RalsarenSmtpSsl.
        /// </summary>
        public static int RalsarenSmtpPort
        {
            get { return GetInt("RalsarenSmtpPort", 465); }
        }

        public static string RalsarenSmtpSsl
        {
            get { return Get("RalsarenSmtpSsl", "1"); }
        }

        public static string RalsarenAccount
        {
            get { return Get("RalsarenAccount", "test01@vendor.example"); }
        }

        public static string RalsarenPassword
        {
            get { return Get("RalsarenPassword", "CHANGE_ME_PASSWORD"); }
        }

        public static string RalsarenMailFrom
        {
            get { return Get("RalsarenMailFrom", "test01@vendor.example"); }
        }
    }
}
