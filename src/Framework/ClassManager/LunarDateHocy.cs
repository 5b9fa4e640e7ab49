using System;

namespace BralaRia.ClassManager.Tool
{
    /// <summary>
    /// Calendar facts of a date; the pages compare weekNumValue of two dates to tell whether they fall in the same week.
    /// </summary>
    public class LunarDateHocy
    {
        public string weekNumValue { get; set; }

        public LunarDateHocy(DateTime date)
        {
            // the Monday that starts the date's week
            weekNumValue = date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7)).ToString("yyyyMMdd");
        }
    }
}
