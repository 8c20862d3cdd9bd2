using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VALMEVIO;
using Xunit;
using F = VALMEVIO.class_From_Control_DefaultSettings;
using G = VALMEVIO.class_GalveVia_Aggregate;

namespace Tests
{
    /// <summary>V12 form helpers, V15 message boxes and dialogs, V29 capture, preview, opacity (under Xvfb).</summary>
    public class LibraryFormsTests
    {
        /// <summary>Runs call; each modal window it opens is answered by act from a timer. Returns the windows seen.</summary>
        static string Answer(Action<Form> act, Action call)
        {
            string seen = "";
            Form last = null;
            int ticks = 0;
            using (var t = new Timer { Interval = 100 })
            {
                t.Tick += (s, e) =>
                {
                    // answered on its third tick, once the window (and a file dialog's folder reader) has settled
                    var f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal);
                    if (f != last) { last = f; ticks = 0; }
                    if (f != null && ++ticks == 3) { seen += f.GetType().Name + ";"; act(f); }
                };
                t.Start();
                call();
            }
            return seen;
        }

        static void Raise(Control c, string name, EventArgs e)
        {
            c.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
        }

        static Form Shown(int w = 300, int h = 200)
        {
            var f = new Form { Width = w, Height = h, StartPosition = FormStartPosition.Manual, Location = new Point(50, 60) };
            f.Show();
            Application.DoEvents();
            return f;
        }

