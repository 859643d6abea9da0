using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace Watermarker.Converters;

/// <summary>
/// True when the bound value equals the parameter. Back, a checked box gives the parameter and an
/// unchecked one changes nothing.
/// </summary>
public class EnumEqualsConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return Equals(value, parameter);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is true ? parameter : BindingOperations.DoNothing;
    }
}
