/*
 * Wraps one INI file path around the Windows profile API in kernel32, reading values, writing them
 * and listing section names on every call rather than caching anything. KeyExists tells a missing
 * key from an empty one by reading with a sentinel default. EnsureTrailingBlankLine pads the end
 * of the file with line breaks in the file's own byte encoding, and IniUpdater calls it before a
 * write that goes into a section not yet present.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace LitesNavi_AuthIniUpdate
{
    public class IniFile
    {
        /// <summary>
        /// Passed as the default to GetValue, which returns it only when the key is missing, so
        /// getting it back means absence, while an existing empty key reads as "".
        /// </summary>
        private const string NotFoundMarker = "\u0001__INI_KEY_NOT_FOUND__\u0001";
        private readonly string filePath;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int GetPrivateProfileString(
            string lpApplicationName,
            string lpKeyName,
            string lpDefault,
            StringBuilder lpReturnedString,
            int nSize,
            string lpFileName);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool WritePrivateProfileString(
            string lpApplicationName,
            string lpKeyName,
            string lpString,
            string lpFileName);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int GetPrivateProfileSectionNames(
            byte[] lpszReturnBuffer,
            int nSize,
            string lpFileName);

        public string FilePath
        {
            get { return filePath; }
        }

        public IniFile(string filePath)
        {
            this.filePath = filePath;
        }

        public string this[string section, string key]
        {
            get { return GetValue(section, key, String.Empty); }
            set { WriteValue(section, key, value); }
        }

        public string GetValue(string section, string key, string defaultValue)
        {
            // Values longer than the 1024-character buffer come back cut short by the API, and the
            // call's returned length is not checked.
            StringBuilder strRtn = new StringBuilder(1024);
            GetPrivateProfileString(section, key, defaultValue, strRtn, strRtn.Capacity, filePath);
            return strRtn.ToString();
        }

        public bool KeyExists(string section, string key)
        {
            return GetValue(section, key, NotFoundMarker) != NotFoundMarker;
        }

        public void WriteValue(string section, string key, string value)
        {
            // WritePrivateProfileString returns false on failure, and SetLastError on the import
            // lets the Win32 error code be read straight after it.
            if (!WritePrivateProfileString(section, key, value, filePath))
            {
                int err = Marshal.GetLastWin32Error();
                throw new Win32Exception(err,
                    String.Format("ini 書込失敗 [{0}] {1}={2} ({3}) Win32Error={4}",
                        section, key, value, filePath, err));
            }
        }

        /// <summary>
        /// 末尾に空行がない場合、バイト形式に合わせたCR+LFを必要数追記する。
        /// </summary>
        public void EnsureTrailingBlankLine()
        {
            if (!File.Exists(filePath)) return;

            byte[] data = File.ReadAllBytes(filePath);
            if (data.Length == 0) return;

            // Only a UTF-16 little-endian byte order mark switches to two-byte line breaks; any
            // other file, including UTF-8, is treated as single-byte.
            bool isUtf16Le = data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE;
            byte[] newLine = isUtf16Le
                ? new byte[] { 0x0D, 0x00, 0x0A, 0x00 }
                : new byte[] { 0x0D, 0x0A };

            int existingBlankLines = 0;
            int remaining = data.Length;

            // Walks back from the end, counting each trailing LF or CRLF as one line ending: a
            // file ending "x=1\r\n" gives 1, one ending "x=1\r\n\r\n" gives 2, and one ending in
            // text gives 0.
            while (remaining > 0)
            {
                if (isUtf16Le)
                {
                    if (remaining < 2 || data[remaining - 2] != 0x0A || data[remaining - 1] != 0x00)
                        break;

                    remaining -= 2;
                    if (remaining >= 2 && data[remaining - 2] == 0x0D && data[remaining - 1] == 0x00)
                    {
                        remaining -= 2;
                    }

                    existingBlankLines++;
                }
                else
                {
                    if (data[remaining - 1] != 0x0A)
                        break;

                    remaining--;
                    if (remaining >= 1 && data[remaining - 1] == 0x0D)
                    {
                        remaining--;
                    }

                    existingBlankLines++;
                }
            }

            // Tops the file up to two trailing line endings, which is one blank line after the
            // last content: 0 found adds two, 1 adds one, and 2 or more adds none.
            int linesToAdd = existingBlankLines >= 2 ? 0 : 2 - existingBlankLines;
            if (linesToAdd == 0) return;

            using (FileStream fs = new FileStream(filePath, FileMode.Append, FileAccess.Write))
            {
                for (int i = 0; i < linesToAdd; i++)
                {
                    fs.Write(newLine, 0, newLine.Length);
                }
            }
        }

        public List<string> GetSectionNames()
        {
            List<string> sectionList = new List<string>();
            byte[] bytes = new byte[32768];
            int len = GetPrivateProfileSectionNames(bytes, bytes.Length, filePath);
            if (len > 0)
            {
                // The API fills the buffer with names, each ended by a null, so splitting on '\0'
                // and dropping empty pieces gives the list; when the API returns 0 the list stays
                // empty.
                string names = Encoding.Default.GetString(bytes, 0, len);
                foreach (string s in names.Split('\0'))
                {
                    if (s.Length > 0) sectionList.Add(s);
                }
            }
            return sectionList;
        }

        public bool SectionExists(string section)
        {
            foreach (string s in GetSectionNames())
            {
                // Compared case-insensitively, as the profile API itself matches section names.
                if (String.Equals(s, section, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }
    }
}