        [Fact]
        public void MoveFrame_AndControlDrag()
        {
            using (var f = Shown())
            {
                F.Form_AddMoveFrame(f, 5, Color.Blue);
                Assert.Equal(FormBorderStyle.None, f.FormBorderStyle);
                var strips = f.Controls.OfType<PictureBox>().ToList();
                Assert.Equal(new[] { "0,0,300,5", "0,0,5,200", "0,195,300,5", "295,0,5,200" },
                    strips.Select(p => p.Left + "," + p.Top + "," + p.Width + "," + p.Height).OrderBy(s => s));
                Raise(strips[0], "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 2, 0));
                Raise(strips[0], "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 30, 7, 0));
                Assert.Equal(new Point(70, 65), f.Location);

                var pnl = new Panel();
                f.Controls.Add(pnl);
                new class_From_Control_DefaultSettings_instance.ObjectMove_FormMove(f, true).Add(pnl);
                Raise(pnl, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 2, 0));
                Raise(pnl, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 30, 7, 0));
                Raise(pnl, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 90, 90, 0));
                Assert.Equal(new Point(20, 5), pnl.Location);
                Assert.Equal(new Point(70, 65), f.Location);
            }
        }

        [Fact]
        public void Keys_Clear_Drop_TopMinus_AndEscClose()
        {
            var f = Shown();
            var pnl = new Panel { Top = 10, Height = 100 };
            var a = new TextBox { Text = "abc", Top = 5 };
            var b = new TextBox { Text = "xyz", Top = 40 };
            pnl.Controls.AddRange(new Control[] { a, b });
            f.Controls.Add(pnl);
            F.Set_TextBox_KeyDown_CtrlA_AllSelect(f);
            Raise(b, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.A));
            Assert.Equal(3, b.SelectionLength);

            F.TextBox_AddEvent_FileDrop(a);
            var drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { "/tmp/x.txt", "/tmp/y.txt" }), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
            Raise(a, "OnDragEnter", drop);
            Assert.Equal(DragDropEffects.Copy, drop.Effect);
            var text = new DragEventArgs(new DataObject(DataFormats.Text, "t"), 0, 0, 0, DragDropEffects.All, DragDropEffects.Copy);
            Raise(a, "OnDragEnter", text);
            Assert.Equal(DragDropEffects.None, text.Effect);
            Raise(a, "OnDragDrop", drop);
            Assert.Equal("/tmp/x.txt", a.Text);

            F.Controls_TopMinus(pnl, 20, 10);   // only below Top 10 moves, never under 0
            Assert.Equal(new[] { 5, 20 }, new[] { a.Top, b.Top });
            Assert.Equal(80, pnl.Height);
            F.Textbox_AllClear(f);
            Assert.Equal("", a.Text + b.Text);

            bool closed = false;
            f.FormClosed += (s, e) => closed = true;
            F.this_ESC_Close(f);
            Raise(f, "OnKeyPress", new KeyPressEventArgs('x'));
            Assert.False(closed);
            Raise(f, "OnKeyPress", new KeyPressEventArgs((char)27));
            Assert.True(closed);
        }

        [Fact]
        public void Placement_Transparency_RowNumbers_AndTray()
        {
            using (var main = Shown(400, 300))
            using (var sub = new Form { Width = 300, Height = 100, StartPosition = FormStartPosition.Manual })
            {
                main.Location = new Point(100, 50);
                F.SubForm_CenterPosition(main, sub);
                Assert.Equal(new Point(150, 150), sub.Location);
                sub.Owner = main;
                main.Location = new Point(-500, -500);
                sub.SubForm_CenterPosition();
                Assert.Equal(Point.Empty, sub.Location);
                Cursor.Position = new Point(200, 300);
                F.SubForm_MouseRightUpper(sub);
                Assert.Equal(new Point(200, 200), sub.Location);
                Cursor.Position = new Point(200, 30);
                F.SubForm_MouseRightUpper(sub);
                Assert.Equal(new Point(200, 0), sub.Location);

                var host = new Panel { Left = 100, Top = 100 };
                var lbl = new Label { Left = 130, Top = 120 };
                main.Controls.Add(host);
                F.Control_BackColor_Transparent(host, lbl);
                Assert.Same(host, lbl.Parent);
                Assert.Equal(new Point(30, 20), lbl.Location);
                Assert.Equal(Color.Transparent, lbl.BackColor);
                F.Form_Transparency(main);
                Assert.Equal(main.BackColor, main.TransparencyKey);

                var dgv = new DataGridView { Dock = DockStyle.Fill, ColumnCount = 1 };
                dgv.Rows.Add("x");
                main.Controls.Add(dgv);
                string painted = "";
                F.dgv_RowNumbering(dgv);
                F.dgv_RowNumbering(dgv);
                dgv.CellPainting += (s, e) => { if (e.ColumnIndex < 0) painted += e.RowIndex + (e.Handled ? "H" : "-") + ";"; };
                dgv.Refresh();
                Application.DoEvents();
                Assert.Contains("0H;", painted);     // the row header is drawn by the numbering
                Assert.Contains("-1-;", painted);    // the corner is left to the grid
                F.dgv_RowNumbering(dgv, false);
                painted = "";
                dgv.Refresh();
                Application.DoEvents();
                Assert.Contains("0-;", painted);

                var restore = F.SetNotifyIcon_In_Tasktray(main, new ContextMenuStrip());
                main.Hide();
                restore();
                Assert.True(main.Visible);
                Action mine = () => { };
                Assert.Same(mine, F.SetNotifyIcon_In_Tasktray(main, null, mine));
            }
        }

        [Fact]
        public void MessageBoxes_DebugToConsole_OrAnsweredFromTimer()
        {
            var old = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(sw);
            try
            {
                class_Developer_LorviDor.bol_Debug = true;
                G.MsgBox_I("{0} 件", 3);
                G.MsgBox_W("warn", new InvalidOperationException("boom"));
                G.MsgBox_E("bad", "title");
            }
            finally { class_Developer_LorviDor.bol_Debug = false; Console.SetOut(old); }
            var o = sw.ToString();
            Assert.Contains("fn_MsgBox : " + MessageBoxIcon.Asterisk + "\r\n\r\n3 件", o);
            Assert.Contains("fn_MsgBox : " + MessageBoxIcon.Exclamation + "\r\n\r\nwarnSystem.InvalidOperationException: boom", o);
            Assert.Contains("fn_MsgBox : " + MessageBoxIcon.Hand + "\r\n\r\nbad", o);

            string title = null;
            Assert.Equal("MessageBoxForm;", Answer(f => { title = f.Text; f.Close(); }, () => G.MsgBox_E("bad")));
            Assert.Equal(class_Developer_LorviDor.APP_Title, title);
            bool r = false;
            Answer(f => f.AcceptButton.PerformClick(), () => r = G.bol_MsgBox_YesNo_Q("q?"));
            Assert.True(r);
            Answer(f => f.CancelButton.PerformClick(), () => r = G.bol_MsgBox_YesNo_Q("q?"));
            Assert.False(r);
            Answer(f => f.CancelButton.PerformClick(), () => r = G.bol_MsgBox_OKCancel_Q("q?", "t"));
            Assert.False(r);
            var d = DialogResult.None;
            Answer(f => f.CancelButton.PerformClick(), () => d = G.dlr_MsgBox_YesNoCancel_Q("q?"));
            Assert.Equal(DialogResult.Cancel, d);
        }

        [Fact]
        public void FileDialogs_AnsweredFromTimer()
        {
            var dir = Path.Combine(Path.GetTempPath(), "sec_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "a.txt"), "x");
            string r = "";
            Answer(f => f.CancelButton.PerformClick(), () => r = G.str_OpenFileDialog(dir));
            Assert.Null(r);
            Answer(f =>
            {
                class_InformationGet.ctrlA_GetAllControls(f).OfType<ComboBox>().First(c => c.Text == "").Text = "a.txt";
                f.AcceptButton.PerformClick();
            }, () => r = G.str_OpenFileDialog(dir, "Text(*.txt)|*.txt|", "pick"));
            Assert.Equal(Path.Combine(dir, "a.txt"), r);
            Answer(f => f.AcceptButton.PerformClick(), () => r = G.str_SaveFileDialog(dir, null, null, "out", ".csv"));
            Assert.Equal(Path.Combine(dir, "out.csv"), r);
            Answer(f => f.AcceptButton.PerformClick(), () => r = G.str_SaveFileDialog(dir, null, "save", "out.txt", ".csv"));
            Assert.Equal(Path.Combine(dir, "out.txt"), r);
            Answer(f => f.AcceptButton.PerformClick(), () => r = G.str_OpenFolderDialog(dir));
            Assert.Equal(dir + "\\", r);
            Answer(f => f.CancelButton.PerformClick(), () => r = G.str_OpenFolderDialog(dir));
            Assert.Null(r);
        }

        [Fact]
        public void Capture_Preview_AndOpacity()
        {
            using (var f = Shown(200, 150))
            {
                f.BackColor = Color.Red;
                f.Refresh();
                using (var bmp = G.CreateBitmapFromControl(f))
                {
                    Assert.Equal(f.ClientSize, bmp.Size);
                    Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(10, 10).ToArgb());
                }
                // no printer here: Mono first says so in a box, then shows the preview
                Assert.Contains("PrintPreviewDialog;", Answer(x => x.Close(), () => G.PrintPreviewShow(f)));
            }
            var dir = Path.Combine(Path.GetTempPath(), "sec_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var png = Path.Combine(dir, "p.png");
            using (var img = new Bitmap(4, 4))
            {
                using (var g = Graphics.FromImage(img)) g.Clear(Color.Blue);
                img.Save(png);
                var half = (Bitmap)G.SetImageOpacity(img, 0.5f);
                Assert.InRange(half.GetPixel(1, 1).A, 126, 128);
                Assert.True(half.GetPixel(1, 1).B > 250);
            }
            Assert.Contains("PrintPreviewDialog;", Answer(x => x.Close(), () => G.PrintPreviewShow(png, false)));
            File.WriteAllText(png, "not an image");
            Assert.Equal("", Answer(x => x.Close(), () => G.PrintPreviewShow(png)));
            Assert.Equal("", Answer(x => x.Close(), () => G.PrintPreviewShow(Path.Combine(dir, "none.png"))));
            Image r = new Bitmap(1, 1);
            Assert.Equal("MessageBoxForm;", Answer(x => x.Close(), () => r = G.SetImageOpacity(null, 0.5f)));
            Assert.Null(r);
        }
    }
}
