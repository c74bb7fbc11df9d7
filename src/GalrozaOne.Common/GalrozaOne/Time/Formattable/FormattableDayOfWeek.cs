/*
 * Formats a DayOfWeek with culture names: "ddd" gives the abbreviated name and "dddd" the full
 * name from the provider's DateTimeFormatInfo. Any other format returns the enum name.
 */
using System;
using System.Globalization;

namespace GalrozaOne.Time.Formattable
{
    public class FormattableDayOfWeek : IFormattable
    {
        private readonly DayOfWeek _day;

        public FormattableDayOfWeek(DayOfWeek day)
        {
            _day = day;
        }

        public static implicit operator FormattableDayOfWeek(DayOfWeek day) => new FormattableDayOfWeek(day);

        public string ToString(string format, IFormatProvider formatProvider)
        {
            switch (format)
            {
                // ddd: shortened day name
                case "ddd":
                    // The enum value, with Sunday as 0, indexes the culture's name arrays, which
                    // also begin with Sunday.
                    return DateTimeFormatInfo.GetInstance(formatProvider).AbbreviatedDayNames[(int)_day];
                case "dddd":
                    return DateTimeFormatInfo.GetInstance(formatProvider).DayNames[(int)_day];
                default:
                    return _day.ToString();
            }
        }
    }
}
