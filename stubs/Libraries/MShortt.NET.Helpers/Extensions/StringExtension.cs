// Stand-in for MShortt.NET.Helpers' string extensions.
using System.Text.RegularExpressions;

namespace MShortt.NET.Helpers.Extensions;

public static class StringExtension
{
    /// <summary>
    /// Trims the value and makes each run of white space one space, so " Page  One " becomes
    /// "Page One".
    /// </summary>
    public static string RemoveRedundantSpacing(this string value)
    {
        return Regex.Replace(value.Trim(), @"\s+", " ");
    }
}
