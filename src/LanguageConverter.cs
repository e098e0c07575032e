/*
 * Gives a property grid a drop-down of language codes from the language file and converts between
 * a code and its display text. Display text is the name, a tab and the code in brackets; reading
 * back keeps only the text after the tab, without brackets.
 */
using System;
using System.ComponentModel;

namespace PathUrlSharePoint_Launcher
{
    public class LanguageConverter : StringConverter
    {
        /// <summary>
        /// False lets the user type a code that is not in the list.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(App.Languages());
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (value is string)
            {
                string s = value as string;
                if (destinationType == typeof(string))
                {
                    if (!String.IsNullOrEmpty(s))
                    {
                        // For ja this gives its LangName, a tab and [ja]; the empty code gives
                        // localized Auto, a tab and nothing.
                        return App.DisplayLanguages()[s] + "\t[" + s + "]";
                    }
                    else
                    {
                        return App.DisplayLanguages()[s] + "\t" + s;
                    }
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // Name\t[ja] gives ja; text without a tab is kept whole, so a typed fr stays fr.
            return ((value as string) ?? string.Empty).SubstringAfter('\t').Trim("[]".ToCharArray());
        }
    }
}
