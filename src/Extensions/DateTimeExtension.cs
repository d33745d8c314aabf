using System.Globalization;

namespace ABLEWeb.Extensions
{
    public static class DateTimeExtension
    {
        /// <summary>
        /// Formats the date for people in the current culture, e.g. "1 May 2024".
        /// </summary>
        /// <param name="value">The date to format.</param>
        /// <param name="emphasise">Whether today's and yesterday's dates read "Today" and "Yesterday".</param>
        /// <param name="translate">Whether the date is converted from UTC to the user's local time first.</param>
        public static string ToLocalizedUserFriendlyString(this DateTime value, bool emphasise = false, bool translate = false)
        {
            if (translate)
            {
                value = value.ToLocalTime();
            }

            if (emphasise && value.Date == DateTime.Today)
            {
                return "Today";
            }

            if (emphasise && value.Date == DateTime.Today.AddDays(-1))
            {
                return "Yesterday";
            }

            return value.ToString("d MMMM yyyy", CultureInfo.CurrentCulture);
        }
    }
}
