/*
 * Starts the Windows Forms application with visual styles enabled and runs frm_CertUpdate as the
 * main form until it closes.
 */
using System;
using System.Windows.Forms;

namespace LitesNavi_CertUpdate_201801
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
            Application.Run(new frm_CertUpdate());
        }
    }
}
