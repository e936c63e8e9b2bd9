/*
 * Turns the loosely typed values returned by WIC property queries into numbers and localization
 * keys for ExifReader's rows. Integer and Rational take scalars or arrays, and for an array only
 * the first element counts. Coordinate builds on Rational, and the key lookups map enumerated EXIF
 * codes to resource names.
 */
using System;
using Windows.Graphics.Imaging;

#nullable enable

namespace FenleNo.Core.Services
{
    public static partial class ExifReader
    {
        /// <summary>
        /// Widens each integer type to long; an array converts its first element recursively, and
        /// an empty array or any other type gives null.
        /// </summary>
        static long? Integer(object? value) => value switch
        {
            byte b => b,
            ushort us => us,
            short s => s,
            uint ui => ui,
            int i => i,
            ulong ul => (long)ul,
            long l => l,
            Array arr when arr.Length > 0 => Integer(arr.GetValue(0)),
            _ => null,
        };

        /// <summary>EXIF 有理数:WIC 以 64 位整数打包,低 32 位为分子、高 32 位为分母;有符号值按 int 拆分。</summary>
        static double? Rational(object? value) => value switch
        {
            ulong ul => Divide((uint)(ul & 0xFFFFFFFFUL), (uint)(ul >> 32)),
            long l => Divide((int)(l & 0xFFFFFFFFL), (int)(l >> 32)),
            double d => d, float f => f,
            Array arr when arr.Length > 0 => Rational(arr.GetValue(0)),
            _ => null,
        };

        /// <summary>分母为 0 时返回 null。</summary>
        static double? Divide(double numerator, double denominator)
            => denominator == 0 ? null : numerator / denominator;

        /// <summary>GPS 度/分/秒三元组转为十进制度数。</summary>
        static double? Coordinate(object? value)
        {
            // Needs at least three elements; any extra elements are ignored.
            if (value is not Array arr || arr.Length < 3) return null;
            // Each part is a packed rational: ulong 0x000000FA00000001 splits into numerator 1 and
            // denominator 250, giving 0.004, and a zero denominator makes that part null.
            var (deg, min, sec) = (Rational(arr.GetValue(0)), Rational(arr.GetValue(1)), Rational(arr.GetValue(2)));
            // A missing part voids the result; 31°, 30', 36" gives 31 + 0.5 + 0.01 = 31.51.
            return deg is null || min is null || sec is null ? null : deg + min / 60 + sec / 3600;
        }

        /// <summary>EXIF Orientation(1–8)对应的本地化键;其他值返回 null。</summary>
        static string? OrientationKey(long value) => value switch
        {
            1 => "Exif_Orientation_Normal",
            2 => "Exif_Orientation_MirroredH",
            3 => "Exif_Orientation_Rotated180",
            4 => "Exif_Orientation_MirroredV",
            5 => "Exif_Orientation_MirroredHRotated270",
            6 => "Exif_Orientation_Rotated90",
            7 => "Exif_Orientation_MirroredHRotated90",
            8 => "Exif_Orientation_Rotated270",
            _ => null,
        };

        /// <summary>EXIF 测光模式(1=平均 2=中央重点 3=点 4=多点 5=评价 6=局部)对应的本地化键;其他值返回 null。</summary>
        static string? MeteringKey(long value) => value switch
        {
            1 => "Exif_Metering_Average",
            2 => "Exif_Metering_CenterWeighted",
            3 => "Exif_Metering_Spot",
            4 => "Exif_Metering_MultiSpot",
            5 => "Exif_Metering_Pattern",
            6 => "Exif_Metering_Partial",
            _ => null,
        };
    }
}
