using System;
using System.Windows.Controls;

namespace PathUrlSharePoint_Launcher
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        int _order;

        public PropertyOrderAttribute(int order)
        {
            _order = order;
        }

        public int Order
        {
            get { return _order; }
        }
    }


    /// <summary>
    /// The sort key for one property. It compares the order number first, then the name.
    /// </summary>
    public class PropertyOrderPair : IComparable
    {
        // The property's order.
        private int _order;

        // The property's name.
        private string _name;

        // Access to the property's name.
        public string Name
        {
            get { return _name; }
        }

        // When you create one of these, supply the
        // property's user-visible name and it's sorting order.
        public PropertyOrderPair(string name, int order)
        {
            _order = order;
            _name = name;
        }

        // Implementation of IComparable interface.
        public int CompareTo(object obj)
        {
            // Get the other PropertyOrderPair.
            int oOrder = ((PropertyOrderPair) obj)._order;
            if (oOrder == _order)
            {
                // No ordering preference, use the name.
                string oName = ((PropertyOrderPair) obj)._name;
                return String.Compare(_name, oName);
            }
            else if (oOrder > _order)
                return -1;
            else
                return 1;
        }
    }
}
