/*
 * Exercises the library's form and dialog helpers on live forms under a real WinForms message
 * loop. Mouse, key and drag events are produced without real input by invoking the controls'
 * protected On… methods through reflection. Modal boxes and dialogs are driven by Answer, which
 * starts a WinForms timer before the blocking call; the modal loop pumps the timer's ticks, and
 * the tick handler finds the modal form and answers it. Tests also share static state such as the
 * cursor position and the class_Developer_LorviDor flags, and the message-box test resets the flag
 * it sets in a finally block.
 */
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
        /// <summary>Runs call; a timer answers each modal window it opens (on its third tick, once a file
        /// dialog's folder reader is done). Returns the windows seen.</summary>
        internal static string Answer(Action<Form> act, Action call)
        {
            // Collects the type name of each answered window followed by a semicolon, so a test
            // can check which dialogs appeared and in what order.
            string seen = "";
            Form last = null;
            int ticks = 0;
            // A WinForms timer ticks through the message loop, so its handler only runs while call
            // is pumping messages, for example inside a modal ShowDialog; disposing it after call
            // returns stops further ticks.
            using (var t = new Timer { Interval = 100 })
            {
                t.Tick += (s, e) =>
                {
                    // Takes the last modal form in Application.OpenForms, so a box opened over a
                    // dialog is answered before the dialog itself.
                    var f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal);
                    // Resets the count whenever a different window, or none, is found, so each
                    // window waits its own three ticks (about 300 ms at Interval 100).
                    if (f != last) { last = f; ticks = 0; }
                    // The pre-increment makes the action run on exactly the third tick for a given
                    // window; on later ticks the count is past 3, so a window that stays open is
                    // not answered twice.
                    if (f != null && ++ticks == 3) { seen += f.GetType().Name + ";"; act(f); }
                };
                t.Start();
                call();
            }
            // An empty result means no modal window stayed open for three ticks.
            return seen;
        }

        /// <summary>
        /// Looks up the protected handler by name and by the exact runtime type of e, then invokes
        /// it, which raises the event and runs any handlers the helpers attached, without sending
        /// window messages.
        /// </summary>
        static void Raise(Control c, string name, EventArgs e)
        {
            c.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
        }

        /// <summary>
        /// A manual start position at (50, 60) gives the move tests a known origin, and DoEvents
        /// lets the show messages be processed before the helpers run.
        /// </summary>
        static Form Shown(int w, int h)
        {
            var f = new Form { Width = w, Height = h, StartPosition = FormStartPosition.Manual, Location = new Point(50, 60) };
            f.Show();
            Application.DoEvents();
            return f;
        }

        /// <summary>Press at (10, 2), move to (30, 7).</summary>
        static void Drag(Control c, MouseButtons b)
        {
            // Down and move are 20 px apart in x and 5 px apart in y, which is the (20, 5) offset
            // the move assertions expect.
            Raise(c, "OnMouseDown", new MouseEventArgs(b, 1, 10, 2, 0));
            Raise(c, "OnMouseMove", new MouseEventArgs(b, 0, 30, 7, 0));
        }

        [Fact]
        public void MoveFrame_AndControlDrag()
        {
            var f = Shown(300, 200);
            F.Form_AddMoveFrame(f, 5, Color.Blue);
            // With no border, the client area equals the 300×200 form, which is why the strips
            // span the full width and height.
            Assert.Equal(FormBorderStyle.None, f.FormBorderStyle);
            var strips = f.Controls.OfType<PictureBox>().ToList();
            // For a 5 px frame, the bottom strip starts at 200 − 5 = 195 and the right strip at
            // 300 − 5 = 295; the strings are sorted because the order in Controls is not asserted.
            Assert.Equal(new[] { "0,0,300,5", "0,0,5,200", "0,195,300,5", "295,0,5,200" },
                strips.Select(p => p.Left + "," + p.Top + "," + p.Width + "," + p.Height).OrderBy(s => s));
            // Dragging the top strip by (20, 5) moves the form from (50, 60) to (70, 65).
            Drag(strips[0], MouseButtons.Left);
            Assert.Equal(new Point(70, 65), f.Location);

            var pnl = new Panel();
            f.Controls.Add(pnl);
            new class_From_Control_DefaultSettings_instance.ObjectMove_FormMove(f, true).Add(pnl);
            Drag(pnl, MouseButtons.Left);
            Drag(pnl, MouseButtons.Right);
            // After one left and one right drag, the panel sits a single (20, 5) offset from (0,
            // 0), and the form has stayed at (70, 65).
            Assert.Equal(new Point(20, 5), pnl.Location);
            Assert.Equal(new Point(70, 65), f.Location);
            f.Close();
        }

        [Fact]
        public void Keys_Clear_Drop_TopMinus_AndEscClose()
        {
            var f = Shown(300, 200);
            var pnl = new Panel { Top = 10, Height = 100 };
            var a = new TextBox { Text = "abc", Top = 5 };
            var b = new TextBox { Text = "xyz", Top = 40 };
            pnl.Controls.AddRange(new Control[] { a, b });
            f.Controls.Add(pnl);
            // The helper is applied to the form, but b sits inside a panel, so it reaches nested
            // text boxes; Ctrl+A selects all 3 characters of "xyz".
            F.Set_TextBox_KeyDown_CtrlA_AllSelect(f);
            Raise(b, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.A));
            Assert.Equal(3, b.SelectionLength);

            F.TextBox_AddEvent_FileDrop(a);
            var drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { "/tmp/x.txt", "/tmp/y.txt" }), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
            Raise(a, "OnDragEnter", drop);
            // Entering with file-drop data offers Copy; the drop then puts only the first of the
            // two paths into the box.
            Assert.Equal(DragDropEffects.Copy, drop.Effect);
            Raise(a, "OnDragDrop", drop);
            Assert.Equal("/tmp/x.txt", a.Text);

            F.Controls_TopMinus(pnl, 20, 10);   // only below Top 10 moves, never under 0
            // a at Top 5 lies above 10 and stays; b moves from 40 to 40 − 20 = 20; the panel
            // shrinks from 100 to 80.
            Assert.Equal(new[] { 5, 20, 80 }, new[] { a.Top, b.Top, pnl.Height });
            F.Textbox_AllClear(f);
            Assert.Equal("", a.Text + b.Text);

            bool closed = false;
            f.FormClosed += (s, e) => closed = true;
            F.this_ESC_Close(f);
            // Character 27 is Escape; the handler set by this_ESC_Close closes the form, which
            // fires FormClosed.
            Raise(f, "OnKeyPress", new KeyPressEventArgs((char)27));
            Assert.True(closed);
        }

        [Fact]
        public void Placement_RowNumbers_AndTray()
        {
            var main = Shown(400, 300);
            var sub = new Form { Width = 300, Height = 100, StartPosition = FormStartPosition.Manual, Owner = main };
            main.Location = new Point(100, 50);
            sub.SubForm_CenterPosition();
            // Centred on the owner: x = 100 + (400 − 300) / 2 = 150, y = 50 + (300 − 100) / 2 =
            // 150.
            Assert.Equal(new Point(150, 150), sub.Location);
            main.Location = new Point(-500, -500);
            F.SubForm_CenterPosition(main, sub);
            // Centring on an owner at (−500, −500) would give (−450, −400); the helper clamps it
            // to (0, 0).
            Assert.Equal(Point.Empty, sub.Location);
            Cursor.Position = new Point(200, 300);
            F.SubForm_MouseRightUpper(sub);
            // With the cursor at (200, 300) and a 100 px high form, the left edge is at the
            // cursor's x and the bottom edge at its y: (200, 200).
            Assert.Equal(new Point(200, 200), sub.Location);
            sub.Location = new Point(-500, 2000);
            F.FormLocation__Determine_the_position_based_on_display(sub);
            Assert.True(Screen.PrimaryScreen.WorkingArea.Contains(sub.Bounds));

            var host = new Panel { Left = 100, Top = 100 };
            var lbl = new Label { Left = 130, Top = 120 };
            main.Controls.Add(host);
            F.Control_BackColor_Transparent(host, lbl);
            // The label's position is converted into host coordinates: (130 − 100, 120 − 100) =
            // (30, 20).
            Assert.Equal(new Point(30, 20), lbl.Location);

            var dgv = new DataGridView { Dock = DockStyle.Fill, ColumnCount = 1 };
            dgv.Rows.Add("x");
            main.Controls.Add(dgv);
            string painted = "";
            F.dgv_RowNumbering(dgv);
            F.dgv_RowNumbering(dgv);
            // Attached after the numbering handlers, so it sees the Handled flag they set; header
            // cells have ColumnIndex −1, and RowIndex −1 is the top-left corner.
            dgv.CellPainting += (s, e) => { if (e.ColumnIndex < 0) painted += e.RowIndex + (e.Handled ? "H;" : "-;"); };
            dgv.Refresh();
            Assert.Contains("0H;", painted);     // the row header is drawn by the numbering
            Assert.Contains("-1-;", painted);    // the corner is left to the grid
            // Passing false turns the numbering off, so the row 0 header is painted by the grid
            // again.
            F.dgv_RowNumbering(dgv, false);
            painted = "";
            dgv.Refresh();
            Assert.Contains("0-;", painted);

            // The helper returns a delegate that brings the hidden form back.
            var restore = F.SetNotifyIcon_In_Tasktray(main, new ContextMenuStrip());
            main.Hide();
            restore();
            Assert.True(main.Visible);
            main.Close();
        }

        [Fact]
        public void MessageBoxes_DebugToConsole_OrAnsweredFromTimer()
        {
            var o = SysIo.Out(() =>
            {
                // In debug mode, boxes are written to the console as "fn_MsgBox : icon", a blank
                // line, then the text; the warning appends the exception's text with no separator,
                // and the finally block resets the static flag for later tests.
                class_Developer_LorviDor.bol_Debug = true;
                try { G.MsgBox_I("{0} 件", 3); G.MsgBox_W("warn", new InvalidOperationException("boom")); G.MsgBox_E("bad", "t"); }
                finally { class_Developer_LorviDor.bol_Debug = false; }
            });
            Assert.Contains("fn_MsgBox : " + MessageBoxIcon.Asterisk + "\r\n\r\n3 件", o);
            Assert.Contains("fn_MsgBox : " + MessageBoxIcon.Exclamation + "\r\n\r\nwarnSystem.InvalidOperationException: boom", o);
            Assert.Contains("fn_MsgBox : " + MessageBoxIcon.Hand + "\r\n\r\nbad", o);

            string title = null;
            Assert.Equal("MessageBoxForm;", Answer(f => { title = f.Text; f.Close(); }, () => G.MsgBox_E("bad")));
            // With no caption passed, the box shows the application title.
            Assert.Equal(class_Developer_LorviDor.APP_Title, title);
            bool r = false;
            // AcceptButton is the Yes button here, so the result is true; CancelButton gives
            // false, and for Yes/No/Cancel it gives DialogResult.Cancel.
            Answer(f => f.AcceptButton.PerformClick(), () => r = G.bol_MsgBox_YesNo_Q("q?"));
            Assert.True(r);
            Answer(f => f.CancelButton.PerformClick(), () => r = G.bol_MsgBox_YesNo_Q("q?"));
            Assert.False(r);
            var d = DialogResult.None;
            Answer(f => f.CancelButton.PerformClick(), () => d = G.dlr_MsgBox_YesNoCancel_Q("q?"));
            Assert.Equal(DialogResult.Cancel, d);
        }

        [Fact]
        public void FileDialogs_AnsweredFromTimer()
        {
            var dir = SysIo.TempDir();
            File.WriteAllText(Path.Combine(dir, "a.txt"), "x");
            Action<Form> ok = f => f.AcceptButton.PerformClick(), cancel = f => f.CancelButton.PerformClick();
            string r = "";
            Answer(cancel, () => r = G.str_OpenFileDialog(dir));
            // Cancelling a file dialog yields null, not an empty string.
            Assert.Null(r);
            Answer(f =>
            {
                // The file name is typed into the only empty combo box among all the dialog's
                // controls before it is accepted.
                class_InformationGet.ctrlA_GetAllControls(f).OfType<ComboBox>().First(c => c.Text == "").Text = "a.txt";
                ok(f);
            }, () => r = G.str_OpenFileDialog(dir, "Text(*.txt)|*.txt|", "pick"));
            Assert.Equal(Path.Combine(dir, "a.txt"), r);
            Answer(ok, () => r = G.str_SaveFileDialog(dir, null, null, "out", ".csv"));
            Assert.Equal(Path.Combine(dir, "out.csv"), r);
            Answer(ok, () => r = G.str_OpenFolderDialog(dir));
            // The chosen folder is returned with a trailing backslash.
            Assert.Equal(dir + "\\", r);
            Answer(cancel, () => r = G.str_OpenFolderDialog(dir));
            Assert.Null(r);
        }

        [Fact]
        public void Capture_Preview_AndOpacity()
        {
            Action<Form> close = x => x.Close();
            using (var f = Shown(200, 150))
            {
                f.BackColor = Color.Red;
                f.Refresh();
                // The capture covers only the client area, which is red after Refresh, so pixel
                // (10, 10) is red.
                using (var bmp = G.CreateBitmapFromControl(f))
                {
                    Assert.Equal(f.ClientSize, bmp.Size);
                    Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(10, 10).ToArgb());
                }
                // no printer here: Mono first says so in a box, then shows the preview
                Assert.Contains("PrintPreviewDialog;", Answer(close, () => G.PrintPreviewShow(f)));
            }
            var png = Path.Combine(SysIo.TempDir(), "p.png");
            using (var img = new Bitmap(4, 4))
            {
                using (var g = Graphics.FromImage(img)) g.Clear(Color.Blue);
                img.Save(png);
                var half = ((Bitmap)G.SetImageOpacity(img, 0.5f)).GetPixel(1, 1);
                // Half opacity makes alpha 0.5 × 255 = 127.5, so 126–128 is accepted; the blue
                // channel stays near 255.
                Assert.InRange(half.A, 126, 128);
                Assert.True(half.B > 250);
            }
            Assert.Contains("PrintPreviewDialog;", Answer(close, () => G.PrintPreviewShow(png, false)));
            File.WriteAllText(png, "not an image");
            // A file that is not an image makes the preview open no window long enough to be
            // answered.
            Assert.Equal("", Answer(close, () => G.PrintPreviewShow(png)));
            // Starting with a non-null image proves that the call assigned null.
            Image r = new Bitmap(1, 1);
            Assert.Equal("MessageBoxForm;", Answer(close, () => r = G.SetImageOpacity(null, 0.5f)));
            Assert.Null(r);
        }
    }
}
