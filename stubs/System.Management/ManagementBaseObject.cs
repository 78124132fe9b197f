// Stand-in for WMI (System.Management): Windows' management service is not on this host, so this
// holds only what the program reads of a method's result. See the README.
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// A WMI object's properties, read by name.
    /// </summary>
    public class ManagementBaseObject
    {
        internal ManagementBaseObject(IDictionary<string, object> values)
        {
            Properties = new PropertyDataCollection(values);
        }

        public PropertyDataCollection Properties { get; }
    }

    public class PropertyDataCollection
    {
        private readonly IDictionary<string, object> values;

        internal PropertyDataCollection(IDictionary<string, object> values)
        {
            this.values = values;
        }

        public PropertyData this[string propertyName]
        {
            get { return new PropertyData(values[propertyName]); }
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
