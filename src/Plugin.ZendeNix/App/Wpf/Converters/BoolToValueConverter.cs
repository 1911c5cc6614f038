/*
 * Maps a nullable boolean binding value to one of two configured strings and back; null converts
 * to FalseValue.
 */
namespace Plugin.ZendeNix.App.Wpf.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class BoolToValueConverter : IValueConverter
    {
        public string FalseValue { get; set; }

        public string TrueValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return this.FalseValue;
            }
            else
            {
                // A non-null value that is not a boolean throws InvalidCastException from this
                // unboxing cast.
                return (bool)value ? this.TrueValue : this.FalseValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only an exact match with TrueValue converts back to true; FalseValue and any other
            // value give false.
            return (value != null && value.Equals(this.TrueValue));
        }
    }
}
