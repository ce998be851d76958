/*
 * Case-insensitive ordinal substring test: a null source gives false, an empty value gives true.
 */
using System;

namespace jalrobex.service.launcher.Extensions
{
    public static class StringExtensions
    {
        public static bool ContainsIgnoreCase(this string source, string value) => source != null && source.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
