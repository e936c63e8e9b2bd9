/*
 * Adds a labelled text row only when the metadata query returns a string with non-blank content;
 * the value is stored trimmed, and rows keep the order of the calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;

#nullable enable

namespace FenleNo.Core.Services
{
    /// <summary>ExifReader 的行追加辅助方法。</summary>
    public static partial class ExifReader
    {
        static async Task AddStringAsync(List<ExifRow> rows, BitmapPropertiesView view, string query, ExifField field, string labelKey)
        {
            if (await ReadPropertyAsync(view, query) is string value
                && value.Trim().Length > 0)
                rows.Add(new ExifRow(field, Loc.T(labelKey), value.Trim()));
        }
    }
}
