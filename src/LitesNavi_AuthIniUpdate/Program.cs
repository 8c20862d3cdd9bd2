/*
 * Entry point of the WinForms tool: it turns on visual styles, then runs frm_IniUpdate as the main
 * form until it closes.
 */
using System;
using System.Windows.Forms;

namespace LitesNavi_AuthIniUpdate
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frm_IniUpdate());
        }
    }
}
