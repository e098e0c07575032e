/*
 * Two-valued enum labelled True and False, edited through CheckBoxEditor; its default, zero, is
 * _false.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace PathUrlSharePoint_Launcher
{
    [Editor(typeof(CheckBoxEditor), typeof(UITypeEditor))]
    public enum Boolean
    {
        [EnumDisplayName("True")]
        _true = 1,
        [EnumDisplayName("False")]
        _false = 0

    }
}
