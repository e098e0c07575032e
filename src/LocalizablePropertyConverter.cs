/*
 * Makes an object's properties appear in a property grid with localized labels and in a set order.
 * GetProperties wraps each of the object's own descriptors in a LocalizablePropertyDescriptor. It
 * then sorts them by PropertyOrderAttribute, with ties and unmarked properties ordered by name.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace PathUrlSharePoint_Launcher
{
    public class LocalizablePropertyConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// Delegates every value and state member to the wrapped descriptor. Only DisplayName,
        /// Category and Description are passed through localized().
        /// </summary>
        public class LocalizablePropertyDescriptor : PropertyDescriptor
        {
            private readonly PropertyDescriptor original;

            /// <summary>
            /// The base constructor copies the original's name and attributes, which lets
            /// GetProperties read PropertyOrderAttribute from the wrapper.
            /// </summary>
            public LocalizablePropertyDescriptor(PropertyDescriptor original)
                : base(original)
            {
                this.original = original;
            }

            public override bool CanResetValue(object component)
            {
                return this.original.CanResetValue(component);
            }

            public override Type ComponentType
            {
                get { return this.original.ComponentType; }
            }

            public override object GetValue(object component)
            {
                return this.original.GetValue(component);
            }

            public override string Description
            {
                get { return this.original.Description.localized(); }
            }

            public override string Category
            {
                get { return this.original.Category.localized(); }
            }

            public override bool IsReadOnly
            {
                get { return this.original.IsReadOnly; }
            }

            public override void ResetValue(object component)
            {
                this.original.ResetValue(component);
            }

            public override bool ShouldSerializeValue(object component)
            {
                return this.original.ShouldSerializeValue(component);
            }

            public override void SetValue(object component, object value)
            {
                this.original.SetValue(component, value);
            }

            public override Type PropertyType
            {
                get { return this.original.PropertyType; }
            }

            public override string DisplayName
            {
                get { return this.original.DisplayName.localized(); }
            }
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value,
            Attribute[] attributes)
        {
            // Passing true for noCustomTypeDesc skips any ICustomTypeDescriptor the object
            // implements and reads its declared properties.
            var properties = TypeDescriptor.GetProperties(value, attributes, true)
                .Cast<PropertyDescriptor>().Select(original => new LocalizablePropertyDescriptor(original)).ToArray();

            PropertyDescriptorCollection propertyDescriptorCollection =
                new PropertyDescriptorCollection(properties);

            ArrayList pairs = new ArrayList();
            foreach (PropertyDescriptor pd in propertyDescriptorCollection)
            {
                Attribute att = pd.Attributes[typeof(PropertyOrderAttribute)];
                if (att != null)
                {
                    PropertyOrderAttribute order = (PropertyOrderAttribute) att;
                    pairs.Add(new PropertyOrderPair(pd.Name, order.Order));
                }
                else
                {
                    // Properties without the attribute get order 0, so they sort before PathConv's
                    // orders 10 to 50 and are ordered among themselves by name.
                    pairs.Add(new PropertyOrderPair(pd.Name, 0));
                }
            }

            // PropertyOrderPair.CompareTo puts lower orders first and breaks ties with
            // String.Compare on the names. For PathConv this gives Title, Enable, RegExp, Source,
            // Destination.
            pairs.Sort();

            // Prepare a sorted list of property names.
            var list = new ArrayList();
            foreach (PropertyOrderPair pair in pairs)
            {
                list.Add(pair.Name);
            }

            // Returns a new collection in the order of the name array. Every property is named
            // there, so none is left to the default alphabetical placement.
            return propertyDescriptorCollection.Sort((string[]) list.ToArray(typeof(string)));
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
