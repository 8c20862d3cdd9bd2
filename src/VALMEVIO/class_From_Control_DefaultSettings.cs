/*
 * Extension and helper methods that set up default behaviour on WinForms forms and controls:
 * Escape-to-close, row numbers in a DataGridView header column, shifting or clearing nested
 * controls, file drop and Ctrl+A on text boxes, borderless frames, placing forms on screen, and a
 * tray icon for a minimised form. The nested-control helpers flatten the control tree through
 * class_InformationGet.ctrlA_GetAllControls and then act on every control in it. Most methods
 * attach event handlers or set properties once. Calling one of them twice adds a second handler,
 * except dgv_RowNumbering, which unsubscribes before subscribing.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Linq;

namespace VALMEVIO
{
    public static class class_From_Control_DefaultSettings
    {
        #region # Form #
        /// <summary>
        /// KeyPreview makes the form receive key presses before the focused child, so Escape
        /// pressed inside a text box still reaches this handler; key char 27 is Escape, and the
        /// sender is the form itself, so the cast closes that same form.
        /// </summary>
        public static void this_ESC_Close(this Form frm_this)
        {
            frm_this.KeyPreview = true;
            frm_this.KeyPress += (ss, ee) => { if (ee.KeyChar == 27) (ss as Form).Close(); };
        }
        #endregion


        #region # dgv #
        /// <summary>
        /// Adding removes the handler before adding it again, so repeated calls with bol_Add true
        /// leave a single subscription and numbers are not drawn twice; removal works because a
        /// delegate to the same static method compares equal to the one added earlier.
        /// </summary>
        public static void dgv_RowNumbering(DataGridView dgv_Target, bool bol_Add = true)
        {
            if (bol_Add)
            {
                dgv_Target.CellPainting -= new DataGridViewCellPaintingEventHandler(dgv_RowNumbering_CellPainting);
                dgv_Target.CellPainting += new DataGridViewCellPaintingEventHandler(dgv_RowNumbering_CellPainting);
            }
            else
                dgv_Target.CellPainting -= new DataGridViewCellPaintingEventHandler(dgv_RowNumbering_CellPainting);
        }
        static void dgv_RowNumbering_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Only row-header cells pass: they have column -1 and a row of 0 or more, while the
            // top-left corner cell (both -1) and the column headers (row -1) keep default
            // painting.
            if (e.ColumnIndex < 0 && e.RowIndex >= 0)
            {
                //default

                e.Paint(e.ClipBounds, DataGridViewPaintParts.All);

                //draw indices instead of default
                Rectangle indexRect = e.CellBounds;
                // Shrinks the rectangle by 2 pixels on every side, so the right-aligned number
                // does not touch the cell border.
                indexRect.Inflate(-2, -2);
                TextRenderer.DrawText(e.Graphics,
                                       (e.RowIndex + 1).ToString(),
                                       e.CellStyle.Font,
                                       indexRect,
                                       e.CellStyle.ForeColor,
                                       TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
                // Handled stops the grid from painting the cell again, which would cover the
                // number.
                e.Handled = true;
            }
        }
        #endregion


        #region # Control #
        /// <summary>Retracting the control</summary>
        /// <param name="ctrl_this">Parent class of collapsible controls</param>
        /// <param name="int_point">Number of collapsible controls</param>
        /// <param name="int_thresholdTop">Control designation position</param>
        public static void Controls_TopMinus(Control ctrl_this, int int_point, int int_thresholdTop = 0)
        {
            // Walks every nested control, not only direct children, and moves up those whose Top
            // is greater than int_thresholdTop, never above 0: with int_point 30, a control at Top
            // 20 goes to 0 and one at 50 goes to 20. The container shrinks by int_point however
            // many controls moved.
            foreach (Control ctrl in class_InformationGet.ctrlA_GetAllControls(ctrl_this))
            {
                if (int_thresholdTop < ctrl.Top)
                    ctrl.Top -= ctrl.Top > int_point ? int_point : ctrl.Top;
            }
            ctrl_this.Height -= int_point;
        }

        public static void Textbox_AllClear(Control ctrl_this)
        {
            foreach (Control ctrl in class_InformationGet.ctrlA_GetAllControls(ctrl_this))
            {
                // Compares the exact runtime type name, so only plain TextBox instances are
                // cleared; subclasses of TextBox and other text controls keep their text.
                if (ctrl.GetType().ToString() == "System.Windows.Forms.TextBox")
                    ctrl.Text = "";
            }
        }
        #endregion
        #region # TextBox #
        #region # TextBox - FileDrop #
        public static void TextBox_AddEvent_FileDrop(TextBox txt_Target)
        {
            // AllowDrop is required for DragEnter and DragDrop to fire. DragEnter offers the copy
            // cursor only for file-list data, and on drop only the first path is written, so
            // dropping several files keeps just one.
            txt_Target.AllowDrop = true;
            txt_Target.DragEnter +=
                (s, e) => { e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None; };

            txt_Target.DragDrop +=
                (s, e) =>
                {
                    var files = e.Data.GetData(DataFormats.FileDrop, false) as string[];
                    if (files.Length > 0)
                        (s as TextBox).Text = files[0];
                };
        }
        #endregion
        #region # TextBox_KeyDown # - TextBox : // e.Control && e.KeyCode == Keys.A : ((TextBox)sender).SelectAll()
        /// <summary>
        /// Attaches a Ctrl+A handler to each given control; the handler acts only when the sender
        /// is a TextBox.
        /// </summary>
        public static void TextBox_KeyDown_CtrlA_AllSelect(params Control[] ctrlA) { fn_TextBox_KeyDown_CtrlA_AllSelect(ctrlA); }
        /// <summary>
        /// Extension form that applies the same handler to every nested control of frm, whatever
        /// its type.
        /// </summary>
        public static void Set_TextBox_KeyDown_CtrlA_AllSelect(this Control frm) { fn_TextBox_KeyDown_CtrlA_AllSelect(class_InformationGet.ctrlA_GetAllControls(frm)); }
        static void fn_TextBox_KeyDown_CtrlA_AllSelect(Control[] ctrlA)
        {
            foreach (var ctrl in ctrlA)
            {
                // The as-cast with ?. makes the handler a no-op on controls that are not TextBox,
                // so attaching it to labels or panels does no harm.
                ctrl.KeyDown += (s, e) => { if (e.Control && e.KeyCode == Keys.A) (s as TextBox)?.SelectAll(); };
            }
        }
        #endregion
        #endregion
        #region # Various #
        /// <summary>
        /// Adds the child to the parent, then moves it into the parent's client coordinates by
        /// subtracting the parent's Top and Left; e.g. a child at (120, 80) over a parent at (100,
        /// 50) ends at (20, 30). With a Transparent background the parent then shows through. An
        /// exception is written through class_Developer_LorviDor.Console_Write and not rethrown,
        /// and any steps done before it stay applied.
        /// </summary>
        public static void Control_BackColor_Transparent(Control ctrl_Parent, Control ctrl_Child)
        {
            try
            {
                ctrl_Child.BackColor = Color.Transparent;
                ctrl_Parent.Controls.Add(ctrl_Child);
                ctrl_Child.Top = ctrl_Child.Top - ctrl_Parent.Top;
                ctrl_Child.Left = ctrl_Child.Left - ctrl_Parent.Left;
            }
            catch (Exception ERR)
            {
                class_Developer_LorviDor.Console_Write(ERR);
            }
        }
        #endregion
        #region # Form #
        #region # Form_Transparency #
        public static void Form_Transparency(Form frm_this)
        {
            frm_this.FormBorderStyle = FormBorderStyle.None;
            // Pixels painted in the key colour become see-through, so using the background colour
            // leaves only the parts drawn in other colours visible; the border is removed first so
            // it does not stay as an opaque outline.
            frm_this.TransparencyKey = frm_this.BackColor;
            frm_this.Update();
        }
        #endregion


        #region # Control #
        //https://stackoverflow.com/questions/13997159/how-to-control-position-and-size-of-child-windows-in-c-sharp
        /// <summary>Set the sub screen in the center position of the main screen</summary>
        /// <param name="frm_Main"></param>
        /// <param name="frm_Sub"></param>
        public static void SubForm_CenterPosition(Form frm_Main, Form frm_Sub)
        {
            // Centres on the main form's bounds: a main form at (100, 100) sized 800x600 has its
            // centre at (500, 400), so a 200x100 sub form goes to (400, 350). A negative result is
            // raised to 0, which pins an oversized sub form to the left or top edge.
            var mainCenterX = frm_Main.Left + frm_Main.Width / 2;
            var mainCenterY = frm_Main.Top + frm_Main.Height / 2;
            var subFormX = mainCenterX - frm_Sub.Width / 2;
            var subFormY = mainCenterY - frm_Sub.Height / 2;
            frm_Sub.Location = new Point(subFormX > 0 ? subFormX : 0, subFormY > 0 ? subFormY : 0);
        }
        /// <summary>
        /// <para>SubForm_CenterPosition(this.Owner, this)</para>
        /// <para>Set the sub screen in the center position of the main screen</para></summary>
        public static void SubForm_CenterPosition(this Form frm_Sub)
        {
            // Uses the Owner, so the sub form must already have one set when this is called.
            SubForm_CenterPosition(frm_Sub.Owner, frm_Sub);
        }


        /// <summary>Set the sub form in the upper position of the mouse right click position</summary>
        /// <param name="frm_Sub"></param>
        public static void SubForm_MouseRightUpper(Form frm_Sub)
        {
            // Puts the form's bottom-left corner at the cursor so it opens above the pointer; if
            // that would pass the top of the screen, Top becomes 0 and the form covers the cursor
            // instead.
            frm_Sub.Location = Cursor.Position;
            frm_Sub.Top -= frm_Sub.Height;
            if (frm_Sub.Top < 0) frm_Sub.Top = 0;
        }



        public static void FormLocation__Determine_the_position_based_on_display(Form frm_this)
        {
            var Form_StartPoint = frm_this.Location;
            Point Form_LowerLEFT = new Point(frm_this.Location.X, frm_this.Location.Y + frm_this.Height);
            Point Form_TopRight = new Point(frm_this.Location.X + frm_this.Width, frm_this.Location.Y);
            Point Form_lowerRight = new Point(frm_this.Location.X + frm_this.Width, frm_this.Location.Y + frm_this.Height);

            // 角がフォームを持つディスプレイの外にあれば、その作業領域の中へ移す
            Rectangle area = Screen.FromRectangle(frm_this.Bounds).WorkingArea;
            // Rectangle.Contains excludes the Right and Bottom edges, so a form flush with the
            // right or bottom of the area counts as outside. Clamping then gives the same
            // position, so nothing moves.
            if (!area.Contains(Form_StartPoint) || !area.Contains(Form_LowerLEFT) || !area.Contains(Form_TopRight) || !area.Contains(Form_lowerRight))
            {
                // Min keeps the right edge inside and Max then wins, so a form wider than the area
                // aligns to its left; e.g. area 0..1920, width 400 and Left 1700 give Min(1700,
                // 1520) = 1520.
                frm_this.Left = Math.Max(area.Left, Math.Min(Form_StartPoint.X, area.Right - frm_this.Width));
                frm_this.Top = Math.Max(area.Top, Math.Min(Form_StartPoint.Y, area.Bottom - frm_this.Height));
            }
        }

        #endregion


        #region # Frame #

        /// <summary>Move the form from the frame.</summary>
        /// <param name="frm_this"></param>
        /// <param name="int_border"></param>
        public static void Form_AddMoveFrame(Form frm_this, int int_border, Color color)
        {
            // Removes the border and adds four strips int_border thick: index 0 top, 1 bottom, 2
            // left, 3 right. Each strip goes to the ObjectMove_FormMove instance made for this
            // form. BringToFront keeps the strips above existing controls. Their sizes come from
            // the form size at call time, so they do not follow later resizing.
            frm_this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;

            List<PictureBox> list_Frame = new List<PictureBox>();
            for (int i = 0; i < 4; ++i)
                list_Frame.Add(new PictureBox());

            var ofm = new class_From_Control_DefaultSettings_instance.ObjectMove_FormMove(frm_this, false);
            for (int i = 0; i < 4; ++i)
            {
                list_Frame[i].BackColor = color;
                list_Frame[i].TabIndex = 0;
                list_Frame[i].TabStop = false;
                frm_this.Controls.Add(list_Frame[i]);
                list_Frame[i].BringToFront();

                ofm.Add(list_Frame[i]);

                // Example: a 300x200 form with int_border 5 gets top 300x5 at (0,0), bottom 300x5
                // at (0,195), left 5x200 at (0,0) and right 5x200 at (295,0); the side strips
                // overlap the corners of the top and bottom ones.
                switch (i)
                {
                    case 0:
                        list_Frame[i].Width = frm_this.Width;
                        list_Frame[i].Height = int_border;
                        list_Frame[i].Location = new Point(0, 0);
                        break;
                    case 1:
                        list_Frame[i].Width = frm_this.Width;
                        list_Frame[i].Height = int_border;
                        list_Frame[i].Location = new Point(0, frm_this.Height - int_border);
                        break;
                    case 2:
                        list_Frame[i].Width = int_border;
                        list_Frame[i].Height = frm_this.Height;
                        list_Frame[i].Location = new Point(0, 0);
                        break;
                    case 3:
                        list_Frame[i].Width = int_border;
                        list_Frame[i].Height = frm_this.Height;
                        list_Frame[i].Location = new Point(frm_this.Width - int_border, 0);
                        break;
                }
            }
        }


        /// <summary>Show the form in the task tray when minimized.</summary>
        /// <param name="f">Form of NotifyIcon</param>
        /// <param name="cms">ContextMenuStrip</param>
        /// <param name="MouseDoubleClick">Default : Show form // Null : nothing</param>
        public static Action SetNotifyIcon_In_Tasktray(Form f, ContextMenuStrip cms, Action MouseDoubleClick = null)
        {
            // Creates a tray icon that stands in for the window while it is minimised, using the
            // form's Name as tooltip text and its Icon. The double-click action shows and restores
            // the form and hides the icon again. That action, the caller's own or the default, is
            // returned so it can also be run from elsewhere, e.g. a context menu item.
            NotifyIcon N = new NotifyIcon();
            N.ContextMenuStrip = cms;
            N.Text = f.Name;
            N.Icon = f.Icon;
            // Minimising changes the client size, so this event is where the Minimized state is
            // caught to hide the form and show the icon.
            f.ClientSizeChanged += (s, e) => { if (f.WindowState == FormWindowState.Minimized) { f.Hide(); N.Visible = true; } };
            // Closing the form removes the tray icon and releases it.
            f.FormClosed += (s, e) => { N.Dispose(); };
            if (MouseDoubleClick == null)
            {
                MouseDoubleClick = () =>
                {
                    f.Visible = true;
                    if (f.WindowState == FormWindowState.Minimized) f.WindowState = FormWindowState.Normal;
                    f.Activate();
                    N.Visible = false;
                };
            }

            // Wrapped in a lambda so the event runs whichever action was chosen above.
            N.MouseDoubleClick += (s, e) => { MouseDoubleClick(); };

            return MouseDoubleClick;
        }

        #endregion
        #endregion
    }
}
