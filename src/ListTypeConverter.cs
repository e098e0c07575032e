/*
 * Lets a property grid show a list-valued property as a one-line summary that expands into its
 * items. ConvertTo gives the summary text. GetPropertiesSupported and GetProperties make the grid
 * ask for children, and GetProperties builds them as one read-only MemberDescriptor per item, in
 * enumeration order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace PathUrlSharePoint_Launcher
{
    public class ListTypeConverter : TypeConverter
    {
        /// <summary>
        /// Wraps one list item as a pseudo-property. GetValue ignores the component passed in and
        /// returns the item captured at construction.
        /// </summary>
        private class MemberDescriptor : SimplePropertyDescriptor
        {
            public object Member { get; private set; }

            /// <summary>
            /// The label uses the zero-based index plus one, so the first item is named from "No.1
            /// Prioritized" run through localized().
            /// </summary>
            public MemberDescriptor(object member, int index)
                : base(member.GetType(), string.Format("No.{0} Prioritized".localized(), index + 1), typeof(string),
                    new Attribute[] { ReadOnlyAttribute.Yes })
            {
                Member = member;
            }

            public override object GetValue(object component)
            {
                return Member;
            }

            /// <summary>
            /// Replaces only the reference held by this descriptor, and the underlying list is not
            /// written.
            /// </summary>
            public override void SetValue(object component, object value)
            {
                Member = value;
            }
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
            System.Type destinationType)
        {
            if (value == null)
            {
                return null;
            }

            if (destinationType != typeof(string))
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }

            if (!(value is IList ar))
            {
                return "-";
            }

            return string.Format("{0} Items (Add/Remove/Edit) ->".localized(), ar.Count);
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value,
            Attribute[] attributes)
        {
            var properties = new List<PropertyDescriptor>();

            if (value is IEnumerable ienumerable)
            {
                foreach (var item in ienumerable)
                {
                    properties.Add(new MemberDescriptor(item, properties.Count));
                }
            }

            return new PropertyDescriptorCollection(properties.ToArray());
        }
    }
}
