/*
 * Wraps a DayOfWeek so it can be formatted with the provider's abbreviated ("ddd") or full
 * ("dddd") day names. Any other format, null included, falls back to the enum name.
 */
using System;
using System.Globalization;

namespace GalrozaOne.Formattable
{
    public class FormattableDayOfWeek : IFormattable
    {
        private readonly DayOfWeek dayOfWeek;

        public FormattableDayOfWeek(DayOfWeek day)
        {
            dayOfWeek = day;
        }

        public static implicit operator FormattableDayOfWeek(DayOfWeek day) => new FormattableDayOfWeek(day);
        

        public string ToString(string? format, IFormatProvider? formatProvider)
        {
            switch(format)
            {
                case "ddd":
                    // Indexing by the enum value works because Sunday is 0 and the name arrays
                    // start with Sunday.
                    return DateTimeFormatInfo.GetInstance(formatProvider).AbbreviatedDayNames[(int)dayOfWeek];
                case "dddd":
                    return DateTimeFormatInfo.GetInstance(formatProvider).DayNames[(int)dayOfWeek];
            };
            return dayOfWeek.ToString();
        }
    }
}
