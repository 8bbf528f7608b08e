// Stand-in for WPFToolkit (Microsoft.Windows.Controls): only the DataGrid members this program calls.
using System;
using System.ComponentModel;
using System.Globalization;

namespace Microsoft.Windows.Controls
{
    /// <summary>
    /// The toolkit grid, handed on to WPF's own DataGrid.
    /// </summary>
    public class DataGrid : System.Windows.Controls.DataGrid
    {
    }

    /// <summary>
    /// A column width in pixels; bindings convert it to WPF's DataGridLength.
    /// </summary>
    [TypeConverter(typeof (DataGridLengthConverter))]
    public struct DataGridLength
    {
        private readonly double _value;

        public DataGridLength(double value)
        {
            _value = value;
        }

        public double Value
        {
            get { return _value; }
        }

        public static implicit operator DataGridLength(double value)
        {
            return new DataGridLength(value);
        }
    }

    public class DataGridLengthConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof (System.Windows.Controls.DataGridLength);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return new System.Windows.Controls.DataGridLength(((DataGridLength) value).Value);
        }
    }
}
