/*
 * Asks for a password in a small fixed dialog and passes it to MainProcess.Execute on the UI
 * thread, closing on success and returning to the prompt otherwise.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LitesNavi_AuthIniUpdate
{
    public class frm_IniUpdate : Form
    {
        private const string TitleText = "LitesNaviBiglobe用iniファイル修正";
        private const string GuideText = "パスワードを入力して下さい。";
        private const string BusyText = "処理中です。今しばらくお待ちください。";

        private Label lbl_Main;
        private TextBox txt_Password;
        private Button btn_OK;

        private readonly MainProcess main = new MainProcess();

        public frm_IniUpdate()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            lbl_Main = new Label();
            txt_Password = new TextBox();
            btn_OK = new Button();
            SuspendLayout();

            lbl_Main.AutoSize = true;
            lbl_Main.Font = new Font("メイリオ", 11F, FontStyle.Regular, GraphicsUnit.Point);
            lbl_Main.Location = new Point(12, 9);
            lbl_Main.Name = "lbl_Main";
            lbl_Main.Text = GuideText;

            txt_Password.Location = new Point(16, 44);
            txt_Password.Name = "txt_Password";
            txt_Password.Size = new Size(160, 23);
            txt_Password.UseSystemPasswordChar = true;
            txt_Password.MaxLength = MainProcess.PasswordLength;
            txt_Password.TabIndex = 0;

            btn_OK.Location = new Point(186, 42);
            btn_OK.Name = "btn_OK";
            btn_OK.Size = new Size(72, 27);
            btn_OK.Text = "OK(&O)";
            btn_OK.TabIndex = 1;
            btn_OK.UseVisualStyleBackColor = true;
            btn_OK.Click += btn_OK_Click;

            AcceptButton = btn_OK;
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(274, 84);
            Controls.Add(lbl_Main);
            Controls.Add(txt_Password);
            Controls.Add(btn_OK);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frm_IniUpdate";
            StartPosition = FormStartPosition.CenterScreen;
            Text = TitleText;
            TopMost = true;
            try
            {
                Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            }
            catch
            {
            }

            KeyDown += frm_IniUpdate_KeyDown;
            ResumeLayout(false);
            PerformLayout();
        }

        private void frm_IniUpdate_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape is ignored while the OK button is disabled, which is during processing.
            if (e.KeyCode == Keys.Escape && btn_OK.Enabled)
            {
                Close();
            }
        }

        private void btn_OK_Click(object sender, EventArgs e)
        {
            TopMost = false;
            txt_Password.Enabled = false;
            btn_OK.Enabled = false;
            lbl_Main.Text = BusyText;
            Cursor = Cursors.WaitCursor;
            // Forces a repaint so the busy text and disabled controls show before the blocking
            // Execute call.
            Update();

            bool done;
            try
            {
                done = main.Execute(txt_Password.Text);
            }
            finally
            {
                // Restores the cursor even if Execute throws; the exception still propagates.
                Cursor = Cursors.Default;
            }

            if (done)
            {
                Close();
                return;
            }

            // On failure the entered password is cleared and the form returns to its prompt state.
            lbl_Main.Text = GuideText;
            txt_Password.Enabled = true;
            btn_OK.Enabled = true;
            txt_Password.Clear();
            txt_Password.Focus();
            TopMost = true;
        }
    }
}
