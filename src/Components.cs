/*
 * Provides the display converters and scheduler types that the CSV settings use in a property
 * grid. CsvBaseTypeConverter converts only to string and hands each value to a subclass's
 * ConvertValue, showing (none) when the result is empty. DayInfo keeps a static, Monday-first list
 * of weekdays named in the Russian culture, which Load looks up by id. SchedulerInfo carries the
 * export interval, and SchedulerTypeConverter renders it as text.
 */
using Brarovo.Framework.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Brarovo.Integration.CSV
{
    public abstract class CsvBaseTypeConverter : TypeConverter
    {

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return (typeof(string) == destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // This is returned as is when the target is not a string or the subclass yields null
            // or empty text.
            var convertedValue = "(none)";

            if (typeof(string) == destinationType)
            {
                var recognizedValue = ConvertValue(value);
                if (!String.IsNullOrEmpty(recognizedValue))
                    convertedValue = recognizedValue;
            }

            return convertedValue;
        }

        protected abstract String ConvertValue(object value);
    }

    [Serializable]
    public class DayInfo
    {
        private static List<DayInfo> Days;

        static DayInfo()
        {
            var culture = new CultureInfo("Ru-ru");
            // Ids follow DayOfWeek numbering and index DayNames, which starts at Sunday, so adding
            // 1 to 6 and then 0 puts Sunday last.
            Days = new List<DayInfo>();
            SetDay(culture, 1);
            SetDay(culture, 2);
            SetDay(culture, 3);
            SetDay(culture, 4);
            SetDay(culture, 5);
            SetDay(culture, 6);
            SetDay(culture, 0);
        }

        private static void SetDay(CultureInfo culture, Int32 day)
        {
            Days.Add(new DayInfo(day, culture.DateTimeFormat.DayNames[day]));
        }

        public DayInfo(Int32 id, String name)
        {
            Name = name;
            Id = id;
        }

        public String Name { get; private set; }
        public Int32 Id { get; private set; }

        public static List<DayInfo> DaysOfWeek => Days;

        public static DayInfo GetDayInfo(Int32 id)
        {
            // Throws for an id outside 0 to 6, so a stored unknown day id makes loading fail.
            return Days.Single(d => d.Id == id);
        }

        public override String ToString()
        {
            return Name;
        }
    }

    [Serializable]
    public class SchedulerInfo
    {
        public List<DayInfo> SelectedDays { get; set; }

        public TimeSpan? Time { get; set; }

        public Int32 Days { get; set; }

        public Int32 Offset { get; set; }

        /// <summary>
        /// True only with a time, a positive day count and at least one selected day.
        /// </summary>
        public Boolean HasValue => Time.HasValue && Days > 0 && SelectedDays.Any();
    }

    public class SchedulerTypeConverter : CsvBaseTypeConverter
    {
        protected override String ConvertValue(Object value)
        {
            var result = String.Empty;

            var schedulerInfo = value as SchedulerInfo;
            if (schedulerInfo != null)
            {
                // For example, Days 3, Offset 1 and Time 09:30 give "3 : 1, 09:30", and the
                // selected day names follow, comma-separated.
                result = String.Format("{0} : {1}", schedulerInfo.Days, schedulerInfo.Offset);
                if (schedulerInfo.Time.HasValue)
                    result += String.Format(", {0}", schedulerInfo.Time.Value.ToString("hh\\:mm"));

                if (schedulerInfo.SelectedDays.Any())
                {
                    var daysValue = String.Join(", ", schedulerInfo.SelectedDays.Select(i => i.Name));
                    result += String.Format(", {0}", daysValue);
                }
            }

            return result;
        }
    }

}
