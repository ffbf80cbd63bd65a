/*
 * Escapes text for a JSON string literal, replacing backslashes first so that backslashes added by
 * later replacements are not doubled.
 */
using System;

namespace Belvetra.LinqJsonStar
{
    static class Extensions
    {
        internal static string JsonEscape(this string source)
        {
            return source.Replace(@"\", @"\\").Replace("\"", "\\\"").Replace("/", @"\/").Replace("\b", @"\b").Replace("\f", @"\f").Replace("\n", @"\n").Replace("\r", @"\r").Replace("\t", @"\t");
        }
    }
}
