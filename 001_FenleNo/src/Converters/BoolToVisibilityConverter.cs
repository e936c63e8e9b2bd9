/*
 * Two XAML binding converters turn a bool into Visibility and back, one direct and one inverted,
 * each treating any non-matching input as a fixed fallback.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace FenleNo.Converters
{
    /// <summary>
    /// 布尔值到 Visibility 的转换器
    /// true = Visible, false = Collapsed
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Null or non-bool input falls back to Collapsed, so the bound element stays hidden until
        /// a real true arrives.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, string language)
        {
            if (value is bool boolValue)
            {
                return boolValue ? Visibility.Visible : Visibility.Collapsed;
            }
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Only Visible becomes true; Collapsed or any non-Visibility value returns false.
        /// </summary>
        public object ConvertBack(object? value, Type targetType, object? parameter, string language)
        {
            if (value is Visibility visibility)
            {
                return visibility == Visibility.Visible;
            }
            return false;
        }
    }

    /// <summary>
    /// 反向布尔值到 Visibility 的转换器
    /// true = Collapsed, false = Visible
    /// </summary>
    public class InverseBoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Null or non-bool input yields Visible here, the opposite fallback to the direct
        /// converter.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, string language)
        {
            if (value is bool boolValue)
            {
                return boolValue ? Visibility.Collapsed : Visibility.Visible;
            }
            return Visibility.Visible;
        }

        /// <summary>
        /// Collapsed becomes true, mirroring Convert; Visible and non-Visibility values return
        /// false.
        /// </summary>
        public object ConvertBack(object? value, Type targetType, object? parameter, string language)
        {
            if (value is Visibility visibility)
            {
                return visibility == Visibility.Collapsed;
            }
            return false;
        }
    }
}
