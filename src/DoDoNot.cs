/*
 * Two-valued enum labelled Do and DoNot; an unset value, zero, reads as _false.
 */
using System.ComponentModel;
using System.Drawing.Design;

namespace PathUrlSharePoint_Launcher
{
    [Editor(typeof(CheckBoxEditor), typeof(UITypeEditor))]
    public enum DoDoNot
    {
        [EnumDisplayName("Do")] _true = 1,
        [EnumDisplayName("DoNot")] _false = 0

    }
}
