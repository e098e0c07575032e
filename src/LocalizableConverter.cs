/*
 * Supplies property-grid converters whose displayed text passes through localized().
 * EnumDisplayNameAttribute holds a display name for each enum field.
 * LocalizableEnumDisplayNameConverter<T> maps between those names and enum values by reflecting
 * over T's fields, and falls back to EnumConverter when no name matches.
 * LocalizableBooleanConverter<T> derives its two labels by splitting T's type name and maps false
 * and true to them in both directions.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Globalization;
using System.Text.RegularExpressions;

namespace PathUrlSharePoint_Launcher
{
    // AttributeUsageAttribute を使って、属性が使用できる項目を制限
    [AttributeUsage(AttributeTargets.All)]
    public class EnumDisplayNameAttribute : Attribute
    {
        // 表示名の管理用変数
        private string name;

        // コンストラクタ
        public EnumDisplayNameAttribute(string name)
        {
            this.name = name;
        }

        // 表示名用プロパティ
        public string Name
        {
            get { return this.GetName(CultureInfo.CurrentCulture); }
        }

        /// <summary>
        /// Ignores the culture argument and returns the name given to the constructor. Name calls
        /// this with the current culture.
        /// </summary>
        public virtual string GetName(CultureInfo culture)
        {
            return this.name;
        }
    }

    // 列挙体専用のTypeConverter
    // ジェネリックにして、フィールド名を多言語化できるようにしました。。
    // （値は翻訳されていないとおかしくなるので、言語テーブルを作る必要はあります。）
    // ◆製品の発売当初は英語を言語テーブルに含めておく必要がある模様◆
    public class LocalizableEnumDisplayNameConverter<T> : EnumConverter
    {
        /// <summary>
        /// The Type argument is unused, and the base converter is always built for T.
        /// </summary>
        public LocalizableEnumDisplayNameConverter(Type type) : base(typeof(T))
        {
        }

        public override object ConvertFrom(
            ITypeDescriptorContext context, CultureInfo culture, object valueToConvert)
        {
            var stringToConvert = valueToConvert as string;
            if (stringToConvert != null)
            {
                // フィールド一覧を取得し、名称が一致するフィールド値を返す
                foreach (var field in typeof(T).GetFields())
                {
                    // Compares against the localized display name, so the parsed text must match
                    // what ConvertTo produced for the same culture. Fields without the attribute
                    // give null and never match a non-null string.
                    if (GetDisplayName(field, culture) == stringToConvert)
                        return field.GetValue(null);
                }
            }

            return base.ConvertFrom(context, culture, valueToConvert);
        }

        public override object ConvertTo(
            ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // フィールド名を取得して該当するフィールド情報を取得し、その表示名を返す
                string enumName = System.Enum.GetName(typeof(T), value);
                // Enum.GetName returns null for a value with no named member, which skips to the
                // base conversion.
                if (enumName != null)
                {
                    FieldInfo field = typeof(T).GetField(enumName);
                    string displayName = GetDisplayName(field, culture);
                    // A member lacking EnumDisplayNameAttribute also gives null here and falls
                    // back to EnumConverter's text.
                    if (displayName != null)
                    {
                        return displayName;
                    }
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        private string GetDisplayName(FieldInfo field, CultureInfo culture)
        {
            // fieldを検査し、表示名を返す
            if (field == null)
            {
                return null;
            }

            Type attType = typeof(EnumDisplayNameAttribute);
            EnumDisplayNameAttribute attr = Attribute.GetCustomAttribute(field, attType) as EnumDisplayNameAttribute;
            if (attr != null)
            {
                return attr.GetName(culture).localized();
            }

            return null;
        }
    }

    internal class LocalizableBooleanConverter<T> : BooleanConverter
    {
        private string[] values;

        /// <summary>
        /// Matches a capital letter followed by one or more lowercase letters. Being static, it is
        /// compiled once for each closed generic type of this converter.
        /// </summary>
        private static Regex reg = new Regex(@"[A-Z][a-z]+", RegexOptions.Compiled);

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
            Type destinationType)
        {
            if ((value is bool) && (destinationType == typeof(string)))
            {
                // Index 0 holds the false label and index 1 the true label, as arranged by
                // getValues.
                return this.values[(bool) value ? 1 : 0].localized();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var str = value as string;

            // A null or unmatched string matches neither label and falls through to
            // BooleanConverter.
            if (this.values[0].localized() == str)
            {
                return false;
            }

            if (this.values[1].localized() == str)
            {
                return true;
            }

            return base.ConvertFrom(context, culture, value);
        }

        private LocalizableBooleanConverter()
        {
            this.values = this.getValues();
        }

        private string[] getValues()
        {
            string s = typeof(T).Name;
            Match m = reg.Match(s);

            // The match length is applied from index 0, so the split is right only when the type
            // name starts with the matched word. DoDoNot gives yes "Do" and no "DoNot", and YesNo
            // gives "Yes" and "No".
            string s_yes = s.Substring(0, m.Length);
            string s_no = s.Substring(m.Length);

            return new string[]
            {
                s_no,
                s_yes
            };
        }
    }
}
