using System;
using FenleNo.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Converters
{
    /// <summary>A count above zero is true.</summary>
    public class IntToBoolConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, string language)
            => value is int count && count > 0;

        public object ConvertBack(object? value, Type targetType, object? parameter, string language)
            => throw new NotSupportedException();
    }

    /// <summary>null = Collapsed, anything else = Visible.</summary>
    public class NullToVisibilityConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, string language)
            => value is null ? Visibility.Collapsed : Visibility.Visible;

        public object ConvertBack(object? value, Type targetType, object? parameter, string language)
            => throw new NotSupportedException();
    }

    /// <summary>An empty or blank string (or null) = Collapsed.</summary>
    public class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, string language)
            => string.IsNullOrWhiteSpace(value as string) ? Visibility.Collapsed : Visibility.Visible;

        public object ConvertBack(object? value, Type targetType, object? parameter, string language)
            => throw new NotSupportedException();
    }

    /// <summary>true = the brand brush, false = the muted text brush.</summary>
    public class BoolToColorConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, string language)
            => Application.Current.Resources[value is true ? "CDBrandBrush" : "CDOnSurfaceMutedBrush"];

        public object ConvertBack(object? value, Type targetType, object? parameter, string language)
            => throw new NotSupportedException();
    }

    /// <summary>true = a check-mark glyph, false = a cancel glyph (Segoe Fluent Icons).</summary>
    public class BoolToIconConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, string language)
            => value is true ? "\uE73E" : "\uE711";

        public object ConvertBack(object? value, Type targetType, object? parameter, string language)
            => throw new NotSupportedException();
    }

    /// <summary>The mount button's caption: a mounted point offers to unmount, the others to mount.</summary>
    public class BoolToMountedConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, string language)
            => Loc.T(value is true ? "Mounts_Unmount" : "Mounts_Mount");

        public object ConvertBack(object? value, Type targetType, object? parameter, string language)
            => throw new NotSupportedException();
    }

    /// <summary>Formats a number with the format string given as the parameter ("0.0" without one).</summary>
    public class DoubleFormatConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, string language)
            => value is double number ? number.ToString(parameter as string ?? "0.0") : "";

        public object ConvertBack(object? value, Type targetType, object? parameter, string language)
            => throw new NotSupportedException();
    }

    /// <summary>A count as text; zero shows nothing, so an empty badge stays blank.</summary>
    public class CountToStringConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, string language)
            => value is int count && count > 0 ? count.ToString() : "";

        public object ConvertBack(object? value, Type targetType, object? parameter, string language)
            => throw new NotSupportedException();
    }

    /// <summary>A resource key (such as a status's brush key) to the application brush it names.</summary>
    public class BrushKeyConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, string language)
            => Application.Current.Resources[value as string ?? "CDOnSurfaceVariantBrush"];

        public object ConvertBack(object? value, Type targetType, object? parameter, string language)
            => throw new NotSupportedException();
    }

    /// <summary>
    /// A resource key to a faint wash of its brush's colour, for the background of a badge whose
    /// text uses the full brush.
    /// </summary>
    public class WashBrushConverter : IValueConverter
    {
        private const byte WashAlpha = 0x26;

        public object Convert(object? value, Type targetType, object? parameter, string language)
        {
            var brush = Application.Current.Resources[value as string ?? "CDOnSurfaceVariantBrush"] as SolidColorBrush;
            var color = brush?.Color ?? Microsoft.UI.Colors.Gray;
            return new SolidColorBrush(Windows.UI.Color.FromArgb(WashAlpha, color.R, color.G, color.B));
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, string language)
            => throw new NotSupportedException();
    }
}
