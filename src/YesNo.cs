/*
 * Yes/No enum for CheckBoxEditor; zero, the default value, maps to _false, labelled No.
 */
using System.ComponentModel;
using System.Drawing.Design;

namespace PathUrlSharePoint_Launcher
{
    [Editor(typeof(CheckBoxEditor), typeof(UITypeEditor))]
    public enum YesNo
    {
        [EnumDisplayName("Yes")]
        _true = 1,
        [EnumDisplayName("No")]
        _false = 0

    }
}
