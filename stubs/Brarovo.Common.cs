// Stand-in for Brarovo.Common and Brarovo.Common.Extensions: the date interval and the small
// extensions that the export calls.
namespace Brarovo.Common
{
    using System;

    public class DateInterval
    {
        public DateInterval(DateTime? from, DateTime? to)
        {
            From = from;
            To = to;
        }

        public DateTime? From { get; private set; }
        public DateTime? To { get; private set; }

        public Boolean Contains(DateTime date)
        {
            return (!From.HasValue || date >= From) && (!To.HasValue || date <= To);
        }
    }
}

namespace Brarovo.Common.Extensions
{
    using System;
    using System.Collections.Generic;

    public static class Extensions
    {
        public static DateTime TruncateTime(this DateTime dateTime)
        {
            return dateTime.Date;
        }

        public static T GetValueOrFakeDefault<T>(this T? value) where T : struct
        {
            return value ?? default(T);
        }

        public static String Join(this IEnumerable<String> items, String separator)
        {
            return String.Join(separator, items);
        }

        public static String AsString(this IEnumerable<String> items)
        {
            return items.Join(", ");
        }
    }
}
