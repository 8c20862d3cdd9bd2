/*
 * Lets a form, or a control itself, be dragged with the left mouse button: each added control gets
 * MouseDown and MouseMove handlers that remember where the button went down and then shift the
 * target by the offset from that point.
 */
using System.Drawing;
using System.Windows.Forms;

namespace VALMEVIO
{
    /// <summary>
    /// class_From_Control_DefaultSettings のインスタンスを持つ部品
    /// </summary>
    public static class class_From_Control_DefaultSettings_instance
    {
        /// <summary>
        /// Addしたコントロールを左ドラッグするとフォームが動く
        /// （bol_ObjectMove : true ならフォームではなくコントロール自身が動く）
        /// </summary>
        public class ObjectMove_FormMove
        {
            private readonly Form frm_this;
            private readonly bool bol_ObjectMove;
            /// <summary>
            /// Shared by every control added to this instance; each MouseDown overwrites it.
            /// </summary>
            private Point pnt_MouseDown;

            public ObjectMove_FormMove(Form frm_this, bool bol_ObjectMove)
            {
                this.frm_this = frm_this;
                this.bol_ObjectMove = bol_ObjectMove;
            }

            public void Add(Control ctrl)
            {
                ctrl.MouseDown += (s, e) => { if (e.Button == MouseButtons.Left) pnt_MouseDown = e.Location; };
                ctrl.MouseMove += (s, e) =>
                {
                    if (e.Button != MouseButtons.Left) return;
                    // 動かした分だけコントロールも動くので、押した位置との差がそのまま移動量になる
                    Control target = bol_ObjectMove ? ctrl : frm_this;
                    // e.X is in ctrl's own coordinates; e.g. pressed at X=10 and now at X=15, the
                    // target moves 5 pixels to the right.
                    target.Left += e.X - pnt_MouseDown.X;
                    target.Top += e.Y - pnt_MouseDown.Y;
                };
            }
        }
    }
}
