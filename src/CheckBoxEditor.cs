/*
 * Property-grid editor that paints a boolean value as a checkbox in its value cell and reports a
 * modal edit style.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace PathUrlSharePoint_Launcher
{
    public class CheckBoxEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(
            System.ComponentModel.ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override bool GetPaintValueSupported(System.ComponentModel.ITypeDescriptorContext context )
        {
            return true;
        }

        /// <summary>
        /// A null value converts to false and draws unchecked.
        /// </summary>
        public override void PaintValue(PaintValueEventArgs e)
        {
            //チェックボックスの描画
            ControlPaint.DrawCheckBox(e.Graphics, e.Bounds, 
                Convert.ToBoolean(e.Value) ? ButtonState.Checked : ButtonState.Normal);
            // Removes the box area from the clip so later drawing in the cell does not paint over
            // it.
            e.Graphics.ExcludeClip(e.Bounds);
        }
    }
}
